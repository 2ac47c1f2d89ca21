/*
 * Stores configurations of type T as one XML file each, in a directory whose path the provider
 * supplies on every call, so the directory can change between calls. Save creates the directory
 * when it is missing and writes a file named after the configuration's Name. Get lists every .xml
 * file there and loads each one, and Delete removes a file by name. Loaded objects pass through
 * the overridable AfterDeserialize hook before they are returned.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Utilities.SerializationUtils;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories
{
    public class ConfigurationFileRepository<T> : IRepository<T>
        where T : class, IConfiguration
    {
        /// <summary>
        /// Resolved again in each method rather than cached, so one instance follows whatever path
        /// the provider currently returns.
        /// </summary>
        readonly IProvider<string> _repositoryPathProvider;

        /// <summary>
        /// Wraps a fixed path in a provider so that both constructors share the same code.
        /// </summary>
        public ConfigurationFileRepository(string repositoryPath) : 
            this(new QuickProvider<string>(repositoryPath))
        {
        }

        public ConfigurationFileRepository(IProvider<string> repositoryPathProvider)
        {
            _repositoryPathProvider = repositoryPathProvider;
        }

        public List<T> Get()
        {
            var fileNames = this.GetFileNames();

            // Full paths are cut down to bare names and rebuilt in DeserializeConfiguration, e.g.
            // dir\Beam.xml becomes Beam and then dir\Beam.xml again. An absent or missing
            // directory gives an empty list.
            return DeserializeConfigurations(fileNames.Select(n => Path.GetFileNameWithoutExtension(n)));
        }

        public Maybe<T> Get(string name)
        {
            return Maybe<T>.Some(DeserializeConfiguration(name).Value);
        }

        public void Delete(object name)
        {
            // The name is turned into text with ToString and given the .xml suffix. A file that
            // does not exist is left alone without error.
            var filePath = Path.Combine(_repositoryPathProvider.Provide(), name.ToString()) + ".xml";
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public void Save(T configuration)
        {
            // The directory has to exist before the write, otherwise the XML file could not be
            // created.
            this.GetDirectory();
            this.SerializeConfiguration(configuration);

        }

        private List<T> DeserializeConfigurations(IEnumerable<string> configNames)
        {
            var configurations = new List<T>();
            foreach (var name in configNames)
            {
                var maybeConfig = DeserializeConfiguration(name);
                // A name whose file has disappeared gives None and is skipped rather than added as
                // null.
                maybeConfig.Do(c => configurations.Add(c));
            }
            return configurations;
        }

        private Maybe<T> DeserializeConfiguration(string configName)
        {
            var path = _repositoryPathProvider.Provide();
            var filePath = Path.Combine(path, configName) + ".xml";

            if (!File.Exists(filePath))
            {
                return Maybe<T>.None();
            }

            var config = Serializer.DeserializeXml(typeof(T), filePath) as T;

            // Runs before the result is wrapped, so subclasses can adjust the object; the base
            // version does nothing.
            AfterDeserialize(config);

            return Maybe<T>.Some(config);
        }

        private void SerializeConfiguration(T configuration)
        {
            // The file name comes from Name, so two configurations with the same Name write to the
            // same file. Any exception here is caught and discarded, so Save returns normally even
            // when nothing was written.
            try
            {
                var path = _repositoryPathProvider.Provide();
                var filePath = Path.Combine(path, configuration.Name) + ".xml";
                Serializer.SerializeXml(configuration, filePath);
            }
            catch
            { }
        }

        private IEnumerable<string> GetFileNames()
        {
            var path = _repositoryPathProvider.Provide();
            //if no valid directory then do nothing.
            if (path == null || !System.IO.Directory.Exists(path))
            {
                return Enumerable.Empty<string>();
            }

            var directoryInfo = new DirectoryInfo(path);

            return directoryInfo.EnumerateFiles("*.xml").Select(f => f.FullName);
        }

        protected virtual void AfterDeserialize<T0>(T0 config)
        { }


        private void GetDirectory()
        {
            var path = _repositoryPathProvider.Provide();

            // Directory.Exists returns false for null, so the second test is what keeps
            // CreateDirectory from receiving a null path.
            if (!System.IO.Directory.Exists(path) && path != null)
            {
                System.IO.Directory.CreateDirectory(path);
            }
        }

    }
}
