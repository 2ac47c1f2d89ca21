using System.IO;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations
{
    /// <summary>
    /// The framing configurations: one Xml file each in the framing configurations folder.
    /// </summary>
    public class WallPlusConfigRepository : XmlConfigurationRepositoryBase<FrameConfigurationInfo>
    {
        private static WallPlusConfigRepository _cached;

        public WallPlusConfigRepository(string path, bool createDirecotryIfNotExists = true) : base(path, createDirecotryIfNotExists)
        {
        }

        /// <summary>
        /// The framing configurations folder, created when asked.
        /// </summary>
        public static string GetConfigurationsRepositoryPath(bool createIfNotExists)
        {
            var path = ConfigurationRepositoryPathUtils.GetPathToFramingConfigurations();
            if (createIfNotExists)
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// The configurations as they are on disk now.
        /// </summary>
        public static WallPlusConfigRepository GetConfigurationsRepository()
        {
            _cached = new WallPlusConfigRepository(GetConfigurationsRepositoryPath(true));
            return _cached;
        }

        /// <summary>
        /// The configurations read last; read again when reload is set or nothing was read yet.
        /// </summary>
        public static WallPlusConfigRepository GetCachedConfigurationsRepository(bool reload)
        {
            if (reload || _cached == null)
            {
                return GetConfigurationsRepository();
            }
            return _cached;
        }

        public static FrameConfigurationInfo GetConfigurationByName(string configurationName)
        {
            return GetConfigurationsRepository().GetConfiguration(configurationName);
        }

        /// <summary>
        /// The configuration of a layer: by its GUID (the layer's name is updated, so renamed
        /// configurations are still found), else by its name.
        /// </summary>
        public FrameConfigurationInfo GetConfiguration(HostObjectLayerConfigVM layerConfig)
        {
            if (layerConfig == null) return null;
            var byGuid = Configurations?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(layerConfig.ConfigurationGUID) && x.Item.GUID == layerConfig.ConfigurationGUID);
            if (byGuid != null)
            {
                layerConfig.ConfigurationName = byGuid.Item.ConfigurationName;
                return byGuid.Item;
            }
            return string.IsNullOrEmpty(layerConfig.ConfigurationName) ? null : GetConfiguration(layerConfig.ConfigurationName);
        }

        /// <summary>
        /// Writes the configuration (under configurationName when given) and reads the folder
        /// again. A previous name different from the new one is renamed: its file is removed.
        /// </summary>
        public void Persist(FrameConfigurationInfo configuration, string previousConfigurationName, string configurationName)
        {
            configuration.Persist(configurationName);
            if (!string.IsNullOrWhiteSpace(previousConfigurationName) && previousConfigurationName != configuration.ConfigurationName)
            {
                File.Delete(GetFullPath(previousConfigurationName + ".xml"));
            }
            ReLoad();
        }
    }
}
