using BelveTra.Repository.Repositories.Implementations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing
{
    /// <summary>
    /// The CNC nailing configurations: one XML file each in the "CNC Configurations" folder, the default named by the
    /// folder's default configuration file.
    /// </summary>
    public class CncNailingSettingsConfigurationRepository : ConfigurationFilesRepositorySimple<CncNailingConfigurationVM>
    {
        public CncNailingSettingsConfigurationRepository() : base(CncNailingConfigurationVM.GetPath())
        {
        }

        /// <summary>
        /// The default configuration (else the first saved one) with missing items added; with none saved, the
        /// predefined one.
        /// </summary>
        public static CncNailingConfigurationVM GetDefaultConfigStatic()
        {
            var config = new CncNailingSettingsConfigurationRepository().GetDefaultConfigItem() ?? CncNailingConfigurationVM.GetConfig();
            config.AddMissingConfigItems();
            return config;
        }
    }
}
