using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses
{
    /// <summary>Element lookups shared by the sort-and-mark style writers.</summary>
    public static class SortMarkCommon
    {
        /// <summary>The instances (not types) of the category in the document.</summary>
        public static List<Element> GetElementsByCategory(Document document, Category category)
        {
            return new FilteredElementCollector(document).OfCategoryId(category.Id).WhereElementIsNotElementType().ToElements().ToList();
        }
    }
}
