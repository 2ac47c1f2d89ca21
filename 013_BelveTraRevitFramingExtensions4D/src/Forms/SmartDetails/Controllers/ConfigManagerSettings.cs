using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    /// <summary>
    /// Manager of the smart details configurations: where they are stored.
    /// </summary>
    public class ConfigManagerSettings
    {
        /// <summary>
        /// Folder of the smart details configurations in the tool's application data folder.
        /// </summary>
        public static string SmartDetailsConfigurationsFolderName = "Smart Details";

        /// <summary>
        /// The configurations folder chosen in the path configuration (personal, shared, ...); the
        /// personal folder, created, when none of them exists.
        /// </summary>
        public static string GetConfigurationPath()
        {
            return ConfigurationPathConfig.GetSettings().GetPath()
                   ?? ApplicationData.GetApplicationDataAndToolFolder(SmartDetailsConfigurationsFolderName, createIfNotExists: true);
        }
    }
}
