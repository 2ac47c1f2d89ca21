using BelveTra.CompoundStructureExtensions.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// A layer of a host's compound structure together with the link settings stored for it on the host type.
    /// </summary>
    public class LayerAndLayersLinkInfo
    {
        public CompoundStructureLayerInfo Layer { get; }

        public HostObjectLayerConfigVM LayerWithLinkInfo { get; }

        public LayerAndLayersLinkInfo(CompoundStructureLayerInfo layer, HostObjectLayerConfigVM layerWithLinkInfo)
        {
            Layer = layer;
            LayerWithLinkInfo = layerWithLinkInfo;
        }
    }
}
