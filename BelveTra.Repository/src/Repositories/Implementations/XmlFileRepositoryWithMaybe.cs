/*
 * Ties a single XML file path to an IXmlReaderWithMaybe, so every repository operation acts on
 * that one file. Reads return the reader's Maybe, the list form converts it with ToList, saves
 * hand the path to the reader, and deletes remove the file directly.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Data.Xml.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTra.Repository.Repositories.Implementations
{
    public class XmlFileRepositoryWithMaybe<T> : IRepositoryWithMaybe<T>
    {
        public string RepositoryFullPath { get; private set; }

        IXmlReaderWithMaybe<T> _xmlReader;

        public XmlFileRepositoryWithMaybe(string repositoryFullPath, IXmlReaderWithMaybe<T> xmlReader)
        {
            RepositoryFullPath = repositoryFullPath;
            _xmlReader = xmlReader;
        }

        public List<T> Get()
        {
            // Get is called with the bare file name, but that id is never used; the stored path is
            // always read.
            return Get(Path.GetFileNameWithoutExtension(RepositoryFullPath)).ToList();
        }

        public Maybe<T> Get(string id)
        {
            return _xmlReader.DeserializeItem(RepositoryFullPath);
        }

        /// <summary>
        /// The configuration argument is not consulted, so the whole file is removed, and a missing
        /// file does nothing.
        /// </summary>
        public void Delete(T configuration)
        {
            if (File.Exists(RepositoryFullPath))
            {
                File.Delete(RepositoryFullPath);
            }
        }

        public void Save(T configuration)
        {
            _xmlReader.SerializeItem(configuration, RepositoryFullPath);
        }
    }
}
