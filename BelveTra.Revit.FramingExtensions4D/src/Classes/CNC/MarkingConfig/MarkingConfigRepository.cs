/*
 * Loads marking configurations from files in one directory and answers lookups by configuration
 * name. The constructor stores the directory, creates it, reads the default configuration name,
 * then calls ReLoad to fill _configurations. The lookup methods search that loaded list and call
 * AddMissingConfigItems on each item they return. GetDefaultConfigItem falls back to the first
 * entry or a new MarkingConfigVM, while GetCurrentConfig returns null instead. Most methods
 * swallow exceptions, so failures surface as null or fallback results rather than throws.
 */
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
    public class MarkingConfigRepository : IConfigurationFilesRepositorySimple<MarkingConfigVM>
    {
        private string _path;
        private IEnumerable<DeserializedObjectFromFile<MarkingConfigVM>> _configurations;
        private DefaultConfigurationNameProvider _defaultConfigInfo;
        public DefaultConfigurationNameProvider DefaultConfigInfo
        {
            get { return _defaultConfigInfo; }
            set { _defaultConfigInfo = value; }
        }

        public IEnumerable<DeserializedObjectFromFile<MarkingConfigVM>> Configurations
        {
            get { return _configurations; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// ReLoad passes this file name to the type provider as an exclusion, so a file with this
        /// name is never loaded as a configuration.
        /// </summary>
        private string _excludeFile = "_Default_Configuration.xml";
        public MarkingConfigRepository(string path)
        {
            try
            {
                _path = path;
                // CreateDirectory succeeds when the folder already exists, so reading an empty or
                // new folder still works.
                System.IO.Directory.CreateDirectory(_path);
                // The default name is read before ReLoad, so lookups by name have both pieces once
                // construction finishes.
                _defaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(_path);
                ReLoad();
            }
            catch
            {
            }
        }

        public void ReLoad()
        {
            SerializedTypeProvider TypeProvider = new SerializedTypeProvider(_path);

            // Each call builds a fresh provider and replaces the whole list rather than merging
            // into it.
            TypeProvider.ExcludeNames = new List<string>() { _excludeFile };
            _configurations = TypeProvider.GetObjectsAndFileInfoFromPath<MarkingConfigVM>(true);
        }

        public DeserializedObjectFromFile<MarkingConfigVM> GetDefaultConfig()
        {
            try
            {
                DeserializedObjectFromFile<MarkingConfigVM> configItem = null;
                // An entry whose Item is null throws here; the catch then sends control to the
                // fallback below.
                configItem = Configurations.FirstOrDefault(x => x.Item.ConfigurationName == _defaultConfigInfo.ConfigurationName);
                if (configItem != null && configItem.Item != null)
                {
                    configItem.Item.AddMissingConfigItems();
                    return configItem;
                }
            }
            catch
            {

            }

            // The fallback returns the first loaded entry not named "-1", or null when there is
            // none.
            return Configurations.FirstOrDefault(
                x => x.Item.ConfigurationName != "-1");
        }

        public DeserializedObjectFromFile<MarkingConfigVM> GetDefaultConfig(bool refresh)
        {
            if (refresh)
            {
                // Passing true re-reads only the default name; the loaded configurations stay as
                // they were.
                _defaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(_path);
            }
            return GetDefaultConfig();
        }

        public MarkingConfigVM GetDefaultConfigItem()
        {
            try
            {
                // The list is reloaded from disk only when it is empty, so an empty folder is
                // rescanned on every call.
                if (_configurations.Count() == 0)
                {
                    ReLoad();
                }

                List<MarkingConfigVM> configs = GetConfigBaseInfo();
                if (!CollectionUtils.IsNullOrEmptyIList(configs))
                {
                    var config = configs.FirstOrDefault(x => x.ConfigurationName == _defaultConfigInfo.ConfigurationName);
                    if (config != null)
                    {
                        config.AddMissingConfigItems();
                        return config;
                    }

                    // When no name matches, the first loaded configuration is used instead.
                    config = GetConfigBaseInfo().First();
                    if (config != null)
                    {
                        config.AddMissingConfigItems();
                        return config;
                    }
                }
            }
            catch
            {

            }


            // Reached when nothing is loaded, or when any step above threw.
            return new MarkingConfigVM();
        }

        public List<MarkingConfigVM> GetConfigBaseInfo(bool addToCount = false)
        {
            List<MarkingConfigVM> configs = new List<MarkingConfigVM>();
            try
            {
                // If an exception occurs partway through, the items gathered so far are still
                // returned.
                foreach (var configFile in Configurations)
                {
                    if (configFile != null && configFile.Item != null)
                    {
                        configFile.Item.AddMissingConfigItems();
                        // The loaded item itself is added, not a copy, so AddMissingConfigItems
                        // changes the objects held in _configurations.
                        configs.Add(configFile.Item);
                    }
                }
            }
            catch
            {

            }

            return configs;
        }

        public MarkingConfigVM GetConfiguration(string name)
        {
            MarkingConfigVM result = null;
            try
            {
                // For a name with no match, FirstOrDefault yields null and reading .Item throws;
                // the catch then leaves result null.
                result = Configurations.FirstOrDefault(x => x.Item.ConfigurationName == name).Item;
                if (result != null)
                {
                    result.AddMissingConfigItems();
                }
            }
            catch
            {

            }
            return result;
        }

        public static MarkingConfigVM GetDefaultConfigStatic(string parentConfigDirectory)
        {
            string path = MarkingConfigVM.GetPath(parentConfigDirectory);
            // Each call builds a new repository, so the folder and default name are read again
            // from disk.
            MarkingConfigRepository repo = new MarkingConfigRepository(path);

            return repo.GetDefaultConfigItem();
        }

        /// <summary>
        /// Unlike GetDefaultConfigItem, this returns null when nothing is loaded or no name matches;
        /// it never falls back to the first entry.
        /// </summary>
        public MarkingConfigVM GetCurrentConfig()
        {
            MarkingConfigVM result = null;
            try
            {
                // When the list is empty, null is returned without reloading, unlike
                // GetDefaultConfigItem.
                if (_configurations.Count() > 0)
                {
                    result = GetConfigBaseInfo()
                    .FirstOrDefault(x => x.ConfigurationName == _defaultConfigInfo.ConfigurationName);
                    if (result != null)
                    {
                        result.AddMissingConfigItems();
                    }
                }
            }
            catch
            {

            }
            return result;
        }
    }
}
