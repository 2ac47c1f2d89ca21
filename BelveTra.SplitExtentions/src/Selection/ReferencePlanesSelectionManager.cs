/*
 * Gathers reference planes for a split, optionally limited to those matching the split direction.
 * GetSelectedOrPrompt builds one predicate filter from the direction and applies it first to the
 * current selection, then to an interactive multi-pick if that yields nothing. Either way the
 * elements are narrowed to ReferencePlane objects. Both direction predicates build on
 * IsValidReferencePlane, which checks only the reference plane category.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.SplitExtentions.Enums;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.ElementUtils;

namespace BelveTra.SplitExtentions.Selection
{
    public class ReferencePlanesSelectionManager
    {
        public static List<ReferencePlane> GetSelectedOrPrompt(UIDocument uiDoc, SplitDirection splitDirection)
        {
            // The any-orientation filter stays in effect for direction values other than
            // Horizontal and Vertical.
            var filter = new PredicateSelectionFilter(IsValidReferencePlane);
            switch (splitDirection)
            {
                case SplitDirection.Horizontal:
                    filter = new PredicateSelectionFilter(IsValidHorizontalReferencePlane);
                    break;
                case SplitDirection.Vertical:
                    filter = new PredicateSelectionFilter(IsValidVerticalReferencePlane);
                    break;
            }

            // The same filter is used here as in the prompt, so preselection and picking follow
            // one rule.
            var elements = SelectionUtils.GetElementsFromSelection(uiDoc, filter);
            if (elements.Count == 0)
            {
                elements = SelectionUtils.PromptUserToSelectInModelMultiEscape(uiDoc, ObjectType.Element, filter, Localization.GetString("messageSelectReferencePlanesMulti"));
            }
            var referencePlanes = ElementReferencePlanesToReferencePlanes(elements);

            return referencePlanes;
        }

        static bool IsValidReferencePlane(Element e)
        {
            try
            {
                // A null element or category makes the comparison false, so such elements are
                // refused.
                return e?.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_CLines;
            }
            catch (Exception)
            {
            }

            return false;
        }

        static bool IsValidVerticalReferencePlane(Element e)
        {
            try
            {
                // A normal at 90 degrees to the Z axis means the plane itself stands vertical. Any
                // exception, including one from an element that is not a ReferencePlane, ends in a
                // false result.
                return IsValidReferencePlane(e) && (e as ReferencePlane).GetPlane().Normal.GetSmallestAngle(XYZ.BasisZ).IsAngle90();
            }
            catch (Exception)
            {
            }

            return false;
        }

        static bool IsValidHorizontalReferencePlane(Element e)
        {
            try
            {
                // A normal with a smallest angle of 0 to the Z axis means the plane itself lies
                // horizontal.
                return IsValidReferencePlane(e) && (e as ReferencePlane).GetPlane().Normal.GetSmallestAngle(XYZ.BasisZ).IsAngle0();
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static List<ReferencePlane> GetAll(Document doc)
        {
            List<Element> gridElements = CollectorUtils.GetElementsOfCategory(doc, BuiltInCategory.OST_CLines);

            return gridElements.Select(e => e as ReferencePlane).ToList();
        }

        public static List<ReferencePlane> GetReferencePlanesFromSelection(UIDocument uiDoc)
        {
            // Unlike GetSelectedOrPrompt, this checks only the category. Planes of any orientation
            // are returned, and no prompt is shown.
            var elements = SelectionUtils.GetElementsFromSelection(uiDoc, new List<int>() { (int)BuiltInCategory.OST_CLines });
            var referencePlanes = ElementReferencePlanesToReferencePlanes(elements);

            return referencePlanes;
        }

        public static List<ReferencePlane> ElementReferencePlanesToReferencePlanes(List<Element> gridElements)
        {
            var referencePlanes = new List<ReferencePlane>();
            // Elements that are not ReferencePlane instances are skipped, and order is preserved.
            foreach (var gridElement in gridElements)
            {
                var referencePlane = gridElement as ReferencePlane;
                if (referencePlane != null)
                {
                    referencePlanes.Add(referencePlane);
                }
            }

            return referencePlanes;
        }
    }
}
