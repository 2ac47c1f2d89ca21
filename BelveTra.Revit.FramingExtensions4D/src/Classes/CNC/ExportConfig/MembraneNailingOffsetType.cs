namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// The membrane nailing lines: along the top edge (position 1) and along the vertical edges (position 2).
    /// </summary>
    public enum MembraneNailingOffsetType
    {
        FromTopEdge_Nr1,
        VerticalEdge_Nr2
    }
}
