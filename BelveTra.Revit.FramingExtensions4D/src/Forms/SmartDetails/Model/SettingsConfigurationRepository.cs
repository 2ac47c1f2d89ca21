using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Repository.Common;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    /// <summary>
    /// The smart details configurations saved as XML files in one folder, with the default
    /// configuration and group chosen last. The detail types of their rules are found in the
    /// document by their unique ids.
    /// </summary>
    public class SettingsConfigurationRepository : GenericRepository<SmartDetailsConfiguration>
    {
        private readonly string _path;
        private readonly Document _doc;

        public SettingsConfigurationRepository(string path, Document doc) : base(false)
        {
            _path = path;
            _doc = doc;
            Init();
        }

        public override string GetPath() => _path;

        protected override IEnumerable<DeserializedObjectFromFile<SmartDetailsConfiguration>> OnAllConfigurationsWasReadFromRepository(IEnumerable<DeserializedObjectFromFile<SmartDetailsConfiguration>> configs)
        {
            foreach (var rule in configs.SelectMany(x => x.Item.GetAllConfigRules()))
            {
                Element type = _doc?.GetElement(rule.DetailSettings.FamilySymboUID);
                if (type != null)
                {
                    rule.DetailSettings.FamilySymbolId = type.Id;
                }
            }
            return configs.OrderBy(x => x.Item.ConfigurationName).ToList();
        }
    }
}
