/*
 * Restricts an interactive Revit pick to trusses whose type
 * TrussUtils.IsMetalTrussByMetalTrussParam does not flag; references are never filtered.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.ElementUtils
{
    public class WoodTrussSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            if (element != null && element is Truss)
            {
                // A failed check rejects the element.
                try { return !(TrussUtils.IsMetalTrussByMetalTrussParam((element as Truss).TrussType)); }
                catch { }
            }
            return false;
        }
        public bool AllowReference(Reference r, XYZ point)
        {
            return true;
        }
    }
}
