/*
 * Builds the whole settings tree of the framing defaults window in one constructor. It creates a
 * view model for each group of framing rules: studs, offsets, common settings, tool settings,
 * plates, openings, joins, ridge, noggings, bracing and cut openings. Each one gets its rule
 * parameters from the document and the beam type cache. The view models are grouped into named
 * tabs and appended to treeTabs in a fixed order. Some join view models are shared between several
 * tabs. Most builders share _typesFilter, _eventAggregator and one wood-formula flag. After the
 * tree is built, a few change handlers are replayed and the window is refreshed.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;


using BelveTra.Revit.FramingExtensions4D.Classes.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Configuration.ConfigurationFilters;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.Extentions;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using JoinTypes = BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Ridge;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    public partial class DefaultFrameInfoWPF
    {
        /// <summary>
        /// Chains to the (ft, filter) constructor first. This body reads _typesFilter and
        /// _eventAggregator but never assigns them, so they must be ready once that chained
        /// constructor returns.
        /// </summary>
        public DefaultFrameInfoWPF(DefaultFrameInfo defaultsFrameInfo, Document doc, BeamTypesCahce beamCache,
                BeamTypesCahce globalDetails, Forms.MainWindow mainWindow, FrameHostType ft, ConfigurationType ct,
                System.Action<ConfigurationType, StructuralMaterialType> refreshControls)
                : this(ft, defaultsFrameInfo.DefaultWallFrame.Filter)
        {
            // Read once from the wall frame tool settings. It is then handed unchanged to the
            // join, nogging and bracing view models, so they all agree on whether wood formulas
            // are enabled.
            bool enableFormulasForWoodElements = defaultsFrameInfo.DefaultWallFrame.ToolsSettings.EnableFormulasForWoodElements;

            // Kept for later use by other members of the partial class; this body only stores
            // these four values.
            _refreshControls = refreshControls;
            _formWindow = mainWindow;
            _doc = doc;
            _defaultsFrameInfo = defaultsFrameInfo;

            // Stud, offset and common rule parameters are built before any handler is attached or
            // any parameter is looked up by name below. Both of those steps need the
            // RuleParameters collections to exist.
            _defaultsFrameInfo.DefaultVerticalStudsInfo.CreateRuleParameters(doc, "", "    ", beamCache,
                _typesFilter, ct, _eventAggregator, false);
            _defaultsFrameInfo.DefaultWallOffsetsInfo.CreateRuleParameters(_defaultsFrameInfo.DefaultWallFrame.ToolsSettings, doc, "", "    ");
            _defaultsFrameInfo.DefaultWallCommonInfo.CreateRuleParameters(doc, "", "    ");

            StructuralMaterialType st = GLOBAL_STATE.GetCurrentStructuralMaterialType();

            treeInfo = new TreeNodesInfoVM(GLOBAL_STATE.FRAME_HOST_TYPE, st);

            // With weak events on, the stud handler is attached through a weak wrapper whose
            // lambda unsubscribes it from RuleParameters.PropertyChanged. Any exception while
            // wiring it is swallowed, so the window still opens without that handler.
            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                try
                {
                    ObservableRuleParametersExtensions.SetPropertyChangedEventHandler(
                       _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters,
                       EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(VerticalStudPropertyChanged,
                       h => _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.PropertyChanged -= h));
                }
                catch { }
            }
            else
            {
                // Without weak events, the handler is assigned directly to the studs info, which
                // then holds a normal reference to this window's method.
                _defaultsFrameInfo.DefaultVerticalStudsInfo.PropertyChangedHandler = VerticalStudPropertyChanged;
            }

            try
            {
                // First throws if no parameter is named "ruleStudSpacingVM". A missing parameter,
                // or a value that is not a VerticalSpacingVM, makes the whole block be skipped by
                // the empty catch.
                RuleParameterExtended sr = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "ruleStudSpacingVM");
                VerticalSpacingVM vs = sr.ValueObject as VerticalSpacingVM;
                // The free-both-ends option is hidden in this window, and ValueString is resynced
                // to the current spacing type. For example, a StudSpacingType of X gives a
                // ValueString of "X".
                vs.FreeBothEndsVisible = false;
                sr.ValueString = vs.StudSpacingType.ToString();
                // Calls the handler directly with null event args, so stud-dependent settings
                // react to the loaded spacing as though it had just changed.
                VerticalStudPropertyChanged(sr, null);
            }
            catch { }

            // Offset parameters are appended into the common info's collection, so they also
            // appear wherever the common parameter list is shown.
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            foreach (RuleParameterExtended rp in _defaultsFrameInfo.DefaultWallOffsetsInfo.RuleParameters)
                _defaultsFrameInfo.DefaultWallCommonInfo.RuleParameters.Add(rp);

            CommonSettingsVm = new Classes.DataClasses.DefaultConfig.ViewModel.CommonFramingSettingsVM(
                            _defaultsFrameInfo.DefaultCommonFramingSettings, _typesFilter, ct);
            // Common settings take their config type from the stored defaults rather than from ct.
            // Their changes are routed to this window's PropertyChanged.
            CommonSettingsVm.CreateRuleParameters(doc, "", beamCache, defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);
            CommonSettingsVm.PropertyChangedHandler = PropertyChanged;

            // The shared tool configuration is loaded and then overwritten with the instance
            // fields of this frame's own tool settings. The instance and type tool view models
            // below are built on conf, not on toolsSettings.
            ToolSettings conf = ToolSettings.GetConfig();
            ToolSettings toolsSettings = _defaultsFrameInfo.DefaultWallFrame.ToolsSettings;
            conf.SetInstanceParameterFields(toolsSettings);

            instanceToolSettingsVM = new Classes.DataClasses.DefaultConfig.ViewModel.InstanceToolSettingsVM(conf, ct);

            // Offset info listens to instance tool setting changes, so offsets can follow tool
            // changes made in this window.
            instanceToolSettingsVM.PropertyChangedHandler += _defaultsFrameInfo.DefaultWallOffsetsInfo.ToolSettingsPropertyChanged;
            instanceToolSettingsVM.CreateRuleParameters(doc, st, false);

            // ShowHideTypesFilterTab is passed in as a callback, and type-lookup changes go to
            // ToolSettingsFindTypeByIdChanged.
            typeToolSettingsVM = new Classes.DataClasses.DefaultConfig.TypeToolSettingsVM(conf, doc, ShowHideTypesFilterTab);
            typeToolSettingsVM.PropertyChangedHandler += ToolSettingsFindTypeByIdChanged;
            typeToolSettingsVM.CreateRuleParameters(doc, st, false);

            _configurationsFilter = FrameConfigurationsFilterVm.Get();

            // The refresh callback captures beamCache and globalDetails. A later filter change
            // re-filters the combobox types against these same caches.
            _filterTypesVm = new FilterTypesVm(_typesFilter,
                () => { RefreshTypesFilterInComboboxes(beamCache, globalDetails); });

            // The types filter section starts visible only when the loaded configuration has
            // ActivateTypesFilter set.
            _filterTypesVm.IsVisible = conf.ActivateTypesFilter;
            _filterTypesVm.CreateCustomJoinRuleParameters(doc, beamCache, false);


            string csName = treeInfo.CommonSettings.DisplayName;
            // The first tab's sections appear in this order: common settings, types filter,
            // instance tools, type tools, configuration filter.
            ObservableCollectionEx<IRuleParameterExtendedProvider> provList = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            provList.Add(CommonSettingsVm);
            provList.Add(_filterTypesVm);
            provList.Add(instanceToolSettingsVM);
            provList.Add(typeToolSettingsVM);
            provList.Add(_configurationsFilter);
            NameIRuleParameterProviderExtended tab1 = new NameIRuleParameterProviderExtended(csName,
                    provList,
                    "CommonSettings", Visibility.Collapsed);
            tab1.ImageResourceName = treeInfo.CommonSettings.ResourceImage;
            treeTabs.Add(tab1);

            // Plates get their formula flag from toolsSettings, the same ToolsSettings object read on
            // entry.
            _plateVmsManager = new PlateVmsManager(doc, _defaultsFrameInfo, _eventAggregator, toolsSettings.EnableFormulasForWoodElements);
            // Plate view models must exist before GetTabs is called for the wall framing tab
            // below.
            _plateVmsManager.Create(beamCache, ct, st, _typesFilter);

            // Wall framing tab order is studs first, then every plate tab the manager returns,
            // then offsets.
            ObservableCollectionEx<IRuleParameterExtendedProvider> provList2 = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            provList2.Add(_defaultsFrameInfo.DefaultVerticalStudsInfo);
            provList2.AddRange(_plateVmsManager.GetTabs());
            provList2.Add(_defaultsFrameInfo.DefaultWallOffsetsInfo);
            NameIRuleParameterProviderExtended tab2 = new NameIRuleParameterProviderExtended(treeInfo.WallFraming.DisplayName, provList2,
                "WallFraming", Visibility.Collapsed);
            tab2.ImageResourceName = treeInfo.WallFraming.ResourceImage;
            treeTabs.Add(tab2);

            // Windows are opened unless the host is a floor, doors only for wall frames, and
            // OPEN_ALL_TREE overrides both. For a floor host with OPEN_ALL_TREE false, both window
            // flags and the door flag are false. For a wall frame, all three are true.
            bool openWindows = GLOBAL_SETTINGS.OPEN_ALL_TREE || !GLOBAL_STATE.IsFloor();
            bool openWindowWindow = GLOBAL_SETTINGS.OPEN_ALL_TREE || !GLOBAL_STATE.IsFloor();
            bool openDoors = GLOBAL_SETTINGS.OPEN_ALL_TREE || GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame;

            string openingJoinDN = treeInfo.OpeningFraming.DisplayName;
            ObservableCollectionEx<IRuleParameterExtendedProvider> openingJoinList = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            openingJoinList.Add(new Classes.DataClasses.DefaultConfig.CommWindowWidthTab("WindowFraming", openWindows));
            openingJoinList.Add(new Classes.DataClasses.DefaultConfig.CommWindowWidthTab("DoorFraming", openDoors));
            // General opening framing is always passed true, whatever the host type.
            openingJoinList.Add(new Classes.DataClasses.DefaultConfig.CommWindowWidthTab("OpeningFraming", true));
            openingJoinList.Add(new Classes.DataClasses.DefaultConfig.CommWindowWidthTab("WindowWindowJoin", openWindowWindow));
            openingJoinList.Add(new Classes.DataClasses.DefaultConfig.CommWindowWidthTab("DoorWindowJoin", openDoors));
            NameIRuleParameterProviderExtended tab3 = new NameIRuleParameterProviderExtended(openingJoinDN,
                    openingJoinList,
                    "OpeningFraming",
                    Visibility.Collapsed)
            {
                ImageResourceName = treeInfo.OpeningFraming.ResourceImage
            };

            // Add Common Opening Configurations Tab
            if (CommonOpeningConfigurationManager.EnableCommonOpeningConfigurations)
            {
                // When enabled, the common opening configuration view model is built from the main
                // window's controller and the defaults, both cast with as. Insert(0) puts it
                // before the five opening sections.
                _commonOpeningConfigTab = new CommonOpeningConfigurationVM(
                    _formWindow.ConfigController as MultiConfigController,
                    defaultsFrameInfo as FrameConfigurationInfo);
                _commonOpeningConfigTab.Create();
                tab3.RuleParamProvider.Insert(0, _commonOpeningConfigTab);
            }

            treeTabs.Add(tab3);

            FreeJoinsManager = new FJoinsVmManager();

            // Seven free join view models are built, one per free join type, with identical
            // arguments apart from the type. The same instances are reused across the L, F and T
            // connection tabs below, so an edit made in one tab shows in every tab holding that
            // instance.
            FJoinInfoWPF f = new FJoinInfoWPF(JoinTypes.WallJoinType.F,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            f.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            FJoinInfoWPF fts = new FJoinInfoWPF(JoinTypes.WallJoinType.FTS,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            fts.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            FJoinInfoWPF fli = new FJoinInfoWPF(JoinTypes.WallJoinType.FLI,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            fli.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            FJoinInfoWPF fle = new FJoinInfoWPF(JoinTypes.WallJoinType.FLE,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            fle.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            FJoinInfoWPF fti = new FJoinInfoWPF(JoinTypes.WallJoinType.FTI,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            fti.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            FJoinInfoWPF fs = new FJoinInfoWPF(JoinTypes.WallJoinType.FS,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            fs.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            FJoinInfoWPF fe = new FJoinInfoWPF(JoinTypes.WallJoinType.FE,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            fe.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            FreeJoinsManager.Add(f);
            FreeJoinsManager.Add(fts);
            FreeJoinsManager.Add(fli);
            FreeJoinsManager.Add(fle);
            FreeJoinsManager.Add(fti);
            FreeJoinsManager.Add(fs);
            FreeJoinsManager.Add(fe);

            // Outside wall frames, the FS and FE joins are hidden unless OPEN_ALL_TREE is set.
            // They are still created, registered and placed in the F connection tab.
            if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame && !GLOBAL_SETTINGS.OPEN_ALL_TREE)
            {
                fs.IsVisible = false;
                fe.IsVisible = false;
            }

            // Offsets get CreateRuleParameters a second time here, with the same arguments as the
            // earlier call. This comes after their parameters were already copied into the common
            // info's collection.
            _defaultsFrameInfo.DefaultWallOffsetsInfo.CreateRuleParameters(
                _defaultsFrameInfo.DefaultWallFrame.ToolsSettings,
                doc, "", "    ");

            lJoinInfoOuter = new LJoinInfoVM(JoinTypes.WallJoinType.L,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);  // added for LJoins formulas
            lJoinInfoOuter.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            lJoinInfoInternal = new LJoinInfoVM(JoinTypes.WallJoinType.LI,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);  // added for LJoins formulas
            lJoinInfoInternal.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            string lConnectionDN = treeInfo.LConnection.DisplayName;
            ObservableCollectionEx<IRuleParameterExtendedProvider> lConnectionList = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            // The L connection tab alternates outer and inner: the outer L join, the external free
            // L join, the inner L join, then the internal free L join.
            lConnectionList.Add(lJoinInfoOuter);
            lConnectionList.Add(fle);
            lConnectionList.Add(lJoinInfoInternal);
            lConnectionList.Add(fli);
            NameIRuleParameterProviderExtended tab4 = new NameIRuleParameterProviderExtended(
                    lConnectionDN, lConnectionList, "LConnection", Visibility.Collapsed)
            {
                ImageResourceName = treeInfo.LConnection.ResourceImage
            };
            treeTabs.Add(tab4);


            // The T join view model is built without a join type argument, unlike the L, F and V
            // join view models.
            tJoinInfo = new TJoinInfoVM(_typesFilter, enableFormulasForWoodElements, _eventAggregator);  // added for TJoins formulas
            tJoinInfo.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            string fconnectionDN = treeInfo.FConnection.DisplayName;
            ObservableCollectionEx<IRuleParameterExtendedProvider> fconnectionList = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            // The F connection tab holds four of the seven free joins. FLE and FLI appear only
            // under L connection, and FTI only under T connection.
            fconnectionList.Add(fts);
            fconnectionList.Add(f);
            fconnectionList.Add(fs);
            fconnectionList.Add(fe);
            NameIRuleParameterProviderExtended tab5 = new NameIRuleParameterProviderExtended(
                    fconnectionDN, fconnectionList, "FConnection", Visibility.Collapsed)
            {
                ImageResourceName = treeInfo.FConnection.ResourceImage
            };
            treeTabs.Add(tab5);

            // The four V join view models are built and registered in VJoinsManager. The V
            // connection tab is then made from the manager's ViewModels, not from a hand-built
            // list.
            VJoinInfoWPF vJoinInfo = new VJoinInfoWPF(JoinTypes.WallJoinType.V, _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            vJoinInfo.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);
            VJoinInfoWPF vfeJoinInfo = new VJoinInfoWPF(JoinTypes.WallJoinType.VFE,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            vfeJoinInfo.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            VJoinInfoWPF viJoinInfo = new VJoinInfoWPF(JoinTypes.WallJoinType.VI, _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            viJoinInfo.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            VJoinInfoWPF vfiJoinInfo = new VJoinInfoWPF(JoinTypes.WallJoinType.VFI,
                _typesFilter, enableFormulasForWoodElements, _eventAggregator);
            vfiJoinInfo.CreateRuleParameters(_defaultsFrameInfo, doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            VJoinsManager = new VJoinsVmManager();
            VJoinsManager.Add(vJoinInfo);
            VJoinsManager.Add(vfeJoinInfo);
            VJoinsManager.Add(viJoinInfo);
            VJoinsManager.Add(vfiJoinInfo);

            NameIRuleParameterProviderExtended tab6 = new NameIRuleParameterProviderExtended(
                treeInfo.VConnection.DisplayName,
                new ObservableCollectionEx<IRuleParameterExtendedProvider>(VJoinsManager.ViewModels), 
                "VConnection", Visibility.Collapsed)
            {
                ImageResourceName = treeInfo.VConnection.ResourceImage
            };
            treeTabs.Add(tab6);

            string tconnectionDN = treeInfo.TConnection.DisplayName;
            ObservableCollectionEx<IRuleParameterExtendedProvider> tconnectionList = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            tconnectionList.Add(tJoinInfo);
            tconnectionList.Add(fti);
            NameIRuleParameterProviderExtended tab7 = new NameIRuleParameterProviderExtended(
                    tconnectionDN, tconnectionList, "TConnection", Visibility.Collapsed)
            {
                ImageResourceName = treeInfo.TConnection.ResourceImage
            };
            treeTabs.Add(tab7);

            // Ridge view models work on the ridge settings from the defaults. Create must run
            // before GetTabs supplies the ridge tab's sections.
            _ridgeVmsManager = new RidgeVmsManager(_doc, _defaultsFrameInfo.RidgeSettings, _eventAggregator);
            _ridgeVmsManager.Create(beamCache, ct, st, _typesFilter);

            NameIRuleParameterProviderExtended tab8 = new NameIRuleParameterProviderExtended(treeInfo.Ridge.DisplayName,
                _ridgeVmsManager.GetTabs(), "Ridge", Visibility.Collapsed)
            {
                ImageResourceName = treeInfo.Ridge.ResourceImage
            };
            treeTabs.Add(tab8);

            StandartNoggingsManager = new NoggingInfoVmsManager();
            // count numbers the noggings from 1 in list order; three configured noggings get 1, 2
            // and 3. It is reset to 1 for vertical and cut-opening noggings, so each list is
            // numbered independently.
            int count = 1;
            foreach (NoggingSettings tn in _defaultsFrameInfo.NoggingsConfiguration.Noggings)
            {
                StandartNoggingsManager.Add(NoggingVmFactory.CreateStandard(tn, ct, TypeOfNogging.LongNogging,
                    count++, _typesFilter, enableFormulasForWoodElements, doc, _eventAggregator));
            }

            // Rule parameters are created for the whole manager after all its noggings are added,
            // so every nogging in the list gets them.
            StandartNoggingsManager.CreateRuleParameters(doc, "", beamCache, _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType, st);

            VerticalNoggingsManager = new NoggingInfoVmsManager();
            count = 1;
            foreach (NoggingSettings tn in _defaultsFrameInfo.VerticalNoggingsConfiguration.Noggings)
            {
                VerticalNoggingsManager.Add(NoggingVmFactory.CreateStandard(tn, ct, TypeOfNogging.VerticalNogging,
                    count++, _typesFilter, enableFormulasForWoodElements, doc, _eventAggregator));
            }

            VerticalNoggingsManager.CreateRuleParameters(doc, "", beamCache, _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType, st);

            NameIRuleParameterProviderExtended tab9 = new NameIRuleParameterProviderExtended(
                treeInfo.Nogging.DisplayName,
                new ObservableCollectionEx<IRuleParameterExtendedProvider>(StandartNoggingsManager.ViewModels), "Nogging", Visibility.Collapsed);
            // Only the standard and vertical nogging managers are linked to their tree node and
            // defaults. The free vertical and cut-opening managers are not.
            StandartNoggingsManager.SetTreeNode(tab9, _defaultsFrameInfo);

            tab9.ImageResourceName = treeInfo.Nogging.ResourceImage;
            treeTabs.Add(tab9);

            VerticalFreeNoggingsManager = new NoggingInfoVmsManager();
            // Only the first free vertical nogging setting is used, always numbered 1. An empty
            // list makes FirstOrDefault pass null to CreateStandard.
            VerticalFreeNoggingsManager.Add(NoggingVmFactory.CreateStandard(
                _defaultsFrameInfo.VerticalFreeNoggingsConfiguration.Noggings.FirstOrDefault(), ct, TypeOfNogging.VerticalFreeNogging,
                1, _typesFilter, enableFormulasForWoodElements, doc, _eventAggregator));
            VerticalFreeNoggingsManager.CreateRuleParameters(doc, "", beamCache, ct, st);

            // The vertical nogging tab lists the vertical noggings first, then the free vertical
            // nogging, all in one collection.
            ObservableCollectionEx<IRuleParameterExtendedProvider> vnList = new ObservableCollectionEx<IRuleParameterExtendedProvider>(VerticalNoggingsManager.ViewModels);
            vnList.AddRange(VerticalFreeNoggingsManager.ViewModels);

            NameIRuleParameterProviderExtended tab10 = new NameIRuleParameterProviderExtended(treeInfo.VerticalNogging.DisplayName, vnList, 
                "VerticalNogging", Visibility.Collapsed);
            VerticalNoggingsManager.SetTreeNode(tab10, _defaultsFrameInfo);

            tab10.ImageResourceName = treeInfo.VerticalNogging.ResourceImage;
            treeTabs.Add(tab10);


            // Wall bracing and corner bracing share the BracingInfoVM class but use separate
            // settings objects. The brace group view model is built for ModifyTypeConfiguration.
            _bracingInfoVM = new BracingInfoVM(_defaultsFrameInfo.DefaultBracingInfo,
                _typesFilter, ct, enableFormulasForWoodElements);
            _bracingInfoVM.CreateRuleParameters(doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            _bracingCornerInfoVM = new BracingInfoVM(_defaultsFrameInfo.DefaultCornerBracingInfo,
                _typesFilter, ct, enableFormulasForWoodElements);
            _bracingCornerInfoVM.CreateRuleParameters(doc, beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            _bracingGroupInfoVM = new BraceGroupSettingsVM(_defaultsFrameInfo.DefaultBracingGroupSettings,
                FormShowReason.ModifyTypeConfiguration,
                _typesFilter, ct, enableFormulasForWoodElements);
            _bracingGroupInfoVM.CreateRuleParameters(doc, "", beamCache,
                _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);

            string braceDN = treeInfo.Brace.DisplayName;
            ObservableCollectionEx<IRuleParameterExtendedProvider> braceList = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            braceList.Add(_bracingInfoVM);
            braceList.Add(_bracingCornerInfoVM);
            braceList.Add(_bracingGroupInfoVM);
            NameIRuleParameterProviderExtended tab11 = new NameIRuleParameterProviderExtended(
                    braceDN, braceList, "Brace", Visibility.Collapsed);
            tab11.ImageResourceName = treeInfo.Brace.ResourceImage;
            treeTabs.Add(tab11);



            CutOpeningNoggingsManager = new NoggingInfoVmsManager();
            count = 1;
            foreach (NoggingSettings tn in _defaultsFrameInfo.CutOpeningsConfiguration.Noggings)
            {
                // Cut-opening noggings always get false for the wood-formula flag, whatever
                // enableFormulasForWoodElements holds.
                CutOpeningNoggingsManager.Add(NoggingVmFactory.CreateStandard(tn, ct, TypeOfNogging.CutOpeningsNogging,
                    count++, _typesFilter, false, doc, _eventAggregator));
            }

            CutOpeningNoggingsManager.CreateRuleParameters(doc, "", beamCache, _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType, st);


            NameIRuleParameterProviderExtended tab12 = new NameIRuleParameterProviderExtended(
                treeInfo.CutOpenings.DisplayName,
                new ObservableCollectionEx<IRuleParameterExtendedProvider>(CutOpeningNoggingsManager.ViewModels), "CutOpenings", Visibility.Collapsed);
            tab12.ImageResourceName = treeInfo.CutOpenings.ResourceImage;
            treeTabs.Add(tab12);

            // Details
            VerticalHolesElementVM verticalHolesElementVm = new VerticalHolesElementVM
            {
                RuleParameters = new ObservableCollectionEx<RuleParameterExtended>
               (new[] { new RuleParameterExtended() { ToolTipDescription = "DetailsTempImage" } }),
                DisplayName = "Details"
            };

            NameIRuleParameterProviderExtended tab13 = new NameIRuleParameterProviderExtended(
                "Details", new ObservableCollectionEx<IRuleParameterExtendedProvider>(
                   new List<VerticalHolesElementVM>() { verticalHolesElementVm }), "Details", Visibility.Collapsed);
            tab13.ImageResourceName = treeInfo.DetailsOnHorElements.ResourceImage;
            tab13.IsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE;
            treeTabs.Add(tab13);

            // Runs the common settings change handler for the plate and stud
            // "UseForAllFramingElements" parameters with an empty property name, as though each
            // had just changed. This happens only once every tab exists, so it can act on all of
            // them.
            CommonSettingsVm.PropertyChangedMy(commonSettingsVM.RuleParameters.FindParameter("UseForAllFramingElementsPlate"),
                new PropertyChangedEventArgs(string.Empty));

            CommonSettingsVm.PropertyChangedMy(commonSettingsVM.RuleParameters.FindParameter("UseForAllFramingElementsStud"),
                new PropertyChangedEventArgs(string.Empty));

            // After the tree is built, the window refreshes its data, reapplies the loaded
            // configuration type and re-triggers the beam type end segment handling, in that
            // order.
            RefreshData();

            ReInitByConfigurationType(CommonSettingsVm.Base.ConfigType);

            ReTriggerBeamTypesEndSegment();

            // Symbolic preview is switched off for the provider of every tab, including the
            // Details tab.
            treeTabs.ForEachExt(tab => tab.RuleParamProvider.IsSymbolicPreviewVisible = false);
        }
    }
}
