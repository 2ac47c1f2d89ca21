/*
 * Loads the path configuration from the settings file ConfigurationsPathSettings.xml, repairs
 * missing locations, and exposes the result either as a dialog or as one resolved folder.
 * ConstructPathsConfigurationRepository is the shared entry point: both other public methods call
 * it, so every dialog or lookup first runs the repair step and may rewrite the file. GetPath on
 * the loaded config decides the effective folder. When it is blank, each enabled location that no
 * longer exists is reset to the folder from ApplicationData.GetApplicationDataAndToolFolder and
 * saved. Failures are swallowed throughout.
 */
using System.IO;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.ModelView;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.View;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.CommonControls.Services
{
    public class ConfigurePathsUtils
    {
        /// <summary>
        /// Returns false whether the dialog was confirmed, cancelled or failed to open, because the
        /// ShowDialog result is discarded.
        /// </summary>
        public static bool? ShowConfigurationPathConfig(string personalPath, string helpUrl)
        {
            try
            {
                IRepository<ConfigurationPathConfig> configurationRepo = ConstructPathsConfigurationRepository(personalPath);

                ConfigurePathsViewModel vm = new ConfigurePathsViewModel(configurationRepo, null);
                ConfigurePathsView view = new ConfigurePathsView(vm, helpUrl);

                // Blocks until the window closes; any exception while building or showing the
                // dialog is swallowed.
                view.ShowDialog();
            }
            catch
            {
                // ignored
            }

            return false;
        }

        public static IRepository<ConfigurationPathConfig> ConstructPathsConfigurationRepository(string personalPath)
        {
            string fileName = ApplicationData.GetFileName("ConfigurationsPathSettings.xml", false);
            // The repository is built outside the try block, so a failure here reaches the caller,
            // unlike load and save failures.
            IRepository<ConfigurationPathConfig> configurationRepo = ConfigurationPathConfig.ConstructRepository(fileName, personalPath);
            try
            {
                ConfigurationPathConfig pathConfig = configurationRepo.Load();

                string selectedPath = pathConfig.GetPath();

                // Repair runs only when there is no effective path; a non-blank selection leaves
                // the file untouched, even if other enabled locations are missing. Example:
                // Personal and Shared2 are enabled, GetPath is blank, PersonalPath is missing and
                // SharedPath2 exists, so only PersonalPath is reset.
                if (string.IsNullOrWhiteSpace(selectedPath))
                {
                    if (pathConfig.Personal && !Exists(pathConfig.PersonalPath))
                    {
                        pathConfig.PersonalPath = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    if (pathConfig.Shared && !Exists(pathConfig.SharedPath))
                    {
                        pathConfig.SharedPath = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    if (pathConfig.Shared1 && !Exists(pathConfig.SharedPath1))
                    {
                        pathConfig.SharedPath1 = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    if (pathConfig.Shared2 && !Exists(pathConfig.SharedPath2))
                    {
                        pathConfig.SharedPath2 = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    if (pathConfig.Shared3 && !Exists(pathConfig.SharedPath3))
                    {
                        pathConfig.SharedPath3 = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    if (pathConfig.Shared4 && !Exists(pathConfig.SharedPath4))
                    {
                        pathConfig.SharedPath4 = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    if (pathConfig.Shared5 && !Exists(pathConfig.SharedPath5))
                    {
                        pathConfig.SharedPath5 = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    if (pathConfig.Shared6 && !Exists(pathConfig.SharedPath6))
                    {
                        pathConfig.SharedPath6 = ApplicationData.GetApplicationDataAndToolFolder();
                    }

                    // Saved even when no location was changed.
                    configurationRepo.Save(pathConfig);
                }
            }
            catch
            {
                // Ignored
            }

            // Returned even if loading or saving failed, so callers load from it themselves.
            return configurationRepo;
        }

        public static string GetConfigurationsFolderPath(string personalPath)
        {
            try
            {
                IRepository<ConfigurationPathConfig> configurationRepo = ConstructPathsConfigurationRepository(personalPath);
                // A second load, which reads what the repair step may just have saved.
                ConfigurationPathConfig pathConfig = configurationRepo.Load();

                string selectedPath = pathConfig.GetPath();

                if (!string.IsNullOrWhiteSpace(selectedPath))
                {
                    return selectedPath;
                }
            }
            catch
            {
                // Ignored   
            }

            // Fallback for a blank selection or any failure, including failures while building the
            // repository.
            return personalPath;
        }

        private static bool Exists(string path)
        {
            // A location counts as present if it names an existing directory or an existing file;
            // null or empty gives false.
            return Directory.Exists(path) || File.Exists(path);
        }
    }
}
