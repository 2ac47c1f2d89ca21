/*
 * Builds a PartOrSheathingConfiguration for a layer configuration, choosing the backing repository
 * by the layer's framing type. Sheathing layer types are looked up in the SheathingConfigurationVM
 * repository and placed in the sheathing slot. Any other type is looked up in the
 * PartConfigurationVM repository and placed in the part slot. Each repository is fetched the first
 * time it is needed and cached in this instance for later calls.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.PartConfiguration;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    using BelveTra.Repository.Configuration;
    using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

    public class PartOrSheathingConfigurationVirtualRepository :
        IPartOrSheathingConfigurationVirtualRepository
    {
        PartOrSheathingConfigurationVmRepository<SheathingConfigurationVM> _sheathingConfigRepository;
        PartOrSheathingConfigurationVmRepository<PartConfigurationVM> _partOrSheathingConfigRepository;
        public PartOrSheathingConfigurationVirtualRepository()
        {

        }

        /// <summary>
        /// Returns null for a null layerConfig. Otherwise the returned wrapper has exactly one slot
        /// filled from a repository, and it carries the layer's FramingLayerType for later mark
        /// conversion.
        /// </summary>
        public PartOrSheathingConfiguration GetConfiguration(HostObjectLayerConfigVM layerConfig)
        {
            if (layerConfig != null)
            {
                if (layerConfig.FramingLayerType.IsSheathing())
                {
                    if (_sheathingConfigRepository == null)
                    {
                        _sheathingConfigRepository = PartOrSheathingConfigurationVmRepository<SheathingConfigurationVM>.GetRepository();
                    }
                    return new PartOrSheathingConfiguration(_sheathingConfigRepository.GetConfiguration(layerConfig), null, layerConfig.FramingLayerType);
                }
                if (_partOrSheathingConfigRepository == null)
                {
                    _partOrSheathingConfigRepository = PartOrSheathingConfigurationVmRepository<PartConfigurationVM>.GetRepository();
                }
                return new PartOrSheathingConfiguration(null, _partOrSheathingConfigRepository.GetConfiguration(layerConfig), layerConfig.FramingLayerType);

            }
            return null;
        }
    }
}
