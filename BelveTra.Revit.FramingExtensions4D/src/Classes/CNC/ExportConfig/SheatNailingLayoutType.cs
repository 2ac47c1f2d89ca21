namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// How the sheathing nails are laid out along a nailing line.
    /// </summary>
    public enum SheatNailingLayoutType
    {
        Default
    }
}
