namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// What names an element in the CNC export: nothing, its FM SortMark, its CNC mark or its material name.
    /// </summary>
    public enum ElementIdNameType
    {
        None,
        FMSortMark,
        CNCMark,
        MaterialName
    }
}
