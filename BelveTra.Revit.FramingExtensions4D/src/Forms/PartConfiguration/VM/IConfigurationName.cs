using BelveTra.Repository.Configuration;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    /// <summary>
    /// A named part or sheathing configuration stored as XML: what the configuration repository
    /// and its tree window need from PartConfigurationVM and SheathingConfigurationVM.
    /// </summary>
    public interface IConfigurationName : IXmlConfiguration
    {
    }
}
