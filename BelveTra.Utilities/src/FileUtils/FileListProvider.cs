/*
 * Lists the files in a folder that match a search pattern and can leave out Revit backup copies.
 * The constructors fix the folder, the search depth and the pattern, whose default is "*.rfa".
 * GetObjectsFromPath calls the static GetFilesFiltered and then filters the names it returns. No
 * exception escapes: a missing or unreadable folder gives an empty list from GetObjectsFromPath
 * and null from GetFilesFiltered.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BelveTra.Utilities.FileUtils
{
    public class FileListProvider
    {
        readonly private string _path;
        readonly private SearchOption _searchOption;

        /// <summary>
        /// The chained constructor already assigns these fields with the default filter "*.rfa".
        /// </summary>
        public FileListProvider(string path, SearchOption searchOption) : this(path, searchOption, "*.rfa")
        {
            this._path = path;
            this._searchOption = searchOption;
        }

        /// <summary>
        /// This default applies only when no filter is given, because the three-argument
        /// constructor overwrites it.
        /// </summary>
        readonly private string _fileFilter = "*.rfa";

        public FileListProvider(string path, SearchOption searchOption, string fileFilter)
        {
            this._path = path;
            this._searchOption = searchOption;
            this._fileFilter = fileFilter;
        }

        /// <summary>
        /// Lists matching files but drops names whose last dot-part is four digits, which are
        /// treated as Revit backups such as "Door.0001".
        /// </summary>
        public List<string> GetObjectsFromPath(bool excludeRevitBackups = true)
        {
            List<string> familyFilePathList = new List<string>();

            try
            {
                if (Directory.Exists(_path))
                {
                    var files = GetFilesFiltered(_path, _fileFilter, _searchOption);
                    if (files != null)
                    {
                        foreach (string file in files)
                        {
                            string name = Path.GetFileNameWithoutExtension(file);

                            // The name has no extension here, so "Door.0001.rfa" splits into
                            // "Door" and "0001", and only the last part is checked.
                            string[] nameStrings = name.Split('.');

                            object convertedOut = null;

                            // A name without a dot is never treated as a backup.
                            if (nameStrings.Length > 1)
                            {
                                string number = nameStrings[nameStrings.Length - 1];
                                // Only a last part of exactly four characters is parsed, so
                                // "Door.12" and "Door.00001" are kept.
                                if (number.Length == 4)
                                {
                                    try
                                    {
                                        // Convert.ToInt32 also accepts a sign and surrounding
                                        // spaces, so "-123" counts as a backup.
                                        convertedOut = Convert.ToInt32(number);
                                    }
                                    catch (Exception)
                                    {
                                        // A four-character part that is not a number, such as
                                        // "ab12", leaves the file in the list.
                                        convertedOut = null;
                                    }
                                }
                            }


                            // When excludeRevitBackups is false, every file is added; otherwise
                            // only files whose suffix did not parse are added.
                            if (!excludeRevitBackups || convertedOut == null)
                            {
                                familyFilePathList.Add(file);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Files added before an exception are still returned.
            return familyFilePathList;
        }

        /// <summary>
        /// Returns null instead of throwing when the folder cannot be listed.
        /// </summary>
        public static string[] GetFilesFiltered(string path, string filter, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            string[] files = null;
            try
            {
                // Any failure, such as a missing folder, a bad pattern or denied access, leaves
                // files null.
                files = Directory.GetFiles(path, filter, searchOption);
            }
            catch
            {
            }

            return files;
        }
    }
}
