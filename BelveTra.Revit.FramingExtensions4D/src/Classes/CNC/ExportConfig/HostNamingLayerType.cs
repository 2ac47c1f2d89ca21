namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Layers of a framed host that CNC element names are given for.
    /// </summary>
    public enum HostNamingLayerType
    {
        MainFrame,
        SecondaryFrame,
        Sheeting,
        Siding,
        HorizontalSiding,
        VerticalSiding,
        Panel,
        Membrane,
        HorizontalNailer,
        VerticalNailer,
        NailersMarking
    }
}
