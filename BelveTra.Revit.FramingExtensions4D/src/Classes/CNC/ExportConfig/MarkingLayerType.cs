namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Nailer layers that get CNC markings.
    /// </summary>
    public enum MarkingLayerType
    {
        VerticalNailers_Nr1,
        HorizontalNailers_Nr2
    }
}
