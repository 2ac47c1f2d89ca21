/*
 * Picks two dimension references at the two ends of a search direction. EdgeUtils finds the most
 * distant points along that direction, and each point is moved into the family's space by
 * ConvertEdgeP. A planar face holding the point is used as the reference when one exists, and the
 * point's edge end-point reference is used otherwise.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public class DimensionAnalyzer
    {
        public List<FaceAndReference> GetPriorityByDirection(Document doc, Transform t, List<Face> allFaces,
            List<PlanarFace> allFacesByDirection, XYZ searchDirection)
        {
            List<FaceAndReference> faceReferences = new List<FaceAndReference>();
            EdgeUtils.GetMostDistantPointsByDirection(doc, allFaces, searchDirection, t,
                out PointAndItem mdp0, out PointAndItem mdp1);
            // Find returns the first face in list order whose surface holds the converted point
            // within 0.0001, so overlapping candidates resolve to the earliest one.
            PlanarFace pf0 = allFacesByDirection.Find(
                x => PointUtils.IsPointOnFace(x, ConvertEdgeP(mdp0.Point, t), 0.0001));
            PlanarFace pf1 = allFacesByDirection.Find(
                x => PointUtils.IsPointOnFace(x, ConvertEdgeP(mdp1.Point, t), 0.0001));
            if (pf0 != null)
            {
                faceReferences.Add(new FaceAndReference(pf0, t));
            }
            else
            {
                // No face holds this point, so the edge end point becomes the reference; the third
                // argument is passed as null.
                faceReferences.Add(new FaceAndReference(mdp0.GetEndPointReference(), mdp0, null));
            }
            if (pf1 != null)
            {
                faceReferences.Add(new FaceAndReference(pf1, t));
            }
            else
            {
                faceReferences.Add(new FaceAndReference(mdp1.GetEndPointReference(), mdp1, null));
            }
            // The list always holds exactly two entries, with the mdp0 side first.
            return faceReferences;

        }
        public XYZ ConvertEdgeP(XYZ p, Transform t)
        {
            // A null transform means the point is already in the right space, so it is returned
            // unchanged.
            if (t != null)
            {
                return t.Inverse.OfPoint(p); // edge p is calculated in real point , must convert it to the family space
            }
            return p;
        }

    }
}
