namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// How far the sheathing is nailed.
    /// </summary>
    public enum SheatNailingType
    {
        Complete
    }
}
