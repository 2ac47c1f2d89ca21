using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Global;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses
{
    /// <summary>
    /// Sorts and marks elements of a category into a parameter with the category's saved sort-mark
    /// configuration for that parameter (the library's default one when none is saved yet).
    /// </summary>
    public static class SortMarkFunctions
    {
        public static FormExitCodes Sort(UIApplication uiApp, Category category, string parameterName, ref List<Element> elements, string libraryLocation)
        {
            return Sort(uiApp, category, parameterName, ref elements, out _, libraryLocation) == FormExitCodes.Applied ? FormExitCodes.OK : FormExitCodes.None;
        }

        /// <summary>With no elements given, all elements of the category are marked; those whose mark can't be set are returned.</summary>
        public static FormExitCodes Sort(UIApplication uiApp, Category category, string parameterName, ref List<Element> elements,
            out List<Element> elementsWereMarkCantBeSet, string libraryLocation)
        {
            elementsWereMarkCantBeSet = new List<Element>();
            if (category == null || string.IsNullOrWhiteSpace(parameterName))
                return FormExitCodes.None;
            Document doc = uiApp.ActiveUIDocument.Document;
            if (elements == null)
                elements = new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType().ToList();
            SMConfig config = SMConfig.Load(category.Name, parameterName, libraryLocation, (BuiltInCategory)category.Id.IntegerValue) ?? new SMConfig(category, parameterName);
            List<Element> filtered = new List<Element>();
            var notSorted = new List<Tuple<Element, RenumberSetParameterResult>>();
            SMNumbering.SortMarkElements(new DocumentContainer(uiApp), elements, config, out List<Element> sorted, ref filtered, ref notSorted);
            elementsWereMarkCantBeSet = notSorted.Select(t => t.Item1).ToList();
            elements = sorted;
            return FormExitCodes.Applied;
        }
    }
}
