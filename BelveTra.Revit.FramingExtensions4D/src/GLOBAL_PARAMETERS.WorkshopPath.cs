/*
 * Resolves the folders where workshop (shop) drawing and dimensioning configurations are kept.
 * Each method first tries a configured path, taken from ConfigurationPathConfig or, in the wood
 * framing, CLT or smart documentation app domain, from the framing path settings. Any exception in
 * that step is swallowed, and the method then falls back to an application data tool folder. The
 * workshop path ends in VIEW_CONFS_FOLDER_NAME, while the dimensioning path adds
 * DIM_CONFS_FOLDER_NAME to the shared root.
 */
using System.IO;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;

namespace BelveTra.Revit.FramingExtensions4D
{
    // Piece of GLOBAL_PARAMETERS split off (unchanged): the shop drawing configuration folder,
    // and the workshop/dimensioning root folder, which need the Smart Assemblies path configuration
    // (Forms.SmartAssemblies).
    public static partial class GLOBAL_PARAMETERS
    {
        public static string GetWorkshopDrawingConfigurationPath()
        {


            // In Wall Plus mode the repository folder is returned at once, so no configured path
            // is read.
            if (IsWallPlus)
            {
                return ConfigurationRepositoryPathUtils.GetPathToShopDrawingConfigurationsMainFolder();
            }

            try
            {
                ConfigurationPathConfig configPath =
                    ConfigurationPathConfig.GetSettings(false, "");

                string settings_path = configPath?.GetPath();

                // In this app domain the framing path settings replace whatever configPath gave.
                if (AppDomainUtils.ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
                {
                    settings_path = FramingConfigurationPathConfigUtils.GetPathSettings();
                }

                // A null path, or any exception thrown inside the try block, falls through to the
                // defaults below.
                if (settings_path != null)
                {
                    if (AppDomainUtils.ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
                    {
                        // The subfolder name is read from the app domain configuration under the
                        // ApplicationData_SubProductD47CLT key and placed between the settings
                        // path and the view configurations folder.
                        string path_appplication_data_db_clt = AppDomainUtils.ConfigAppDomain.GetValue(
                            "ApplicationData_SubProductD47CLT",
                            "Assemblies");

                        settings_path = Path.Combine(
                            settings_path,
                            path_appplication_data_db_clt);
                    }

                    return Path.Combine(settings_path, VIEW_CONFS_FOLDER_NAME);
                }

            }
            catch
            { }

            //read default configuration path:
            if (!IsWallPlus)
            {
                // The SmartAssemblies1401 tool folder under application data, plus the view
                // configurations folder.
                return Path.Combine(
                    AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(
                        "SmartAssemblies1401",
                        false),
                        VIEW_CONFS_FOLDER_NAME);
            }
            else
            {
                string path_toolFolder = ConfigurationRepositoryPathUtils.GetPathToShopDrawingConfigurationsMainFolder();

                return path_toolFolder;
            }

        }

        public static string GetDimensioningConfigPath()
        {
            return Path.Combine(GetRootFolderOfWorkshopAndDimensioning(), DIM_CONFS_FOLDER_NAME);
        }

        /// <summary>
        /// Workshop Drawing and Dimensioning
        /// </summary>
        /// <returns></returns>
        public static string GetRootFolderOfWorkshopAndDimensioning()
        {
            //read default configuration path:
            try
            {
                ConfigurationPathConfig configPath =
                    ConfigurationPathConfig.GetSettings(false, "");

                // The framing path settings are returned as they are, even when null, so this
                // domain reaches the defaults only through an exception.
                if (AppDomainUtils.ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
                {
                    string settings_path = FramingConfigurationPathConfigUtils.GetPathSettings();

                    return settings_path;
                }

                string path = configPath?.GetPath();

                if (path!=null)
                {
                    return path;
                }


            }
            catch
            { }

            if (!IsWallPlus)
            {
                return AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(
                        "SmartAssemblies1401",
                        false);
            }
            else
            {
                // Wall Plus uses the default application data tool folder, with no tool name
                // given.
                return AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder();
            }
        }
    }
}
