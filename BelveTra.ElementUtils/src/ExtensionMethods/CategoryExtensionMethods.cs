using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.ElementUtils.ExtensionMethods
{
    public static class CategoryExtensionMethods
    {
        /// <summary>
        /// Checks if category is not in predefined analytical category ids and is allowed bound parameters.
        /// </summary>
        /// <param name="c">The Category</param>
        /// <returns></returns>
        public static bool IsModelElementCategory(this Category c)
        {
            return CategoryUtils.analyticalCategoryIds.All(id => id != c.Id.IntegerValue)
                   && c.AllowsBoundParameters;
        }

        /// <summary>
        /// Annotation means non-analytical and not allowing bound parameters.
        /// </summary>
        public static bool IsAnnotationCategory(this Category c)
        {
            return CategoryUtils.analyticalCategoryIds.Any(id => id == c.Id.IntegerValue) == false
                   && c.AllowsBoundParameters == false;
        }

        public static bool IsAnalyticalCategory(this Category c)
        {
            return CategoryUtils.analyticalCategoryIds.Any(id => id == c.Id.IntegerValue);
        }
    }
}
