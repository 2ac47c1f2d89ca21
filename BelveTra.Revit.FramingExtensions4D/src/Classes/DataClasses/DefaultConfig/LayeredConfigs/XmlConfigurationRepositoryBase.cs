/*
 * Loads every configuration of type T from one directory through SerializedTypeProvider, each
 * wrapped with its file info. It answers lookups by name and for the default configuration. The
 * constructor sets the path, can create the directory, reads the default-name info and then loads.
 * Subclasses hook in through LoadDefaultConfigIfNoConfiguraionsFound, called when the directory
 * yields nothing, and AfterReload, called after each load. An exception in the constructor is
 * swallowed, so Configurations can stay null.
 */
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs
{
    public class XmlConfigurationRepositoryBase<T> : IConfigurationFilesRepositorySimple<T> where T : IXmlConfigurationBase
    {
        private IEnumerable<DeserializedObjectFromFile<T>> _configurations;
        private DefaultConfigurationNameProvider _defaultConfigInfo;

        public string PathToDirectory { get; private set; }
        public DefaultConfigurationNameProvider DefaultConfigInfo { get => _defaultConfigInfo; set => _defaultConfigInfo = value; }
        public IEnumerable<DeserializedObjectFromFile<T>> Configurations { get => _configurations; set => _configurations = value; }

        public XmlConfigurationRepositoryBase(string path, bool createDirecotryIfNotExists = true)
        {
            try
            {
                PathToDirectory = path;

                if (createDirecotryIfNotExists)
                {
                    // Directory.CreateDirectory does nothing if the directory already exists, so
                    // it can run on every construction.
                    Directory.CreateDirectory(PathToDirectory);
                }

                this._defaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(this.PathToDirectory);
                ReLoad();
            }
            catch
            {

            }
        }

        public string GetFullPath(string fileName)
        {
            return Path.Combine(PathToDirectory, fileName);
        }

        /// <summary>
        /// Reads the directory; if it holds nothing, the subclass may write defaults and the
        /// directory is read once more. A second empty result is kept as is, and AfterReload runs
        /// in both cases.
        /// </summary>
        public void ReLoad()
        {
            SerializedTypeProvider serializedTypeProvider = new SerializedTypeProvider(this.PathToDirectory);
            _configurations = serializedTypeProvider.GetObjectsAndFileInfoFromPath<T>(false);

            if (!this._configurations.Any())
            {
                LoadDefaultConfigIfNoConfiguraionsFound();
                _configurations = serializedTypeProvider.GetObjectsAndFileInfoFromPath<T>(false);
            }

            AfterReload();
        }

        public virtual void AfterReload()
        {
        }

        public virtual void LoadDefaultConfigIfNoConfiguraionsFound()
        {
        }

        /// <summary>
        /// First throws when no name matches, which lands in the catch. The fallback returns the
        /// first configuration not named "-1", or null when there is none or Configurations is
        /// null. Example: default name "A" is absent and the items are "-1" and "B", so "B" is
        /// returned.
        /// </summary>
        public DeserializedObjectFromFile<T> GetDefaultConfig()
        {
            try
            {
                DeserializedObjectFromFile<T> res = Configurations.First(x => x.Item.ConfigurationName == this._defaultConfigInfo.ConfigurationName);
                if (res != null)
                {
                    return res;
                }
            }
            catch
            {
                // ignored
            }

            return (Configurations?.FirstOrDefault(x => x.Item.ConfigurationName != "-1"));
        }

        /// <summary>
        /// Copies the items into a new list and skips null wrappers. If Configurations is null, the
        /// exception is caught and an empty list is returned.
        /// </summary>
        public List<T> GetConfigBaseInfo(bool addToCount = false)
        {
            List<T> result = new List<T>();

            try
            {
                foreach (DeserializedObjectFromFile<T> config in Configurations)
                {
                    if (config != null)
                        result.Add(config.Item);
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// When no name matches, FirstOrDefault yields null and reading .Item throws. The catch
        /// then leaves default(T) as the result.
        /// </summary>
        public T GetConfiguration(string name)
        {
            T result = default(T);

            try
            {
                result = Configurations.FirstOrDefault(x => x.Item.ConfigurationName == name).Item;
            }
            catch
            {

            }

            return result;
        }
    }
}
