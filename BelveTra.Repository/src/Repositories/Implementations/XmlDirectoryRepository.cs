/*
 * Stores each item of T as its own XML file in one directory, keyed by file name without
 * extension. Every Save and Load asks the factory for a reader bound to that one file, so no
 * reader is kept between calls. Load creates and saves default settings when the file yields null,
 * and GetAll loads the whole directory in one call.
 */
using BelveTra.Repository.Common;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Data.Xml.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace BelveTra.Repository.Repositories.Implementations
{
    public class XmlDirectoryRepository<T> : IDirectoryRepository<T>
    {
        public string RepositoryFullPath { get; set; }
        IFactory<IXmlReader<T>, string> _xmlReaderFactory;
        IFactory<T> _defaultSettingsProvider;
        /// <summary>
        /// Used by Save, Load and Delete but not by GetAll.
        /// </summary>
        public string FileExtension = ".xml";

        public XmlDirectoryRepository(string repositoryFullPath, IFactory<IXmlReader<T>, string> xmlReaderFactory)
        {
            RepositoryFullPath = repositoryFullPath;
            _xmlReaderFactory = xmlReaderFactory;
        }


        public XmlDirectoryRepository(string repositoryFullPath, IFactory<IXmlReader<T>, string> xmlReaderFactory, IFactory<T> defaultSettingsProvider)
            : this(repositoryFullPath, xmlReaderFactory)
        {
            _defaultSettingsProvider = defaultSettingsProvider;
        }

        /// <summary>
        /// Saving data from repository by name
        /// </summary>
        /// <param name="fileName">name of item without extension</param>
        /// <param name="configuration">item for save</param>
        public string Save(string fileName, T configuration)
        {
            // For RepositoryFullPath Cfg and fileName Main this is Main.xml inside Cfg.
            var savedFile = Path.Combine(RepositoryFullPath, fileName + FileExtension);
            var xmlReader = _xmlReaderFactory.Construct(savedFile);

            if (xmlReader.SerializeItem(configuration))
            {
                return savedFile;
            }
            else
                return "";
        }

        /// <summary>
        /// Loading data from repository by name if item doesn't exists create default settings
        /// </summary>
        /// <param name="fileName">name of item without extension</param>
        public T Load(string fileName)
        {
            var xmlReader = _xmlReaderFactory.Construct(Path.Combine(RepositoryFullPath, fileName + FileExtension));
            T result = xmlReader.DeserializeItem();
            // Only a null result triggers defaults, so for a value type T this never runs. The
            // default is saved under the same name so the next Load finds a file; the Save result
            // is not checked.
            if (result == null && _defaultSettingsProvider != null)
            {
                result = _defaultSettingsProvider.Construct();
                Save(fileName, result);
            }
            return result;
        }

        /// <summary>
        /// Deleteing data from repository by name
        /// </summary>
        /// <param name="fileName">name of item without extension</param>
        public bool Delete(string fileName)
        {
            var deletedFile = Path.Combine(RepositoryFullPath, fileName + FileExtension);
            if (File.Exists(deletedFile))
            {
                File.Delete(deletedFile);
                // True only when the file existed and is gone afterwards; a missing file gives
                // false.
                return !File.Exists(deletedFile);
            }
            return false;
        }


        public List<T> GetAll()
        {
            // Loads through SerializedTypeProvider over RepositoryFullPath rather than through the
            // reader factory.
            SerializedTypeProvider provider = new SerializedTypeProvider(RepositoryFullPath);
            return provider.GetObjectsFromPath<T>(true);
        }
    }
}
