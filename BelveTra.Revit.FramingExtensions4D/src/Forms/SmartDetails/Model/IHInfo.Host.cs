using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    // Piece of IHInfo: the record of a host's inserted smart details. The insertion places each
    // detail on a face of its host, so the detail's host is the host element; the configurations
    // are those of the smart details configuration folder whose rules place the hosted detail types.
    public partial class IHInfo
    {
        private readonly List<InsertedConfiguration> _insertedConfigurations;

        private IHInfo(List<InsertedConfiguration> insertedConfigurations)
        {
            _insertedConfigurations = insertedConfigurations;
            _configurations.AddRange(insertedConfigurations.Select(x => x.Configuration));
        }

        public List<InsertedConfiguration> GetAllInsertedConfigurations()
        {
            return _insertedConfigurations;
        }

        /// <summary>
        /// The smart details host of the element; null when no detail of a configuration stands
        /// on it.
        /// </summary>
        public static SmartDetailHost GetPersisteDetailHost(Element element)
        {
            var hostedTypes = InsertedConfiguration.GetHostedDetails(element.Document, element.Id).Select(x => x.GetTypeId()).ToList();
            if (hostedTypes.Count == 0)
            {
                return null;
            }
            var inserted = new SettingsConfigurationRepository(ConfigManagerSettings.GetConfigurationPath(), element.Document).Configurations
                .Select(x => new InsertedConfiguration(x.Item, element.Id, x.Item.GetAllConfigRules().Where(rule => rule.DetailSettings.InsertDetails && hostedTypes.Contains(rule.DetailSettings.FamilySymbolId)).ToList()))
                .Where(x => x.InsertedElementsToHost.Count > 0)
                .ToList();
            return inserted.Count == 0 ? null : new SmartDetailHost(new IHInfo(inserted));
        }
    }
}
