namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// A layer of a host object type as shown in the layer-to-configuration list.
    /// </summary>
    public interface IHostObjectLayerInfo
    {
    }
}
