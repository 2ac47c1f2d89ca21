namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// The side of a nailer that is marked: both, or one of them (left/right for vertical nailers, bottom/top for the others).
    /// </summary>
    public enum NailerMarkingSide
    {
        Both,
        Left,
        Right,
        Bottom,
        Top
    }
}
