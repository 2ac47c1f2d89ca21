namespace BelveTra.ElementUtils.StorageClasses
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;

    /// <summary>
    /// A point found on an element, with what it was found on (a face or a plane).
    /// </summary>
    public class PointAndElement
    {
        public XYZ Point;
        public Element Element;
        public object AdditionalData;

        public PointAndElement(XYZ point, Element element, object additionalData = null)
        {
            Point = point;
            Element = element;
            AdditionalData = additionalData;
        }

        /// <summary>The normal of the face or plane the point was found on; null for anything else.</summary>
        public XYZ AdditionalDataNormal =>
            AdditionalData is PlanarFace face ? face.FaceNormal : (AdditionalData as Plane)?.Normal;

        /// <summary>
        /// Adds to points every crossing of the line with the element's faces, the face kept as
        /// AdditionalData: with the faces of the element in the model, or else (modelFaces false)
        /// with its own solids first and then with its family symbol's faces. Returns the crossings.
        /// </summary>
        public static List<XYZ> FindIntersectionsMethod(Line line, Element element, ref List<PointAndElement> points, bool modelFaces)
        {
            if (points == null)
                points = new List<PointAndElement>();
            List<Face> faces = null;
            List<XYZ> found;
            if (modelFaces)
            {
                found = IntersectionUtils.GetIntersections(line, element, ref faces);
            }
            else
            {
                Transform transform = null;
                found = IntersectionUtils.FindIntersectionsMethodEPP(line, element, ref faces, null, ref transform);
            }
            for (int i = 0; i < found.Count; i++)
                points.Add(new PointAndElement(found[i], element, faces[i]));
            return found;
        }

        /// <summary>The item nearest to the point, or null when there is none.</summary>
        public static PointAndElement GetNearestPoint(XYZ point, List<PointAndElement> points)
        {
            return points?.Where(p => p.Point != null).OrderBy(p => p.Point.DistanceTo(point)).FirstOrDefault();
        }
    }
}
