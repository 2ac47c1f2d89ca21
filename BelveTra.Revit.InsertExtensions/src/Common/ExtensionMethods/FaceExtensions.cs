/*
 * Extracts boundary geometry from Revit faces: the closed edge loops that wind counterclockwise
 * about the face normal, and the straight edges of every edge loop.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.InsertExtensions.Common.ExtensionMethods
{
    public static class FaceExtensions
    {
        public static IEnumerable<CurveLoop> GetOutsideLoops(this Face face)
        {
            // The normal is sampled at UV (0,0) only, which holds for the whole of a planar face
            // but is a single sample on a curved one.
            XYZ faceNormal = face.ComputeNormal(UV.Zero);
            IEnumerable<CurveLoop> curveLoops = face.GetEdgesAsCurveLoops();
            return curveLoops.Where(cl => !cl.IsOpen() && cl.IsCounterclockwise(faceNormal));
        }

        public static IEnumerable<Line> GetFaceEdges(this Face face)
        {
            foreach (EdgeArray edgeArray in face.EdgeLoops)
            {
                IEnumerable<Edge> edges = edgeArray.Cast<Edge>();
                IEnumerable<Curve> curves = edges.Select(e => e.AsCurve());
                // Edges are yielded lazily, loop by loop, from what WhereNotNullCastExt returns
                // for each loop's curves.
                foreach (Line edge in curves.WhereNotNullCastExt<Line>())
                {
                    yield return edge;
                }
            }
        }
    }
}
