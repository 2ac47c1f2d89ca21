/*
 * Loads the saved framing configurations for one configuration type into a combo box, picks which
 * one is selected, and then gives every listed configuration's opening range tables their choices
 * of dimensioning and join templates. The constructor hands RefreshControls back through the ref
 * parameter, so the caller can re-filter later by type or material. Each refresh runs in this
 * order: GetSavedConfigurations rebuilds Configs, SetSavedConfiguration binds and selects, the
 * range tables are filled, and then the base class's SetConfigurationControls runs. Configs, the
 * two filter fields and the button references come from the base class. The range tables get weak
 * callbacks that refill them later.
 */
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Classes.Configuration.ConfigurationFilters;
using BelveTra.Revit.WPFStyles.EventsHandlers.BaseClasses;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB.Structure;
using System.Windows.Controls;
using System.Windows;
using Ac.Mui;
using Localization = Ac.Mui.Localization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    public class MultiConfigController : MultiConfigControllerBase<FrameConfigurationInfo>, IMultiConfigController
    {
        /// <summary>
        /// Set from the combo box selection after each refresh. SaveAsClickedOnNoConfiguration
        /// clones it, and when it is set and Configs is empty, only Save As stays enabled.
        /// </summary>
        private FrameConfigurationInfo _lastUsedConfiguration;

        public MultiConfigController(Document doc, ComboBox cb, Button save, Button saveAs, Button rename, Button delete,
            BeamTypesCahce beamCache, BeamTypesCahce globalDetails, ref Action<ConfigurationType, StructuralMaterialType> refreshControls)
            : base(cb, saveAs, save, rename, delete, beamCache, globalDetails, doc)
        {
            // Binds the caller's delegate to this instance's RefreshControls, so later calls
            // re-filter this controller.
            refreshControls = RefreshControls;
            var config = DefaultConfigurationName.GetCurrentConfig();
            DefaultConfig = DefaultConfigurationName.GetConfig().ConfigurationName;
            var type = config.DefaultCommonFramingSettings.ConfigType;
            // The configuration type stored with the current config may be replaced by the filter
            // view model's choice for the default configuration name. This happens before the
            // first refresh, so the first list is already filtered by the resulting type.
            type = FrameConfigurationsFilterVm.Get().Model
                    .Apply(DefaultConfig, type);
            RefreshControls(type, GLOBAL_STATE.GetCurrentStructuralMaterialType());
        }

        /// <summary>
        /// NONE and Undefined mean that the current filter is kept. For example,
        /// RefreshControls(ConfigurationType.NONE, mt) changes only the material filter and keeps
        /// the configuration type from earlier calls.
        /// </summary>
        public void RefreshControls(ConfigurationType ct, StructuralMaterialType mt = StructuralMaterialType.Undefined)
        {
            try
            {
                if (ct != ConfigurationType.NONE)
                {
                    filterByConfigurationType = ct;
                }
                if (mt != StructuralMaterialType.Undefined)
                {
                    _filterByMateral = mt;
                }

                // The list must be rebuilt and selected before the base controls are set, because
                // they work from the new selection.
                SetSavedConfiguration();
                SetConfigurationControls();
            }
            catch (Exception e)
            {
            }
        }

        private void SetSavedConfiguration()
        {
            try
            {
                var cb = _comboBoxSavedConfiguration;
                // Detaches the combo box from the old list before Configs is replaced, so the new
                // list is bound fresh below.
                cb.ItemsSource = null;
                GetSavedConfigurations();
                // Configs can only be empty when the setting that disables the placeholder entry
                // is on and no stored configuration matches the filter. Then nothing can be saved,
                // renamed or deleted, but a copy of the last used configuration can still be saved
                // as a new one.
                if (Configs != null && Configs.Count == 0 && this._lastUsedConfiguration != null)
                {
                    _buttonDelete.IsEnabled = false;
                    _buttonRename.IsEnabled = false;
                    _buttonSave.IsEnabled = false;
                    _buttonSaveAs.IsEnabled = true;
                }
                if (Configs != null)
                {
                    cb.ItemsSource = Configs;
                    cb.DisplayMemberPath = "ConfigurationName";

                    FrameConfigurationInfo config = null;
                    if (!string.IsNullOrWhiteSpace(DefaultConfig))
                    {
                        // Matches the exact stored default name. No match, or a blank default,
                        // leaves config null and goes to the fallback below.
                        config = Configs.Find(x => x.ConfigurationName == DefaultConfig);
                    }

                    // A default whose types are not all valid in the document (IsValid from
                    // GetSavedConfigurations) is not selected, and the first real entry is chosen
                    // instead.
                    if (config != null && config.IsValid)
                    {
                        try
                        {
                            cb.SelectedItem = config;
                        }
                        catch
                        {
                            // The filter skips the placeholder by its fixed name as well as by the
                            // localized caption.
                            var c = Configs.FirstOrDefault(x => x.ConfigurationName != "Select Configuration" && x.ConfigurationName != Localization.GetString("globalCaptionPleaseSelectConfiguration"));
                            if (c != null) cb.SelectedItem = c;
                        }
                    }
                    else
                    {
                        // Configs is sorted by name, so this picks the alphabetically first entry
                        // that is not the placeholder. If the placeholder is the only entry, index
                        // 0 selects it.
                        var c = Configs.FirstOrDefault(x => x.ConfigurationName != "Select Configuration" && x.ConfigurationName != Localization.GetString("globalCaptionPleaseSelectConfiguration"));
                        if (c != null)
                        {
                            cb.SelectedItem = c;
                        }
                        else
                        {
                            cb.SelectedIndex = 0;
                        }
                    }

                    // Covers the case where a SelectedItem assignment did not take, so some entry
                    // is always selected when the list is not empty.
                    if (cb.SelectedIndex < 0) cb.SelectedIndex = 0;
                    try
                    {
                        _lastUsedConfiguration = GetCurrentlySelectedConfiguration();
                        // The global lock flag follows whether the selected configuration is
                        // predefined.
                        if (_lastUsedConfiguration != null) GLOBAL_STATE.IS_LOCKED_CONFIG = _lastUsedConfiguration.IsPedefinedConfig;
                    }
                    catch
                    {

                    }

                    // Only entries whose type equals the argument are filled.
                    // GetSavedConfigurations gives every entry, the placeholder included, the
                    // current filter type, so at most one of these seven calls finds entries, and
                    // none does when the filter type is not among them.
                    FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType.Wood);
                    FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType.SecondaryFrame);
                    FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType.Siding);
                    FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType.VerticalSiding);
                    FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType.WoodLog);
                    FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType.WoodNailer);
                    FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType.Batting);

                    // The same seven types again, with the bearing-wall ranges. Together these
                    // fourteen calls fill both bearing variants.
                    FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType.Wood);
                    FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType.SecondaryFrame);
                    FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType.Siding);
                    FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType.VerticalSiding);
                    FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType.WoodLog);
                    FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType.WoodNailer);
                    FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType.Batting);
                }
            }
            catch (Exception e)
            {

            }
        }

        private void GetSavedConfigurations()
        {
            try
            {
                // A new list is built on each call. The placeholder gets the current filter type,
                // so it passes the type check in FillRefreshOpeningRangeConfigurations.
                this.Configs = new List<FrameConfigurationInfo>();
                var configurationsPath = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);
                if (!GLOBAL_SETTINGS.DISABLE_SELECT_CONFIGURATION_CONFIG)
                {
                    var noSelectItem = new FrameConfigurationInfo("Select Configuration");
                    noSelectItem.DefaultCommonFramingSettings = new CommonFramingSettings();
                    noSelectItem.DefaultCommonFramingSettings.ConfigType = filterByConfigurationType;
                    Configs.Add(noSelectItem);
                }

                var repository = WallPlusConfigRepository.GetCachedConfigurationsRepository(true);

                foreach (var wraped in repository.Configurations)
                {
                    try
                    {
                        var config = wraped.Item;
                        if (config == null) continue;
                        if (config.DefaultCommonFramingSettings.ConfigType != filterByConfigurationType) continue;
                        if (!FlterByMaterial(config)) continue;
                        // This validity result decides later whether the entry may become the
                        // default selection and whether InitAndAddDefault persists it.
                        config.IsValid = config.IsAllTypesValid(_doc, beamCache, globalDetails);

                        // Only repository entries that have a folder named after them under the
                        // repository path are listed. Any other entry is skipped.
                        if (Directory.Exists(Path.Combine(configurationsPath, config.ConfigurationName)))
                        {
                            try
                            {
                                // A failed tool-settings compatibility check does not stop the
                                // configuration from being listed.
                                config.DefaultWallFrame.ToolsSettings.CheckAndFixToolSettingsCompatability();
                            }
                            catch (Exception e)
                            {

                            }
                            Configs.Add(config);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
                GC.Collect();
            }
            catch (Exception e)
            {

            }

            // Sorting happens after loading, even if loading stopped early, and it includes the
            // placeholder. The placeholder's position therefore depends on the names, which is why
            // the selection code skips it by name rather than by index.
            Configs = Configs.OrderBy(x => x.ConfigurationName).ToList();
            try
            {
                foreach (var config in Configs)
                {
                    // Every listed entry is re-initialised for its material class after sorting,
                    // the placeholder included.
                    FrameConfigurationInfo.ReInitMaterialClass(config);
                }
            }
            catch (Exception e)
            {
            }
        }

        private bool FlterByMaterial(FrameConfigurationInfo config)
        {
            return true;
        }


        /// <summary>
        /// Static loader that does not use the instance filters. It reads every file in the folder,
        /// or in the library repository path when USE_LIBRARY is set, deserializes each one and
        /// validates it against the document. Files that fail to load are skipped, the result is
        /// not sorted, an unreadable folder yields only the placeholder or an empty list, and an
        /// outer failure returns null.
        /// </summary>
        public static List<FrameConfigurationInfo> GetSavedConfigurations(string folder,
            Document doc, BeamTypesCahce beamCache, BeamTypesCahce globalDetails)
        {
            try
            {
                var configurations = new List<FrameConfigurationInfo>();
                // With a single element, Path.Combine returns the folder unchanged.
                var path = Path.Combine(new string[] { folder, });
                var configurationsPath = ApplicationData.GetFileName(path, ApplicationData.FileExistsAction.DoNothing);

                if (FrameConfigurationInfo.USE_LIBRARY)
                {
                    configurationsPath = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);
                }

                string[] configFiles = null;
                try
                {
                    configFiles = Directory.GetFiles(configurationsPath);
                }
                catch
                {
                }

                if (!GLOBAL_SETTINGS.DISABLE_SELECT_CONFIGURATION_CONFIG)
                    configurations.Add(new FrameConfigurationInfo("Select Configuration"));

                if (configFiles != null)
                {
                    foreach (var configFile in configFiles)
                    {
                        try
                        {
                            var config = FrameConfigurationInfo.Deserialize(configFile);
                            if (config != null)
                            {
                                config.IsValid = config.IsAllTypesValid(doc, beamCache, globalDetails);
                                configurations.Add(config);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                GC.Collect();
                return configurations;
            }
            catch (Exception e)
            {

            }

            return null;
        }


        /// <summary>
        /// Its signature matches WeakAction&lt;ConfigurationType&gt;, so Set can hand it to the
        /// range tables as their refresh callback. The same holds for the bearing variant.
        /// </summary>
        private void FillRefreshOpeningRangeConfigurationsNonBearing(ConfigurationType ct)
        {
            var bt = BearingType.NonBearing;
            FillRefreshOpeningRangeConfigurations(ct, bt);
        }

        /// <summary>
        /// Applies each template list to its own range group. The door, system opening and window
        /// groups take dimensioning templates, and the two join groups take join templates.
        /// </summary>
        private void Set(FrameConfigurationInfo framingConfig, List<GuidAndName> door, FrameConfigurationData confData,
            List<GuidAndName> systemOp, List<GuidAndName> window, List<GuidAndName> windowWindowJoins, List<GuidAndName> doorWindoJoins)
        {
            Set(framingConfig.DoorOpeningsRanges, door, confData);
            Set(framingConfig.SystemOpeningsRanges, systemOp, confData);
            Set(framingConfig.WindowOpeningsRanges, window, confData);
            Set(framingConfig.WindowWindowJoinRanges, windowWindowJoins, confData);
            Set(framingConfig.DoorWindowJoinRanges, doorWindoJoins, confData);

        }


        private void FillRefreshOpeningRangeConfigurationsBearing(ConfigurationType ct)
        {
            var bt = BearingType.Bearing;
            FillRefreshOpeningRangeConfigurations(ct, bt);
        }


        private void FillRefreshOpeningRangeConfigurations(ConfigurationType ct, BearingType bearingType)
        {
            try
            {
                foreach (var config in Configs)
                {
                    if (config.DefaultCommonFramingSettings.ConfigType == ct)
                    {
                        FillRefreshOpeningRangeConfigurations(ct, bearingType, config);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The window-to-window data is used both for the dimensioning templates and for the window
        /// join templates, and all five range groups receive it. The door-to-window data is only
        /// used to look up door join templates.
        /// </summary>
        public void FillRefreshOpeningRangeConfigurations(ConfigurationType ct, BearingType bearingType,
            FrameConfigurationInfo framingConfig)
        {
            FrameConfigurationData conf = CommonOpeningConfigurationManager.GetFrameConfigurationDataForOpeningRanges(framingConfig,
                                                                                    ct, bearingType,
                                                                                    OpeningOpeningJoinType.WindowToWindow);

            var dimensioning = CobnfigurationFromToItem.GetAllDimensioningConfigsFull(conf, _filterByMateral, beamCache,
                framingConfig?.DefaultVerticalStudsInfo?.Block);

            var joins = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetAllJoinConfigsFull(conf, _filterByMateral, beamCache);

            var doorConfData = CommonOpeningConfigurationManager.GetFrameConfigurationDataForOpeningRanges(framingConfig, ct, bearingType, OpeningOpeningJoinType.DoorToWindow);
            var doorJoins = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetAllJoinConfigsFull(doorConfData, _filterByMateral, beamCache);

            var windowWindoJoinConfigs = joins.Select(x => new GuidAndName(x.GUID, x.ConfigurationName)).ToList();

            var doorWindowJoinConfigs = doorJoins.Select(x => new GuidAndName(x.GUID, x.ConfigurationName)).ToList();

            List<GuidAndName> door = new List<GuidAndName>();
            List<GuidAndName> window = new List<GuidAndName>();
            List<GuidAndName> systemOp = new List<GuidAndName>();

            // Dimensioning templates are split by opening type. Any other opening type is left out
            // of all three lists.
            dimensioning.Where(x => x.OpeningType == WallOpeningType.Door).ToList()
                .ForEach(x => door.Add(new GuidAndName(x.GUID, x.ConfigurationName)));
            dimensioning.Where(x => x.OpeningType == WallOpeningType.SystemOpening).ToList()
                .ForEach(x => systemOp.Add(new GuidAndName(x.GUID, x.ConfigurationName)));
            dimensioning.Where(x => x.OpeningType == WallOpeningType.Window).ToList()
                .ForEach(x => window.Add(new GuidAndName(x.GUID, x.ConfigurationName)));

            // Each list gets the None entry and is sorted by name, so None can be chosen in every
            // range.
            door = AddNoneItem(door);
            window = AddNoneItem(window);
            systemOp = AddNoneItem(systemOp);

            // When no join template exists, a default one is created and persisted, and the first
            // range is pointed at it. It is added before None, so the list then holds the default
            // and None.
            if (!windowWindoJoinConfigs.Any())
            {
                InitAndAddDefault(bearingType, framingConfig, conf, windowWindoJoinConfigs, framingConfig.WindowWindowJoinRanges,
                    _filterByMateral);
            }

            if (!doorWindowJoinConfigs.Any())
            {
                InitAndAddDefault(bearingType, framingConfig, doorConfData, doorWindowJoinConfigs, framingConfig.DoorWindowJoinRanges,
                    _filterByMateral);
            }

            windowWindoJoinConfigs = AddNoneItem(windowWindoJoinConfigs);
            doorWindowJoinConfigs = AddNoneItem(doorWindowJoinConfigs);

            Set(framingConfig, door, conf, systemOp, window, windowWindoJoinConfigs, doorWindowJoinConfigs);
        }

        /// <summary>
        /// Mutates the list it is given by adding the new default, so the caller's list holds it
        /// even if the range update below throws. When InitAndPersistWhenEmpty returns null,
        /// nothing changes. The owning configuration is written back to the cached repository only
        /// when it is valid.
        /// </summary>
        private static void InitAndAddDefault(BearingType bearingType, FrameConfigurationInfo framingConfig, 
            FrameConfigurationData confData, List<GuidAndName> windowWindoJoinConfigsGuidAndName, 
            OpeningConfigurationRanges ranges, StructuralMaterialType mt)
        {
            var c = JoinedOpeningConfig.InitAndPersistWhenEmpty(framingConfig, confData, mt);
            if (c != null)
            {
                var g = new GuidAndName(c.GUID, c.ConfigurationName);
                windowWindoJoinConfigsGuidAndName.Add(g);
                try
                {
                    if (bearingType == BearingType.Bearing)
                    {
                        // First() throws when the group has no ranges. The catch below then also
                        // skips the persist step.
                        ranges.BearingWalls.Ranges.First().ConfigurationGUID = g;
                    }
                    else
                    {
                        ranges.NonBearingWalls.Ranges.First().ConfigurationGUID = g;
                    }
                    if (framingConfig.IsValid)
                    {
                        WallPlusConfigRepository.GetCachedConfigurationsRepository(true).Persist(framingConfig, null, "");
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Appends None to the list passed in, then returns a new sorted list, which is why callers
        /// reassign the result. For example, with names B and A, the result is ordered A, B and
        /// None placed by its own name.
        /// </summary>
        private static List<GuidAndName> AddNoneItem(List<GuidAndName> door)
        {
            door.Add(CobnfigurationFromToItem.GetNoneConfig());
            door = door.OrderBy(x => x.Name).ToList();
            return door;
        }

        /// <summary>
        /// The configuration type, the refresh callbacks, the close action and the data are set on
        /// both bearing groups. Templates go only to the group that matches confData.BearingTypeOf,
        /// and both groups are refreshed afterwards.
        /// </summary>
        private void Set(OpeningConfigurationRanges r, List<GuidAndName> t, FrameConfigurationData confData)
        {

            try
            {
                r.BearingWalls.CT = confData.CT;
                r.NonBearingWalls.CT = confData.CT;

                r.BearingWalls.RefreshhOpeningRangeConfigurations =
                    new WeakAction<ConfigurationType>(FillRefreshOpeningRangeConfigurationsBearing, false);

                r.NonBearingWalls.RefreshhOpeningRangeConfigurations =
                    new WeakAction<ConfigurationType>(FillRefreshOpeningRangeConfigurationsNonBearing, false);

                r.BearingWalls.CloseParentFormAction = new WeakAction(() =>
                {
                    // Closes whichever window hosts the Save button. GetWindow returns null when
                    // the button is not inside a window, and ?. then skips the close.
                    var j = Window.GetWindow(_buttonSave);
                    j?.Close();
                }, false);

                r.NonBearingWalls.CloseParentFormAction = new WeakAction(() =>
                {
                    var j = Window.GetWindow(_buttonSave);
                    j?.Close();
                }, false);

                r.BearingWalls.ConfData = confData;
                r.NonBearingWalls.ConfData = confData;

                if (confData.BearingTypeOf == BearingType.Bearing)
                {
                    foreach (var conf in r.BearingWalls.Ranges)
                    {
                        conf.SetAllTemplates(t);
                    }
                }
                else
                {
                    foreach (var conf in r.NonBearingWalls.Ranges)
                    {
                        conf.SetAllTemplates(t);
                    }
                }

                r.BearingWalls.Refresh();
                r.NonBearingWalls.Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clones the last selected configuration through XML and changes the clone's type to the
        /// current filter type. It returns null when nothing was ever selected, and the clone can
        /// be the placeholder if the placeholder was selected.
        /// </summary>
        public FrameConfigurationInfo SaveAsClickedOnNoConfiguration()
        {
            FrameConfigurationInfo config = null;
            if (_lastUsedConfiguration != null)
            {
                config = ObjectCopier.CloneXML(_lastUsedConfiguration);
                config.DefaultCommonFramingSettings.ConfigType = filterByConfigurationType;
            }
            return config;
        }

        /// <summary>
        /// Returns the same list instance that the combo box is bound to, until the next refresh
        /// replaces it.
        /// </summary>
        public List<FrameConfigurationInfo> GetConfigs()
        {
            return Configs;
        }
    }
}
