/*
 * Builds the settings tree for the framing dialog in three variants: a single door, window or
 * system opening, a pair of joined openings, and a workshop-drawing page. Each constructor first
 * chains to this(ft, typesFilter). It then stores the window and document, creates view models
 * with their rule parameters, wraps them in NameIRuleParameterProviderExtended tabs and adds those
 * to treeTabs. Toggling the types filter looks up the common or wall tab in treeTabs and persists
 * the tool settings. It then revalidates every recorded type in the current configuration, rebinds
 * the main window and raises its ConfigurationChanged callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using Prism.Events;
using Autodesk.Revit.DB.Structure;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.ReflectionUtils;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.Windows;
using System.Windows.Media.Media3D;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    public partial class DefaultFrameInfoWPF
    {
        /// <summary>
        /// Uses the wall-tool caption key only when both the wall and wood-tool checks pass. In
        /// every other case the generic additional-elements caption gets " II" appended.
        /// </summary>
        private static string GetAdditionalHorizontalSecondTabDisplayName()
        {
            if (GLOBAL_STATE.IsWall() && GLOBAL_STATE.IsWoodTool())
            {
                return FramingLocalizationUtils.GetString("tabHorizontalAdditionalElementsSecondTabWallTool");
            }
            else
                return FramingLocalizationUtils.GetString("tabHorizontalAdditionalElements") + " II";
        }

        private void RefreshTypesFilterInComboboxes(BeamTypesCahce beamCache, BeamTypesCahce globalDetails)
        {
            // Gathers the CommonTypeInfoBase values that the reflection helper finds in the
            // current configuration, so that the flags and identities below can be reset across
            // all of them.
            var propertiesOfType = ReflectionUtilsFramingMissingTypesReport<CommonTypeInfoBase>
                .FindPropertiesOfType<CommonTypeInfoBase>(_formWindow.CurrentConfiguration);
            // All found flags are cleared first. Entries that hold an OriginallyNotFoundInProject
            // record then get their UID, family name and type name copied back from it, so that
            // validation checks the type that was first recorded rather than whatever it was later
            // changed to.
            propertiesOfType.ForEach(x=> x.IsTypeFoundInCurrentProject = false);
            propertiesOfType.Where(x=>x.OriginallyNotFoundInProject!=null)
                .ForEachExt(x =>
                {
                    x.TypeUID = x.OriginallyNotFoundInProject.TypeUID;
                    x.TypeFamilyName = x.OriginallyNotFoundInProject.TypeFamilyName;
                    x.TypeName = x.OriginallyNotFoundInProject.TypeName;
                    x.IsTypeFoundInCurrentProject = false;
                });

            // Validity is recomputed against the document and the two caches passed in.
            // ShowHideTypesFilterTab passes the global beam and details caches here.
            _formWindow.CurrentConfiguration.IsValid =
                _formWindow.CurrentConfiguration.IsAllTypesValid(_doc, beamCache, globalDetails);

            // The view is rebound before the warning label is evaluated, so both use the IsValid
            // value that was just computed.
            _formWindow.BindConfigurationToView(_formWindow.CurrentConfiguration);
            _formWindow.ShowWariningLabelIfConfigHasInvalidTypes(_formWindow.CurrentConfiguration);
            
            // A window without a config controller skips this step.
            if(_formWindow._ConfigController != null)
            {
                _formWindow._ConfigController.SetConfigurationControls();
            }

            // Subscribers are notified last, after validation and rebinding, and only when the
            // delegate has at least one handler.
            if (_formWindow.ConfigurationChanged != null)
            {
                _formWindow.ConfigurationChanged(_formWindow.CurrentConfiguration);
            }
        }
        /// <summary>
        /// Does nothing while _filterTypesVm is null. Otherwise it stores the visibility both on
        /// the view model and in the global ActivateTypesFilter flag.
        /// </summary>
        private void ShowHideTypesFilterTab(bool show)
        {
            if (_filterTypesVm != null)
            {
                _filterTypesVm.IsVisible = show;
                GLOBAL_SETTINGS.ActivateTypesFilter = show;
                NameIRuleParameterProviderExtended commonSettings =
                    treeTabs.FirstOrDefault(x => x.TAG == "CommonSettings");
                // Falls back to the "WallFraming" tab when no "CommonSettings" tab exists. The
                // workshop constructor's tab has an empty TAG and matches neither.
                if (commonSettings == null)
                {
                    commonSettings =treeTabs.FirstOrDefault(x => x.TAG == "WallFraming");
                }

                if (commonSettings != null && commonSettings.RuleParamProvider !=null  )
                {
                    // Forces the tab's provider collection to announce a change so bound lists
                    // pick up the new filter visibility.
                    commonSettings.RuleParamProvider.TriggerCollectionChangedEvent();
                    if (commonSettings.TAG == "CommonSettings")
                    {
                        // Runs only for the common-settings tab. The rule values are applied to
                        // the tool settings and persisted, instance parameter fields are copied
                        // from the default wall frame's tool settings, static fields are set, and
                        // then the combobox types are revalidated with the global caches.
                        typeToolSettingsVM.UpdateFromRuleParameters(_doc);
                        typeToolSettingsVM.Base.Persist();
                        var resultFs = ToolSettings.GetConfig();
                        var defaultFs = _defaultsFrameInfo.DefaultWallFrame.ToolsSettings;
                        resultFs.SetInstanceParameterFields(defaultFs);

                        typeToolSettingsVM.Base.SetSettingsToStaticFields(_doc);

                        RefreshTypesFilterInComboboxes(GLOBAL_SETTINGS.GlobalBeamsCache,
                            GLOBAL_SETTINGS.GlobalDetailsStatic);
                    }

                    // Selects the first list entry and the first TypeToolSettingsVM tab. FindIndex
                    // returns -1 when the provider has none, which leaves the tab control with no
                    // selection.
                    _formWindow.listBox.SelectedIndex = 0;
                    _formWindow.tc.SelectedIndex = commonSettings.RuleParamProvider.ToList().FindIndex(x =>
                        x is TypeToolSettingsVM
                    );
                }   
            }
        }

        /// <summary>
        /// Reacts only to the "ruleFindTypesById" rule parameter and compares its value with the
        /// global temporary flag.
        /// </summary>
        private void ToolSettingsFindTypeByIdChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            try
            {
                if (sender is RuleParameterExtended rpe)
                {
                    if (rpe.Name == "ruleFindTypesById")
                    {
                        // Outcomes: current true disables Cancel. Current false with initial true
                        // (switched off) also disables it. Current false with initial false
                        // enables it. For example, initial true and current false gives a disabled
                        // Cancel.
                        bool initialValue = GLOBAL_SETTINGS.TEMPORARY_FIND_TYPES_BY_ID;
                        bool currentValue = rpe.GetValueBoolean();
                        bool switchedOff = initialValue != currentValue && !currentValue;
                        bool switchedOn = initialValue != currentValue && currentValue;
                        // switchedOn can only be true when currentValue is true, so this
                        // branch runs exactly when currentValue is true.
                        if (switchedOn || currentValue)
                        {
                            _formWindow.buttonCancel.IsEnabled = !currentValue;
                        }else if (switchedOff)
                        {
                            _formWindow.buttonCancel.IsEnabled = false;
                        }
                        else
                        {
                            _formWindow.buttonCancel.IsEnabled = true;
                        }
                    }
                }
            }
            catch{}
        }

        /// <summary>
        /// Re-raises change notifications so dependent views re-evaluate their insert rules. The
        /// noggings block and the bracing block are wrapped separately, so a failure in one does
        /// not skip the other.
        /// </summary>
        private void RefreshData()
        {
            try
            {
                StandartNoggingsManager.RaisePropertyChanged("insertNoggings_Rule");
                VerticalNoggingsManager.RaisePropertyChanged("insertNoggings_Rule");
                // This manager may be null and is then skipped. The other three are dereferenced
                // directly and throw into the empty catch if null.
                VerticalFreeNoggingsManager?.RaisePropertyChanged("insertNoggings_Rule");
                CutOpeningNoggingsManager.RaisePropertyChanged("insertNoggings_Rule");
            }
            catch {  }

            try
            {
                // Each bracing VM is handed its insert rule and its type rule. The type rule's
                // name is the VM's group name followed by "ruleBeamType". FirstOrDefault passes
                // null when no rule with that name exists.
                _bracingInfoVM.PropertyChangedMy(_bracingInfoVM.RuleParameters.FirstOrDefault(x => x.Name == "insertBracing_Rule"), null);
                _bracingInfoVM.PropertyChangedMy(_bracingInfoVM.RuleParameters.FirstOrDefault(x => x.Name == _bracingInfoVM._base.GroupName + "ruleBeamType"), null);
                _bracingCornerInfoVM.PropertyChangedMy(_bracingCornerInfoVM.RuleParameters.FirstOrDefault(x => x.Name =="insertBracing_Rule"), null);
                _bracingCornerInfoVM.PropertyChangedMy(_bracingCornerInfoVM.RuleParameters.FirstOrDefault(x => x.Name == _bracingCornerInfoVM._base.GroupName + "ruleBeamType"), null);
            }
            catch
            {
            }
        }

        #region Constructor - Default
        
        /// <summary>
        /// Конструктор для класса DefaultFrameInfoWPF.
        /// </summary>
        /// <param name="openingType">Тип отверствия.</param>
        /// <param name="typesFilter">Фильтр типов.</param>
        /// <param name="extendEndsEnabled">extendEndsEnabled.</param>
        /// <param name="defaultsFrameInfo">Начение по умолчанию для конфигурации.</param>
        /// <param name="openingConfig">Конфигурация отверствия.</param>
        /// <param name="doc">Документ ревит.</param>
        /// <param name="beamCache">Глобальный кеш для доски (доска и цельные детали).</param>
        /// <param name="mainWindow">Главное окно.</param>
        /// <param name="ft">Тип настроек.</param>
        /// <param name="ct">Тип конфигурации.</param>
        /// <param name="mt">Тип материала.</param>
        public DefaultFrameInfoWPF(WallOpeningType openingType, TypesFilter typesFilter,
            bool extendEndsEnabled, DefaultFrameInfo defaultsFrameInfo, FrameInfoOpeningConfig openingConfig,
            Autodesk.Revit.DB.Document doc, BeamTypesCahce beamCache, MainWindow mainWindow,
            FrameHostType ft, ConfigurationType ct, StructuralMaterialType mt) : this(ft, typesFilter)
        {
            // Used as the isDoor argument when the opening manager creates its rule parameters.
            var isDoor = openingType == WallOpeningType.Door;
            _openingConfig = openingConfig;
            _formWindow = mainWindow;
            _doc = doc;
            _defaultsFrameInfo = defaultsFrameInfo;
            // Tree captions and images are always built for a wall frame, whatever ft was passed.
            this.treeInfo = new TreeNodesInfoVM(FrameHostType.WallFrame, mt);

            // The opening configuration creates its own rule parameters before the manager builds
            // its view models from it.
            openingConfig.CreateRuleParameters(doc, "", "    ", ct, mt);

            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();

            // _typesFilter and _eventAggregator were already set by the chained constructor, which
            // runs before this body.
            _openingVmsManager = new OpeningVmsManager(_typesFilter,extendEndsEnabled,_eventAggregator,_formWindow);
            _openingVmsManager.CreateRuleParameters(openingConfig, doc, beamCache, ct, mt, isDoor);

            // The tab starts with the opening-framing caption and the tag "OpeningFraming". A
            // system opening only gets the opening image, door and window replace tag, caption and
            // image, and any other type keeps the caption with no image set here.
            NameIRuleParameterProviderExtended openingFrame = new NameIRuleParameterProviderExtended(
                treeInfo.OpeningFraming.DisplayName,
                _openingVmsManager.GetTabs(), "OpeningFraming");
            if (openingType == WallOpeningType.SystemOpening)
            {
                openingFrame.ImageResourceName = this.treeInfo.OpeningFraming.ResourceImage;
            }

            if (openingType == WallOpeningType.Door)
            {
                openingFrame.TAG = "DoorFraming";
                openingFrame.Name = this.treeInfo.DoorFraming.DisplayName;
                openingFrame.ImageResourceName = this.treeInfo.DoorFraming.ResourceImage;
            }
            else if (openingType == WallOpeningType.Window)
            {
                openingFrame.TAG = "WindowFraming";
                openingFrame.Name = this.treeInfo.WindowFraming.DisplayName;
                openingFrame.ImageResourceName = this.treeInfo.WindowFraming.ResourceImage;
            }

            treeTabs.Add(openingFrame);
            // Adjusts the tabs for the configuration type passed in, unlike the joined-openings
            // constructor.
            ReInitByConfigurationTypeOp(ct);
        }
        
        #endregion

        #region Constructor - Join Openings
        
        /// <summary>
        /// Конструктор для класса DefaultFrameInfoWPF.
        /// </summary>
        /// <param name="joinType">Тип объединения..</param>
        /// <param name="defaultsFrameInfo">Начение по умолчанию для конфигурации.</param>
        /// <param name="extendEndsEnabled">extendEndsEnabled</param>
        /// <param name="joinedOpeningConfig">Конфигурация объединения.</param>
        /// <param name="doc">Документ ревит.</param>
        /// <param name="beamCache">Глобальный кеш для доски (доска и цельные детали).</param>
        /// <param name="mainWindow">Главное окно.</param>
        /// <param name="ft">Тип настроек.</param>
        /// <param name="ct">Тип конфигурации.</param>
        /// <param name="mt">Тип материала.</param>
        /// <param name="typesFilter">Фильтр типов.</param>
        public DefaultFrameInfoWPF(OpeningOpeningJoinType joinType,
            DefaultFrameInfo defaultsFrameInfo, bool extendEndsEnabled, JoinedOpeningConfig joinedOpeningConfig,
            Autodesk.Revit.DB.Document doc, BeamTypesCahce beamCache, MainWindow mainWindow,
            FrameHostType ft, ConfigurationType ct, StructuralMaterialType mt, TypesFilter typesFilter) : this(ft, typesFilter)
        {
            _formWindow = mainWindow;
            _doc = doc;
            _defaultsFrameInfo = defaultsFrameInfo;
            treeInfo = new TreeNodesInfoVM(FrameHostType.WallFrame, mt);

            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();

            // A local aggregator shared by the joined manager and the joined trimmer. The bottom
            // custom and top cripple VMs receive the _eventAggregator field instead.
            var eventaggregator = new EventAggregator();

            _joinedOpeningVmsManager = new JoindeOpeningVmsManager(eventaggregator);

            _joinedOpeningConfig = joinedOpeningConfig;
            // The possibly extended filter is used for the trimmer VMs, while the bottom trimmer
            // VMs get the original typesFilter.
            var injectTypeFilter = JoinedTrimmerVM.InjectAdditionalFilterIfNeeded(typesFilter, ct);
            _joinedTrimmerVM = new JoinedTrimmerVM(injectTypeFilter, eventaggregator, doc);
            _joinedTrimmerVM.CreateRuleParameters(_joinedOpeningConfig, doc, beamCache, ct);

            _joinedBottomTrimmerVm = new JoinedBottomTrimmerVM(typesFilter);
            _joinedBottomTrimmerVm.CreateRuleParameters(_joinedOpeningConfig, doc, beamCache, ct);
            // The last argument is true only for a window-to-window join.
            _joinedBottomTrimmerCustomVm = new JoinedBottomTrimmerCustomVm(_joinedOpeningConfig.BottomTrimmer,
                false, StudType.BottomTrimmerStud, true, typesFilter,
                doc, _eventAggregator, joinType == OpeningOpeningJoinType.WindowToWindow);
            _joinedBottomTrimmerCustomVm.CreateCustomJoinRuleParameters(beamCache, ct, mt);
            
            _joinedOpeningVmsManager.TopCripple = new CustomTopCrippleVm(_joinedOpeningConfig.CrippleSettings, typesFilter, doc, _eventAggregator);
		    _joinedOpeningVmsManager.TopCripple.CreateRuleParameters(beamCache, ct, mt);
            
            // The trimmer VMs are created from the configuration's own JoinType, not from the
            // joinType parameter.
            _joinedOpeningVmsManager.CreateJoinedTrimmerRuleParameters(_joinedOpeningConfig.Trimmer, ct, mt, beamCache,
                doc, injectTypeFilter, extendEndsEnabled, _joinedOpeningConfig.JoinType);

            var openingsFrameTabHostName = treeInfo.OpeningFraming.DisplayName;
            // Tab order is fixed: joined trimmer first, then the manager's trimmer VMs, bottom
            // trimmer, custom bottom trimmer and top cripple last.
            var vms = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                _joinedTrimmerVM
            };
            NameIRuleParameterProviderExtended openingFrame =
                new NameIRuleParameterProviderExtended(openingsFrameTabHostName, vms, "OpeningFraming");
            openingFrame.RuleParamProvider.AddRange(_joinedOpeningVmsManager.GeTrimmerVms());

            openingFrame.RuleParamProvider.Add(_joinedBottomTrimmerVm);
            openingFrame.RuleParamProvider.Add(_joinedBottomTrimmerCustomVm);
            openingFrame.RuleParamProvider.Add(_joinedOpeningVmsManager.TopCripple);
            treeTabs.Add(openingFrame);

		    // Always reinitialises as Wood, ignoring the ct argument.
		    ReInitByConfigurationTypeOp(ConfigurationType.Wood);
        }
        
        #endregion
        
        #region Constructor - Common Settings
        /// <summary>
        /// Конструктор.
        /// </summary>
		public DefaultFrameInfoWPF(bool xx, Autodesk.Revit.DB.Document doc, FrameHostType ft) : this(ft,GetEmptyTypesFilter())
        {
			// Общие
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            
            // Literal caption for the single workshop tab. Its empty tag keeps
            // ShowHideTypesFilterTab from finding it.
            var hostName = "Drawing WorkShop";

            ObservableCollectionEx<IRuleParameterExtendedProvider> list = new ObservableCollectionEx<IRuleParameterExtendedProvider>();
            // The tab holds one page, an AssemblyViewConfig.
            list.Add(new AssemblyViewConfig());

            NameIRuleParameterProviderExtended commonSettings = new NameIRuleParameterProviderExtended(hostName, list, "");
            // WPF pack URI pointing at an image resource inside this assembly.
            commonSettings.ImageResourceName =
                "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\Resources\\Images\\Tree\\Common_Settings.png";

            treeTabs.Add(commonSettings);
        }
        #endregion

        /// <summary>
        /// Always returns null; the workshop constructor passes this into the chained constructor
        /// as its types filter.
        /// </summary>
        public static TypesFilter GetEmptyTypesFilter()
        {
            return null;
        }

        /// <summary>
        /// Each coordinate is Next(10) minus 5, so it is an integer from -5 to 4. For example, a
        /// draw of 7 gives 2.
        /// </summary>
        private Point3D GetRandomPoint()
        {
            Random rnd = new Random();

            int range = 10;
            return new Point3D(rnd.Next(range) - range / 2, rnd.Next(range) - range / 2, rnd.Next(range) - range / 2);
        }
    }
}
