using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.Extentions.InsertElements.Grouping;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;

namespace BelveTra.Revit.Extentions.InsertElements.HiddenGroup
{
    public class HiddenGroupUtilities
    {
        /// <summary>
        /// The first selected element that passes the filter, else the one the user picks.
        /// </summary>
        public static FamilyInstance GetHiddenGroupElementFromSelectionOrPrompt(Document doc, ISelectionFilter filter)
        {
            return VirtualGridSubcomponent.GetVirtualGridFromSelectionOrPrompt(doc, filter);
        }
    }

    /// <summary>
    /// Lets through family instances that belong to a group (grid GroupID or grouping GroupName).
    /// </summary>
    public class HiddenGroupElementSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is FamilyInstance && RvtGroup.IsElementBelongingToAnyGroup(elem);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
