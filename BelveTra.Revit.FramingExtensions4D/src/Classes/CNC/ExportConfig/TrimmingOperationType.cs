namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// CNC operation used for trimming (machine codes).
    /// </summary>
    public enum TrimmingOperationType
    {
        PAF,
        PSG
    }
}
