using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Global;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Repository.Common;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Forms;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses
{
    /// <summary>
    /// Sorts and marks elements of a category into a parameter with the sort mark configuration
    /// chosen in the sort mark configurations dialog (FormSortMark); with none chosen, the
    /// category's saved configuration for that parameter (the library's default one when none is
    /// saved yet).
    /// </summary>
    public static class SortMarkFunctions
    {
        /// <summary>
        /// The Sort Mark tool's configurations folder (013's numbering reads it as the tool's own).
        /// </summary>
        public static string ConfigurationsPath => System.IO.Path.Combine(
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder("Tools 4 Revit", "SortMark1701"), "Configurations", "Common");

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
            DeserializedObjectFromFile<SMConfig> selected;
            using (var form = new FormSortMark())
            {
                var repository = new SMConfigRepository(ConfigurationsPath, category, parameterName) { DocH = new DocumentContainer(uiApp) };
                new SMMultiConfigPresenter(form, repository);
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return FormExitCodes.None;
                selected = form.SelectedConfiguration;
            }
            if (elements == null)
                elements = new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType().ToList();
            // The placeholder entry (GUID "-1") chooses no configuration: the one saved for the
            // category and parameter, or the library's default, is used.
            SMConfig config = selected != null && selected.Item.ConfigurationGUID != "-1" ? selected.Item
                : SMConfig.Load(category.Name, parameterName, libraryLocation, (BuiltInCategory)category.Id.IntegerValue) ?? new SMConfig(category, parameterName);
            List<Element> filtered = new List<Element>();
            var notSorted = new List<Tuple<Element, RenumberSetParameterResult>>();
            SMNumbering.SortMarkElements(new DocumentContainer(uiApp), elements, config, out List<Element> sorted, ref filtered, ref notSorted);
            elementsWereMarkCantBeSet = notSorted.Select(t => t.Item1).ToList();
            elements = sorted;
            return FormExitCodes.Applied;
        }
    }
}
