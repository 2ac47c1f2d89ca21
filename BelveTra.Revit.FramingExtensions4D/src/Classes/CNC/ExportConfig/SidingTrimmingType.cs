namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Siding edges that are trimmed, numbered as in the CNC settings.
    /// </summary>
    public enum SidingTrimmingType
    {
        OpeningTopEdge_Nr1,
        OpeningSideEdges_Nr2,
        OpeningBottomEdge_Nr3,
        VerticalPanelTopEnd_Nr4,
        VerticalPanelBottomEnd_Nr5,
        HorizontalPanelEnds
    }
}
