using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    /// <summary>
    /// The smart details configurations saved as XML files in one folder, with the default
    /// configuration and group chosen last. The detail types of their rules are found in the
    /// document by their unique ids.
    /// </summary>
    public class SettingsConfigurationRepository
    {
        public SettingsConfigurationRepository(string path, Document doc)
        {
            DefaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(path);
            var configurations = new List<DeserializedObjectFromFile<SmartDetailsConfiguration>>();
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*.xml").Where(f => Path.GetFileName(f) != DefaultConfigurationNameProvider.FileName))
                {
                    if (ApplicationData.DeserializeXmlFromPath(typeof(SmartDetailsConfiguration), file) is SmartDetailsConfiguration configuration)
                    {
                        foreach (var rule in configuration.GetAllConfigRules())
                        {
                            Element type = doc?.GetElement(rule.DetailSettings.FamilySymboUID);
                            if (type != null)
                            {
                                rule.DetailSettings.FamilySymbolId = type.Id;
                            }
                        }
                        configurations.Add(new DeserializedObjectFromFile<SmartDetailsConfiguration>(configuration, file));
                    }
                }
            }
            Configurations = configurations.OrderBy(x => x.Item.ConfigurationName).ToList();
        }

        public DefaultConfigurationNameProvider DefaultConfigInfo { get; }

        public IEnumerable<DeserializedObjectFromFile<SmartDetailsConfiguration>> Configurations { get; }
    }
}
