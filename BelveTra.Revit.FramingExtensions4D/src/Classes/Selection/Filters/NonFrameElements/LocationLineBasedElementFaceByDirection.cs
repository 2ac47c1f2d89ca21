/*
 * A selection filter that accepts every element. It admits a reference only when its face normal
 * matches the given direction under IsVectorsEqualAnySide. The document is kept so the reference
 * can be resolved to a face.
 */
using BelveTra.Geometry;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements
{
    public class LocationLineBasedElementFaceByDirection : ISelectionFilter
    {
        readonly XYZ _directionAnySide;
        Document _doc;

        public LocationLineBasedElementFaceByDirection(Document doc, XYZ directionAnySide)
        {
            _doc = doc;
            _directionAnySide = directionAnySide;
        }


        public bool AllowElement(Element elem)
        {
            return true;
        }


        public bool AllowReference(Reference reference, XYZ position)
        {
            var face = GetFaceFromReference(reference);
            // A reference that does not resolve to a face is rejected.
            return face != null && face.GetNormal().IsVectorsEqualAnySide(_directionAnySide);
        }


        public FaceAndTransfom GetFaceFromReference(Reference r)
        {
            return FaceUtils.GetFaceFromReference(r, _doc);
        }
    }
}
