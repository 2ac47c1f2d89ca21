/*
 * Loads every object of a requested type T from the *.xml files directly inside one folder,
 * reading each through ApplicationData.DeserializeXmlFromPath and casting it to T. The folder is
 * fixed at construction, the filter is *.xml, and subfolders are not searched. GetObjectsFromPath
 * returns just the objects. GetObjectsAndFileInfoFromPath pairs each object with its file path and
 * also skips file names listed in ExcludeNames. The static GetObjectAndFileInfoFromFullPath scans
 * the folder of a given file to return one pair. Exceptions are caught inside each method, so
 * callers get an empty list or null rather than an exception.
 */
#region Usings
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BelveTra.Utilities.FileUtils;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
#endregion

namespace BelveTra.Repository.Common
{
    public class SerializedTypeProvider
    {
        #region Fields

        /// <summary>
        /// Bare file names such as "a.xml", compared by exact ordinal match against each found
        /// file's name. The field is null until ExcludeNames is set, and only
        /// GetObjectsAndFileInfoFromPath reads it.
        /// </summary>
        List<string> _excludeNames;
        private string _path;
        string _fileFilter = "*.xml";
        #endregion

        #region Constructors

        public SerializedTypeProvider(string path)
        {
            _path = path;
        }

        #endregion

        #region Properties
        public List<string> ExcludeNames
        {
            get { return _excludeNames; }
            set { _excludeNames = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// A missing folder or a null file list gives an empty list. A file that throws, or that
        /// deserializes to null, is left out while the remaining files are still read.
        /// useCanDeserializeToCheck is passed unchanged to the deserializer.
        /// </summary>
        public List<T> GetObjectsFromPath<T>(bool useCanDeserializeToCheck = false)
        {
            List<T> res = new List<T>();

            // The outer catch ends the scan but keeps whatever was already added to res.
            try
            {
                if (Directory.Exists(_path))
                {
                    string[] file_paths = FileListProvider.GetFilesFiltered(_path, _fileFilter, SearchOption.TopDirectoryOnly);
                    if (file_paths != null)
                    {
                        foreach (string fileName in file_paths)
                        {
                            try
                            {
                                T item = (T)ApplicationData.DeserializeXmlFromPath(typeof(T), fileName, useCanDeserializeToCheck);
                                if (item != null)
                                {
                                    res.Add(item);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }

            return res;
        }

        public List<DeserializedObjectFromFile<T>> GetObjectsAndFileInfoFromPath<T>(bool useCanDeserializeToCheck = false)
        {
            List<DeserializedObjectFromFile<T>> res = new List<DeserializedObjectFromFile<T>>();

            try
            {
                if (Directory.Exists(_path))
                {
                    string[] file_paths = FileListProvider.GetFilesFiltered(_path, _fileFilter, SearchOption.TopDirectoryOnly);
                    if (file_paths != null)
                    {
                        foreach (string fileName in file_paths)
                        {
                            try
                            {
                                // Checked before deserializing, so excluded files are never read.
                                // Path.GetFileName strips the folder, so "dir\a.xml" matches an
                                // entry "a.xml" but not "A.xml".
                                if (!CollectionUtils.IsNullOrEmptyIList(_excludeNames) && _excludeNames.Any(x => Path.GetFileName(fileName) == x))
                                {
                                    continue;
                                }

                                T item = (T)ApplicationData.DeserializeXmlFromPath(typeof(T), fileName, useCanDeserializeToCheck);
                                if (item != null)
                                {
                                    res.Add(new DeserializedObjectFromFile<T>(item, fileName));
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            return res;
        }

        /// <summary>
        /// Deserializes each *.xml file in fullPath's folder as T, in the order the file list gives
        /// them, calling the deserializer without the check flag. Each success is assigned to res,
        /// and the loop breaks once the file just read equals fullPath.
        /// </summary>
        public static DeserializedObjectFromFile<T> GetObjectAndFileInfoFromFullPath<T>(string fullPath)
        {

            DeserializedObjectFromFile<T> res = null;

            try
            {
                // Path.GetDirectoryName yields null for a root path or a null input, and
                // Directory.Exists(null) is false, so those inputs return null.
                string path = Path.GetDirectoryName(fullPath);

                if (Directory.Exists(path))
                {
                    string[] file_paths = FileListProvider.GetFilesFiltered(path, "*.xml", SearchOption.TopDirectoryOnly);
                    if (file_paths != null)
                    {
                        foreach (string fileName in file_paths)
                        {
                            try
                            {
                                T item = (T)ApplicationData.DeserializeXmlFromPath(typeof(T), fileName);
                                if (item != null)
                                {
                                    res = new DeserializedObjectFromFile<T>(item, fileName);
                                    // Plain string equality, so fullPath must be spelled exactly
                                    // as the file list reports that file.
                                    if (fileName == fullPath)
                                    {
                                        break;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            return res;
        }

        #endregion
    }
}
