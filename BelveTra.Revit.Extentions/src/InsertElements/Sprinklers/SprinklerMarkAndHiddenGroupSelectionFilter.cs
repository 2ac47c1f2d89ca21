/*
 * Restricts picking to sprinkler placeholders: family instances that RvtGroup reports as belonging
 * to some group and whose symbol's virtual grid type is Sprinkler.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;

namespace BelveTra.Revit.Extentions.InsertElements.Sprinklers
{
    /// <summary>
    /// Lets through grouped placeholders of a sprinkler virtual grid.
    /// </summary>
    public class SprinklerMarkAndHiddenGroupSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is FamilyInstance fi && RvtGroup.IsElementBelongingToAnyGroup(fi)
                && VirtualGridTypeUtilities.GetGridType(fi.Symbol) == VirtualGridType.Sprinkler;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            // Sub-element references are never accepted, so picking works on whole elements only.
            return false;
        }
    }
}
