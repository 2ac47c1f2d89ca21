using BelveTra.Repository.Configuration;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs
{
    /// <summary>
    /// A configuration kept as an XML file that knows whether all the types it names were found.
    /// </summary>
    public interface IXmlConfigurationBase : IXmlConfiguration
    {
        bool IsValid { get; set; }
    }
}
