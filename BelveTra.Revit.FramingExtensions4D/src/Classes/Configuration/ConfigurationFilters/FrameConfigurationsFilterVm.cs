/*
 * Keeps a per-user list of configuration types, each marked visible or hidden, stored as XML under
 * the common tool folder and held in the global cache. FrameConfigurationsFilterProvider reads the
 * cached filter, or falls back to defaults when it is disabled or the file can't be read, and
 * writes it back. The view model wraps the filter as a single multi-select rule parameter for
 * editing, and Update copies the edited flags back, re-caches the filter and saves it.
 * FrameConfigurationsFilter then answers two queries: which configuration type to use when the
 * requested one is hidden, and whether a frame layer type is shown.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FramingCommonQualifiction;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.Model;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using CsvHelper;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Configuration.ConfigurationFilters
{
    public class FrameConfigurationsFilterVm : SimpleModelWrapper<FrameConfigurationsFilter>, IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        public string GroupName { get; set; }
        public StudType StudsType { get; set; }
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; set; }

        public string TAG { get; set; } = "CustomDisplayName";
        public string DisplayName { get; set; } = Ac.Mui.Localization.GetString("labelConfigurationVisibility");
        public bool IsVisible { get; set; } = true;

        private FrameConfigurationsFilterVm(FrameConfigurationsFilter model) : base(model)
        {
        }


        /// <summary>
        /// Types that GLOBAL_SETTINGS disables for the tool are left out of the editable list but
        /// stay in the model with their flags unchanged. The view model holds exactly one rule
        /// parameter, and Update reads it as the first one.
        /// </summary>
        public static FrameConfigurationsFilterVm Get()
        {
            var defaultFrameConfigurationsFilter = FrameConfigurationsFilterProvider.GetCached();
            List<DataClasses.DefaultConfig.Config.ConfigurationType> notVisibleToTool = GLOBAL_SETTINGS.GetDisabledFrameTypesForTool();

            var vm = new FrameConfigurationsFilterVm(defaultFrameConfigurationsFilter);
            // The items are new MultiSelectItemModel objects built from the model's flags, so
            // ticking a box changes nothing in the model until Update runs.
            vm.RuleParameters = new ObservableCollectionEx<RuleParameterExtended>()
            {
                new RuleParameterExtended()
                {
                    ToolTipDescription = "MultiSelectItemsTemplateSimple", 
                    ValueObject = new MultiSelectItemsWithColumnCaptions<DataClasses.DefaultConfig.Config.ConfigurationType>()
                    {
                        ItemsEditable = vm.Model.Filter
                            .Where(x => notVisibleToTool.All(y => x.Item != y))
                            .Select(f => new MultiSelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(f.IsSelected, f.Item.GetDescription(), f.Item))
                            .ToList(),
                        DisplayColumnCaption = FramingLocalizationUtils.GetString("labelConfigurationType"),
                        SelectColumnCaption = FramingLocalizationUtils.GetString("labelVisible")
                    }
                }
            };
            return vm;
        }

        /// <summary>
        /// Each edited flag is copied onto every model entry with the same type. Any exception,
        /// such as an empty RuleParameters or a ValueObject of another type, is swallowed, and
        /// caching and saving still run.
        /// </summary>
        public void Update()
        {
            try
            {
                foreach (var item in (RuleParameters.FirstOrDefault().ValueObject as MultiSelectItemsWithColumnCaptions<DataClasses.DefaultConfig.Config.ConfigurationType>).ItemsEditable)
                    base.Model.Filter.Where(st => st.Item == item.Item).ForEachExt(x => x.IsSelected = item.IsSelected);
            }
            catch
            {
            }
            // This uses the same cache key that GetCached reads, so later callers see the edited
            // filter without reading the file again.
            if (base.Model != null)
                Cache.GlobalCache.CacheManager.Set<FrameConfigurationsFilter>("FrameConfigurationsFilter", base.Model);
            FrameConfigurationsFilterProvider.Persist(Model);
        }
    }

    public class FrameConfigurationsFilterProvider
    {
        /// <summary>
        /// When false, GetCached returns new defaults on every call and Persist writes nothing.
        /// </summary>
        public static bool IsEnabled = true;
        private static string _fileName = "ConfigurationVisibility.xml";

        public static FrameConfigurationsFilter GetCached()
        {
            if (!IsEnabled)
                return FrameConfigurationsFilter.GetDefault();

            // Get is passed to the cache as the loader for this key.
            return Cache.GlobalCache.CacheManager.Get<FrameConfigurationsFilter>("FrameConfigurationsFilter", Get);
        }

        /// <summary>
        /// A missing, unreadable or wrongly typed file gives the defaults, and no error is raised.
        /// </summary>
        private static FrameConfigurationsFilter Get()
        {
            try
            {
                var filter = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXmlFromPath(typeof(FrameConfigurationsFilter), GetPath(), false) as FrameConfigurationsFilter;
                if (filter != null)
                    return filter;
            }
            catch
            {
            }

            return FrameConfigurationsFilter.GetDefault();
        }

        private static string GetPath()
        {
            // The folder is created on each call, so the first Persist can write even if "Tool
            // Settings" does not exist yet.
            var path = System.IO.Path.Combine(ConfigurationRepositoryPathUtils.GetPathToCommonToolFolder(), "Tool Settings");
            BelveTra.Utilities.InputOutputUtilities.CreateDirectory(path);
            return System.IO.Path.Combine(path, _fileName);
        }

        public static void Persist(FrameConfigurationsFilter filter)
        {
            if (!IsEnabled)
                return;
            try
            {
                // Write errors are swallowed, and the cached copy still holds the edits.
                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXmlWithPath(filter, GetPath());
            }
            catch
            {
            }
        }
    }

    public class FrameConfigurationsFilter
    {
        public List<SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>> Filter { get; set; }

        /// <summary>
        /// By default all seven listed configuration types are selected.
        /// </summary>
        public static FrameConfigurationsFilter GetDefault()
        {
            var frameTypeVisibility = new FrameConfigurationsFilter()
            {
                Filter = new List<SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>>()
                {
                    new SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(DataClasses.DefaultConfig.Config.ConfigurationType.Wood, true),
                    new SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(DataClasses.DefaultConfig.Config.ConfigurationType.SecondaryFrame, true),
                    new SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(DataClasses.DefaultConfig.Config.ConfigurationType.Batting, true),
                    new SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(DataClasses.DefaultConfig.Config.ConfigurationType.Siding, true),
                    new SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(DataClasses.DefaultConfig.Config.ConfigurationType.VerticalSiding, true),
                    new SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(DataClasses.DefaultConfig.Config.ConfigurationType.WoodLog, true),
                    new SelectItemModel<DataClasses.DefaultConfig.Config.ConfigurationType>(DataClasses.DefaultConfig.Config.ConfigurationType.WoodNailer, true),
                }
            };
            return frameTypeVisibility;
        }


        /// <summary>
        /// If ct is selected, it is returned as is. Otherwise the first selected entry in list
        /// order replaces it, and that also happens when ct is not in the list at all. ct is
        /// returned only when nothing is selected or an error occurs. Example: with the defaults
        /// but Wood cleared, Apply(x, Wood) returns SecondaryFrame.
        /// </summary>
        public ConfigurationType Apply(string defaultConfig, ConfigurationType ct)
        {
            try
            {
                var res = Filter.FirstOrDefault(x => x.Item == ct);
                if (res?.IsSelected == true)
                    return ct;
                var firstSelected = Filter.FirstOrDefault(x => x.IsSelected);
                if (firstSelected != null)
                    return firstSelected.Item;
            }
            catch
            {
            }
            return ct;
        }

        /// <summary>
        /// Paneling is always visible. Other layer types are mapped to a configuration type. A type
        /// that has no entry counts as visible, because res?.IsSelected is then null, and so does
        /// any exception.
        /// </summary>
        public bool IsVisible(FrameLayerType layerConfigFramingLayerType)
        {
            try
            {
                if (layerConfigFramingLayerType == FrameLayerType.Paneling)
                    return true;

                var res = Filter.Find(x => x.Item == ConfigurationTypeToFrameLayerTypeMapper.MapTo(layerConfigFramingLayerType));
                return res?.IsSelected == null || res.IsSelected;
            }
            catch
            {
            }
            return true;
        }
    }
}
