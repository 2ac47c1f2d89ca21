/*
 * Converts between the SelectCategory enum and Revit built-in categories through
 * SmartDetailSupportedCategories.DetailCategoryToNameMap, and classifies enum values as fittings
 * or mechanical equipment.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    using System.Collections.Generic;
    using System.Linq;

    using Autodesk.Revit.DB;
    using Model.Configurations;

    public static class SelectCategoryExtensions
    {
        /// <summary>
        /// A mapped value returns its first matching key alone. allcategories, when not itself
        /// mapped, returns every key. Anything else returns a single INVALID entry.
        /// </summary>
        public static List<BuiltInCategory> ToBuiltinCategories(this SelectCategory enu)
        {
            foreach (var pair in SmartDetailSupportedCategories.DetailCategoryToNameMap)
            {
                if (pair.Value == enu)
                {
                    return new List<BuiltInCategory> { pair.Key };
                }
            }

            if (enu == SelectCategory.allcategories)
            {
                return SmartDetailSupportedCategories.DetailCategoryToNameMap.Keys.ToList();
            }

            return new List<BuiltInCategory> { BuiltInCategory.INVALID };
        }

        public static bool IsFitting(this SelectCategory enu)
        {
            return enu == SelectCategory.CableTrayFitting || enu == SelectCategory.DuctFitting || enu == SelectCategory.PipeFitting || enu == SelectCategory.ConduitFitting;
        }

        public static bool IsMechanicalEquipment(this SelectCategory enu)
        {
            return enu == SelectCategory.MechanicalEquipment;
        }

        /// <summary>
        /// Unmapped categories come back as allcategories, so passing that result to
        /// ToBuiltinCategories yields every mapped category, not the original one.
        /// </summary>
        public static SelectCategory ToSelectCategory(this BuiltInCategory bic)
        {
            if (SmartDetailSupportedCategories.DetailCategoryToNameMap.ContainsKey(bic))
            {
                return SmartDetailSupportedCategories.DetailCategoryToNameMap[bic];
            }

            return SelectCategory.allcategories;
        }
    }
}
