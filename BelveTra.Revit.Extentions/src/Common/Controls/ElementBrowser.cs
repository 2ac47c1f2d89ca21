using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Forms;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// The element browser of the older tools (grouping by parameters, U-values): the Modify
    /// elements browser under its former name.
    /// </summary>
    public class ElementBrowser : ElementBrowserModify2
    {
        /// <summary>
        /// Loads the elements through the given controller; the configure-grouping button shows
        /// only when asked for.
        /// </summary>
        public bool Init(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, SelectCategoryModify2 form, ElementInfoControler controler, bool showConfigure, bool showCustomizableColumn, bool sortTreeView)
        {
            this.controler = controler;
            bidBrowser.SortTreeView = sortTreeView;
            bidBrowser.buttonConfigureGrouping.Visible = showConfigure;
            return Init(uiApp, allDocuments, elements, selectedElements, form);
        }
    }
}
