/*
 * Abstract base for repositories that cache XML configurations read from a directory the subclass
 * names through GetPath. Init creates that directory, obtains its DefaultConfigurationNameProvider
 * and calls ReLoad, which reads through SerializedTypeProvider with _excludeFile excluded and
 * passes the result through OnAllConfigurationsWasReadFromRepository. Lookups prefer the
 * configuration whose name matches the default and fall back to the first usable one. Virtual
 * hooks let subclasses filter what is read and what is returned.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Repository.Repositories.Implementations
{
    public abstract class GenericRepository<T> : IConfigurationFilesRepositorySimple<T> where T : IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
    {
        private string _path;

        protected IEnumerable<DeserializedObjectFromFile<T>> _configurations;

        private DefaultConfigurationNameProvider _defaultConfigInfo;

        public abstract string GetPath();

        public DefaultConfigurationNameProvider DefaultConfigInfo
        {
            get => _defaultConfigInfo;
            set => _defaultConfigInfo = value;
        }

        public IEnumerable<DeserializedObjectFromFile<T>> Configurations { get => _configurations; }

        private readonly string _excludeFile = "_Default_Configuration.xml";

        /// <summary>
        /// With init true, GetPath runs from this base constructor, before the subclass constructor
        /// body, so an override cannot rely on fields that body sets. With init false,
        /// Configurations stays null until Init or SetConfigurations runs.
        /// </summary>
        public GenericRepository(bool init = true)
        {
            if (init)
            {
                Init();
            }
        }

        /// <summary>
        /// This overload neither creates the directory nor obtains the default name provider, so
        /// _defaultConfigInfo stays null.
        /// </summary>
        public GenericRepository(string path)
        {
            try
            {
                _path = path;
                ReLoad();
            }
            catch
            {

            }
        }

        public void Init()
        {
            try
            {
                _path = GetPath();
                Directory.CreateDirectory(_path);

                _defaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(_path);

                ReLoad();
            }
            catch
            {

            }
        }

        public virtual void ReLoad()
        {
            var provider = new SerializedTypeProvider(_path);
            provider.ExcludeNames = new List<string>() { _excludeFile };
            _configurations = provider.GetObjectsAndFileInfoFromPath<T>(false);
            // Subclasses can filter or replace the freshly read sequence here before it becomes
            // the cache.
            _configurations = OnAllConfigurationsWasReadFromRepository(Configurations);
        }


        /// <summary>
        /// Returns false unless a subclass overrides it.
        /// </summary>
        public virtual bool SaveConfigurationWithInstanceLogic(T config, bool plsOnlyInstances = false) => false;
        protected virtual IEnumerable<DeserializedObjectFromFile<T>> OnAllConfigurationsWasReadFromRepository(IEnumerable<DeserializedObjectFromFile<T>> configs)
        {
            return configs;
        }


        public DeserializedObjectFromFile<T> GetDefaultConfig()
        {
            try
            {
                var ret = Configurations.FirstOrDefault(x => x.Item.ConfigurationName == _defaultConfigInfo.ConfigurationName);

                if (ret != null && ret.Item != null)
                {
                    return ret;
                }
            }
            catch
            {
            }

            // Configurations is null when Init has not run, in which case this returns null
            // instead of throwing.
            return Configurations?.FirstOrDefault(x => x != null && x.Item != null && x.Item.ConfigurationName != "-1");
        }

        public T GetDefaultConfigItem()
        {
            try
            {
                // Any throws on a null cache; the catch then returns a new T.
                if (!_configurations.Any())
                {
                    ReLoad();
                }

                // With _defaultConfigInfo null the name compared is null, so only a configuration
                // whose name is null matches.
                var configObj = GetConfigBaseInfo().FirstOrDefault(x => x.ConfigurationName == _defaultConfigInfo?.ConfigurationName);

                if (configObj != null)
                {
                    return configObj;
                }

                configObj = GetConfigBaseInfo().FirstOrDefault();

                if (configObj != null)
                {
                    return configObj;
                }
            }
            catch
            {

            }

            // The result is never null: every failure path ends in a fresh T.
            return new T();
        }

        public virtual T GetNewDefaultConfig()
        {
            return new T();
        }

        public virtual bool InsertToConfigurationsPartOrSheathing(T newConfig) => false;

        public List<T> GetConfigBaseInfo(bool addToCount = false)
        {
            var configInfo = new List<T>();
            try
            {
                foreach (var item in Configurations)
                {
                    if (item != null && item.Item != null)
                    {
                        configInfo.Add(item.Item);
                    }
                }
            }
            catch
            {

            }

            return OnConfigReturn(configInfo);
        }

        /// <summary>
        /// For override
        /// </summary>
        /// <param name="configs"></param>
        /// <returns></returns>
        public virtual List<T> OnConfigReturn(List<T> configs)
        {
            return configs;
        }

        public T GetConfiguration(string name)
        {
            T config = default(T);

            try
            {
                // With no matching name FirstOrDefault yields null and reading Item throws; the
                // catch leaves default(T).
                config = Configurations.FirstOrDefault(x => x.Item.ConfigurationName == name).Item;
            }
            catch { }

            return config;
        }

        public T GetConfigurationFromDisk(string name)
        {
            T config = default(T);

            try
            {
                // Reads name.xml straight from GetPath(), bypassing the cache and the path given
                // to the string constructor; any read or cast failure gives default(T).
                config = (T)AppDomainUtils.ApplicationData.DeserializeXmlFromPath(typeof(T), Path.Combine(GetPath(), name + ".xml"), false);
            }
            catch
            {

            }

            return config;
        }

        /// <summary>
        /// Replaces the cache directly, without passing through
        /// OnAllConfigurationsWasReadFromRepository.
        /// </summary>
        public IEnumerable<DeserializedObjectFromFile<T>> SetConfigurations { set => _configurations = value; }
    }
}
