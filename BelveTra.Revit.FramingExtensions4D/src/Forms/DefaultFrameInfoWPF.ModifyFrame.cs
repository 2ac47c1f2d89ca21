/*
 * Builds the edit-an-existing-frame setup of the settings window. The constructor reads a
 * TotalFrame, derives its default frame info, then creates view models for studs, offsets, plates,
 * filters, tool settings, ridge, noggings, cut openings, bracing and end connections. It groups
 * each set under a named node in treeTabs. Nogging managers come from two helper methods that are
 * also stored as refresh delegates, so invoking a delegate rebuilds that manager. The order
 * matters: defaults are prepared before rule parameters are built, and the frame's managers are
 * initialized before the view models that read them are created. After that, beam type rule
 * parameters are re-fired.
 */
using BelveTra.CommonControls.Filtering;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using WinFormsVisibility = System.Windows.Visibility;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Ridge;
namespace BelveTra.Revit.FramingExtensions4D.Forms {
    public partial class DefaultFrameInfoWPF {

        /// <summary>
        /// The chained constructor runs first with the host type and the frame's filter, before any
        /// of the assignments below.
        /// </summary>
        public DefaultFrameInfoWPF(TotalFrame frame, Document doc, int mode, BeamTypesCahce beamCache, BeamTypesCahce globalDetails, MainWindow mainWindow, FrameHostType ft)
            : this(ft, frame.CommonWallFrameInfo.Filter) {
            // The wood-formula flag is reused as the extend-ends switch passed to the nogging and
            // bracing view models below.
            bool extendEndsEnabled = frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements;
            _formWindow = mainWindow;
            _mode = mode;
            _frame = frame;
            _defaultsFrameInfo = _frame.GetDefaultFrameInfo();
            _doc = doc;
            // Stud values must be copied into the defaults before CreateRuleParameters at the stud
            // step, or the stud tab would be built from stale default values.
            _frame.CopyCommonWallFrameInfoStudInfoToDefaultVerticalStudsInfo(_defaultsFrameInfo);

            var mt = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            var ct = _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType;

            // Any exception here is swallowed, leaving the default DGR1 unchanged.
            try {
                _defaultsFrameInfo.DefaultVerticalStudsInfo.DGR1 = _frame.CommonWallFrameInfo.DGR1;
            } catch { }

            #region init rule parameters
            #region Vertical Studs
            // Stud rule parameters are bound to the configuration type, the shared types filter
            // and the event aggregator, which later links them to the plate and nogging view
            // models created with the same aggregator.
            _defaultsFrameInfo.DefaultVerticalStudsInfo.CreateRuleParameters(doc, "", "    ", beamCache, _typesFilter, ct, _eventAggregator, true);

            _defaultsFrameInfo.DefaultWallOffsetsInfo.CreateRuleParameters(frame.CommonWallFrameInfo.ToolsSettings, doc, "", "    ");
            _defaultsFrameInfo.DefaultWallCommonInfo.CreateRuleParameters(doc, "", "    ");

            // The handler is attached only after the rule parameters exist, so their creation does
            // not trigger it.
            _defaultsFrameInfo.DefaultVerticalStudsInfo.PropertyChangedHandler = new System.ComponentModel.PropertyChangedEventHandler(VerticalStudPropertyChanged);

            // First throws if no "ruleStudSpacingVM" parameter exists, and the cast yields null
            // for another value type; the empty catch swallows both, so the window still opens
            // without this spacing setup.
            try {
                var ruleStudSpacing = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "ruleStudSpacingVM");
                var vm = ruleStudSpacing.ValueObject as VerticalSpacingVM;
                // The free-both-ends controls are shown only when the frame's stored spacing type
                // is FreeBoth.
                vm.FreeBothEndsVisible = frame.CommonWallFrameInfo.StudSpacingType == SpacingType.FreeBoth;
                ruleStudSpacing.ValueString = vm.StudSpacingType.ToString();
                // Calling the handler directly with null event args applies the spacing-dependent
                // state once at startup, since no property change has fired yet.
                VerticalStudPropertyChanged(ruleStudSpacing, null);
            } catch { }

            #endregion
            #endregion

            // Nodes are added in this order: wall framing, ridge, nogging, vertical nogging, cut
            // openings, brace, end connections, details.
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            #region UnDisplayed
            // Offset rule parameters are appended to the common info list, so they appear inside
            // the common tab; the offsets provider itself is never added as a tab.
            foreach (var rp in _defaultsFrameInfo.DefaultWallOffsetsInfo.RuleParameters) {
                _defaultsFrameInfo.DefaultWallCommonInfo.RuleParameters.Add(rp);
            }

            instanceToolSettingsVM = new InstanceToolSettingsVM(frame.CommonWallFrameInfo.ToolsSettings, ct);
            instanceToolSettingsVM.CreateRuleParameters(doc, mt, false);
            // The type settings view model receives ShowHideTypesFilterTab as a callback and is
            // not placed in any tree node here.
            typeToolSettingsVM = new TypeToolSettingsVM(frame.CommonWallFrameInfo.ToolsSettings, doc, ShowHideTypesFilterTab);

            typeToolSettingsVM.CreateRuleParameters(doc, mt, true);

            _filterTypesVm = new FilterTypesVm(_typesFilter, null);
            // The filter tab starts visible only when the frame's tool settings activate the types
            // filter.
            _filterTypesVm.IsVisible = frame.CommonWallFrameInfo.ToolsSettings.ActivateTypesFilter;
            _filterTypesVm.CreateCustomJoinRuleParameters(doc, beamCache, true);
            #endregion

            _plateVmsManager = new PlateVmsManager(doc, _defaultsFrameInfo, _eventAggregator, frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements);
            _plateVmsManager.Create(beamCache, ct, mt, _typesFilter);


            #region add tabs
            // Wall framing tabs appear in this order: common, studs, each plate tab from the
            // manager, types filter, then instance tool settings.
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                _defaultsFrameInfo.DefaultWallCommonInfo,
                _defaultsFrameInfo.DefaultVerticalStudsInfo
            };
            tabs.AddRange(_plateVmsManager.GetTabs());
            tabs.Add(_filterTypesVm);
            tabs.Add(instanceToolSettingsVM);
            var standartWall = new NameIRuleParameterProviderExtended(treeInfo.WallFraming.DisplayName, tabs, "WallFraming", WinFormsVisibility.Collapsed);
            standartWall.ImageResourceName = treeInfo.WallFraming.ResourceImage;
            treeTabs.Add(standartWall);
            #endregion

            //define managers that need to create edit UI and save holder generators for opening
            NoggingsManagerUtils.InitAllNoggingsManagers(null, _frame, _defaultsFrameInfo, doc, false);

            // These three calls must precede the nogging and bracing sections, which read
            // _frame.BracingManager, BracingGroupManager and the nogging managers.
            _frame.InitAdditionalManagerIfEmpty();
            _frame.InitBracingManagerIfEmpty(_defaultsFrameInfo);
            _frame.InitBracingGroupManagerIfEmpty(_defaultsFrameInfo);

            #region ridge tabs
            _ridgeVmsManager = new RidgeVmsManager(_doc, _defaultsFrameInfo.RidgeSettings, _eventAggregator);
            _ridgeVmsManager.Create(beamCache, ct, mt, _typesFilter);
            var ridge = new NameIRuleParameterProviderExtended(treeInfo.Ridge.DisplayName, _ridgeVmsManager.GetTabs(), "Ridge", WinFormsVisibility.Collapsed);
            ridge.ImageResourceName = treeInfo.Ridge.ResourceImage;
            treeTabs.Add(ridge);
            #endregion

            #region Nogging
            //What to do when long noggings are changed
            CreateInitStandardNoggingManagersModifyFrameCommand(doc, beamCache, ct, extendEndsEnabled, mt);
            // The standard manager is built once now, and the same construction is kept as a
            // delegate so it can be rebuilt with identical arguments.
            RefreshStandardNoggingManagers = (() => CreateInitStandardNoggingManagersModifyFrameCommand(doc, beamCache, ct, extendEndsEnabled, mt));

            //What to do when vertical noggings are changed

            CreateInitVerticalNoggingManagersModifyFrameCommand(doc, beamCache, ct, extendEndsEnabled, mt);
            RefreshVerticalNoggingManagers = (() => CreateInitVerticalNoggingManagersModifyFrameCommand(doc, beamCache, ct, extendEndsEnabled, mt));

            CreateInitVerticalNoggingManagersModifyFrameCommand(doc, beamCache, ct, extendEndsEnabled, mt);
            RefreshVerticalNoggingManagers = (() => CreateInitVerticalNoggingManagersModifyFrameCommand(doc, beamCache, ct, extendEndsEnabled, mt));

            //What to do when VerticalFreeNogging is changed
            VerticalFreeNoggingsManager = new NoggingInfoVmsManager();
            // Exactly one free vertical nogging view model is created, always with index 1, from
            // the frame's single free nogging manager.
            VerticalFreeNoggingsManager.Add(
                NoggingVmFactory.CreateStandard(
                    _frame.VerticalFreeNoggingManager.Settings,
                    ct,
                    TypeOfNogging.VerticalFreeNogging,
                        1,
                        _typesFilter, extendEndsEnabled, doc, _eventAggregator));
            VerticalFreeNoggingsManager.CreateRuleParameters(doc, "", beamCache, ct, mt);
            // The nogging node takes the view models of the manager built above; SetTreeNode gives
            // that manager its node and the frame.
            var noggingTab = new NameIRuleParameterProviderExtended(treeInfo.Nogging.DisplayName, new ObservableCollectionEx<IRuleParameterExtendedProvider>(StandartNoggingsManager.ViewModels), "Nogging", WinFormsVisibility.Collapsed);
            StandartNoggingsManager.SetTreeNode(noggingTab, _frame);
            noggingTab.ImageResourceName = treeInfo.Nogging.ResourceImage;
            treeTabs.Add(noggingTab);

            // The vertical nogging node lists the numbered vertical noggings first, followed by
            // the free vertical nogging.
            var verticalNoggingTab = new ObservableCollectionEx<IRuleParameterExtendedProvider>(VerticalNoggingsManager.ViewModels);
            verticalNoggingTab.AddRange(VerticalFreeNoggingsManager.ViewModels);
            var ntv = new NameIRuleParameterProviderExtended(treeInfo.VerticalNogging.DisplayName, verticalNoggingTab, "VerticalNogging", WinFormsVisibility.Collapsed);
            ntv.ImageResourceName = treeInfo.VerticalNogging.ResourceImage;

            VerticalNoggingsManager.SetTreeNode(ntv, _frame);
            treeTabs.Add(ntv);
            #endregion

            #region CutOpenings

            CutOpeningNoggingsManager = new NoggingInfoVmsManager();

            // Indices start at 1 and increase per manager, so three cut-opening managers are
            // numbered 1, 2 and 3; these always pass false for extend ends.
            int i = 1;
            foreach (var settings in _frame.CutOpeningNoggingManagers.Managers) {
                CutOpeningNoggingsManager.Add(
                    NoggingVmFactory.CreateStandard(settings.Settings, ct,
                         TypeOfNogging.CutOpeningsNogging,
                         i++, _typesFilter,
                         false, doc, _eventAggregator));
            }
            CutOpeningNoggingsManager.CreateRuleParameters(doc, "", beamCache, ct, mt);

            var cNoggingTab = new NameIRuleParameterProviderExtended(treeInfo.CutOpenings.DisplayName, new ObservableCollectionEx<IRuleParameterExtendedProvider>(CutOpeningNoggingsManager.ViewModels), "CutOpenings", WinFormsVisibility.Collapsed);
            cNoggingTab.ImageResourceName = treeInfo.CutOpenings.ResourceImage;
            treeTabs.Add(cNoggingTab);
            #endregion

            #region Corners
            // Wall bracing and corner bracing use two separate BracingInfoVM instances over
            // BracingSettings and CornerBracingSettings.
            _bracingInfoVM = new BracingInfoVM(_frame.BracingManager.BracingSettings, _typesFilter, ct, extendEndsEnabled);
            _bracingInfoVM.CreateRuleParameters(doc, beamCache, ct);
            _bracingCornerInfoVM = new BracingInfoVM(_frame.BracingManager.CornerBracingSettings, _typesFilter, ct, extendEndsEnabled);
            _bracingCornerInfoVM.CreateRuleParameters(doc, beamCache, ct);
            // The group view model is opened with ModifyTypeConfiguration as its show reason.
            _bracingGroupInfoVM = new BraceGroupSettingsVM(
                _frame.BracingGroupManager.Settings,
                FormShowReason.ModifyTypeConfiguration,
                _typesFilter, ct, extendEndsEnabled
                );
            _bracingGroupInfoVM.CreateRuleParameters(doc, "", beamCache, ct);
            var tab = new NameIRuleParameterProviderExtended(treeInfo.Brace.DisplayName,
                new ObservableCollectionEx<IRuleParameterExtendedProvider> { _bracingInfoVM, _bracingCornerInfoVM, _bracingGroupInfoVM }
                , "Brace", WinFormsVisibility.Collapsed);
            tab.ImageResourceName = treeInfo.Brace.ResourceImage;
            treeTabs.Add(tab);
            #endregion

            #region UglyConnections(Unreal Bros)
            // End connections are built from the frame's left and right end segments.
            _bothFrameEndsModifyVm = new BothEndModifyVmManager(frame.GetLeftEndFrameSegment(), frame.GetRightEndFrameSegment(),
                frame, doc, beamCache, _eventAggregator);
            var fTab = new NameIRuleParameterProviderExtended(treeInfo.FConnection.DisplayName, _bothFrameEndsModifyVm.GetTabs(), "FConnection", WinFormsVisibility.Collapsed);
            fTab.ImageResourceName = treeInfo.FConnection.ResourceImage;
            treeTabs.Add(fTab);
            #endregion

            #region Details on horizontal elements
            // The details node holds one placeholder view model whose single rule parameter only
            // carries the "DetailsTempImage" tooltip.
            var h = new VerticalHolesElementVM() { RuleParameters = new ObservableCollectionEx<RuleParameterExtended> { new RuleParameterExtended { ToolTipDescription = "DetailsTempImage" } }, DisplayName = "Details" };
            var t = new NameIRuleParameterProviderExtended("Details", new ObservableCollectionEx<IRuleParameterExtendedProvider>(new List<VerticalHolesElementVM> { h }), "Details", WinFormsVisibility.Collapsed);
            t.ImageResourceName = treeInfo.DetailsOnHorElements.ResourceImage;
            // The details node is visible only when GLOBAL_SETTINGS.OPEN_ALL_TREE is set.
            t.IsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
            treeTabs.Add(t);
            #endregion
            // These final calls run after every node exists, so beam type re-triggering and
            // configuration re-init reach all view models created above.
            RefreshData();

            ReTriggerBeamTypes(_defaultsFrameInfo);

            ReInitByConfigurationType(_frame.GetConfigurationType());

            // End connection beam types are re-fired last, after configuration-type
            // re-initialization.
            _bothFrameEndsModifyVm.RetriggerBeamTypes();

        }

        /// <summary>
        /// Each call replaces VerticalNoggingsManager with a new instance, with indices restarting
        /// at 1, so any tree node built from the previous manager keeps the old view models until
        /// it is rebuilt.
        /// </summary>
        private void CreateInitVerticalNoggingManagersModifyFrameCommand(Document doc, BeamTypesCahce beamCache, ConfigurationType ct, bool extendEndsEnabled, StructuralMaterialType mt) {
            VerticalNoggingsManager = new NoggingInfoVmsManager();

            int i = 1;
            foreach (var settings in _frame.VerticalNoggingManagers.Managers) {
                VerticalNoggingsManager.Add(NoggingVmFactory.CreateStandard(settings.Settings, ct, TypeOfNogging.VerticalNogging, i++, _typesFilter, extendEndsEnabled, doc, _eventAggregator));
            }
            VerticalNoggingsManager.CreateRuleParameters(doc, "", beamCache, ct, mt);
        }

        /// <summary>
        /// Rebuilds StandartNoggingsManager from the frame's long nogging managers, with the same
        /// numbering from 1 as the vertical variant.
        /// </summary>
        private void CreateInitStandardNoggingManagersModifyFrameCommand(Document doc, BeamTypesCahce beamCache,
            ConfigurationType ct, bool extendEndsEnabled, StructuralMaterialType mt) {
            StandartNoggingsManager = new NoggingInfoVmsManager();

            int i = 1;
            foreach (var settings in _frame.NoggingManagers.Managers) {
                StandartNoggingsManager.Add(NoggingVmFactory.CreateStandard(settings.Settings, ct, TypeOfNogging.LongNogging, i++, _typesFilter, extendEndsEnabled, doc, _eventAggregator));
            }
            StandartNoggingsManager.CreateRuleParameters(doc, "", beamCache, ct, mt);
        }

        /// <summary>
        /// Each lookup name is the provider's GroupName followed by "ruleBeamType", so a group
        /// named "X" matches "XruleBeamType". FirstOrDefault passes null when nothing matches. Each
        /// call has its own try, so one failure does not skip the rest.
        /// </summary>
        private void ReTriggerBeamTypes(DefaultFrameInfo defaultsFrameInfo) {
            try {
                RetriggerRuleParameter(defaultsFrameInfo.DefaultWallOffsetsInfo.RuleParameters.FirstOrDefault(x => x.Name == defaultsFrameInfo.DefaultWallOffsetsInfo.GroupName + "ruleBeamType"));
            } catch { }

            try {
                RetriggerRuleParameter(defaultsFrameInfo.DefaultWallCommonInfo.RuleParameters.FirstOrDefault(x => x.Name == defaultsFrameInfo.DefaultWallCommonInfo.GroupName + "ruleBeamType"));
            } catch { }

            try {
                RetriggerRuleParameter(_bracingInfoVM.RuleParameters.FirstOrDefault(x => x.Name == _bracingInfoVM.GroupName + "ruleBeamType"));
            } catch { }

            try {
                RetriggerRuleParameter(_bracingCornerInfoVM.RuleParameters.FirstOrDefault(x => x.Name == _bracingCornerInfoVM.GroupName + "ruleBeamType"));
            } catch { }

            try {
                RetriggerRuleParameter(_bracingGroupInfoVM.RuleParameters.FirstOrDefault(x => x.Name == _bracingGroupInfoVM.GroupName + "ruleBeamType"));
            } catch { }
            try {
                // The group view model is also searched under the fixed name
                // "HorizontalTypeVmruleBeamType", independent of its GroupName.
                RetriggerRuleParameter(_bracingGroupInfoVM.RuleParameters.FirstOrDefault(x => x.Name == "HorizontalTypeVmruleBeamType"));
            } catch { }
        }
    }
}
