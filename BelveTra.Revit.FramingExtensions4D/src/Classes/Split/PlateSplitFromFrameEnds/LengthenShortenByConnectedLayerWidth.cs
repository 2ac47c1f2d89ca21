namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds
{
    /// <summary>
    /// Whether a plate split at a frame end is moved by the width of the connected wall's layer, and which way.
    /// </summary>
    public enum LengthenShortenByConnectedLayerWidth
    {
        None,
        Lengthen,
        Shorten
    }
}
