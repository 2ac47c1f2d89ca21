/*
 * Works out where the framing tools keep their configuration files and lets the user change that
 * location. ConfigurePath opens one of two modal path dialogs.
 * CreateNewStyleConfigurationFileLocationXmlIfNotExists reads PathConfigurationNew.xml, or builds
 * it from an older PathConfiguration.xml, and returns the selected root folder. The folder getters
 * form a chain: each configuration-folder getter goes through GetPathToCommonToolFolder to
 * GetFramingToolsMainToolFolder. That method falls back to GetPathToCommonToolFolderNotChanging in
 * truss mode or when no path is saved, and the fallback folder is created on disk when missing.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelveTra.CommonControls.DTO;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.ModelView;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.View;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities;
using BelveTra.Wpf.UI;
using Ac.Mui;
using Localization = Ac.Mui.Localization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class ConfigurationRepositoryPathUtils
    {
        /// <summary>
        /// Shows a modal path dialog and returns after it closes. Without an icon it uses the
        /// embedded 16x16 file-location image, and without a subtitle the group box header uses a
        /// localized default label. The new-style dialog is used only when useNewMenuStyle is true.
        /// </summary>
        public static void ConfigurePath(string formTitle, string formSubtitle = null, ImageSource formIcon = null, bool useNewMenuStyle = false)
        {
            if (formIcon == null)
                formIcon = new BitmapImage(new System.Uri(
                    "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Classes/Assembly/TemplateProject/Resources/FileLocation_16x16.png",
                    System.UriKind.RelativeOrAbsolute));

            if (useNewMenuStyle)
            {
                // The instance is thrown away, so only what its constructor does has any effect.
                new WpfStylesHack();

                // If the user-specific folder setting is empty, rootPath stays empty and is passed
                // to ConstructRepository unchanged, with no file name added.
                var rootPath = ConfigAppDomain.GetValue("PelreLiaRevitBidExtentionsD47.SpecialFolderForUserSpecificFiles", "");
                if (!string.IsNullOrEmpty(rootPath))
                {
                    rootPath = Path.Combine(rootPath, "PathConfigurationNew.xml");
                }

                var repository = ConfigPaths.ConstructRepository(rootPath);
                var viewModel = new ConfigurationPathsViewModel(repository);
                var view = new ConfigurationPathsView(viewModel, ConfigAppDomain.GetHelpUrl(""))
                {
                    Icon = formIcon,
                    Title = formTitle,
                    groupBox1 = {Header = formSubtitle ?? Localization.GetString("labelSelectWhereToStoreFramingConfigFiles")}
                };
                view.ShowDialog();
            }
            else
            {
                // The old-style form edits the settings object from GetPathSettingsOld directly
                // through its DataContext.
                var pathConfigurationForm = new ConfigurePaths(ConfigAppDomain.GetHelpUrl(""))
                {
                    Icon = formIcon,
                    DataContext = FramingConfigurationPathConfigUtils.GetPathSettingsOld(),
                    Title = formTitle,
                    groupBox1 = {Header = formSubtitle ?? Localization.GetString("labelSelectWhereToStoreFramingConfigFiles")}
                };
                pathConfigurationForm.ShowDialog();
            }
        }

        /// <summary>
        /// Returns the root folder the settings should use. If userSpecificSettingsFullPath is
        /// blank, defaultSettingsRootPath comes back unchanged and no file is read or written.
        /// </summary>
        public static string CreateNewStyleConfigurationFileLocationXmlIfNotExists(string userSpecificSettingsFullPath, string defaultSettingsRootPath)
        {
            if (!string.IsNullOrWhiteSpace(userSpecificSettingsFullPath))
            {
                var confPath = Path.Combine(userSpecificSettingsFullPath, "PathConfigurationNew.xml");
                var config = ApplicationData.DeserializeXmlFromPath(typeof(ConfigPaths), confPath) as ConfigPaths;
                
                if (config is not null)
                {
                    // The selected folder is created if it is missing, so callers get a path that
                    // exists.
                    if (config.GetSelected() is not null && !Directory.Exists(config.GetSelected().PathText))
                    {
                        InputOutputUtilities.CreateDirectory(config.GetSelected().PathText);
                    }

                    // When the new file has no selected entry, the caller's default is kept.
                    defaultSettingsRootPath = config.GetSelected()?.PathText ?? defaultSettingsRootPath;
                }
                else
                {
                    // Migration path: no new-style file could be read, so the older file, if one
                    // exists, supplies the root and the extra paths.
                    var confPath2 = Path.Combine(userSpecificSettingsFullPath, "PathConfiguration.xml");
                    var config2 = ApplicationData.DeserializeXmlFromPath(typeof(ConfigurationPathConfig), confPath2) as ConfigurationPathConfig;
                    if (config2 != null)
                    {
                        config2.CreateIfNotExists();
                        defaultSettingsRootPath = config2.GetPath();
                    }
                    
                    // The repository points at the new-style file path, so the Save below creates
                    // PathConfigurationNew.xml and later calls take the branch above.
                    var repository = ConfigPaths.ConstructRepository(confPath);
                    var mainPath = repository.Load();
                    // Entry 0 of the loaded list becomes the selected root.
                    mainPath.Configs[0].PathText = defaultSettingsRootPath;
                    mainPath.Configs[0].IsSelected = true;

                    if (config2 != null)
                    {
                        // The root is removed so it is not listed twice. Each remaining path is
                        // inserted at index 1, so they end up in reverse order: old paths [A, B,
                        // C] with A as root give [A, C, B, …].
                        var ps = config2.GetAllNotEmptyPaths();
                        ps.Remove(defaultSettingsRootPath);
                        foreach (var p in ps)
                        {
                            mainPath.Configs.Insert(1, new ConfigPath() {IsSelected = false, PathText = p});
                        }
                    }

                    // The root folder is created before the configuration that points to it is
                    // saved.
                    Directory.CreateDirectory(defaultSettingsRootPath);
                    repository.Save(mainPath);
                }
            }

            return defaultSettingsRootPath;
        }

        /// <summary>
        /// Truss mode uses the application-data tool folder. Otherwise the path is built under the
        /// roaming ApplicationData folder from the tool-name folder and then the common-settings
        /// folder. The result is created when missing.
        /// </summary>
        public static string GetPathToCommonToolFolderNotChanging()
        {
            string path;
            if (GLOBAL_PARAMETERS.IsTruss)
            {
                path = ApplicationData.GetApplicationDataAndToolFolder();
            }
            else
            {
                var toolNameFolderName = ApplicationData.GetToolNameFolderName();
                var commonFolderName =
                    ApplicationData.GetFolderNameInFolder(toolNameFolderName,
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
                path =
                    ApplicationData.GetFolderNameInFolder(GLOBAL_STATE.CommonSettingFolderName,
                        commonFolderName);
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Resolves the main tool folder that all configuration subfolders are built under.
        /// </summary>
        public static string GetFramingToolsMainToolFolder()
        {
            if (GLOBAL_PARAMETERS.IsTruss)
            {
                return GetPathToCommonToolFolderNotChanging();
            }

            var pathSettings = FramingConfigurationPathConfigUtils.GetPathSettingsOld();
            var mainToolFolder = pathSettings.GetPath();

            // When no path is stored yet, the fixed common folder is used and saved through
            // SetPath, so later calls read it back.
            if (mainToolFolder == null)
            {
                mainToolFolder = GetPathToCommonToolFolderNotChanging();
                FramingConfigurationPathConfigUtils.SetPath(pathSettings, mainToolFolder);
            }

            // For these products the stored old path is replaced by GetPathSettings plus a
            // subproduct subfolder. If that setting is empty, Path.Combine returns the base path
            // unchanged.
            if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
            {
                mainToolFolder = FramingConfigurationPathConfigUtils.GetPathSettings();
                mainToolFolder =
                    Path.Combine(mainToolFolder,
                        ConfigAppDomain.GetValue("ApplicationData_SubProductD47CLT", ""));
            }

            return mainToolFolder;
        }

        /// <summary>
        /// Gives &lt;main tool folder&gt;/Framing Configurations/&lt;CONF_PREFIX&gt;.
        /// </summary>
        public static string GetPathToFramingConfigurations()
        {
            return Path.Combine(GetPathToFramingConfigurationsMainFolder(),
                GLOBAL_PARAMETERS.CONF_PREFIX);
        }

        private static string GetPathToFramingConfigurationsMainFolder()
        {
            return Path.Combine(GetPathToCommonToolFolder(), "Framing Configurations");
        }

        /// <summary>
        /// Shop drawing and dimensioning configurations share the "Shop Drawing Configurations"
        /// parent and differ in the second folder name.
        /// </summary>
        public static string GetPathToShopDrawingConfigurationsMainFolder()
        {
            return Path.Combine(GetPathToCommonToolFolder(), "Shop Drawing Configurations",
                "Shop Drawing Configurations",
                GLOBAL_PARAMETERS.CONF_PREFIX);
        }

        public static string GetPathToFrameDimensioningConfigurationsMainFolder()
        {
            return Path.Combine(GetPathToCommonToolFolder(), "Shop Drawing Configurations",
                "Dimensioning Configurations",
                GLOBAL_PARAMETERS.CONF_PREFIX);
        }

        /// <summary>
        /// All subfolder getters go through here, so changing this changes every configuration
        /// location.
        /// </summary>
        public static string GetPathToCommonToolFolder()
        {
            return GetFramingToolsMainToolFolder();
        }

        /// <summary>
        /// Recursively deletes the fixed common folder, not the user-chosen main folder. Any
        /// exception, such as a missing folder, is swallowed.
        /// </summary>
        public static void DeleteDefaultFramingConfigurationsFolder()
        {
            try
            {
                Directory.Delete(GetPathToCommonToolFolderNotChanging(), true);
            }
            catch
            {
                // ignored
            }
        }
    }
}
