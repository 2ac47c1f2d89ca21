/*
 * Restricts interactive selection to beam systems that carry a parameter named Rafter_CONFIG and
 * whose beam type's family has the structural material type given to the constructor.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.ElementUtils
{
    public class BeamSystemSelectionFilter : ISelectionFilter
    {
        private StructuralMaterialType _materialType = StructuralMaterialType.Undefined;
        public BeamSystemSelectionFilter(StructuralMaterialType materialType)
        {
            _materialType = materialType;
        }
        public bool AllowElement(Element element)
        {
            if (element != null && element is BeamSystem) 
            {
                try
                {
                    // Any exception while reading the beam type, its family or the parameter is
                    // swallowed, and the element is rejected.
                    return ((element as BeamSystem).BeamType != null && (element as BeamSystem).BeamType.Family.StructuralMaterialType == _materialType && ParameterUtilsAc.GetParameter(element, "Rafter_CONFIG") != null);
                }
                catch { }
            }

            return false;
        }
        public bool AllowReference(Reference r, XYZ point)
        {
            // Every reference is accepted, so AllowElement alone does the filtering.
            return true;
        }
    }
}
