namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Kind of Offset (members as the framing code uses them).
    /// </summary>
    public enum OffsetType
    {
        Invalid,
        Horizontally,
        Vertically,
        BySlope
    }
}
