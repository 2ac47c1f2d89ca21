namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace
{
    /// <summary>
    /// Kind of Brace add possiton (members as the framing code uses them).
    /// </summary>
    public enum BraceAddPossiton
    {
        NONE,
        ToExternalSide,
        ToCenter,
        ToInternalSide,
        ToCenterSided
    }
}
