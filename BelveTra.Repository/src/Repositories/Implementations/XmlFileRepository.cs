/*
 * Loads and saves one XML file through an IXmlReader, with optional hooks around both directions.
 * Load uses the custom deserializer when one is set and the file exists, otherwise the reader,
 * then runs the load hook on a non-null result. When nothing loads, the default factory supplies
 * an item, which is saved unless Mode is Read. Mode decides whether Save writes at all.
 */
using System;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Data.Xml.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Utilities;

namespace BelveTra.Repository.Repositories.Implementations
{
    public class XmlFileRepository<T> : IRepository<T>
    {
        public string RepositoryFullPath { get; private set; }

        IXmlReader<T> _xmlReader;
        IFactory<T> _defaultSettingsProvider;

        Func<string, T> _deserializeFunc;
        private Func<T, T> _loadProcessingFunc;
        private Func<T, T> _saveProcessingFunc;

        public XmlFileRepository(string repositoryFullPath, IXmlReader<T> xmlReader)
        {
            RepositoryFullPath = repositoryFullPath;
            _xmlReader = xmlReader;
        }

        public XmlFileRepository(string repositoryFullPath, IXmlReader<T> xmlReader, IFactory<T> defaultSettingsProvider)
            : this(repositoryFullPath, xmlReader)
        {
            _defaultSettingsProvider = defaultSettingsProvider;
        }


        public XmlFileRepository(string repositoryFullPath, IXmlReader<T> xmlReader, IFactory<T> defaultSettingsProvider, Func<T, T> loadProcessingFunc, Func<T, T> saveProcessingFunc, Func<string, T> deserializeFunc = null)
            : this(repositoryFullPath, xmlReader, defaultSettingsProvider)
        {
            _loadProcessingFunc = loadProcessingFunc;
            _saveProcessingFunc = saveProcessingFunc;
            _deserializeFunc = deserializeFunc;
        }


        /// <summary>
        /// Saving data from repository
        /// </summary>
        /// <param name="item">item for save</param>
        public bool Save(T item)
        {
            // Full writes; Read reports success without writing; any other mode returns false.
            if (Mode == RepositoryMode.Full)
            {
                // A null item skips the save hook and goes straight to the reader.
                if (item != null && _saveProcessingFunc != null)
                {
                    item = _saveProcessingFunc(item);
                }

                return _xmlReader.SerializeItem(item);
            }
            else if (Mode == RepositoryMode.Read)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loading data from repository
        /// if item doesn't exists create default settings
        /// </summary>
        public T Load()
        {
            // The custom deserializer is used only when the file exists, so a missing file falls
            // back to the reader.
            T result = ((_deserializeFunc != null) && (InputOutputUtilities.FileExists(RepositoryFullPath))) ? _deserializeFunc(RepositoryFullPath) : _xmlReader.DeserializeItem();

            if (result != null)
            {
                if (_loadProcessingFunc != null)
                {
                    result = _loadProcessingFunc(result);
                }
            }

            // Defaults skip the load hook but pass through the save hook when Save runs.
            if (result == null && _defaultSettingsProvider != null)
            {
                result = _defaultSettingsProvider.Construct();

                // In Read mode the defaults are returned but never written.
                if (Mode != RepositoryMode.Read)
                {
                    Save(result);
                }
            }

            return result;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(RepositoryFullPath))
            {
                System.IO.File.Delete(RepositoryFullPath);
                // True only if the file existed and no longer does; a missing file gives false.
                // Mode is not consulted.
                return !System.IO.File.Exists(RepositoryFullPath);
            }

            return false;
        }

        /// <summary>
        /// Starts as Full, so Save writes unless a caller changes the mode.
        /// </summary>
        public RepositoryMode Mode
        {
            get;
            set;
        } = RepositoryMode.Full;
    }
}
