namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// How the parts of a layer are exported; INVALID until a type is chosen.
    /// </summary>
    public enum ExportPartType
    {
        INVALID
    }
}
