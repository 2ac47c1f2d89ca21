/*
 * Seeds the user's configuration folders from an installed library by copying XML configuration
 * files that are not there yet. Most public methods resolve a library subfolder and a user folder,
 * then hand the library file list to the private CopyFramingConfigurationFiles. That method copies
 * each missing file and syncs the opening-configuration subfolder that matches each file through
 * CopyOpeningConfigs. Workshop configurations take a separate path through
 * CopyAssemblyViewConfigs, which copies a fixed list of file names. Framing and workshop files
 * already in a user folder are left as they are, and exceptions are caught and discarded, so a
 * failed copy never reaches the caller.
 */
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public static class CopyFilesFromLibraryService
    {
        public static void CopyFramingConfigurationFiles(string libraryPath)
        {

            try
            {
                var fileDirectory = Path.Combine(libraryPath, "configs");
                if (InputOutputUtilities.DirectoryExists(fileDirectory))
                {
                    var filesInLibrary = Directory.GetFiles(fileDirectory, "*.xml").ToList();
                    var userConfigDirectory = WallPlusConfigRepository.GetConfigurationsRepositoryPath(false);

                    // Creating the folder and copying are tied together, so this seeding runs once
                    // per user folder. Files added to the library later are not picked up here.
                    if (!Directory.Exists(userConfigDirectory))
                    {
                        Directory.CreateDirectory(userConfigDirectory);
                        CopyFramingConfigurationFiles(userConfigDirectory, fileDirectory, filesInLibrary);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Copies workshop configuration templates from the library folder for the chosen unit
        /// system into the user's workshop configuration folder.
        /// </summary>
        public static void CopyWorkshopConfigurations(string installedLibraryLocation)
        {
            try
            {
                // A name listed twice costs nothing, because on the second pass the target already
                // exists and the copy is skipped.
                List<string> installImperialAssemblyConfigsList = new List<string>
                {
                    "AssemblyViewsConfig.xml",
                    "FramingFrontConfig.xml",
                    "MaterialTakeOffTemplate.xml",
                    "PartListTemplate.xml",
                    "SheetingFrontConfig.xml",
                    "SheetingTopConfig.xml",
                    "SheetTemplate.xml",
                    "TagTemplate.xml",
                    "ScheduleTemplate.xml",
                    "FramingFrontConfig.xml",
                    "SheetingFrontConfig.xml",
                    "SheetingTopConfig.xml"
                };

                // The imperial library location is the default. When assembly view configs are
                // kept apart per unit system, the location for the current display unit
                // GLOBAL_PARAMETERS.DUT replaces it.
                var libLoc = LibraryUtilities.GetLibraryLocation(DisplayUnit.IMPERIAL, installedLibraryLocation, false);

                if (AssemblyViewConfig.ASSEMBLY_VIEW_CONFIGS_SPARATE_FOR_METRIC_IMPERIAL)
                {
                    libLoc = LibraryUtilities.GetLibraryLocation(GLOBAL_PARAMETERS.DUT, installedLibraryLocation, false);
                }

                CopyAssemblyViewConfigs(installImperialAssemblyConfigsList, libLoc);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Targets the application data tool folder, or a Workshop Configurations folder under the
        /// framing tools folder when ConfigAppDomain reports that mode. Each name is copied from
        /// libraryDirectory only when the target file is absent.
        /// </summary>
        private static void CopyAssemblyViewConfigs(List<string> assemblyViewConfigNames,string libraryDirectory)
        {
            try
            {
                var pathToDefaultAssemblyViewConfig = ApplicationData.GetApplicationDataAndToolFolder();

                if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
                {
                    pathToDefaultAssemblyViewConfig = ConfigurationRepositoryPathUtils.GetFramingToolsMainToolFolder();
                    pathToDefaultAssemblyViewConfig = Path.Combine(pathToDefaultAssemblyViewConfig, "Workshop Configurations");
                }

                foreach (var asmConfName in assemblyViewConfigNames)
                {
                    var assemblyViewConfigurationValidPath = Path.Combine(pathToDefaultAssemblyViewConfig, asmConfName);
                    if (AssemblyViewConfig.ASSEMBLY_VIEW_CONFIGS_SPARATE_FOR_METRIC_IMPERIAL)
                    {
                        // With separate unit configs, files go into a CONF_PREFIX subfolder, for
                        // example <folder>/<CONF_PREFIX>/TagTemplate.xml. That subfolder is
                        // created below if needed.
                        assemblyViewConfigurationValidPath = Path.Combine(pathToDefaultAssemblyViewConfig, GLOBAL_PARAMETERS.CONF_PREFIX, asmConfName);
                    }

                    var assemblyViewConfigurationValidDirectory = Path.GetDirectoryName(assemblyViewConfigurationValidPath);
                    if (!Directory.Exists(assemblyViewConfigurationValidDirectory))
                    {
                        Directory.CreateDirectory(assemblyViewConfigurationValidDirectory);
                    }

                    if (!File.Exists(assemblyViewConfigurationValidPath))
                    {
                        var sourceFileToBeCopied = Path.Combine(libraryDirectory, asmConfName);

                        // The inner catch skips a single failed copy and lets the loop continue
                        // with the remaining names.
                        try
                        {
                            if (InputOutputUtilities.FileExists(sourceFileToBeCopied))
                            {
                                File.Copy(sourceFileToBeCopied, assemblyViewConfigurationValidPath, true);
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Seeds the split sheathing parts folder. Unlike the framing configs, copying happens
        /// whenever the user folder holds no files at all, of any extension, so an emptied folder
        /// is refilled.
        /// </summary>
        public static void CopySheathingConfigurationFiles(string libraryPath)
        {

            try
            {
                var fileDirectory = Path.Combine(libraryPath, "Sheathing Configurations");
                if (Directory.Exists(fileDirectory))
                {
                    var filesInLibrary = Directory.GetFiles(fileDirectory, "*.xml").ToList();
                    var userConfigDirectory = GLOBAL_PARAMETERS.GetSplitSheathingPartsConfigPath();

                    if (!Directory.Exists(userConfigDirectory))
                    {
                        Directory.CreateDirectory(userConfigDirectory);
                    }

                    if (!Directory.GetFiles(userConfigDirectory).Any())
                    {
                        CopyFramingConfigurationFiles(userConfigDirectory, fileDirectory, filesInLibrary);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Uses the same empty-folder rule to copy from Part Configurations into the split parts
        /// folder.
        /// </summary>
        public static void CopyPanelingConfigurationFiles(string libraryPath)
        {

            try
            {
                var fileDirectory = Path.Combine(libraryPath, "Part Configurations");
                if (Directory.Exists(fileDirectory))
                {
                    var filesInLibrary = Directory.GetFiles(fileDirectory, "*.xml").ToList();
                    var userConfigDirectory = GLOBAL_PARAMETERS.GetSplitPartsConfigPath();

                    if (!Directory.Exists(userConfigDirectory))
                    {
                        Directory.CreateDirectory(userConfigDirectory);
                    }

                    if (!Directory.GetFiles(userConfigDirectory).Any())
                    {
                        CopyFramingConfigurationFiles(userConfigDirectory, fileDirectory, filesInLibrary);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Uses the same empty-folder rule to copy from HipValley Configurations into the
        /// hip/valley repository folder.
        /// </summary>
        public static void CopyHipValleyConfigurationFiles(string libraryPath)
        {

            try
            {
                var fileDirectory = Path.Combine(libraryPath, "HipValley Configurations");
                if (Directory.Exists(fileDirectory))
                {
                    var filesInLibrary = Directory.GetFiles(fileDirectory, "*.xml").ToList();
                    var userConfigDirectory = HipValleyConfigRepository.GetPathToConfigs();

                    if (!Directory.Exists(userConfigDirectory))
                    {
                        Directory.CreateDirectory(userConfigDirectory);
                    }

                    if (!Directory.GetFiles(userConfigDirectory).Any())
                    {
                        CopyFramingConfigurationFiles(userConfigDirectory, fileDirectory, filesInLibrary);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Uses the same empty-folder rule to copy from HipValley Marks into the mark repository
        /// folder. The library path is used as passed in.
        /// </summary>
        public static void CopyHipValleyMarkConfigurationFiles(string metricLibraryPath)
        {

            try
            {
                var fileDirectory = Path.Combine(metricLibraryPath, "HipValley Marks");
                if (Directory.Exists(fileDirectory))
                {
                    var filesInLibrary = Directory.GetFiles(fileDirectory, "*.xml").ToList();
                    var userConfigDirectory = HipValleyMarkRepository.GetPathToConfigs();

                    if (!Directory.Exists(userConfigDirectory))
                    {
                        Directory.CreateDirectory(userConfigDirectory);
                    }

                    if (!Directory.GetFiles(userConfigDirectory).Any())
                    {
                        CopyFramingConfigurationFiles(userConfigDirectory, fileDirectory, filesInLibrary);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Copies each listed library file into dest under its file name unless a file of that name
        /// is already there. In both cases, as long as the library file exists, its
        /// opening-configuration folder is synced, so opening configs missing for an existing
        /// framing file are still added.
        /// </summary>
        private static void CopyFramingConfigurationFiles(string dest, string libraryDirectory, List<string> toCopy)
        {
            foreach (var filename in toCopy)
            {
                var fileInUserFolderValidPath = Path.Combine(dest, Path.GetFileName(filename));
                // Entries come from Directory.GetFiles and are full paths when the library
                // directory is absolute. Path.Combine then returns the entry itself, so this is
                // the source file.
                var fileInLibrray = Path.Combine(libraryDirectory, filename);

                if (!File.Exists(fileInUserFolderValidPath))
                {
                    if (File.Exists(fileInLibrray))
                    {
                        File.Copy(fileInLibrray, fileInUserFolderValidPath, true);
                        // try copy opening configs in to user folder;
                        CopyOpeningConfigs(dest, libraryDirectory, Path.GetFileNameWithoutExtension(filename));
                    }
                }
                else
                {
                    if (File.Exists(fileInLibrray))
                    {
                        CopyOpeningConfigs(dest, libraryDirectory, Path.GetFileNameWithoutExtension(filename));
                    }
                }
            }
        }

        /// <summary>
        /// Opening configurations live in a library subfolder named after the framing
        /// configuration. For example, Wall A.xml pairs with folder Wall A, which is copied to
        /// dest/Wall A using the *.xml pattern.
        /// </summary>
        private static void CopyOpeningConfigs(string dest, string libraryDirectory, string framingConfigNameWithoutExtension)
        {
            // Copy the opening configurations corresponding to the framing configuration.
            try
            {
                var dir = Path.Combine(libraryDirectory, framingConfigNameWithoutExtension);
                if (Directory.Exists(dir))
                {
                    var destDir = Path.Combine(dest, framingConfigNameWithoutExtension);
                    // The target subfolder is created first so the directory copy has a
                    // destination.
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }
                    InputOutputUtilities.CopyDirectoryAndSubDirectories(dir, destDir, false, "*.xml");
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
