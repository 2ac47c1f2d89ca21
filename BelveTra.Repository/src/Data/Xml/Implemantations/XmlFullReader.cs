/*
 * Stores one object of type T as an entire XML file at a fixed path. Reading checks that the file
 * exists, deserializes the whole file and swallows any error into null. Writing creates the parent
 * folder first and reports serializer failures as false. The optional flag is passed to the
 * deserializer on every read, and the read method is virtual so subclasses can add fallback
 * sources.
 */
using BelveTra.Repository.Data.Xml.Interfaces;
using BelveTra.Utilities;
using SerializationUtils = BelveTra.Utilities.SerializationUtils;
using System;
using System.IO;

namespace BelveTra.Repository.Data.Xml.Implemantations
{
    /// <summary>
    /// Reads and writes the whole file as one serialized object.
    /// </summary>
    public class XmlFullReader<T> : IXmlReader<T> where T : class
    {
        public string XmlFilePath { get; private set; }

        /// <summary>
        /// Stays false unless the two-argument constructor sets it, and is passed as the last
        /// argument to DeserializeXml.
        /// </summary>
        private bool _checkForCanDeserialize;

        public XmlFullReader(string repositoryPath)
        {
            XmlFilePath = repositoryPath;
        }


        /// <summary>
        /// Chains to the one-argument constructor, so the path is set before the flag.
        /// </summary>
        public XmlFullReader(string repositoryPath, bool checkForCanDeserialize) : this(repositoryPath)
        {
            _checkForCanDeserialize = checkForCanDeserialize;
        }

        public virtual T DeserializeItem()
        {
            var result = default(T);
            try
            {
                // A missing file yields null rather than an exception.
                if (InputOutputUtilities.FileExists(XmlFilePath))
                {
                    result = SerializationUtils.Serializer.DeserializeXml(typeof(T), XmlFilePath, false, _checkForCanDeserialize) as T;
                }
            }
            catch { }
            return result;
        }

        public bool SerializeItem(T item)
        {
            // Runs outside the try, so a failure creating the folder throws instead of returning
            // false.
            CreateDirectoryIfNotExist(XmlFilePath);

            try
            {
                SerializationUtils.Serializer.SerializeXml(item, XmlFilePath);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private void CreateDirectoryIfNotExist(string fullPath)
        {
            string directory = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
