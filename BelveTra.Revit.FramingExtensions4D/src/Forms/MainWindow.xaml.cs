/*
 * Hosts the framing configuration dialogs in one WPF window, and which Init runs decides the mode.
 * The direct modes (bracing, end segment, stud split, additional elements) build a
 * DefaultFrameInfoWPF at once. The list modes create a controller instead: the framing and details
 * controllers receive cbConfigs and its buttons, and the opening and opening join managers receive
 * this window. A chosen configuration is shown by BindConfigurationToView or BindCurrentConfig,
 * each building a new DefaultFrameInfoWPF, and assigning WPF resets DataContext and the tab list.
 * Which controller is non-null routes picker and filter changes, with _refreshControls or _reInit
 * carrying type and material changes into the current mode.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    /// The framing configuration window. A picker of saved configurations (cbConfigs with the save,
    /// save as, rename and delete buttons that the configuration controllers wire), the tabs of a
    /// DefaultFrameInfoWPF (listBox of its TreeTabs, tc of the selected tab's providers) and OK/Cancel.
    /// Each Init builds the DefaultFrameInfoWPF of one mode.
    /// </summary>
    public partial class MainWindow : Window, IBindCondigurationToFramingWindow
    {
        /// <summary>
        /// Fixed at construction and passed into every DefaultFrameInfoWPF the window builds.
        /// </summary>
        private readonly FrameHostType _frameHostType;
        private Document _doc;
        /// <summary>
        /// Set by every Init except the stud split one, which changes only _doc.
        /// </summary>
        private BeamTypesCahce _beamCache;
        /// <summary>
        /// Filled only by the details and framing list Inits.
        /// </summary>
        private BeamTypesCahce _globalDetails;
        /// <summary>
        /// Set only by the opening Init, from its frameConfiguration; BindCurrentConfig falls back
        /// to an empty DefaultFrameInfo when it is null, as in opening join mode.
        /// </summary>
        private DefaultFrameInfo _openingDefaults;
        private DefaultFrameInfoWPF _wpf;
        /// <summary>
        /// Non-null only in details mode; cbConfigs_SelectionChanged and
        /// GetCurrentlySelectedConfiguration route through it.
        /// </summary>
        private DetailsMultiConfigController _detailsController;
        /// <summary>
        /// Handed by ref to the details or framing controller, which may fill it; FilterChanged
        /// prefers it over the other refresh paths.
        /// </summary>
        private Action<ConfigurationType, StructuralMaterialType> _refreshControls;
        /// <summary>
        /// Set by the ShowDialogModify methods and used by FilterChanged when neither of the other
        /// refresh paths is there.
        /// </summary>
        private Action _reInit;

        /// <summary>Main framing configuration controller; null in the other modes.</summary>
        public MultiConfigController _ConfigController;

        /// <summary>
        /// Raised after cbConfigs_SelectionChanged has shown a framing configuration, with that
        /// configuration.
        /// </summary>
        public Action<FrameConfigurationInfo> ConfigurationChanged;
        /// <summary>
        /// Raised by BindCurrentConfig for opening and opening join configurations, never for
        /// details.
        /// </summary>
        public Action<IXmlConfigurationBase, FrameConfigurationData> OpenningConfigurationChanged;

        public MainWindow(FrameHostType frameHostType)
        {
            _frameHostType = frameHostType;
            InitializeComponent();
            // Both pickers list every enum member in declaration order, ConfigurationType.NONE and
            // StructuralMaterialType.Undefined included.
            cbConfigType.ItemsSource = Enum.GetValues(typeof(ConfigurationType));
            cbMaterialClass.ItemsSource = Enum.GetValues(typeof(StructuralMaterialType));
        }

        /// <summary>The logic of the shown tabs; setting it shows its TreeTabs.</summary>
        public DefaultFrameInfoWPF WPF
        {
            get => _wpf;
            set
            {
                _wpf = value;
                DataContext = value;
                // A null WPF empties the tab list.
                listBox.ItemsSource = value?.TreeTabs;
                if (listBox.Items.Count > 0)
                {
                    // The first tab is selected on every rebuild; with no tabs the selection is
                    // left as it is.
                    listBox.SelectedIndex = 0;
                }
            }
        }

        public IMultiConfigController ConfigController => _ConfigController;

        public FrameConfigurationInfo CurrentConfiguration { get; set; }

        public ITemporaryOpeningConfigOrOpeningToOpeningJoinManager OpeningConfigOrJoinedOpeningConfigController { get; set; }

        /// <summary>The opening configuration data edited (opening modes), handed to the missing types report.</summary>
        public FrameConfigurationData OpeningConfData { get; private set; }

        public CustomConnectionBase StudBlock { get; private set; }

        public MarkConfig MarkConf { get; set; }

        /// <summary>True when the window was closed before it was shown, by the missing types report.</summary>
        public bool FromWasClosedByMissingTypesReport { get; private set; }

        public ImageSource ImageTypePreview
        {
            get => imageTypePreview.Source;
            set => imageTypePreview.Source = value;
        }

        public void SetTitle(string title, Document doc = null, TotalFrame frame = null, string info = null)
        {
            // Empty parts and their separators drop out: title Framing, a document titled House
            // and no info give Framing - House.
            Title = string.Join(" - ", new[] { title, doc?.Title, info }.Where(x => !string.IsNullOrEmpty(x)));
        }

        public void InitDocumentAndBeams(Document doc, BeamTypesCahce beamCache)
        {
            _doc = doc;
            _beamCache = beamCache;
        }

        public void Init(BracingInfo bracingInfo, TotalFrame frame, Document doc, int mode, BeamTypesCahce beamCache)
        {
            InitDocumentAndBeams(doc, beamCache);
            // Bracing mode builds the tabs straight away, and no configuration controller is
            // created here.
            WPF = new DefaultFrameInfoWPF(bracingInfo, frame, doc, mode, this, beamCache, _frameHostType);
        }

        public void Init(EndFrameSegment endSegment, TotalFrame frame, Document doc, int mode, BeamTypesCahce beamCache)
        {
            // The frame dialog edits both end segments of the frame, the given one among them.
            InitDocumentAndBeams(doc, beamCache);
            WPF = new DefaultFrameInfoWPF(frame, doc, mode, beamCache, GLOBAL_SETTINGS.GlobalDetailsStatic, this, _frameHostType);
        }

        public void Init(StudSplitSettings splitSettings, TotalFrame frame, Document doc, int mode, FormShowReason formShowReason,
            string tabCaption, out SplitStudSettingsVm splitStudSettingsVm)
        {
            // Stud split mode skips InitDocumentAndBeams, leaving any earlier beam cache in place,
            // and hands back the split settings view model through out.
            _doc = doc;
            WPF = new DefaultFrameInfoWPF(splitSettings, frame, doc, mode, this, _frameHostType, formShowReason, tabCaption, out splitStudSettingsVm);
        }

        public void Init(AdditionalElementCreateData createData, TotalFrame frame, Document doc, int mode, BeamTypesCahce beamCache,
            FormShowReason formShowReason)
        {
            InitDocumentAndBeams(doc, beamCache);
            WPF = new DefaultFrameInfoWPF(createData, frame, doc, mode, this, beamCache, _frameHostType, formShowReason);
        }

        public void Init(AdditionalVerticalInfo info, TotalFrame frame, Document doc, int mode, BeamTypesCahce beamCache, bool isModify,
            AdditionalElementType additionalElementType, bool showSelectStartOffsetElementButton)
        {
            InitDocumentAndBeams(doc, beamCache);
            WPF = new DefaultFrameInfoWPF(info, frame, doc, mode, this, beamCache, _frameHostType, isModify, additionalElementType,
                showSelectStartOffsetElementButton);
        }

        /// <summary>Opening configurations of one opening type: the picker lists them, the selected one is bound.</summary>
        public void Init(FrameConfigurationData confData, FrameConfigurationInfo frameConfiguration, Document doc, BeamTypesCahce beamCache,
            string activateConfiguration, StructuralMaterialType mt)
        {
            InitDocumentAndBeams(doc, beamCache);
            OpeningConfData = confData;
            // A null frameConfiguration leaves StudBlock and _openingDefaults null.
            StudBlock = frameConfiguration?.DefaultVerticalStudsInfo?.Block;
            _openingDefaults = frameConfiguration;
            OpeningConfigOrJoinedOpeningConfigController =
                new FrameInfoOpeningConfigManager(confData, frameConfiguration, this, doc, activateConfiguration, mt, beamCache);
            // On a first fill WPF is still null and CC is set later by BindCurrentConfig; an
            // existing WPF has its CC switched to the new controller right away.
            if (WPF != null)
            {
                WPF.CC = OpeningConfigOrJoinedOpeningConfigController;
            }
        }

        /// <summary>Opening to opening join configurations of the join type of confData.</summary>
        public void InitWindowWindowJoin(FrameConfigurationData confData, Document doc, BeamTypesCahce beamCache, string activateConfiguration,
            StructuralMaterialType mt, IBindCondigurationToFramingWindow bindConfigImplementation)
        {
            InitDocumentAndBeams(doc, beamCache);
            OpeningConfData = confData;
            OpeningConfigOrJoinedOpeningConfigController =
                new JoinedOpeningConfigManager(confData, this, doc, activateConfiguration, mt, beamCache, bindConfigImplementation);
            if (WPF != null)
            {
                WPF.CC = OpeningConfigOrJoinedOpeningConfigController;
            }
        }

        /// <summary>Frame details configurations of the repository; the controller binds the selected one.</summary>
        public void Init(Document doc, BeamTypesCahce beamCache, BeamTypesCahce globalDetails, bool showTypesValidation,
            FrameDetailsConfigurationRepository repository, Func<string> getLastUsedConfigurationName)
        {
            InitDocumentAndBeams(doc, beamCache);
            _globalDetails = globalDetails;
            // _refreshControls goes by ref so the controller can set the type and material refresh
            // that FilterChanged calls.
            _detailsController = new DetailsMultiConfigController(this, repository, getLastUsedConfigurationName, doc, cbConfigs, btSave, btSaveAs,
                btRename, btDelete, beamCache, globalDetails, ref _refreshControls);
        }

        /// <summary>Framing configurations: the controller lists them and binds the selected one; Save writes it.</summary>
        public void Init(Document doc, BeamTypesCahce beamCache, BeamTypesCahce globalDetails)
        {
            InitDocumentAndBeams(doc, beamCache);
            _globalDetails = globalDetails;
            _ConfigController = new MultiConfigController(doc, cbConfigs, btSave, btSaveAs, btRename, btDelete, beamCache, globalDetails, ref _refreshControls);
            // Only framing mode hooks btSave_Click here.
            btSave.Click += btSave_Click;
            // The controller selected its first configuration before it was set here: shown again with it.
            cbConfigs_SelectionChanged(cbConfigs, null);
        }

        /// <summary>The tabs are written into the selected framing configuration, which is then saved.</summary>
        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is saved when no configuration is selected.
                FrameConfigurationInfo configuration = _ConfigController.GetCurrentlySelectedConfiguration();
                if (configuration != null)
                {
                    WPF?.PersistDefaultSettings(_doc);
                    WallPlusConfigRepository.GetCachedConfigurationsRepository(true).Persist(configuration, null, "");
                }
            }
            catch
            {
            }
        }

        public FrameDetailsConfiguration GetCurrentlySelectedConfiguration()
        {
            // Null in every mode but details, where the details controller answers.
            return _detailsController?.GetCurrentlySelectedConfiguration();
        }

        public void BindCurrentConfig(IXmlConfigurationBase configBase, StructuralMaterialType materialType, ConfigurationType ct)
        {
            // Fills in an empty types filter, and enables extended ends only when the wood tool is
            // active.
            BindCurrentConfig(configBase, materialType, DefaultFrameInfoWPF.GetEmptyTypesFilter(), GLOBAL_STATE.IsWoodTool(), ct);
        }

        /// <summary>Shows the configuration: a DefaultFrameInfoWPF for its kind (details, opening, opening join).</summary>
        public void BindCurrentConfig(IXmlConfigurationBase configBase, StructuralMaterialType materialType, TypesFilter typesFilter,
            bool extendEndsEnabled, ConfigurationType ct)
        {
            // The kind of configBase picks the constructor; anything else, null included, returns
            // before WPF is touched or an event is raised.
            if (configBase is FrameDetailsConfiguration details)
            {
                WPF = new DefaultFrameInfoWPF(details, _doc, _globalDetails, this, _frameHostType, ct, _refreshControls, materialType);
            }
            else if (configBase is FrameInfoOpeningConfig openingConfig)
            {
                // Needs OpeningConfData from an opening Init, since its OpeningType is read here.
                WPF = new DefaultFrameInfoWPF(OpeningConfData.OpeningType, typesFilter, extendEndsEnabled, _openingDefaults ?? new DefaultFrameInfo(),
                    openingConfig, _doc, _beamCache, this, _frameHostType, ct, materialType);
            }
            else if (configBase is JoinedOpeningConfig joinedOpeningConfig)
            {
                WPF = new DefaultFrameInfoWPF(joinedOpeningConfig.JoinType, _openingDefaults ?? new DefaultFrameInfo(), extendEndsEnabled,
                    joinedOpeningConfig, _doc, _beamCache, this, _frameHostType, ct, materialType, typesFilter);
            }
            else
            {
                return;
            }

            // FormMultiConfigController is null outside framing mode and CC is null in details
            // mode; both are set again on every new WPF.
            WPF.FormMultiConfigController = _ConfigController;
            WPF.CC = OpeningConfigOrJoinedOpeningConfigController;
            if (!(configBase is FrameDetailsConfiguration))
            {
                OpenningConfigurationChanged?.Invoke(configBase, OpeningConfData);
            }
        }

        /// <summary>Shows the framing configuration in a new DefaultFrameInfoWPF.</summary>
        public void BindConfigurationToView(FrameConfigurationInfo configuration)
        {
            CurrentConfiguration = configuration;
            // CurrentConfiguration is stored first, and the configuration's own ConfigType decides
            // the mode of the new tabs.
            WPF = new DefaultFrameInfoWPF(configuration, _doc, _beamCache, _globalDetails, this, _frameHostType,
                configuration.DefaultCommonFramingSettings.ConfigType, _refreshControls);
            WPF.FormMultiConfigController = _ConfigController;
        }

        public void ShowWariningLabelIfConfigHasInvalidTypes(FrameConfigurationInfo configuration)
        {
            // A null configuration hides the label just as a valid one does.
            labelInvalidTypes.Visibility = configuration != null && !configuration.IsValid ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowOldOpeningsWillBeReplacedWithCutomOpeningsWarning()
        {
            labelOpeningsWarning.Visibility = Visibility.Visible;
        }

        /// <summary>The selected configuration is shown again (also called after its missing types were replaced).</summary>
        public void cbConfigs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The opening and details controllers follow the picker themselves; a call from
                // elsewhere (the missing types were replaced) shows their configuration again.
                if (OpeningConfigOrJoinedOpeningConfigController != null)
                {
                    if (sender != cbConfigs)
                    {
                        // The opening controller is refreshed with the material from GLOBAL_STATE,
                        // not from cbMaterialClass.
                        OpeningConfigOrJoinedOpeningConfigController.RefreshControls(GLOBAL_STATE.GetCurrentStructuralMaterialType());
                    }
                    return;
                }

                if (_detailsController != null)
                {
                    if (sender != cbConfigs)
                    {
                        // A details configuration shown again is always bound as wood, whatever
                        // cbMaterialClass shows.
                        BindCurrentConfig(_detailsController.GetCurrentlySelectedConfiguration(), StructuralMaterialType.Wood, ConfigurationType.Wood);
                    }
                    return;
                }

                // The framing controller's selection wins; without that controller the picker's
                // item is used when it is a FrameConfigurationInfo, and otherwise nothing changes.
                FrameConfigurationInfo configuration = _ConfigController?.GetCurrentlySelectedConfiguration() ?? cbConfigs.SelectedItem as FrameConfigurationInfo;
                if (configuration == null)
                {
                    return;
                }

                // The view is rebuilt before the warning, the controller's controls and
                // ConfigurationChanged, so listeners already see the new tabs.
                BindConfigurationToView(configuration);
                ShowWariningLabelIfConfigHasInvalidTypes(configuration);
                _ConfigController?.SetConfigurationControls();
                ConfigurationChanged?.Invoke(configuration);
            }
            catch
            {
            }
        }

        /// <summary>The configuration type or material changed: the controller filters its list, a modify dialog is filled anew.</summary>
        private void FilterChanged(object sender, SelectionChangedEventArgs e)
        {
            // An unselected picker counts as ConfigurationType.NONE or
            // StructuralMaterialType.Undefined.
            ConfigurationType ct = cbConfigType.SelectedItem is ConfigurationType c ? c : ConfigurationType.NONE;
            StructuralMaterialType mt = cbMaterialClass.SelectedItem is StructuralMaterialType m ? m : StructuralMaterialType.Undefined;
            // Only one refresh path runs: the controller's refresh first, then the opening
            // controller, which takes only the material, then the modify dialog's reInit.
            if (_refreshControls != null)
            {
                _refreshControls(ct, mt);
            }
            else if (OpeningConfigOrJoinedOpeningConfigController != null)
            {
                OpeningConfigOrJoinedOpeningConfigController.RefreshControls(mt);
            }
            else
            {
                _reInit?.Invoke();
            }
        }

        public void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window, and ShowDialog then returns true.
            DialogResult = true;
        }

        public void HideTreeView()
        {
            // The tree column shrinks to zero width, and the splitter is disabled so it cannot be
            // dragged open again.
            grid.ColumnDefinitions[0].Width = new GridLength(0);
            gridSplitter.IsEnabled = false;
        }

        public void HideMaterialClass()
        {
            labelMaterialClass.Visibility = Visibility.Collapsed;
            cbMaterialClass.Visibility = Visibility.Collapsed;
        }

        public void HideConfigurationButtons()
        {
            // btSaveA is collapsed along with the four buttons the controllers receive.
            foreach (UIElement button in new UIElement[] { btSave, btSaveA, btSaveAs, btRename, btDelete })
            {
                button.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Shows the dialog of an additional element; reInit fills it anew when the material changes.</summary>
        public bool? ShowDialogModifyAdditional(Action reInit)
        {
            // reInit stays stored after the dialog closes; only FilterChanged reads it, and only
            // when no controller refresh is set.
            _reInit = reInit;
            return ShowDialog();
        }

        public bool? ShowDialogModifySupportStud(Action reInit)
        {
            _reInit = reInit;
            return ShowDialog();
        }

        protected override void OnClosed(EventArgs e)
        {
            FromWasClosedByMissingTypesReport = !IsLoaded;
            base.OnClosed(e);
        }
    }
}
