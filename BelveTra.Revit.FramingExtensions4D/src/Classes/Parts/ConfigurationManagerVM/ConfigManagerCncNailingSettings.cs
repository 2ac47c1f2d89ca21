/*
 * Serves the CNC nailing settings window one configuration view model, built on first request from
 * the stored default CNC nailing configuration and reused afterwards. Saving persists that
 * configuration and then records its name as the default of the configurations folder.
 */
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.ConfigurationManagerVM
{
    /// <summary>
    /// The configuration of the CNC nailing settings window: the default CNC nailing configuration, saved back as the
    /// default when the window is confirmed.
    /// </summary>
    public class ConfigManagerCncNailingSettings : IConfigManagerVM<CncNailingConfigurationTreeWindowVM>
    {
        private CncNailingConfigurationTreeWindowVM _current;

        public ConfigManagerCncNailingSettings(TreeConfigMainWindow form, Document doc)
        {
        }

        /// <summary>
        /// Created once and cached, so edits made through the window reach the configuration that
        /// gets saved.
        /// </summary>
        public CncNailingConfigurationTreeWindowVM GetCurentConfigVM() =>
            _current ?? (_current = new CncNailingConfigurationTreeWindowVM(CncNailingSettingsConfigurationRepository.GetDefaultConfigStatic()));

        public bool SaveAndSetDefaultConfig()
        {
            var config = GetCurentConfigVM().SAS;
            // A failed persist returns false before the default name is touched, leaving the
            // previous default in place.
            if (!config.Persist()) return false;
            new DefaultConfigurationNameProvider(CncNailingConfigurationVM.GetPath()) { ConfigurationName = config.ConfigurationName }.Persist();
            return true;
        }
    }
}
