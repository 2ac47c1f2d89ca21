/*
 * Bundles, for one compound-structure layer of a framing host, the layer's framing configuration,
 * link settings, pre-framing validation result and frame layer types. It can also render those
 * types as a comma-separated description.
 */
using BelveTra.CommonControls.HelperClasses;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public class FrameLayerData
    {
        public FramingHost FrameHost { get; set; }
        public CompoundStructureLayerInfo Layer { get; set; }
        public FrameConfigurationInfo LayerFramingConfig { get; set; }
        public HostObjectLayerConfigVM LayerLinkInfo { get; set; }
        /// <summary>
        /// Empty when the constructor's optional argument is omitted.
        /// </summary>
        public string ConfigurationNameFromParameter;
        public PreFrameValidationError ValidationResult { get; set; }
        public FrameLayerType[] FrameLayerTypes;

        public FrameLayerData(
            FramingHost frameHost,
            CompoundStructureLayerInfo layer,
            FrameConfigurationInfo layerFramingConfig,
            PreFrameValidationError validationResult,
            HostObjectLayerConfigVM layerLinkConfig,
            FrameLayerType[] frameLayerTypes,
            string configurationNameFromParameter = "")
        {
            ConfigurationNameFromParameter = configurationNameFromParameter;
            FrameLayerTypes = frameLayerTypes;
            FrameHost = frameHost;
            Layer = layer;
            LayerFramingConfig = layerFramingConfig;
            ValidationResult = validationResult;
            LayerLinkInfo = layerLinkConfig;
        }

        /// <summary>
        /// Joins each type's GetDescription with ", ", so two types give "A, B". A null array
        /// yields null through the ?. operator. An empty array makes the seedless Aggregate throw
        /// InvalidOperationException.
        /// </summary>
        public string GetFrameLayerTypesString()
        {
            return FrameLayerTypes?
                    .Select(x => x.GetDescription())
                    .Aggregate((x, y) => x + ", " + y);
        }
    }
}
