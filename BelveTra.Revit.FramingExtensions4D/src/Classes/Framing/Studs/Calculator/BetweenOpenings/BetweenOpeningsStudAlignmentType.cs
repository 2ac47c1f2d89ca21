namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings
{
    /// <summary>
    /// What the studs between two openings are aligned with: nothing, the opening sides, the outer
    /// sides of the king studs or the king studs' axes.
    /// </summary>
    public enum BetweenOpeningsStudAlignmentType
    {
        None,
        AlignWithOpeningSides,
        AlignWithOpeningKingSides,
        AlignWithOpeningKinAxis
    }
}
