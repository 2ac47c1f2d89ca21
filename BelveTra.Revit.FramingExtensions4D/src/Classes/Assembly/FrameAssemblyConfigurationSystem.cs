/*
 * Resolves which workshop configuration to use when assemblies are created from wall and frame
 * hosts or updated from existing assembly instances, using a configuration repository for one
 * document that is loaded on first use. The user is asked to pick only when more than one
 * configuration exists. For new assemblies, the prompt is also skipped when every host names a
 * configuration in its "Smart Assembly Configuration" parameter. For existing instances, the
 * lookup order is: a configuration already resolved for the same assembly type name, then the one
 * stored on the instance, then the default, which can be confirmed through the dialog. Non-null
 * results are cached by type name for the life of this object.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using Ac.Mui;
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using Ac.ProgressBar;
using BelveTra.Common.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly
{
    public class FrameAssemblyConfigurationSystem
    {
        private AssemblyViewConfigRepository _configurationsRepository;
        private readonly Document _doc;
        /// <summary>
        /// Maps an assembly type name to a configuration name, not to the configuration object, so
        /// each cache hit fetches the configuration from the repository again.
        /// </summary>
        private readonly Dictionary<string, string> _assemblyTypeNameToConfigurationAlreadyResolved;

        public FrameAssemblyConfigurationSystem(Document doc)
        {
            _doc = doc;
            _assemblyTypeNameToConfigurationAlreadyResolved = new Dictionary<string, string>();
        }

        /// <summary>
        /// Loads the repository on first access and reuses it afterwards.
        /// </summary>
        private AssemblyViewConfigRepository ConfigurationsRepository
        {
            get
            {
                if (_configurationsRepository is null)
                    _configurationsRepository = AssemblyViewConfigRepository.GetRepository(_doc);
                return _configurationsRepository;
            }
        }

        /// <summary>
        /// Returns the repository default, the configuration the user picks, or null if the pick
        /// dialog is cancelled. When every host is predefined, it returns the default rather than
        /// any host's own configuration.
        /// </summary>
        public IWorkShopmanager GetAssemblyConfigFramingTools(List<WallAndFrames> frameHosts)
        {
            var isPickConfigMode = AskForToPickConfiguration();
            if (isPickConfigMode)
            {
                // An empty host list leaves this true, so no dialog is shown; the loop stops at
                // the first host without a predefined configuration.
                var allPredefined = true;
                foreach (var wallAndFrame in frameHosts)
                {
                    allPredefined &= GetPredefinedAssemblyConfigurationFromTypeParameter(wallAndFrame.FrameHost.DirectFrameHost) != null;
                    if (!allPredefined)
                        break;
                }
                if (allPredefined)
                    isPickConfigMode = false;
            }
            // Returns null when the repository has no default. PickConfiguration then opens the
            // prompt with no preselected configuration name.
            IWorkShopmanager defaultConfiguration = ConfigurationsRepository.GetDefaultConfig()?.Item;
            //set not predifined
            if (isPickConfigMode)
                defaultConfiguration = PickConfiguration(defaultConfiguration, false);
            return defaultConfiguration;
        }

        /// <summary>
        /// Shows the configuration picker modally with conf preselected. Accepting returns the
        /// selected configuration and stores it as the new default; cancelling returns null.
        /// isUpdate switches the title and the confirm button text to the update wording.
        /// </summary>
        private IWorkShopmanager PickConfiguration(IWorkShopmanager conf, bool isUpdate)
        {
            // The progress bar is hidden while the modal dialog is open and shown again
            // afterwards, so it only returns if it was visible before.
            var extendedProgressBarIsShown = Progress.IsShown;
            if (extendedProgressBarIsShown)
                Progress.Hide(false);
            var form = new StartDimensioningVM(true, _doc, ConfigurationsRepository)
            {
                SelectedInfo = { ShowSelectedCounts = false },
                SelectedConfigurationName = conf?.ConfigurationName,
                ShowConfigs = (x, y) => ShowShopDrawingsForm(_doc, x, y)
            };
            var startCreateWindow = new StartCreateWindow(form)
            {
                MinWidth = 400,
                DataContext = form
            };
            startCreateWindow.groupBoxMark.Visibility = Visibility.Collapsed;
            if (isUpdate)
            {
                startCreateWindow.Title = FramingLocalizationUtils.GetString("cUpdateAssemblies", "");
                startCreateWindow.buttonCreate.Content = Ac.Mui.Localization.GetString("buttonOK");
            }
            else
            {
                startCreateWindow.Title = Ac.Mui.Localization.GetString("cCreateAssembly", "Create Assembly");
            }
            RevitOwnerWindowHandler.SetOwner(startCreateWindow);
            var result = startCreateWindow.ShowDialog();
            if (startCreateWindow.DialogResult == true)
            {
                conf = this.ConfigurationsRepository.GetConfiguration(form.SelectedConfigurationName);
                // Persisting the selected name as the default means the next call preselects the
                // same configuration.
                ConfigurationsRepository.DefaultConfigInfo.ConfigurationName = form.SelectedConfigurationName;
                ConfigurationsRepository.DefaultConfigInfo.Persist();
            }
            else
                conf = null;
            if (extendedProgressBarIsShown)
                Progress.Show(false);
            return conf;
        }

        /// <summary>
        /// Choosing only makes sense with at least two configurations; with zero or one, this is
        /// false.
        /// </summary>
        private bool AskForToPickConfiguration()
        {
            return ConfigurationsRepository.Configurations.Count() > 1;
        }

        public IWorkShopmanager GetAssemblyConfigFramingTools(Autodesk.Revit.DB.AssemblyInstance assemblie)
        {
            IWorkShopmanager result = GetAlreadyResolvedIfPossible(assemblie);
            if (result != null)
                return result;
            var frameAssemblyInfo = assemblie.Get();
            //if wall predefined assembly configuration
            if (frameAssemblyInfo.AssemblyConfiguration != null)//wall has predefined assembly configuration
            {
                // Matches by configuration name; if no configuration has the stored name, control
                // falls through to the default.
                result = ConfigurationsRepository.Configurations.Select(x => x.Item).FirstOrDefault(x => x.ConfigurationName == frameAssemblyInfo.AssemblyConfiguration.Name);
                if (result != null)
                {
                    OnResolved(assemblie, result);
                    return result;
                }
            }
            // Reads the default through the static repository call for the instance's document,
            // not through the cached ConfigurationsRepository.
            result = AssemblyViewConfigRepository.GetDefaultConfig(assemblie.Document);
            if (AskForToPickConfiguration())
                result = PickConfiguration(result, true);
            OnResolved(assemblie, result);
            return result;
        }

        private DefaultWorkShopmanager GetAlreadyResolvedIfPossible(Autodesk.Revit.DB.AssemblyInstance assemblie)
        {
            // Returns null when this type name has not been resolved yet.
            if (_assemblyTypeNameToConfigurationAlreadyResolved.ContainsKey(assemblie.AssemblyTypeName))
                return ConfigurationsRepository.GetConfiguration(_assemblyTypeNameToConfigurationAlreadyResolved[assemblie.AssemblyTypeName]);
            return null;
        }

        private void OnResolved(Autodesk.Revit.DB.AssemblyInstance assemblie, IWorkShopmanager configuration)
        {
            // A null result, such as a cancelled pick, is not cached, so the same type prompts
            // again next time; for each type name, the first resolved configuration is the one
            // kept.
            if (configuration is null || _assemblyTypeNameToConfigurationAlreadyResolved.ContainsKey(assemblie.AssemblyTypeName))
                return;

            _assemblyTypeNameToConfigurationAlreadyResolved.Add(assemblie.AssemblyTypeName, configuration.ConfigurationName);
        }
        

        public DefaultWorkShopmanager GetPredefinedAssemblyConfigurationFromTypeParameter(Element host)
        {
            // The parameter is read from the instance or its type; an empty or whitespace value
            // yields null instead of a lookup.
            var hostConfigurationName = host.GetParameterValueInstaceOrTypeAsStringNotNullable(
                        "Smart Assembly Configuration");
            if (!string.IsNullOrWhiteSpace(hostConfigurationName))
                return ConfigurationsRepository.GetConfiguration(hostConfigurationName);
            return null;
        }

        

        /// <summary>
        /// Used as the picker's ShowConfigs callback. It opens the workshop configuration editor
        /// modally and reports the dialog result and the name of the configuration active when it
        /// closed; any failure leaves the SMResult at its defaults.
        /// </summary>
        private static SMResult ShowShopDrawingsForm(Document doc, string activeConfigurationName, bool isEditWorkshopConfiguration)
        {
            var result = new SMResult();
            try
            {
                // Show wpf dialog
                var form = new FramingWorkshopConfigShower(doc)
#pragma warning disable CS0618 // Type or member is obsolete
                    .InitWorkshopDrawingForm(activeConfigurationName, isEditWorkshopConfiguration);
#pragma warning restore CS0618 // Type or member is obsolete

                var showResult = form.ShowDialog();
                // Reading the current configuration can fail independently, in which case Last
                // stays unset but ShowResult is still recorded.
                try
                {
                    result.Last = form.ConfigManager.GetCurentConfig().ConfigurationName;
                }
                catch
                { }

                result.ShowResult = showResult;
            }
            catch
            {

            }
            return result;
        }
    }
}
