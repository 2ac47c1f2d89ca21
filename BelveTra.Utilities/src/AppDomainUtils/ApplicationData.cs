/*
 * Resolves file and folder paths under the user's roaming application-data folder, plus one
 * local-application-data variant. The product and sub-product folder names are read through
 * ConfigAppDomain.GetValue with resource defaults, so values stored earlier in the app domain (for
 * example by ConfigAppDomain.InitAppDomain) redirect later lookups. Several file-path methods
 * create missing folders, then react to an existing file according to a FileExistsAction. XML
 * serialize and deserialize helpers resolve a path this way and hand it to Serializer. Write
 * permission is probed with a temporary file, and the host's library-path dictionary is edited
 * under prefixed display names.
 */
using System;
using System.IO;
using Autodesk.Revit.UI;
using System.Xml.Serialization;
using System.Collections.Generic;
using BelveTra.Utilities.SerializationUtils;
using BelveTra.Utilities.Properties;

namespace BelveTra.Utilities.AppDomainUtils
{
    /// <summary>
    /// This class contains the utilities for the common interaction of different Pelrelia applications with AppData folder
    /// </summary>
    public class ApplicationData
    {
        /// <summary>
        /// Path of the %AppData%\PelreLia\A4R\ folder. If this folder does not exists it will created
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="DeleteIfExist"></param>
        /// <returns></returns>
        public static string GetFileName(string FileName)
        {
            // Uses None, so an existing file is left in place and its path is returned; missing
            // folders are still created by the called overload.
            return GetFileName(FileName, FileExistsAction.None);
        }

        /// <summary>
        /// true maps to Delete and false to None; the other FileExistsAction values can only be
        /// reached through the enum overload.
        /// </summary>
        public static string GetFileName(string FileName, bool DeleteIfExist)
        {
            return GetFileName(FileName, DeleteIfExist ? FileExistsAction.Delete : FileExistsAction.None);
        }

        /// <summary>
        /// Path of the %AppData%\PelreLia\A4R\Tools folder. If this folder does not exists it will created
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="DeleteIfExist"></param>
        /// <returns></returns>
        public static string GetFileNameInToolsFolder(string FileName, bool DeleteIfExist)
        {
            // Same bool-to-action mapping as above, but the target is the product folder alone,
            // with no sub-product folder, and FileName is not passed through
            // StringUtils.PrepareFileName on that path.
            return GetFileNameInToolsFolder(FileName, DeleteIfExist ? FileExistsAction.Delete : FileExistsAction.None);
        }

        /// <summary>
        /// Builds AppData\product\sub-product without creating it. Unlike the enum GetFileName
        /// overload, it does not switch to the static sub-product key for the CLT or documentation
        /// cases, so the two can name different folders.
        /// </summary>
        public static string GetApplicationDataAndToolFolder()
        {
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The resource values are only fallbacks: GetValue returns them when the app domain
            // holds nothing under the key.
            var defaultProductFolder = Properties.Resources.ApplicationData_ProductD47;
            var defaultSubProductFolder = Properties.Resources.ApplicationData_SubProductD47;
            string ProductFolder = ConfigAppDomain.GetValue("ApplicationData_ProductD47", defaultProductFolder);
            string SubProductFOlder = ConfigAppDomain.GetValue("ApplicationData_SubProductD47", defaultSubProductFolder);
            // When the _HACK key is unset, GetValue hands back the value passed in, so the
            // sub-product from the line above is kept; when the key is set, its value replaces it.
            SubProductFOlder = ConfigAppDomain.GetValue("ApplicationData_SubProductD47_HACK", SubProductFOlder);

            string FolderToCreateD47 = Path.Combine(ProductFolder, SubProductFOlder);
            return Path.Combine(AppData, FolderToCreateD47);
        }


        /// <summary>
        /// Appends folderName to the folder from GetApplicationDataAndToolFolder(). With
        /// createIfNotExist left at true a missing folder is created; with false the path is
        /// returned even if nothing exists there.
        /// </summary>
        public static string GetFolderInApplicationDataAndToolFolder(string folderName, bool createIfNotExist = true)
        {
            string AppData = GetApplicationDataAndToolFolder();
            AppData = Path.Combine(AppData, folderName);
            if (createIfNotExist && !InputOutputUtilities.DirectoryExists(AppData))
            {
                InputOutputUtilities.CreateDirectory(AppData);
            }
            return AppData;
        }



        /// <summary>
        /// Here toolName replaces the sub-product folder outright, with no app-domain override, and
        /// creation is off by default, unlike the overload above.
        /// </summary>
        public static string GetApplicationDataAndToolFolder(string toolName, bool createIfNotExists = false)
        {
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var defaultProductFolder = Properties.Resources.ApplicationData_ProductD47;
            string ProductFolder = ConfigAppDomain.GetValue("ApplicationData_ProductD47", defaultProductFolder);

            string SubProductFOlder = toolName;
            string FolderToCreateD47 = Path.Combine(ProductFolder, SubProductFOlder);
            string finalPath = Path.Combine(AppData, FolderToCreateD47);
            if (createIfNotExists && !InputOutputUtilities.DirectoryExists(finalPath))
            {
                InputOutputUtilities.CreateDirectory(finalPath);
            }
            return finalPath;
        }

        /// <summary>
        /// Reads no app-domain values and creates nothing; both segments come straight from the
        /// caller, e.g. "X" and "Y1" give AppData\X\Y1.
        /// </summary>
        public static string GetApplicationDataAndToolFolder(string t4rName, string toolWithVersionName)
        {
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(AppData, t4rName, toolWithVersionName);
        }


        /// <summary>
        /// Returns AppData joined with the product folder only; Path.Combine with a single argument
        /// returns it unchanged, so FolderToCreateD47 equals ProductFolder.
        /// </summary>
        public static string GetApplicationData()
        {
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var defaultProductFolder = Properties.Resources.ApplicationData_ProductD47;
            string ProductFolder = ConfigAppDomain.GetValue("ApplicationData_ProductD47", defaultProductFolder);
            string FolderToCreateD47 = Path.Combine(ProductFolder);
            return Path.Combine(AppData, FolderToCreateD47);
        }




        /// <summary>
        /// Central resolver used by many helpers below: it prepares the name, builds the folder
        /// from app-domain values, creates missing folders, then applies fileExistsAction to an
        /// existing file. The returned path can differ from the requested name when an indexed name
        /// is chosen.
        /// </summary>
        public static string GetFileName(string FileName, FileExistsAction fileExistsAction)
        {
            FileName = StringUtils.PrepareFileName(FileName);



            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string defaultProductFolder = Properties.Resources.ApplicationData_ProductD47;

            string defaultSubProductFolder = Properties.Resources.ApplicationData_SubProductD47;

            string ProductFolder = ConfigAppDomain.GetValue("ApplicationData_ProductD47", defaultProductFolder);
            string SubProductFOlder = ConfigAppDomain.GetValue("ApplicationData_SubProductD47", defaultSubProductFolder);

            // For the CLT and documentation cases the sub-product comes from the StaticFolder key
            // instead, falling back to the resource default rather than to the value read just
            // above.
            if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
            {
                SubProductFOlder = ConfigAppDomain.GetValue("ApplicationData_SubProductD47StaticFolder", defaultSubProductFolder);
            }

            //specialHack for D47 to force using T4R folder whiloe it ised to be D47 folders
            SubProductFOlder = ConfigAppDomain.GetValue("ApplicationData_SubProductD47_HACK", SubProductFOlder);


            string FolderToCreateD47 = Path.Combine(ProductFolder, SubProductFOlder);
            // FileName may carry subfolders. With product P, sub-product S and name Cfg\a.xml,
            // filePathD47 is P\S\Cfg\a.xml, so fileD47 becomes a.xml and FolderToCreateD47 becomes
            // P\S\Cfg, which moves the subfolder into the folder part created below.
            string filePathD47 = Path.Combine(FolderToCreateD47, FileName);
            var fileD47 = Path.GetFileName(filePathD47);
            FolderToCreateD47 = Path.GetDirectoryName(filePathD47);
            string finalPath = Path.Combine(AppData, FolderToCreateD47);

            // Walks the relative folder one segment at a time from AppData, creating each missing
            // level; segments are split on backslashes only.
            if (!Directory.Exists(finalPath))
            {
                string[] folders = FolderToCreateD47.Split('\\');
                string initFolder = AppData;
                foreach (var item in folders)
                {
                    initFolder = Path.Combine(initFolder, item);
                    if (!Directory.Exists(initFolder))
                    {
                        Directory.CreateDirectory(initFolder);
                    }
                }
            }

            // finalPath already includes any subfolder taken from FileName, so only the bare file
            // name is appended here.
            string path = finalPath + "\\" + fileD47;
            // Checked before the other actions and after folder creation, so a missing file throws
            // FileNotFoundException carrying the path, while the folders it would live in have
            // already been made.
            if (fileExistsAction == FileExistsAction.ThrowIfNotExists && !File.Exists(path))
                throw new FileNotFoundException(path);
            // Only an existing file is acted on; None and its aliases match no case, so the path
            // is returned as built.
            if (File.Exists(path))
            {
                switch (fileExistsAction)
                {
                    case FileExistsAction.Delete:
                        InputOutputUtilities.DeleteFile(path);
                        break;
                    // If the delete throws for any reason, the path moves to the first free
                    // indexed name in the same folder, built from the base name and extension of
                    // FileName: with a.xml and a1.xml present this yields a2.xml.
                    case FileExistsAction.DeleteOrAddIndex:
                        //try to delete or write another file
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception)
                        {
                            int index = 1;
                            do
                            {
                                string indexedName = Path.GetFileNameWithoutExtension(FileName) + index + Path.GetExtension(FileName);
                                path = Path.Combine(finalPath, indexedName);
                                index++;
                            } while (File.Exists(path));
                        }
                        break;
                    // Leaves the existing file alone and returns the first free indexed name. The
                    // number follows the base name directly, so report.txt with report1.txt taken
                    // gives report2.txt.
                    case FileExistsAction.AddIndex:
                        int addedIndex = 1;
                        do
                        {
                            string indexedName = Path.GetFileNameWithoutExtension(FileName) + addedIndex + Path.GetExtension(FileName);
                            path = Path.Combine(finalPath, indexedName);
                            addedIndex++;
                        } while (File.Exists(path));
                        break;
                    // Truncates the existing file to zero length and returns the unchanged path.
                    case FileExistsAction.CleanContent:
                        File.WriteAllText(path, string.Empty);
                        break;
                    // Moves the existing file to the first free indexed name, e.g. log.txt to
                    // log1.txt, so the original path returned below is free for a new file.
                    case FileExistsAction.RenameWithSuffix:
                        int renameIndex = 1;
                        string renamed;
                        do
                        {
                            renamed = Path.Combine(finalPath, Path.GetFileNameWithoutExtension(FileName) + renameIndex + Path.GetExtension(FileName));
                            renameIndex++;
                        } while (File.Exists(renamed));
                        File.Move(path, renamed);
                        break;
                }
            }


            return path;
        }


        /// <summary>
        /// Uses local rather than roaming app data, with the folder taken from the caller and no
        /// app-domain lookup. Of the FileExistsAction values only Delete acts here; all others
        /// return the path as built.
        /// </summary>
        public static string GetFileNameInUserLocal(string Folder, string FileName, FileExistsAction fileExistsAction)
        {
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string finalPath = Path.Combine(AppData, Folder);

            if (!Directory.Exists(finalPath))
            {
                string[] folders = Folder.Split('\\');
                string initFolder = AppData;
                // Builds each level by string concatenation from AppData and creates the ones that
                // are missing.
                for (int i = 0; i <= folders.Length - 1; i++)
                {
                    initFolder = initFolder + "\\" + folders[i];
                    if (!Directory.Exists(initFolder))
                    {
                        Directory.CreateDirectory(initFolder);
                    }
                }
            }

            string path = Path.Combine(finalPath, FileName);


            if (File.Exists(path))
            {
                if (fileExistsAction == FileExistsAction.Delete)
                {
                    InputOutputUtilities.DeleteFile(path);
                }
            }

            return path;
        }

        /// <summary>
        /// Folder is used as given, either absolute or relative to the working directory, and
        /// FileName is appended to it with a backslash.
        /// </summary>
        public static string GetFileNameInFolder(string FileName, string Folder, FileExistsAction fileExistsAction)
        {
            string finalPath = Folder;

            // This branch runs only when Folder itself is missing; if Folder exists, nothing is
            // created, including folders named inside FileName.
            if (!Directory.Exists(finalPath))
            {
                // Creates Folder and then the missing folder chain from the segments of FileName,
                // leaving out the file's own name.
                Directory.CreateDirectory(Folder);
                string[] folders = FileName.Split('\\');
                string initFolder = Folder;
                for (int i = 0; i < folders.Length - 1; i++)
                {
                    initFolder = initFolder + "\\" + folders[i];
                    if (!Directory.Exists(initFolder))
                    {
                        Directory.CreateDirectory(initFolder);
                    }
                }
            }

            string path = finalPath + "\\" + FileName;

            if (File.Exists(path))
            {
                // Delete, DeleteOrAddIndex and AddIndex act here; CleanContent, RenameWithSuffix
                // and ThrowIfNotExists match no case and leave the path unchanged.
                switch (fileExistsAction)
                {
                    case FileExistsAction.Delete:
                        InputOutputUtilities.DeleteFile(path);
                        break;
                    case FileExistsAction.DeleteOrAddIndex:
                        //try to delete or write another file
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception)
                        {
                            int index = 1;
                            do
                            {
                                // The indexed name uses only the file part of FileName and is
                                // joined to Folder, so for sub\a.xml the fallback is
                                // Folder\a1.xml, outside the subfolder.
                                string indexedName = Path.GetFileNameWithoutExtension(FileName) + index + Path.GetExtension(FileName);
                                path = Path.Combine(finalPath, indexedName);
                                index++;
                            } while (File.Exists(path));
                        }
                        break;
                    case FileExistsAction.AddIndex:
                        int addedIndex = 1;
                        do
                        {
                            string indexedName = Path.GetFileNameWithoutExtension(FileName) + addedIndex + Path.GetExtension(FileName);
                            path = Path.Combine(finalPath, indexedName);
                            addedIndex++;
                        } while (File.Exists(path));
                        break;
                }
            }

            return path;
        }


        /// <summary>
        /// Returns only the product folder name, from the app domain or the resource default,
        /// without any AppData prefix.
        /// </summary>
        public static string GetToolNameFolderName()
        {
            var defaultProductFolder = Properties.Resources.ApplicationData_ProductD47;
            return ConfigAppDomain.GetValue("ApplicationData_ProductD47", defaultProductFolder);
        }

        /// <summary>
        /// Creates each missing level of FolderName under Folder and returns Folder joined with
        /// FolderName; e.g. Folder C:\Data with FolderName a\b creates C:\Data\a and then
        /// C:\Data\a\b.
        /// </summary>
        public static string GetFolderNameInFolder(string FolderName, string Folder, FileExistsAction fileExistsAction = FileExistsAction.None)
        {
            string finalPath = Path.Combine(Folder, FolderName);

            if (!Directory.Exists(finalPath))
            {
                string[] folders = FolderName.Split('\\');
                string initFolder = Folder;
                for (int i = 0; i <= folders.Length - 1; i++)
                {
                    initFolder = initFolder + "\\" + folders[i];
                    if (!Directory.Exists(initFolder))
                    {
                        Directory.CreateDirectory(initFolder);
                    }
                }
            }

            return finalPath;
        }

        /// <summary>
        /// Targets AppData\product only, the same folder GetApplicationData() returns. FileName is
        /// appended as given with a backslash, and only Delete, DeleteOrAddIndex and AddIndex act
        /// on an existing file.
        /// </summary>
        public static string GetFileNameInToolsFolder(string FileName, FileExistsAction fileExistsAction)
        {
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var defaultProductFolder = Properties.Resources.ApplicationData_ProductD47;
            string ProductFolder = ConfigAppDomain.GetValue("ApplicationData_ProductD47", defaultProductFolder);
            string FolderToCreateD47 = ProductFolder;
            string finalPath = Path.Combine(AppData, FolderToCreateD47);

            if (!Directory.Exists(finalPath))
            {
                string[] folders = FolderToCreateD47.Split('\\');
                string initFolder = AppData;
                for (int i = 0; i <= folders.Length - 1; i++)
                {
                    initFolder = initFolder + "\\" + folders[i];
                    if (!Directory.Exists(initFolder))
                    {
                        Directory.CreateDirectory(initFolder);
                    }
                }
            }

            string path = finalPath + "\\" + FileName;

            if (File.Exists(path))
            {
                switch (fileExistsAction)
                {
                    case FileExistsAction.Delete:
                        InputOutputUtilities.DeleteFile(path);
                        break;
                    case FileExistsAction.DeleteOrAddIndex:
                        //try to delete or write another file
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception)
                        {
                            int index = 1;
                            do
                            {
                                string indexedName = Path.GetFileNameWithoutExtension(FileName) + index + Path.GetExtension(FileName);
                                path = Path.Combine(finalPath, indexedName);
                                index++;
                            } while (File.Exists(path));
                        }
                        break;
                    case FileExistsAction.AddIndex:
                        int addedIndex = 1;
                        do
                        {
                            string indexedName = Path.GetFileNameWithoutExtension(FileName) + addedIndex + Path.GetExtension(FileName);
                            path = Path.Combine(finalPath, indexedName);
                            addedIndex++;
                        } while (File.Exists(path));
                        break;
                }
            }


            return path;
        }


        /// <summary>
        /// Create a xml serialized file based on the %Application Data%\PelreLia4Revit folder.
        /// If the required folders don´t exists then they will created.
        /// </summary>
        /// <param name="oSerializationObject">Object to Serialize</param>
        /// <param name="sFileName">Name of the target file</param>
        public static void SerializeXml(object oSerializationObject, string sFileName)
        {
            // Resolving with Delete removes a previous file of that name and creates missing
            // folders before Serializer writes the object.
            string FullPath = GetFileName(sFileName, true);
            Serializer.SerializeXml(oSerializationObject, FullPath);
        }


        /// <summary>
        /// Ignores app-domain values: the folder is built only from the two arguments under AppData
        /// and created if missing, and an existing target is deleted through GetFullPath before
        /// writing.
        /// </summary>
        public static void SerializeXml(object oSerializationObject, string sFileName, string productFolder, string subProductFolder)
        {

            string mainFolder = Path.Combine(productFolder, subProductFolder);


            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string FolderToCreateD47 = Path.Combine(mainFolder);
            string finalPath = Path.Combine(AppData, FolderToCreateD47);

            if (!Directory.Exists(finalPath))
            {
                string[] folders = FolderToCreateD47.Split('\\');
                string initFolder = AppData;
                for (int i = 0; i <= folders.Length - 1; i++)
                {
                    initFolder = initFolder + "\\" + folders[i];
                    if (!Directory.Exists(initFolder))
                    {
                        Directory.CreateDirectory(initFolder);
                    }
                }
            }



            string FullPath = GetFullPath(finalPath, sFileName, ApplicationData.FileExistsAction.Delete);
            Serializer.SerializeXml(oSerializationObject, FullPath);
        }


        /// <summary>
        /// Delete a file inside the %Application Data% folder
        /// </summary>
        /// <param name="sFileName">Name of the file</param>
        public static void DeleteFile(string sFileName)
        {
            // Resolution with true already deletes an existing file; missing folders are created
            // as a side effect even though nothing is written.
            string FullPath = GetFileName(sFileName, true);
            InputOutputUtilities.DeleteFile(FullPath);
        }

        /// <summary>
        /// Create a object from a xml serialized file inside the %Application Data% folder
        /// </summary>
        /// <param name="oSerializationClass">Type of the target object</param>
        /// <param name="sFileName">Name of the target file</param>
        /// <returns>Returns the object deserialized</returns>
        public static object DeserializeXml(Type oSerializationClass, string sFileName)
        {
            // Resolving with false keeps the file but still creates missing folders; a missing
            // file returns null rather than throwing.
            string FullPath = GetFileName(sFileName, false);
            if (File.Exists(FullPath))
            {

                return Serializer.DeserializeXml(oSerializationClass, FullPath, false, false);
            }
            return null;
        }

        /// <summary>
        /// Unlike the matching SerializeXml overload, this creates no folders. GetFullPath with
        /// None only joins folder and name, and a missing file returns null.
        /// </summary>
        public static object DeserializeXml(Type oSerializationClass, string sFileName, string productFolder, string subProductFolder)
        {

            string sd47Folder = Path.Combine(productFolder, subProductFolder);


            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string FolderToCreateD47 = Path.Combine(sd47Folder);
            string finalPath = Path.Combine(AppData, FolderToCreateD47);
            string FullPath = GetFullPath(finalPath, sFileName, ApplicationData.FileExistsAction.None);

            if (File.Exists(FullPath))
            {

                return Serializer.DeserializeXml(oSerializationClass, FullPath, false, false);
            }

            return null;
        }


        /// <summary>
        /// Builds the same path that the folder-based SerializeXml overload writes to, without
        /// creating folders or touching the file.
        /// </summary>
        public static string GetFilePath(string sFileName, string productFolder, string subProductFolder)
        {

            string mainFolder = Path.Combine(productFolder, subProductFolder);


            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string FolderToCreateD47 = Path.Combine(mainFolder);
            string finalPath = Path.Combine(AppData, FolderToCreateD47);
            return GetFullPath(finalPath, sFileName, ApplicationData.FileExistsAction.None);
        }


        /// <summary>
        /// Create a file complete path inside the %Application Data% folder
        /// </summary>
        /// <param name="folder">The Folder where the file is saved</param>
        /// <param name="FileName">The name of the file</param>
        /// <param name="fileExistsAction">What the Serilarizer do inthe case the file allready exist</param>
        /// <returns>Returns the file path wich sould be saved</returns>
        public static string GetFullPath(string folder, string FileName, FileExistsAction fileExistsAction)
        {
            // Joins folder and FileName with a literal backslash. Only Delete, DeleteOrAddIndex
            // and AddIndex act on an existing file; the other values, including CleanContent,
            // RenameWithSuffix and ThrowIfNotExists, return the path unchanged.
            string path = folder + "\\" + FileName;

            if (File.Exists(path))
            {
                switch (fileExistsAction)
                {
                    case FileExistsAction.Delete:
                        InputOutputUtilities.DeleteFile(path);
                        break;
                    case FileExistsAction.DeleteOrAddIndex:
                        //try to delete or write another file
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception)
                        {
                            // Fallback after a failed delete: indexed names start at 1, and the
                            // first one not on disk is returned, e.g. data.xml becomes data1.xml.
                            int index = 1;
                            do
                            {
                                string indexedName = Path.GetFileNameWithoutExtension(FileName) + index + Path.GetExtension(FileName);
                                path = Path.Combine(folder, indexedName);
                                index++;
                            } while (File.Exists(path));
                        }
                        break;
                    case FileExistsAction.AddIndex:
                        int addedIndex = 1;
                        do
                        {
                            string indexedName = Path.GetFileNameWithoutExtension(FileName) + addedIndex + Path.GetExtension(FileName);
                            path = Path.Combine(folder, indexedName);
                            addedIndex++;
                        } while (File.Exists(path));
                        break;
                }
            }

            return path;
        }

        /// <summary>
        /// Enum of what the Serilarizer do inthe case the file allready exist
        /// </summary>
        public enum FileExistsAction
        {
            /// <summary>
            /// Do nothing
            /// </summary>
            None = 0,

            /// <summary>
            /// Delete the allready existing file so we can create a new file
            /// </summary>
            Delete = 1,

            /// <summary>
            /// Delete the file or iat case or something happen, add a seccuential number to the file name to be unique
            /// </summary>
            DeleteOrAddIndex = 2,

            /// <summary>
            /// Add a seccuential number to the file name to be unique
            /// </summary>
            AddIndex = 3,

            /// <summary>
            /// The same as AddIndex
            /// </summary>
            AddNumberToEnd = AddIndex,

            /// <summary>
            /// The existing file is renamed with the first free sequential number, so the name is free
            /// </summary>
            RenameWithSuffix = 4,

            /// <summary>
            /// The same as AddIndex
            /// </summary>
            AddSuffix = AddIndex,

            /// <summary>
            /// The same as None: an existing file is kept
            /// </summary>
            Skip = None,
            /// <summary>
            /// Like Skip and ConcatenateFileName, an alias of None. Aliases share the underlying
            /// number, so every switch in this class treats them exactly as the member they equal.
            /// </summary>
            DoNothing = None,

            /// <summary>
            /// The same as Delete: the existing file is replaced
            /// </summary>
            Overwrite = Delete,

            /// <summary>
            /// The name is joined to the folder; the same as None, an existing one is kept
            /// </summary>
            ConcatenateFileName = None,

            /// <summary>
            /// The existing file is emptied
            /// </summary>
            CleanContent = 5,

            /// <summary>
            /// A missing file throws FileNotFoundException
            /// </summary>
            ThrowIfNotExists = 6
        }

        /// <summary>
        /// Check if the current user has permissons to create a folder in the User AppData folder
        /// </summary>
        /// <returns>Returns true if the user is allowed</returns>
        public static bool CheckWritePermissionsInApplicationDataFolder()
        {
            // Probes the folder named by the resource defaults, not by app-domain values, so after
            // an override it may test a different folder from the one GetFileName uses.
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string SubPath = Path.Combine(Properties.Resources.ApplicationData_ProductD47, Properties.Resources.ApplicationData_SubProductD47);
            string FullPath = Path.Combine(AppData, SubPath);
            string fileName = FullPath + "\\test_Permissions.txt";

            // If that folder exists the probe file goes there; otherwise the AppData root itself
            // is tested, and no folder is created.
            if (Directory.Exists(FullPath))
            {
                try
                {
                    // FileMode.Create replaces a leftover probe file, which is deleted right after
                    // writing; any exception, not just UnauthorizedAccessException, yields false.
                    using (Stream stream = new FileStream(fileName, FileMode.Create))
                    {
                        using (TextWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine("some text");
                        }
                    }
                    File.Delete(fileName);
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                fileName = AppData + "\\test_Permissions.txt";
                try
                {
                    using (Stream stream = new FileStream(fileName, FileMode.Create))
                    {
                        using (TextWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine("sometext");
                        }
                    }
                    File.Delete(fileName);
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check if the current user has permissons to create a folder in the selected folder
        /// </summary>
        /// <returns>Returns true if the user is allowed</returns>
        public static bool CheckWritePermissionsInApplicationDataFolder(string folder)
        {
            // When folder does not exist, no probe is written and the method returns true. An
            // existing folder is tested by writing and deleting a probe file, and any exception
            // yields false.
            string fileName = folder + "\\test_Permissions.txt";
            if (Directory.Exists(folder))
            {
                try
                {
                    using (Stream stream = new FileStream(fileName, FileMode.Create))
                    {
                        using (TextWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine("some text");
                        }
                    }
                    File.Delete(fileName);
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Same as the two-argument overload, but any exception from path resolution or
        /// deserialization returns null, so a failure cannot be told apart from a missing file.
        /// </summary>
        public static object DeserializeXml(Type oSerializationClass, string sFileName, bool catchExceptions)
        {
            try
            {
                string FullPath = GetFileName(sFileName, false);
                if (File.Exists(FullPath))
                {
                    return Serializer.DeserializeXml(oSerializationClass, FullPath, false, false);
                }
                return null;

            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the full path as given, with no folder logic; useCanDeserializeToCheck is passed
        /// on to Serializer, and a missing file returns null.
        /// </summary>
        public static object DeserializeXmlFromPath(Type oSerializationClass, string fullPath, bool useCanDeserializeToCheck= false)
        {
            if (File.Exists(fullPath))
            {
                return Serializer.DeserializeXml(oSerializationClass, fullPath, false, useCanDeserializeToCheck);
            }
            return null;
        }

        /// <summary>
        /// Resolves with None, so missing folders are created but an existing file is kept.
        /// </summary>
        public static string GetFilePath(string sFileName)
        {
            return GetFileName(sFileName, false);
        }

        /// <summary>
        /// Resolving the new name with Delete removes an existing target, so File.Copy, which
        /// throws when the destination exists, can succeed. The source is deleted only after the
        /// copy, and every exception is swallowed, so after a failure either the old file alone or
        /// both files may remain.
        /// </summary>
        public static void RenameFile(string pathOld, string pathNew)
        {

            try
            {
                string FullPathOld = GetFileName(pathOld, false);
                string FullPathNew = GetFileName(pathNew, true);
                File.Copy(FullPathOld, FullPathNew);
                File.Delete(FullPathOld);

            }
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// Writes to the path exactly as given; no folder is resolved, created or cleared in this
        /// method.
        /// </summary>
        public static void SerializeXmlWithPath(object oSerializationObject, string fullPath)
        {
            Serializer.SerializeXml(oSerializationObject, fullPath);
        }

        /// <summary>
        /// The same folder that GetFilePath(sFileName, productFolder, subProductFolder) uses,
        /// returned without creating it.
        /// </summary>
        public static string GetFolderPath(string productFolder, string subProductFolder)
        {
            string mainFolder = Path.Combine(productFolder, subProductFolder);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(appData, mainFolder);
        }

        /// <summary>
        /// Any exception is swallowed; File.Delete does not throw for a missing file, so that case
        /// is silent too.
        /// </summary>
        public static void DeleteFileByFullPath(string fullPath)
        {
            try
            {
                File.Delete(fullPath);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The destination is resolved with Delete, so an earlier copy is removed first. On success
        /// the full path is returned; on any failure an empty string is returned.
        /// </summary>
        public static string CopyFile2IsolatedStorage(string sourceFullFileName, string destinationFileName)
        {
            string FullPath = GetFileName(destinationFileName, true);
            try
            {
                File.Copy(sourceFullFileName, FullPath);
                return FullPath;
            }
            catch
            {
            }
            return string.Empty;
        }


        /// <summary>
        /// Add Component library path at the same location
        /// </summary>
        /// <param name="displayName">Process where the data comes from</param>
        /// <param name="libraryPath">Link to all ATS  that exist on the machine</param>
        /// <param name="application"></param>
        public static void SetLibraryPaths(UIControlledApplication application, string displayName, string libraryPath)
        {
            //Start by removing any of the existing Library paths
            RemoveFromLibraryPath(application, displayName);

            //Get all the library path for the currect app domain
            IDictionary<string, string> currentLibraryPaths = application.ControlledApplication.GetLibraryPaths();

            // Keys are stored with the "T4B " prefix, e.g. displayName Doors becomes the key "T4B
            // Doors"; the removal call above received the unprefixed name and clears the bare key
            // and both prefixed forms.
            displayName = "T4B " + displayName;

            //Check if any of the currect library path keys is equals to the on myself and set the library path accordingly
            foreach (KeyValuePair<string, string> item in currentLibraryPaths)
            {
                // The dictionary was read after that removal, so a match here means the prefixed
                // key is still present, for example because RemoveFromLibraryPath swallowed an
                // error.
                if (item.Key.Equals(displayName))
                {

                    // An identical path leaves the dictionary as it is, and nothing is written
                    // back.
                    if (!item.Value.Equals(libraryPath))
                    {

                        // Removing from currentLibraryPaths inside the foreach is only safe because the method
                        // returns right after, before the loop advances.
                        currentLibraryPaths.Remove(item);

                        // Remove took out the pair by key and value, so Add with the same key
                        // cannot collide.
                        currentLibraryPaths.Add(displayName, libraryPath);

                        application.ControlledApplication.SetLibraryPaths(currentLibraryPaths);

                    }

                    return;
                }
            }

            //If all fails then set a new library path item on the current library paths
            currentLibraryPaths.Add(displayName, libraryPath);

            // Reached only when no key matched, so Add cannot hit a duplicate; the whole
            // dictionary is then written back.
            application.ControlledApplication.SetLibraryPaths(currentLibraryPaths);
        }

        /// <summary>
        /// Remover Component Library path
        /// </summary>
        /// <param name="displayName">Process where the data comes from</param>
        /// <param name="libraryPath">Link to all ATS  that exist on the machine</param>
        public static void RemoveLibraryPath(UIControlledApplication application, string displayName, string libraryPath)
        {
        }

        /// <summary>
        /// Remove the LibraryPath from a tools Library
        /// </summary>
        /// <param name="displayName">Name of the application Function</param>
        public static void RemoveFromLibraryPath(UIControlledApplication application, string displayName)
        {
            try
            {
                //Get all the library path for the currect app domain
                IDictionary<string, string> currentLibraryPaths = application.ControlledApplication.GetLibraryPaths();

                //Check if any of the library path keys contains the same name 
                string searchName = "T4B " + displayName;

                // Tracks whether any key was removed, so the dictionary is written back only when
                // it changed.
                bool wasRemoved = false;
                // Three key forms are cleared: the bare name, the "T4B " form that SetLibraryPaths
                // writes, and a "T4R " form.
                if (currentLibraryPaths.ContainsKey(displayName))
                {
                    currentLibraryPaths.Remove(displayName);
                    wasRemoved = true;
                }

                if (currentLibraryPaths.ContainsKey(searchName))
                {
                    currentLibraryPaths.Remove(searchName);
                    wasRemoved = true;
                }

                searchName = "T4R " + displayName;

                if (currentLibraryPaths.ContainsKey(searchName))
                {
                    currentLibraryPaths.Remove(searchName);
                    wasRemoved = true;
                }


                // The write happens after all removals, so an exception thrown earlier, which is
                // swallowed below, leaves the host's library paths unchanged.
                if (wasRemoved)
                {
                    application.ControlledApplication.SetLibraryPaths(currentLibraryPaths);
                }
            }
            catch
            {

            }
        }

    }
}
