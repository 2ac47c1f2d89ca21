/*
 * Restricts interactive picking to diffuser placeholders: family instances whose group ID is not
 * "--INVALID--" and whose symbol's virtual grid type is anything but Sprinkler.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;

namespace BelveTra.Revit.Extentions.InsertElements.Scanning
{
    /// <summary>
    /// Lets through placeholders of a supply or return (diffuser) virtual grid.
    /// </summary>
    public class DiffuserVirtualGridElementSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is FamilyInstance fi && RvtGroup.GetGroupID(fi) != "--INVALID--"
                && VirtualGridTypeUtilities.GetGridType(fi.Symbol) != VirtualGridType.Sprinkler;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            // References such as faces or edges are always refused, so only whole elements can be
            // picked.
            return false;
        }
    }
}
