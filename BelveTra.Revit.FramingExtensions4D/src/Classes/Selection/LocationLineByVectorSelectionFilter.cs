/*
 * Selection filter that accepts elements whose location line runs parallel to a vector given at
 * construction, in either direction.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class LocationLineByVectorSelectionFilter : ISelectionFilter
    {
        private readonly XYZ _vector;

        public LocationLineByVectorSelectionFilter(XYZ vector)
        {
            this._vector = vector;
        }

        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                var locLine = element.GetLocationCurveLineAsCopy();
                // Elements without a location line are rejected. Because both sides count, a line
                // pointing along (0,0,-1) passes for a (0,0,1) vector.
                if (locLine != null)
                    return locLine.GetVectorOfCurve().IsVectorsEqualAnySide(_vector);
            }

            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
