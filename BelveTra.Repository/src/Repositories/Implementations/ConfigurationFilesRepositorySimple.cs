/*
 * Keeps the XML configurations of one directory in memory and answers lookups against them. The
 * constructor creates the directory, obtains its DefaultConfigurationNameProvider and fills the
 * cache through ReLoad, which uses SerializedTypeProvider with _excludeFile listed in
 * ExcludeNames. Lookups choose the configuration whose name matches the provider's
 * ConfigurationName, falling back to the first usable entry. UpdateConfigs changes cached entries
 * only; nothing here saves configurations back to files.
 */
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTra.Repository.Repositories.Implementations
{
    public class ConfigurationFilesRepositorySimple<T> : IConfigurationFilesRepositorySimple<T> where T : IXmlConfiguration
    {
        private string _path;

        private IEnumerable<DeserializedObjectFromFile<T>> _configurations = new List<DeserializedObjectFromFile<T>>();

        private DefaultConfigurationNameProvider _defaultConfigInfo;
        public DefaultConfigurationNameProvider DefaultConfigInfo
        {
            get => _defaultConfigInfo;
            set => _defaultConfigInfo = value;
        }

        public IEnumerable<DeserializedObjectFromFile<T>> Configurations { get => _configurations; }

        /// <summary>
        /// Passed to the provider as the only excluded name on every ReLoad.
        /// </summary>
        private string _excludeFile = "_Default_Configuration.xml";

        public ConfigurationFilesRepositorySimple(string path)
        {
            // Any failure here is swallowed, so a bad path leaves Configurations empty.
            try
            {
                _path = path;
                // CreateDirectory does not fail when the directory already exists, so constructing
                // twice over one path works.
                Directory.CreateDirectory(_path);

                _defaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(_path);

                ReLoad();
            }
            catch
            {

            }
        }

        public string GetFullPath(string fileName)
        {
            return Path.Combine(_path, fileName);
        }


        public void ReLoad()
        {
            var provider = new SerializedTypeProvider(_path);
            // Each reload replaces the whole cached sequence, dropping any changes made through
            // UpdateConfigs.
            provider.ExcludeNames = new List<string>() { _excludeFile };
            _configurations = provider.GetObjectsAndFileInfoFromPath<T>(true);
        }

        public DeserializedObjectFromFile<T> GetDefaultConfig()
        {
            try
            {
                // A null Item or a null _defaultConfigInfo throws inside the lambda; the catch
                // then sends control to the fallback below.
                var ret = Configurations.FirstOrDefault(x => x.Item.ConfigurationName == _defaultConfigInfo.ConfigurationName);

                if (ret != null)
                {
                    return ret;
                }
            }
            catch
            {
            }

            // Fallback outside the try: the first entry not named -1, or null if there is none.
            return Configurations.FirstOrDefault(x => x.Item.ConfigurationName != "-1");
        }

        public void UpdateConfigs(T config)
        {
            try
            {
                if (config != null && Configurations != null)
                {
                    foreach (var configInfo in Configurations)
                    {
                        if (configInfo != null && configInfo.Item != null)
                        {
                            // Only the first entry with a matching name has its Item replaced;
                            // with no match nothing changes.
                            if (configInfo.Item.ConfigurationName == config.ConfigurationName)
                            {
                                configInfo.Item = config;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }


        public T GetDefaultConfigItem()
        {
            try
            {
                // Count enumerates the sequence; an empty cache triggers one reload before the
                // lookup.
                if (_configurations.Count() == 0)
                {
                    ReLoad();
                }

                var configObj = GetConfigBaseInfo().FirstOrDefault(x => x.ConfigurationName == _defaultConfigInfo.ConfigurationName);

                if (configObj != null)
                {
                    return configObj;
                }

                // First throws on an empty list; the catch turns that into default(T).
                configObj = GetConfigBaseInfo().First();

                if (configObj != null)
                {
                    return configObj;
                }
            }
            catch
            {

            }

            return default(T);
        }

        public List<T> GetConfigBaseInfo(bool addToCount = false)
        {
            var configInfo = new List<T>();
            try
            {
                // Entries are skipped only when null; an entry whose Item is null still adds null
                // to the result.
                foreach (var item in Configurations)
                {
                    if (item != null)
                    {
                        configInfo.Add(item.Item);
                    }
                }
            }
            catch
            {

            }

            return configInfo;
        }

        public List<T> GetConfigBaseInfoWithoutDefault(bool addToCount = false)
        {
            var configInfo = new List<T>();
            try
            {
                foreach (var item in Configurations)
                {
                    // Leaves out the placeholder entry with this name as well as null entries and
                    // null items.
                    if (item != null && item.Item != null && item.Item.ConfigurationName != "-- Select Configuration --")
                    {
                        configInfo.Add(item.Item);
                    }
                }
            }
            catch
            {

            }

            return configInfo;
        }
    }
}
