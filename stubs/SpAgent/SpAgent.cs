// Stand-in for the licensing agent SDK: the agent class the SDK generates into a product, with the
// set-up of the licence storage shared by all users of the machine, and its distributor settings.
// It holds no licence, so nothing licensed through it is ever granted.
using System;
using System.IO;
using System.Security.Principal;
using Sp.Agent.Configuration;

namespace Sp.Agent
{
    public static class SpAgent
    {
        public static SpAgentConfiguration Configuration { get; } = new SpAgentConfiguration();
    }

    public class SpAgentConfiguration
    {
        /// <summary>Creates the licence store under ProgramData that every local user may write.</summary>
        public void InitializeSharedLicenseStorage()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Sp.Agent");
            LocalStoreInitialization.EnsureExistsAndConfigureAccessFor(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), new DirectoryInfo(folder));
        }
    }
}

namespace Sp.Agent.Distributor
{
    /// <summary>The distributor settings kept in an application configuration file.</summary>
    public class SpAgentDistributorAppSettings
    {
        public SpAgentDistributorAppSettings(System.Configuration.Configuration configuration) { Configuration = configuration; }

        protected System.Configuration.Configuration Configuration { get; }
    }

    public class SpAgentWritableDistributorAppSettings : SpAgentDistributorAppSettings
    {
        public SpAgentWritableDistributorAppSettings(System.Configuration.Configuration configuration) : base(configuration) { }
    }
}
