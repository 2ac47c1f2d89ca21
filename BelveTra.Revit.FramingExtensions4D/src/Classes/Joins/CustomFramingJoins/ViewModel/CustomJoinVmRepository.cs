using System.IO;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// The stored custom joint configurations of one kind of joint: XML files in a folder per joint
    /// kind (its member type and connection type, the two things that tell joint kinds apart).
    /// </summary>
    public class CustomJoinVmRepository : GenericRepository<CustomJoinVm>
    {
        private readonly string _folderName;

        protected CustomJoinVmRepository(string folderName) : base(false)
        {
            _folderName = folderName;
            Init();
        }

        public override string GetPath()
        {
            return GetPathToFolder(_folderName);
        }

        public static CustomJoinVmRepository GetCustomJoinRepository(CustomJoinTypeIdentity identity)
        {
            return new CustomJoinVmRepository(GetConfigurationFolderName(identity));
        }

        public static string GetConfigurationFolderName(CustomJoinTypeIdentity identity)
        {
            if (identity == null)
            {
                return "Default";
            }
            return identity.ConnectionType + "_" + identity.StudType;
        }

        public static string GetPathToConfigs(CustomJoinTypeIdentity identity)
        {
            return GetPathToFolder(GetConfigurationFolderName(identity));
        }

        protected static string GetPathToFolder(string folderName)
        {
            return Path.Combine(ConfigurationRepositoryPathUtils.GetPathToCommonToolFolder(), "Custom Join Configurations", folderName);
        }

        /// <summary>
        /// Joint identities made without a frame kind.
        /// </summary>
        public static ConfigurationType GetNoneConfigurationType()
        {
            return ConfigurationType.NONE;
        }

        /// <summary>
        /// The default stored configuration of the joint kind, else an empty one of that kind.
        /// </summary>
        public static CustomJoinVm GetDefaultConfigThenEmpty(CustomJoinTypeIdentity identity)
        {
            var config = GetCustomJoinRepository(identity).GetDefaultConfig()?.Item ?? new CustomJoinVm();
            InitAfterDeserialize(config, identity);
            return config;
        }

        /// <summary>
        /// A configuration read from a file takes the identity of the joint it is used for.
        /// </summary>
        public static void InitAfterDeserialize(CustomJoinVm configuration, CustomJoinTypeIdentity identity)
        {
            if (configuration != null && identity != null)
            {
                configuration.Identity = new CustomJoinTypeIdentity(identity);
            }
        }
    }
}
