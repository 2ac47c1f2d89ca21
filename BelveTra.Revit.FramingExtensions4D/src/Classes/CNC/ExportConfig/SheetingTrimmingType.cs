namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Sheeting edges that are trimmed, numbered as in the CNC settings.
    /// </summary>
    public enum SheetingTrimmingType
    {
        OpeningEdges_Nr1,
        SheetingEnds_Nr2,
        SheetingSides_Nr3,
        SheetingHoles_Nr4,
        SheetingHoles_Nr5,
        InternalSheatingEdges_Nr6
    }
}
