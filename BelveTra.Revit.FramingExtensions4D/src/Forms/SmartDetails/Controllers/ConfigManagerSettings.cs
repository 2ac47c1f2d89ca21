using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Configuration;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Utilities.AppDomainUtils;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    /// <summary>
    /// Manager of the smart details configurations: where they are stored, and the configuration
    /// list of the configuration window (filtered by the chosen configuration group; in update
    /// mode or for an element's configuration, on that element's category).
    /// </summary>
    public class ConfigManagerSettings : IConfigManagerVM<ConfigurationTreeWindowVM>
    {
        /// <summary>
        /// Folder of the smart details configurations in the tool's application data folder.
        /// </summary>
        public static string SmartDetailsConfigurationsFolderName = "Smart Details";

        private readonly IConfigManagerVM<ConfigurationTreeWindowVM> _windowManager;

        /// <summary>
        /// The family pickers of the window's tabs browse the application's documents; the selected
        /// hosts and the one-rule update are the window's (its shower's) own.
        /// </summary>
        public ConfigManagerSettings(UIApplication uiApp, TreeConfigMainWindow form, Document doc, bool isUpdate,
            List<SmartDetailHost> selectedElements, SmartDetailsConfiguration externalConfigFromElement, bool isOneUpdate)
        {
            MouseMoveChangeImageTabBase.UiApplication = uiApp;
            _windowManager = new WindowConfigManager(form, doc, isUpdate, externalConfigFromElement);
        }

        /// <summary>
        /// The configurations folder chosen in the path configuration (personal, shared, ...); the
        /// personal folder, created, when none of them exists.
        /// </summary>
        public static string GetConfigurationPath()
        {
            return ConfigurationPathConfig.GetSettings().GetPath()
                   ?? ApplicationData.GetApplicationDataAndToolFolder(SmartDetailsConfigurationsFolderName, createIfNotExists: true);
        }

        public ConfigurationTreeWindowVM GetCurentConfigVM() => _windowManager.GetCurentConfigVM();

        public bool SaveAndSetDefaultConfig() => _windowManager.SaveAndSetDefaultConfig();

        /// <summary>
        /// The window's configuration list, menu and save over the folder's configurations. A class
        /// of its own: the generic manager holds the window's WPF controls, which do not load where
        /// no window opens (under Mono), and the folder above is read there too.
        /// </summary>
        private class WindowConfigManager : GenericConfigManager<SmartDetailsConfiguration, ConfigurationTreeWindowVM>
        {
            private readonly FilterByConfigGroupsManager _groups;

            public WindowConfigManager(TreeConfigMainWindow form, Document doc, bool isUpdate, SmartDetailsConfiguration externalConfigFromElement)
            {
                var repository = new SettingsConfigurationRepository(GetConfigurationPath(), doc);
                var eventAggregator = new EventAggregator();
                _groups = new FilterByConfigGroupsManager(ConfigurationsGroupRepositoryWithNoneAndNotAssigned.GetRepository(), eventAggregator, repository.DefaultConfigInfo.GroupName);
                _groups.InserUiControls(form);
                eventAggregator.GetEvent<SmartDetailsConfigurationGroupChangedEvent>().Subscribe(() => ReloadUI());
                Initalize(repository, x => new ConfigurationTreeWindowVM(x), form, doc, externalConfigFromElement?.ConfigurationName);
                new SmartDetailsConfigurationGroupingByCategoryManager(form.assViewConfigBorder, cbConfigs, isUpdate, eventAggregator).Init(repository.GetDefaultConfig(), externalConfigFromElement);
            }

            /// <summary>The list shows the configurations of the chosen group; none is made when the folder is empty.</summary>
            protected override void OnNoConfigurationsFound(List<SmartDetailsConfiguration> configsFromRepository) { }

            protected override void OnAllConfigurationsWasReadFromRepository(List<SmartDetailsConfiguration> configsFromRepository)
            {
                var inGroup = _groups.Filter(configsFromRepository);
                configsFromRepository.Clear();
                configsFromRepository.AddRange(inGroup);
            }

            /// <summary>
            /// A new configuration is of the chosen configuration group and, when made from none, of
            /// the window's category.
            /// </summary>
            protected override void OnNewConfigSaved(SmartDetailsConfiguration result)
            {
                _groups.OnCreateNewConfiguration(result);
                if (string.IsNullOrEmpty(result.ElementCategory))
                {
                    result.ElementCategory = (_form.assViewConfigBorder.DataContext as ConfigurationsGroupingByCategory)?.CurrentCategory ?? "";
                }
                result.Persist();
            }
        }
    }
}
