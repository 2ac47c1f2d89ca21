namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// The CNC command the siding is nailed with: both, or FST or NPA alone.
    /// </summary>
    public enum SidingNailingCommand
    {
        Both,
        FST,
        NPA
    }
}
