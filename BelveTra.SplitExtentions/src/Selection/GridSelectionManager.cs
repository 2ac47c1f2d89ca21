/*
 * Collects Revit grids for a command, either from the current selection, from an interactive pick,
 * or from the whole document. GetSelectedGridsOrPrompt and GetGridsFromSelection both read the
 * selection restricted to the grid category. Both then pass the elements through
 * ElementGridsToGrids, which is where the elements are narrowed to Grid objects.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;

namespace BelveTra.SplitExtentions.Selection
{
    public class GridSelectionManager
    {
        public static List<Grid> GetSelectedGridsOrPrompt(UIDocument uiDoc)
        {
            var elements = SelectionUtils.GetElementsFromSelection(uiDoc, new List<int>() { (int)BuiltInCategory.OST_Grids });
            // The user is asked to pick grids only when no grid is preselected. The picking filter
            // admits the same grid category, so both paths produce the same kind of list.
            if (elements.Count == 0)
            {
                elements = SelectionUtils.PromptUserToSelectInModelMultiEscape(uiDoc, ObjectType.Element, new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(new[] { BuiltInCategory.OST_Grids }), Localization.GetString("messageSelectGrids"));
            }
            var grids = ElementGridsToGrids(elements);

            return grids;
        }

        public static List<Grid> GetAllGrids(Document doc)
        {
            List<Element> gridElements = CollectorUtils.GetElementsOfCategory(doc, BuiltInCategory.OST_Grids);

            return gridElements.Select(e => e as Grid).ToList();
        }

        public static List<Grid> GetGridsFromSelection(UIDocument uiDoc)
        {
            var elements = SelectionUtils.GetElementsFromSelection(uiDoc, new List<int>() { (int)BuiltInCategory.OST_Grids });
            var grids = ElementGridsToGrids(elements);

            return grids;
        }

        public static List<Grid> ElementGridsToGrids(List<Element> gridElements)
        {
            var grids = new List<Grid>();
            // Elements that are not Grid instances are dropped rather than added as null, and
            // input order is kept. An empty input gives an empty list.
            foreach (var gridElement in gridElements)
            {
                var g = gridElement as Grid;
                if (g != null)
                {
                    grids.Add(g);
                }
            }

            return grids;
        }
    }
}
