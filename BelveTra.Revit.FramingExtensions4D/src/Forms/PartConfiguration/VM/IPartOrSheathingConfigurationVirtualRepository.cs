using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    /// <summary>
    /// Gives the part or sheathing configuration to use for a wall layer (the stored ones by layer
    /// type, or one fixed configuration).
    /// </summary>
    public interface IPartOrSheathingConfigurationVirtualRepository
    {
        PartOrSheathingConfiguration GetConfiguration(HostObjectLayerConfigVM layerConfig);
    }
}
