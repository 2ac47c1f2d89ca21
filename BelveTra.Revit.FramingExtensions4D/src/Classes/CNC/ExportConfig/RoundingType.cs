namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// How the nail spacing of a nailing line is rounded.
    /// </summary>
    public enum RoundingType
    {
        Default
    }
}
