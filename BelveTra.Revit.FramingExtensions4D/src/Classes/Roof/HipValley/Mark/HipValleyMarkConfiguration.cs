/*
 * A named mark configuration that saves itself as an XML file in the folder from
 * HipValleyMarkRepository.GetPathToConfigs, creating the folder when it is absent.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Utilities.AppDomainUtils;
using System.IO;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark
{
    public class HipValleyMarkConfiguration : IXmlConfiguration, IXmlConfigurationWithPersistance<HipValleyMarkConfiguration>
    {
        public string ConfigurationName { get; set; }
        public string GUID { get; set; }
        public bool IsPedefinedConfig { get; set; }

        public HipValleyMarkParameters Marks { get; set; }

        public bool Persist(string name = "")
        {
            var path = HipValleyMarkRepository.GetPathToConfigs();

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // A blank name saves under ConfigurationName, so ConfigurationName "Default" gives
            // Default.xml, while a given name writes the file under that name instead. True is
            // returned whenever no exception escapes.
            if (string.IsNullOrWhiteSpace(name))
            {
                ApplicationData.SerializeXmlWithPath(this, Path.Combine(path, ConfigurationName + ".xml"));
            }
            else
            {
                ApplicationData.SerializeXmlWithPath(this, Path.Combine(path, name + ".xml"));
            }

            return true;
        }
    }
}
