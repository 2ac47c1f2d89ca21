/*
 * Finds where the framing tool's configuration path settings live. GetPathSettings reads a
 * user-specific folder from the app-domain configuration, loads PathConfigurationNew.xml from it
 * and returns the selected path, creating that directory if needed. The obsolete
 * GetPathSettingsOld instead loads a ConfigurationPathConfig for the current library system. If
 * none exists, it migrates one from a legacy per-tool folder under roaming application data. Both
 * migration and SetPath persist to the folder GetPath picks from GLOBAL_STATE, so later loads find
 * the result there.
 */
using BelveTra.CommonControls.DTO;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using System;
using System.IO;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class FramingConfigurationPathConfigUtils
    {
        [Obsolete]
        public static ConfigurationPathConfig GetPathSettingsOld()
        {
            var productFolder = ConfigurationRepositoryPathUtils.GetPathToCommonToolFolderNotChanging();
            var commonToolGeneralPath = GetPath();
            // isOldPath is the inverse of the 2020 library check, which matches the folder GetPath
            // chooses.
            var isOldPath = !GLOBAL_STATE.IsNew2020LibrarySystem();

            var path = ConfigurationPathConfig.GetSettings(isOldPath, productFolder, commonToolGeneralPath);
            // Only a null result triggers migration, and the legacy folder name depends on the
            // current tool and element kind.
            if (path == null)
            {
                path = TryToMigrateWoodWallSettingsFromOldFolder(GetOldFolderName());
            }

            return path;
        }

        public static string GetPathSettings()
        {
            // Without this configured folder there is nothing to load, so null is returned before
            // any file access.
            var pathToConfigFolder = ConfigAppDomain.GetValue("PelreLiaRevitBidExtentionsD47.SpecialFolderForUserSpecificFiles", "");
            if (String.IsNullOrEmpty(pathToConfigFolder))
                return null;

            var p = Path.Combine(pathToConfigFolder, @"PathConfigurationNew.xml");
            var configPaths = ApplicationData.DeserializeXmlFromPath(typeof(ConfigPaths), p) as ConfigPaths;
            // Null is returned when the file yields no ConfigPaths, when nothing is selected, or
            // when the selected PathText is empty.
            if (configPaths != null && configPaths.GetSelected() != null && !String.IsNullOrEmpty(configPaths.GetSelected().PathText))
            {
                // A missing selected folder is created, so callers can use the returned path
                // straight away.
                if (!Directory.Exists(configPaths.GetSelected().PathText))
                {
                    var directoryInfo = Directory.CreateDirectory(configPaths.GetSelected().PathText);
                }

                return configPaths.GetSelected().PathText;
            }

            return null;
        }

        /// <summary>
        /// The checks run in order and the first match wins, so the steel floor branch is reached
        /// only after the concrete floor and wood floor checks fail. Combinations that match no
        /// branch get an empty name.
        /// </summary>
        private static string GetOldFolderName()
        {
            if (GLOBAL_STATE.IsRalvolixTool)
            {
                return "--Invalid--";
            }
            else if (GLOBAL_STATE.IsFloor() && GLOBAL_STATE.IsConcreteTool())
            {
                return @"Floor+C2015 Configurations";
            }
            else if (GLOBAL_STATE.IsWoodWall())
            {
                return @"Wall+2015 Configurations";
            }
            else if (GLOBAL_STATE.IsWall() && GLOBAL_STATE.IsSteelTool())
            {
                return @"Wall+M2015 Configurations";
            }
            else if (GLOBAL_STATE.IsWoodFloor())
            {
                return @"Floor+2015 Configurations";
            }
            else if (GLOBAL_STATE.IsFloor() && GLOBAL_STATE.IsSteelTool())
            {
                return @"Floor+M2015 Configurations";
            }
            else if (GLOBAL_STATE.IsRoof() && GLOBAL_STATE.IsWoodTool())
            {
                return @"Roof+2015 Configurations";
            }
            else if (GLOBAL_STATE.IsRoof() && GLOBAL_STATE.IsSteelTool())
            {
                return @"Roof+M2015 Configurations";
            }

            return "";
        }

        /// <summary>
        /// Looks in roaming AppData under the tool's folder name and the given legacy subfolder,
        /// loading it as the non-old layout with an empty product folder.
        /// </summary>
        private static ConfigurationPathConfig TryToMigrateWoodWallSettingsFromOldFolder(string oldFolder)
        {
            var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationData.GetToolNameFolderName(), oldFolder);
            var p = ConfigurationPathConfig.GetSettings(false, "", appDataFolder);
            var newPath = GetPath();

            // A legacy config that is found is redirected to the current folder and persisted
            // there, so the next GetPathSettingsOld call loads it without migrating again.
            if (p != null)
            {
                p.SetExternalConfigurationPath(newPath);
                p.Persist(newPath);
                return p;
            }

            // If nothing is found, the settings are loaded in the old layout from the common tool
            // folder and newPath.
            return ConfigurationPathConfig.GetSettings(true, ConfigurationRepositoryPathUtils.GetPathToCommonToolFolderNotChanging(), newPath);
        }

        /// <summary>
        /// Under the 2020 library system the base is the user-specific folder from the app-domain
        /// configuration, or empty if that is unset; otherwise it is the common tool folder.
        /// </summary>
        private static string GetPath()
        {
            if (GLOBAL_STATE.IsNew2020LibrarySystem())
            {
                return ConfigAppDomain.GetValue("PelreLiaRevitBidExtentionsD47.SpecialFolderForUserSpecificFiles", String.Empty);
            }
            else
                return ConfigurationRepositoryPathUtils.GetPathToCommonToolFolderNotChanging();
        }

        /// <summary>
        /// The new path is set and then persisted to GetPath's folder. An exception from either
        /// step is swallowed and not reported to the caller.
        /// </summary>
        public static void SetPath(this ConfigurationPathConfig pathSettings, string path)
        {
            try
            {
                pathSettings.SetPath(path);
                pathSettings.Persist(GetPath());
            }
            catch
            {
            }
        }
    }
}
