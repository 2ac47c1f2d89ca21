namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// Whether a layer keeps the configuration linked to it (Fixed) or may be given another one when framed (Variable).
    /// </summary>
    public enum FramingConfigurationLinkWithLayer
    {
        Fixed,
        Variable
    }
}
