/*
 * View model that sorts category display names into named category groups and tracks the selected
 * group and category. The constructor fills the group map according to the tool type and picks a
 * starting group. Changing the group resets the category to the first entry of that group. The
 * static helpers build the category name lists from
 * SmartDetailSupportedCategories.HostCategoryToNameMapFull and can be used without an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations
{
    using BelveTra.Revit.WPFStyles.Base;

    using Autodesk.Revit.DB;
    public class ConfigurationsGroupingByCategory : BindableBase
    {
        /// <summary>
        /// Maps a group name, Structural or Systems, to its category display names; it is filled
        /// only in the constructor.
        /// </summary>
        private readonly Dictionary<string, List<string>> _categoryGroupToCategories = new Dictionary<string, List<string>>();

        private string _currentCategoryGroup;
        public string CurrentCategoryGroup
        {
            get
            {
                return _currentCategoryGroup;
            }

            set
            {
                // Notifies for CurrentCategoriesInGroup before changing CurrentCategory, so
                // bindings see the new list first and then its first entry, or null if the list is
                // empty.
                this.SetProperty(ref _currentCategoryGroup, value);
                OnPropertyChanged("CurrentCategoriesInGroup");
                CurrentCategory = CurrentCategoriesInGroup.FirstOrDefault();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if the group was never added; CategoryGroups lists only
        /// the groups that were added.
        /// </summary>
        public List<string> CurrentCategoriesInGroup => _categoryGroupToCategories[CurrentCategoryGroup];

        /// <summary>
        /// Keeps the fixed order Structural, then Systems, and drops any group not in the map; when
        /// only Structural was added, this lists just Structural.
        /// </summary>
        public List<string> CategoryGroups => GetAvailableCategoryGroups().Where(_categoryGroupToCategories.ContainsKey).ToList();

        private string _currentCategory;
        public string CurrentCategory
        {
            get
            {
                return _currentCategory;
            }

            set
            {
                SetProperty(ref _currentCategory, value);
            }
        }

        public string CurrentConfiguration { get; set; }

        public ConfigurationsGroupingByCategory(string currentCategory)
        {
            if (SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges())
            {
                _categoryGroupToCategories.Add("Systems", GetMepSystemsCategories());
                _categoryGroupToCategories.Add("Structural", GetStructuralCategories());
                try
                {
                    // First throws when no group lists currentCategory, and the catch falls back
                    // to Systems. For example, the pipe category picks Systems and the floor
                    // category picks Structural.
                    CurrentCategoryGroup = _categoryGroupToCategories.ToList().First(x => x.Value.Contains(currentCategory)).Key;
                }
                catch
                {
                    CurrentCategoryGroup = "Systems";
                }
            }

            // When neither tool type applies, the map stays empty, CurrentCategoryGroup stays null
            // and CategoryGroups is empty.
            if (SmartDetailsGlobalSettings.SmartDetailsToolType.IsSmartDetails())
            {
                _categoryGroupToCategories.Add("Structural", GetStructuralCategories());
                CurrentCategoryGroup = "Structural";
            }

            // Setting the group above reset CurrentCategory to the group's first entry; this puts
            // back the category passed in, even if the group does not list it.
            CurrentCategory = currentCategory;
        }

        static List<string> GetAvailableCategoryGroups()
        {
            return new List<string> { "Structural", "Systems" };
        }

        /// <summary>
        /// Returns the nine structural host category names, sorted alphabetically.
        /// </summary>
        static List<string> GetStructuralCategories()
        {
            var available = SmartDetailSupportedCategories.HostCategoryToNameMapFull;

            var list = new List<string>
                       {
                           available[BuiltInCategory.OST_Walls],
                           available[BuiltInCategory.OST_Parts],
                           available[BuiltInCategory.OST_StructuralFraming],
                           available[BuiltInCategory.OST_GenericModel],
                           available[BuiltInCategory.OST_CurtainWallPanels],
                           available[BuiltInCategory.OST_StructuralColumns],
                           available[BuiltInCategory.OST_StructuralFoundation],
                           available[BuiltInCategory.OST_Floors],
                           available[BuiltInCategory.OST_Roofs]
                       };

            return list.OrderBy(s => s).ToList();
        }

        /// <summary>
        /// Seven MEP run and fabrication categories, plus four fitting categories when fittings are
        /// enabled. The combined list is sorted, so fittings do not stay at the end.
        /// </summary>
        public static List<string> GetMepSystemsCategories()
        {
            var available = SmartDetailSupportedCategories.HostCategoryToNameMapFull;

            var list = new List<string>
                       {
                           available[BuiltInCategory.OST_DuctCurves],
                           available[BuiltInCategory.OST_PipeCurves],
                           available[BuiltInCategory.OST_CableTray],
                           available[BuiltInCategory.OST_Conduit],
                           available[BuiltInCategory.OST_FabricationDuctwork],
                           available[BuiltInCategory.OST_FabricationPipework],
                           available[BuiltInCategory.OST_FabricationContainment]
                       };

            list.AddRange(GetMepSystemsFittingsCategories());
            return list.OrderBy(s => s).ToList();
        }

        public static List<string> GetMepSystemsFittingsCategories()
        {
            return GetMepSystemsFittingsCategories(SmartDetailSupportedCategories.EnableMepFittings);
        }

        /// <summary>
        /// Returns the four fitting names in fixed order when enabled and an empty new list
        /// otherwise; the overload without a parameter reads the global EnableMepFittings setting.
        /// </summary>
        public static List<string> GetMepSystemsFittingsCategories(bool enableMepFittings)
        {
            if (enableMepFittings)
            {
                var available = SmartDetailSupportedCategories.HostCategoryToNameMapFull;
                var list = new List<string>()
                           {
                               available[BuiltInCategory.OST_CableTrayFitting],
                               available[BuiltInCategory.OST_ConduitFitting],
                               available[BuiltInCategory.OST_DuctFitting],
                               available[BuiltInCategory.OST_PipeFitting]
                           };

                return list;
            }

            return new List<string>();
        }
    }
}
