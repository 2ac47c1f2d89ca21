/*
 * Extension methods for Revit faces: geometry queries, comparisons between faces, and drawing.
 * Many of them only delegate to FaceUtils, PointUtils, ProjectionUtils and DrawUtils. The larger
 * methods chain these helpers with each other: GetAngleBetweenConnectedFaces relies on
 * GetConnectionEdge and GetFaceCenter, and GetSolid relies on GetLoops. Most of them swallow
 * exceptions and return null or an empty result instead.
 */
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics;

using BelveTra.Utilities;

namespace BelveTra.Geometry.Extensions
{
    public static class FaceExtensions
    {
        public static XYZ GetNormal(this Face face)
            => FaceUtils.GetNormal(face);

        public static XYZ GetFaceCenter(this Face f)
            => FaceUtils.GetFaceCenter(f);

        /// <summary>
        /// The rectangle in the face's plane, along its X and Y vectors, that bounds its edges.
        /// </summary>
        public static PlanarFace GetBoundingPlanarFaceByFacePlaneVectors(this PlanarFace face)
        {
            // Every edge of every loop is tessellated, so holes contribute points as well, and
            // curved edges are sampled rather than taken only at their ends.
            var pts = face.GetEdgesAsCurves().SelectMany(c => c.Tessellate()).ToList();
            // Each point is projected onto the face's X axis relative to Origin. For example,
            // projections of -1 and 3 give u0 = -1 and u1 = 3.
            double u0 = pts.Min(p => (p - face.Origin).DotProduct(face.XVector)), u1 = pts.Max(p => (p - face.Origin).DotProduct(face.XVector));
            double v0 = pts.Min(p => (p - face.Origin).DotProduct(face.YVector)), v1 = pts.Max(p => (p - face.Origin).DotProduct(face.YVector));
            // Using the example above, the center sits 1 unit along XVector (the midpoint of -1
            // and 3), and likewise along YVector.
            var center = face.Origin + face.XVector * ((u0 + u1) / 2) + face.YVector * ((v0 + v1) / 2);
            // The width u1 - u0 (4 in the example) and the height v1 - v0 are passed to
            // ConvertToPlanarFace, with the new plane keeping the face's own X and Y vectors.
            return Plane.CreateByOriginAndBasis(center, face.XVector, face.YVector).ConvertToPlanarFace(u1 - u0, v1 - v0);
        }

        public static IEnumerable<Curve> GetEdgesAsCurves(this Face face)
        {
            // Every entry of EdgeLoops is included, inner loops too. The curves are produced
            // lazily, once per enumeration.
            foreach (EdgeArray eaa in face.EdgeLoops)
            {
                foreach (Edge e in eaa)
                {
                    yield return e.AsCurve();
                }
            }
        }

        public static Plane GetPlane(this Face face)
            => PlaneUtils.NewPlane(FaceUtils.GetNormal(face), FaceUtils.GetNotTransformedOrigin(face));

        /// <summary>
        /// Checks whether supplied face (2nd argument) is on the main face (1st argument)
        /// </summary>
        /// <param name="mainFace">Face that can contain some points belonging to the second faces</param>
        /// <param name="checkInOppositeOrder">additionally checks second face's points on first face</param>
        public static bool IsOnFace(this Face mainFace, Face face, bool checkInOppositeOrder = false, double treshold = 0.0001)
        {
            bool onFace = FaceUtils.IsOnFaceByPointDoubleCompare(mainFace, face, treshold);

            // The reverse check runs only when the first one fails, so the result is true if
            // either direction holds.
            if (checkInOppositeOrder && !onFace)
            {
                onFace = FaceUtils.IsOnFaceByPointDoubleCompare(face, mainFace, treshold);
            }

            return onFace;
        }

        public static bool IsOnFace(this Face f, XYZ p, double treshold = 0.0001)
            => PointUtils.IsPointOnFaceByPointDoubleCompare(f, p, treshold);

        public static XYZ GetOnFace(this Face f, XYZ p)
            => ProjectionUtils.GetPointProjected(f, p);

        public static bool IsOnFace(this Face f, Curve c, double treshold = 0.0001)
            => FaceUtils.IsOnFace(f, c, treshold);

        public static void DrawFaces(this IEnumerable<Face> faces, Document doc)
        {
            // One try block wraps the whole loop, so an exception on one face silently skips all
            // the faces after it.
            try
            {
                foreach (var face in faces)
                {
                    DrawUtils.DrawFaceEadges(doc, face);
                }
            }
            catch { }
        }

        public static List<ModelLine> DrawFace(this Face face, Document doc, bool regenerateDoc = false)
        {
            var list = DrawUtils.DrawFaceEadges(doc, face);

            // Regeneration is done only on request. The model lines are returned either way.
            if (regenerateDoc)
            {
                doc.Regenerate();
            }

            return list;
        }

        public static double? GetAngleBetweenConnectedFaces(this Face f, Face other)
        {
            try
            {
                // The method needs exactly one shared edge. No shared edge, several shared edges,
                // or a null result from GetConnectionEdge all lead to null.
                var edges = f.GetConnectionEdge(other);
                if (edges != null && edges.Count == 1)
                {
                    var curve = edges[0].AsCurve();
                    var middlePoint = curve.MiddlePoint();
                    var direction = curve.Direction();
                    // The middle point and direction are read while the curve is still bound. From
                    // here on, the curve is infinite.
                    curve.MakeUnbound();

                    var fc = f.GetFaceCenter();
                    var oc = other.GetFaceCenter();

                    if (!(fc is null) && !(oc is null))
                    {
                        // Both face centers are taken perpendicular onto the now-infinite edge
                        // line. The vectors between each center and its foot point give the
                        // direction each face takes away from the edge.
                        var fcOnCurve = fc.GetOnCurvePerpendicular(curve);
                        var ocOnCurve = oc.GetOnCurvePerpendicular(curve);

                        var vectf = fcOnCurve.GetVector(fc);
                        var vecto = ocOnCurve.GetVector(oc);

                        // The plane is built at the edge's middle point from the edge direction.
                        // Both angle computations below measure on it.
                        var plane = middlePoint.GetPlane(direction);

                        var ptofOnPlane = fc.GetOnPlane(plane);
                        var ptooOnPlane = oc.GetOnPlane(plane);

                        // The two lines run from each center's point on the plane to a point
                        // 100000 units along that face's normal. Whether the lines meet decides
                        // which branch computes the angle.
                        var crvfFromPtToFc = ptofOnPlane.NewLine(fc + f.GetNormal() * 100000);
                        var crvoFromPtToOc = ptooOnPlane.NewLine(oc + other.GetNormal() * 100000);

                        var intersection = crvfFromPtToFc.GetIntersectionPoint(crvoFromPtToOc);

                        bool angleNotMoreThanHalfPie = intersection != null;

                        if (angleNotMoreThanHalfPie)
                        {
                            // When the lines meet, a single GetAngleOnPlane call with explicit
                            // flags gives the result.
                            return vectf.GetAngleOnPlane(vecto, plane, true, false, false);
                        }
                        else
                        {
                            // Otherwise both orders of the two vectors are measured with default
                            // flags, and the larger angle is returned.
                            return new List<double>() 
                            {
                                vectf.GetAngleOnPlane(vecto, plane),
                                vecto.GetAngleOnPlane(vectf, plane)
                            }.Max();
                        }
                    }
                }
            }
            catch { }
            // Null is also returned when either face center is null or when any step throws.
            return null;
        }

        public static List<Edge> GetConnectionEdge(this Face f, Face connectedFace)
        {
            try
            {
                var edges = FaceUtils.GetEdges(f);
                var ceEdges = FaceUtils.GetEdges(connectedFace);

                // The Edge objects of f are returned for every edge that AreEqual matches to some
                // edge of connectedFace. Null means an exception, and an empty list means no
                // match.
                return edges.FindAll(fe => ceEdges.Any(cfe => cfe.AreEqual(fe)));
            }
            catch { }
            return null;
        }

        public static List<XYZ> GetPointsOfFaceEadges(this Face f)
            => FaceUtils.GetPointsOfFaceEadges(f);

        public static Line CylindricalFaceAxis(this CylindricalFace f) 
            => LineUtils.NewLineUnbound(f.Origin, f.Axis);

        public static double CylindricalFaceRadius(this CylindricalFace f)
        {
            // For a CylindricalFace, get_Radius returns a vector, not a number.
            var rad = f.get_Radius(0);
            // The distance from Origin to Origin + rad is the length of that vector. For example,
            // a vector of (3, 4, 0) gives 5.
            return f.Origin.DistanceTo(f.Origin + rad);
        }

        public static Curve GetIntersectionCurve(this Face f, Face withFace)
        {
            Curve intersectionCurve = null;
            try
            {
                // Face.Intersect is attempted only when some edge of either face has intersections
                // with the other face. Otherwise the result stays null.
                if(
                    f.GetEdgesAsCurves().Any(fc => !IntersectionUtils.GetIntersections(fc, withFace).IsNullOrEmptyIList())
                    ||
                    withFace.GetEdgesAsCurves().Any(fc => !IntersectionUtils.GetIntersections(fc, f).IsNullOrEmptyIList())
                    )
                {
                    // The FaceIntersectionFaceResult is not used. Only the out curve is returned,
                    // and it stays null if an exception occurs.
                    FaceIntersectionFaceResult result 
                        = f.Intersect(withFace, out intersectionCurve);
                }
            }
            catch { }

            return intersectionCurve;
        }

        public static Face GetFaceFromReference(this Reference r, Document doc)
        {
            Face f = null;
            try
            {
                var element = doc.GetElement(r);
                if (!(element is null))
                {
                    // This gives null when the referenced geometry is not a Face. Exceptions are
                    // logged and also give null.
                    f = element?.GetGeometryObjectFromReference(r) as Face;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }

            return f;
        }

        public static Solid GetSolid(this PlanarFace f, XYZ extrusionDir, double extrusionDist)
        {
            Solid solid = null;
            try
            {
                var loops = f.GetLoops();
                if (!loops.IsNullOrEmptyIList())
                {
                    // The distance is passed before the direction. Null is returned when there are
                    // no loops or when the extrusion throws.
                    solid 
                        = loops.GetSolid(
                            extrusionDist,
                            extrusionDir
                            );
                }
            }
            catch (Exception)
            {

            }
            return solid;
        }

        public static List<CurveLoop> GetLoops(this Face face)
        {
            var clList = new List<CurveLoop>();
            try
            {
                foreach (EdgeArray ea in face.EdgeLoops)
                {
                    // One CurveLoop is made per EdgeArray. If CurveLoop.Create throws, the loops
                    // collected so far are returned without the rest.
                    CurveLoop cl = CurveLoop.Create(ea.AsCurves());
                    if (!(cl is null))
                    {
                        clList.Add(cl);
                    }
                }
            }
            catch (Exception)
            {
            }
            return clList;
        }
    }
}
