namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    /// <summary>
    /// The side of a part's profile that an edge belongs to.
    /// </summary>
    public enum EdgePosition
    {
        Undifined,
        Bottom,
        Top,
        Left,
        Right
    }
}
