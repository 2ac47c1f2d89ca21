/*
 * Selection filter that lets through family instances whose location-line direction is parallel to
 * none of the vectors given to the constructor. Other element kinds and instances with no
 * location-line vector are rejected, and references are never picked.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class LocationLineNonParallelToVectorsFilter : ISelectionFilter
    {
        readonly XYZ[] _vectors;
        public LocationLineNonParallelToVectorsFilter(params XYZ[] vectors) => _vectors = vectors;

        public bool AllowElement(Element element)
        {
            if( element is FamilyInstance)
            {
                XYZ vect = LocationUtils.GetVectorOfElementLocationLine(element);
                if( vect != null)
                {
                    // With no vectors supplied, the loop does nothing and every family instance
                    // with a location-line vector passes.
                    foreach(XYZ v in _vectors)
                        if (vect.AreParallel(v))
                            return false;
                    return true;
                }
            }
            return false;
        }

        public bool AllowReference(Reference refer, XYZ point) => false;
    }
}
