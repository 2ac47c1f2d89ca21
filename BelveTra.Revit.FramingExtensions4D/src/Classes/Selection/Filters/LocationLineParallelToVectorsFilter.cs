/*
 * Selection filter that lets through family instances whose location-line direction is parallel to
 * at least one constructor vector. Null elements, other element kinds and instances without a
 * location-line vector are rejected.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class LocationLineParallelToVectorsFilter : ISelectionFilter
    {
        readonly XYZ[] _vectors;
        public LocationLineParallelToVectorsFilter(params XYZ[] vectors) => _vectors = vectors;

        public bool AllowElement(Element element)
        {
            if(element != null && element is FamilyInstance)
            {
                XYZ vect = LocationUtils.GetVectorOfElementLocationLine(element);
                if( vect != null)
                {
                    // With an empty vector list nothing can match, so every element ends up
                    // rejected.
                    foreach(XYZ v in _vectors)
                        if (vect.AreParallel(v))
                            return true;
                }
            }
            return false;
        }

        public bool AllowReference(Reference refer, XYZ point) => false;
    }
}
