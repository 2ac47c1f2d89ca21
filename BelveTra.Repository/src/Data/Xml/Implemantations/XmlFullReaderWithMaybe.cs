/*
 * Reads and writes whole XML files as objects of T. DeserializeItems runs DeserializeItem over
 * each path and collects what it yields into one list. DeserializeItem answers None for a path
 * with no file, and SerializeItem ensures a directory exists before writing. Both swallow any
 * exception the serializer throws.
 */
using System.IO;
using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Data.Xml.Interfaces;
using BelveTra.Utilities;
using SerializationUtils = BelveTra.Utilities.SerializationUtils;
using System;

namespace BelveTra.Repository.Data.Xml.Implemantations
{
    public class XmlFullReaderWithMaybe<T> : IXmlReaderWithMaybe<T> where T : class
    {
        public string RepositoryPath { get; private set; }

        public XmlFullReaderWithMaybe(string repositoryPath)
        {
            RepositoryPath = repositoryPath;
        }

        public List<T> DeserializeItems(IEnumerable<string> fullPaths)
        {
            var configurations = new List<T>();

            foreach (var fullPath in fullPaths)
            {
                var configuration = DeserializeItem(fullPath);
                configuration.Do(c => configurations.Add(c));
            }

            return configurations;
        }

        public Maybe<T> DeserializeItem(String fullPath)
        {
            // A missing file is reported as None without calling the serializer at all.
            if (!File.Exists(fullPath))
            {
                return Maybe<T>.None();
            }

            var item = default(T);

            try
            {
                item = SerializationUtils.Serializer.DeserializeXml(typeof(T), fullPath, false, false) as T;
            }
            catch { }
            return Maybe<T>.Some(item);
        }

        public void SerializeItem(T item, String fullPath)
        {
            // CreateDirectoryIfNotExist takes the directory part of its argument, so this creates
            // the parent folder of RepositoryPath, not that of fullPath.
            CreateDirectoryIfNotExist(RepositoryPath);
            try
            {
                SerializationUtils.Serializer.SerializeXml(item, fullPath);
            }
            catch { }
        }

        private void CreateDirectoryIfNotExist(string fullPath)
        {
            // GetDirectoryName drops the last path segment, so a path Cfg/Items gives Cfg.
            string directory = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
