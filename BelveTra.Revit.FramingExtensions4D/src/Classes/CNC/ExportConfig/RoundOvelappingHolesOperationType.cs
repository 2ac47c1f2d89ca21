namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// CNC operation used for round holes that overlap (machine codes).
    /// </summary>
    public enum RoundOvelappingHolesOperationType
    {
        KB,
        MP
    }
}
