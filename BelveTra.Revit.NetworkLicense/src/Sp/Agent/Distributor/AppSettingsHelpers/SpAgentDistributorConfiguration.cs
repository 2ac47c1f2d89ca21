/*
 * Opens .NET configuration files and wraps them in distributor app-settings objects. An arbitrary
 * file gets a writable wrapper, and the running executable's own config gets a read wrapper.
 */
using System.Configuration;
using System.IO;

namespace Sp.Agent.Distributor.AppSettingsHelpers
{
    internal static class SpAgentDistributorConfiguration
    {
        public static SpAgentWritableDistributorAppSettings OpenStandaloneFile(FileInfo file)
        {
            // Mapping the file path lets a config stored anywhere be opened; None selects settings
            // that apply to all users.
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file.FullName }, ConfigurationUserLevel.None);
            var wrappedConfiguration = new SpAgentWritableDistributorAppSettings(configuration);

            return wrappedConfiguration;
        }

        public static SpAgentDistributorAppSettings FromAppConfig()
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var wrappedConfiguration = new SpAgentDistributorAppSettings(configuration);

            return wrappedConfiguration;
        }
    }
}
