/*
 * Picks two edge references from a group of elements for placing dimensions in a view. Both
 * methods gather the faces each element shows in the view and expand them into edges paired with
 * their face transform. They sort the edges with a comparer built from the coordinate system's
 * basis and take the first edge, then sort again with BasisX negated and take the first again.
 * Each chosen edge's midpoint and Reference become the left and right outputs.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public static class EdgeDimensionUtils
    {
        /// <summary>
        /// Both outputs stay null on any failure, including an empty element list or no edges,
        /// because First throws on an empty list and the catch swallows every exception.
        /// </summary>
        public static void GetMostSideRefeneces<T>(
                    List<T> elements,
                    Autodesk.Revit.DB.View view,
                    Transform coordinateSystem,
                    out PointAndReference left,
                    out PointAndReference right) where T : Element
        {
            left = null;
            right = null;
            try
            {
                List<FaceAndTransfom> faces = new List<FaceAndTransfom>();
                elements.ForEach(element => faces.AddRange(FaceUtils.GetFacesAll(element, view)));


                faces.ForEach(
                    face =>
                        face.Edges = FaceUtils.GetEdges(face.Face));
                List<EdgeAndTransfom> edges = new List<EdgeAndTransfom>();
                // Each edge keeps its face's transform so its curve can later be mapped into model
                // coordinates.
                faces.ForEach(
                    face => face.Edges.ForEach(
                    edge => edges.Add(new EdgeAndTransfom(edge, face.T))));
                var c = new EdgeAndTransfomByTripleDirectionComparer(coordinateSystem.BasisX, coordinateSystem.BasisY, coordinateSystem.BasisZ);
                edges.Sort((x, y) => c.Compare(x, y));
                EdgeAndTransfom edgeAndTransfom = edges.First();
                // Only BasisX is negated, so this sort differs from the first only in its X
                // direction, and its first edge becomes the right-hand pick.
                c = new EdgeAndTransfomByTripleDirectionComparer(coordinateSystem.BasisX.Negate(), coordinateSystem.BasisY, coordinateSystem.BasisZ);
                edges.Sort((x, y) => c.Compare(x, y));
                EdgeAndTransfom edgeAndTransfom1 = edges.First();
                // The model-coordinate curve is used when available, otherwise the edge's own
                // curve; if the next line throws, left remains set while right stays null.
                left = new PointAndReference(CurveUtils.GetMiddlePointOfCurve(edgeAndTransfom.GetCurveInModelCoordinates() ?? edgeAndTransfom.Edge.AsCurve()), edgeAndTransfom.Edge.Reference, "");
                right = new PointAndReference(CurveUtils.GetMiddlePointOfCurve(edgeAndTransfom1.GetCurveInModelCoordinates() ?? edgeAndTransfom1.Edge.AsCurve()), edgeAndTransfom1.Edge.Reference, "");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Works like the method above, but keeps only edges perpendicular to planeNormal; if none
        /// remain, both outputs stay null.
        /// </summary>
        public static void GetMostSideRefenecesOnPlane<T>(
            List<T> elements,
            Autodesk.Revit.DB.View view,
            Transform coordinateSystem,
            out PointAndReference left,
            out PointAndReference right,
            XYZ planeNormal) where T : Element
        {
            left = null;
            right = null;
            try
            {
                List<FaceAndTransfom> faces = new List<FaceAndTransfom>();
                elements.ForEach(element => faces.AddRange(FaceUtils.GetFacesAll(element, view)));


                faces.ForEach(
                    face =>
                        face.Edges = FaceUtils.GetEdges(face.Face));
                List<EdgeAndTransfom> edges = new List<EdgeAndTransfom>();
                faces.ForEach(
                    face => face.Edges.ForEach(
                    edge => edges.Add(new EdgeAndTransfom(edge, face.T))));


                // Walking backwards lets RemoveAt delete entries without shifting the indices
                // still to be visited.
                for (int i = edges.Count - 1; i >= 0; i--)
                {
                    var curve = edges[i].GetCurveInModelCoordinates();
                    if (curve != null)
                    {
                        // With normal (0,0,1), direction (1,0,0) gives a dot product of 0 and is
                        // kept, while (0,0,1) gives 1 and is removed; edges with a null model
                        // curve skip this test and stay.
                        bool dp = DoubleUtilities.IsDoublesEqual(planeNormal.DotProduct(VectorUtils.GetVectorOfCurve(curve)), 0);
                        if (!dp)
                        {
                            edges.RemoveAt(i);
                        }
                    }
                }
                var c = new EdgeAndTransfomByTripleDirectionComparer(coordinateSystem.BasisX, coordinateSystem.BasisY, coordinateSystem.BasisZ);
                edges.Sort((x, y) => c.Compare(x, y));
                EdgeAndTransfom edgeAndTransfom = edges.First();
                c = new EdgeAndTransfomByTripleDirectionComparer(coordinateSystem.BasisX.Negate(), coordinateSystem.BasisY, coordinateSystem.BasisZ);
                edges.Sort((x, y) => c.Compare(x, y));
                EdgeAndTransfom edgeAndTransfom1 = edges.First();
                left = new PointAndReference(CurveUtils.GetMiddlePointOfCurve(edgeAndTransfom.GetCurveInModelCoordinates() ?? edgeAndTransfom.Edge.AsCurve()), edgeAndTransfom.Edge.Reference, "");
                right = new PointAndReference(CurveUtils.GetMiddlePointOfCurve(edgeAndTransfom1.GetCurveInModelCoordinates() ?? edgeAndTransfom1.Edge.AsCurve()), edgeAndTransfom1.Edge.Reference, "");
            }
            catch
            {
            }
        }
    }
}
