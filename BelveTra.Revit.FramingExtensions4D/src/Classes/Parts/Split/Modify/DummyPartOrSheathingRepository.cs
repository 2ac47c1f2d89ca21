/*
 * Hands out one fixed part-or-sheathing configuration. GetConfiguration ignores the layer
 * configuration it is given and returns the instance passed to the constructor, so ModifyPartSplit
 * can make a re-split use the single configuration the user picked for every layer.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify
{
    public class DummyPartOrSheathingRepository : IPartOrSheathingConfigurationVirtualRepository
    {
        readonly PartOrSheathingConfiguration _constantConfig;

        public DummyPartOrSheathingRepository(PartOrSheathingConfiguration constantConfig)
        {
            _constantConfig = constantConfig;
        }
        public PartOrSheathingConfiguration GetConfiguration(HostObjectLayerConfigVM layerConfig)
        {
            return _constantConfig;
        }
    }
}
