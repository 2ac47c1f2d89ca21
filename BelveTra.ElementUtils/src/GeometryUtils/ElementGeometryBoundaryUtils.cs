/*
 * Finds extreme points of Revit element geometry along given directions and builds corners,
 * extents, dimensions and rebuilt location lines from them. Most methods turn an element's edges
 * into curves with EdgeExtensionUtils, take the curve endpoints as a point list, and sort that
 * list with a direction comparer. The head of the order, and sometimes its tail, is read as the
 * extreme point, and the opposite extreme usually comes from a second sort with a negated vector.
 * Sorting happens in place, so lists passed in are reordered. Many methods wrap the work in an
 * empty catch and report failure as null outputs, while others, such as GetMostDistantPoints, let
 * exceptions reach the caller.
 */
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public static class ElementGeometryBoundaryUtils
    {
        /// <summary>
        /// Returns the head of a two-stage order. The edges are first ordered by a curve comparer
        /// on vector. The endpoints of the first and last curve in that order are then ordered by a
        /// point comparer on the same vector. Any exception, such as First() on an element with no
        /// edges, is swallowed and null is returned.
        /// </summary>
        public static XYZ GetMostDistantPointOfElement(Element element, XYZ vector)
        {
            try
            {
                var edgeCurves = EdgeExtensionUtils.GetEdgesAsCurves(element);
                var c = new CurveByDirectionComparer(vector);
                edgeCurves.Sort(c);
                // Only these four endpoints are candidates, so vertices of the other curves are
                // never compared.
                var points = new List<XYZ>
                {
                    CurveUtils.GetEndPoint(edgeCurves.First(), 0),
                    CurveUtils.GetEndPoint(edgeCurves.First(), 1),
                    CurveUtils.GetEndPoint(edgeCurves.Last(), 0),
                    CurveUtils.GetEndPoint(edgeCurves.Last(), 1),
                };

                var p = new XYZ_ByDirectionComparer(vector);
                points.Sort(p);

                return points.First();
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Finds first and last points of element based on direction.
        /// </summary>
        public static void GetMostDistantPointsOfElement(Element element, XYZ vector, out XYZ firstPoint, out XYZ lastPoint, bool forceGettingCurvesIfCantFindNormally = false,
            List<Curve> predefinedEdgeCurves = null)
        {
            // Both outs start as null so that callers get null when edges are missing or anything
            // throws. A supplied predefinedEdgeCurves list is used instead of reading the element,
            // and the sort in GetMostDistantPointsOfCurves reorders it in place.
            firstPoint = null;
            lastPoint = null;

            try
            {
                var edgeCurves = predefinedEdgeCurves != null ? predefinedEdgeCurves : EdgeExtensionUtils.GetEdgesAsCurves(element, true);

                // A null or empty edge list skips the search and leaves both points null.
                if (!edgeCurves.IsNullOrEmptyIList())
                    GetMostDistantPointsOfCurves(element.Document, edgeCurves, vector, ref firstPoint, ref lastPoint);
            }
            catch { }
        }

        /// <summary>
        /// Picks two extremes among the endpoints of the first and last curves in the direction
        /// order. firstPoint heads the point order for vector, and lastPoint heads the order for
        /// the negated vector. The caller's edgeCurves list is sorted in place.
        /// </summary>
        public static void GetMostDistantPointsOfCurves(Document doc, List<Curve> edgeCurves, XYZ vector,
            ref XYZ firstPoint, ref XYZ lastPoint)
        {
            // Resetting the ref arguments first means a failure partway through leaves null rather
            // than values the caller passed in.
            firstPoint = null;
            lastPoint = null;

            try
            {
                var c = new CurveByDirectionComparer(vector);
                edgeCurves.Sort(c);
                var points = new List<XYZ>
                {
                    CurveUtils.GetEndPoint(edgeCurves.First(), 0),
                    CurveUtils.GetEndPoint(edgeCurves.First(), 1),
                    CurveUtils.GetEndPoint(edgeCurves.Last(), 0),
                    CurveUtils.GetEndPoint(edgeCurves.Last(), 1),
                };

                var p = new XYZ_ByDirectionComparer(vector);
                points.Sort(p);
                firstPoint = points.First();
                // lastPoint is drawn from the same four candidates, re-sorted with the comparer
                // built on the negated vector.
                p = new XYZ_ByDirectionComparer(vector.Negate());
                points.Sort(p);
                lastPoint = points.First();
            }
            catch { }
        }

        /// <summary>
        /// Orders the distinct points by the direction comparer and returns both ends of that
        /// single order. There is no try block, so an empty list makes First() throw
        /// InvalidOperationException to the caller. Sorting acts on the list returned by
        /// GetDistinctPoints.
        /// </summary>
        public static void GetMostDistantPointsInDirection(this List<XYZ> points, XYZ direction, ref XYZ firstPoint, ref XYZ lastPoint)
        {
            points = points.GetDistinctPoints();
            var p = new XYZ_ByDirectionComparer(direction);
            points.Sort(p);
            firstPoint = points.First();
            lastPoint = points.LastOrDefault();
        }

        /// <summary>
        /// Collects both endpoints of every edge, duplicates included. firstPoint is the head of
        /// the triple-direction order, and lastPoint is the head after negating only mainVector.
        /// secondaryVector and thirdVector keep the same sign in both sorts, and an exception
        /// leaves both outs null.
        /// </summary>
        public static void GetMostDistantPointsOfElement(this Element element, XYZ mainVector, 
            XYZ secondaryVector, XYZ thirdVector, out XYZ firstPoint, out XYZ lastPoint)
        {
            firstPoint = null;
            lastPoint = null;

            try
            {
                var edgeCurves = EdgeExtensionUtils.GetEdgesAsCurves(element);
                var p = new XYZ_ByTripleDirectionComparer(mainVector, secondaryVector, thirdVector, null);
                var points = new List<XYZ>();
                edgeCurves.ForEach(x =>
                {
                    points.Add(CurveUtils.GetEndPoint(x, 0));
                    points.Add(CurveUtils.GetEndPoint(x, 1));
                });
                points.Sort(p);
                firstPoint = points.First();
                p = new XYZ_ByTripleDirectionComparer(mainVector.Negate(), secondaryVector, thirdVector, null);
                points.Sort(p);
                lastPoint = points.First();
            }
            catch { }
        }

        public static void GetMostDistantPointsOfElement(this Element element, XYZ leftVector, XYZ frontVector, XYZ topVector,
            out XYZ bottomLeft, out XYZ bottomRight, out XYZ topLeft, out XYZ topRight, bool stags = false, List<XYZ> myPoints = null,
            bool forceFindCurvesIfCantNoramlly = false)
        {
            // Corners are cleared first. When an exception is thrown, corners assigned before it
            // keep their values and the rest stay null.
            bottomLeft = null;
            bottomRight = null;
            topLeft = null;
            topRight = null;

            try
            {
                var points = new List<XYZ>();

                // myPoints is used as-is rather than copied, so the sort in GetMostDistantPoints
                // reorders the caller's list.
                if (myPoints != null)
                    points = myPoints;
                else
                {
                    var edgeCurves = EdgeExtensionUtils.GetEdgesAsCurves(element, forceFindCurvesIfCantNoramlly);
                    edgeCurves.ForEach(x =>
                    {
                        var p1 = CurveUtils.GetEndPoint(x, 0);
                        var p2 = CurveUtils.GetEndPoint(x, 1);
                        // An endpoint within 0.0001 of an already kept point is skipped, so a
                        // corner shared by adjacent edges appears once. Each endpoint scans the
                        // whole list.
                        if (!points.Any(y => y.ArePointsEqual(p1, 0.0001))) points.Add(p1);
                        if (!points.Any(y => y.ArePointsEqual(p2, 0.0001))) points.Add(p2);
                    });
                }

                // In this branch both left-named corners start at the extreme point along the
                // negated leftVector, and both right-named corners start at the extreme along
                // leftVector. AlignPoints then shifts the top pair relative to top and the bottom
                // pair relative to bottom.
                if (stags)
                {
                    var top = PointUtils.GetMostDistantPointInVector(points, topVector);
                    var bottom = PointUtils.GetMostDistantPointInVector(points, topVector.Negate());
                    var left = PointUtils.GetMostDistantPointInVector(points, leftVector);
                    var right = PointUtils.GetMostDistantPointInVector(points, leftVector.Negate());
                    topLeft = right;
                    topRight = left;
                    bottomLeft = right;
                    bottomRight = left;
                    AlignPoints(topVector, ref topLeft, top);
                    AlignPoints(topVector, ref topRight, top);
                    AlignPoints(topVector.Negate(), ref bottomLeft, bottom);
                    AlignPoints(topVector.Negate(), ref bottomRight, bottom);
                }
                else
                    GetMostDistantPoints(points, leftVector, frontVector, topVector,
                    out bottomLeft, out bottomRight, out topLeft, out topRight);
            }
            catch { }
        }

        /// <summary>
        /// Moves point along viewDirection by its unsigned distance to the plane built from
        /// viewDirection and top. Because the distance is absolute, the move is always toward
        /// +viewDirection. For example, a point 2 units behind that plane along viewDirection lands
        /// on it.
        /// </summary>
        private static void AlignPoints(XYZ viewDirection, ref XYZ point, XYZ top)
        {
            var p = PlaneUtils.NewPlane(viewDirection, top);
            double dist = Math.Abs(PointUtils.GetDistanceToPlaneWithSign(p, point));

            point = point + viewDirection * dist;
        }

        /// <summary>
        /// Sorts points in place four times with the triple comparer and takes the head of each
        /// order as one corner. The signs used are (left, top) for bottomLeft, (-left, top) for
        /// bottomRight, (left, -top) for topLeft and (-left, -top) for topRight. frontVector never
        /// changes sign, and there is no try block, so an empty list throws from First().
        /// </summary>
        public static void GetMostDistantPoints(List<XYZ> points, XYZ leftVector, XYZ frontVector, XYZ topVector,
            out XYZ bottomLeft, out XYZ bottomRight, out XYZ topLeft, out XYZ topRight)
        {
            var p = new XYZ_ByTripleDirectionComparer(leftVector, frontVector, topVector, null);
            points.Sort(p);
            bottomLeft = points.First();
            p = new XYZ_ByTripleDirectionComparer(leftVector.Negate(), frontVector, topVector, null);
            points.Sort(p);
            bottomRight = points.First();
            p = new XYZ_ByTripleDirectionComparer(leftVector, frontVector, topVector.Negate(), null);
            points.Sort(p);
            topLeft = points.First();
            p = new XYZ_ByTripleDirectionComparer(leftVector.Negate(), frontVector, topVector.Negate(), null);
            points.Sort(p);
            topRight = points.First();
        }

        /// <summary>
        /// Finds boundary lines by deleting the element inside a SubTransaction, recording the ids
        /// reported as deleted, and rolling back so the model is unchanged. Revit only allows a
        /// SubTransaction inside an open Transaction. Without one, the failure is swallowed and an
        /// empty list is returned.
        /// </summary>
        public static List<Curve> GetBoundaryCurvesByDeletingElement(Element elem)
        {
            var boundaryCurves = new List<Curve>();

            try
            {
                ICollection<ElementId> ids = null;

                using (var trans = new SubTransaction(elem.Document))
                {
                    trans.Start();
                    ids = DocumentUtils.DeleteElement(elem.Document, elem.Id);
                    trans.RollBack();
                }

                // The ids are looked up only after the rollback, when the deleted elements exist
                // again.
                if (ids != null && ids.Count > 0)
                {
                    foreach (var id in ids)
                    {
                        // Each id has its own try, so one unreadable element does not lose the
                        // curves already gathered. Only ModelLine elements contribute a curve.
                        try
                        {
                            var e = CollectorUtils.GetElement(elem.Document, id);
                            if (e != null && e is ModelLine)
                                boundaryCurves.Add((e as ModelLine).GeometryCurve);
                        }
                        catch { }
                    }

                    // A curve with no other curve connected at either end within 0.0001 is
                    // dropped, so isolated lines among the deleted elements are not returned.
                    if (!boundaryCurves.IsNullOrEmptyIList())
                        boundaryCurves.RemoveAll(x => CurveUtils.GetConnectedCurvesOnEndsOfCurve(boundaryCurves, x, 0.0001).IsNullOrEmptyIList());
                }
            }
            catch { }

            return boundaryCurves;
        }

        /// <summary>
        /// Wraps the Element overload with extractHiddenSolid left false. The cast builds a new
        /// List&lt;Element&gt;, and any exception returns null.
        /// </summary>
        public static XYZ GetFirstPointByDirection(List<FamilyInstance> elements, XYZ dir)
        {
            try
            {
                return GetFirstPointByDirection(elements.Cast<Element>().ToList(), dir);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Pools the edge points of all elements, removes duplicates and returns the head of the
        /// order for dir. The result is null for a null or empty list, or when no element yields
        /// points. Exceptions from geometry reading are not caught here.
        /// </summary>
        public static XYZ GetFirstPointByDirection(List<Element> elements, XYZ dir, bool extractHiddenSolid = false)
        {
            if (!elements.IsNullOrEmptyIList())
            {
                var allPoints = new List<XYZ>();

                foreach (var e in elements)
                {
                    var edges = EdgeExtensionUtils.GetEdgesAsCurves(e);

                    // Geometry is read a second time with IncludeNonVisibleObjects only when the
                    // first read finds no edges.
                    if (extractHiddenSolid && edges.IsNullOrEmptyIList())
                    {
                        var opt = new Options();
                        opt.IncludeNonVisibleObjects = true;
                        edges = EdgeExtensionUtils.GetEdgesAsCurves(e, opt);
                    }

                    if (!edges.IsNullOrEmptyIList())
                    {
                        var p = CurveUtils.GetPointsOfCurves(edges, true);

                        if (!p.IsNullOrEmptyIList())
                            allPoints.AddRange(p);
                    }
                }

                if (!allPoints.IsNullOrEmptyIList())
                {
                    allPoints = allPoints.GetDistinctPoints();
                    var x = new XYZ_ByDirectionComparer(dir);
                    allPoints.Sort(x);
                    return allPoints.First();
                }
            }

            return null;
        }

        /// <summary>
        /// The out arguments target the fields of MostDistantPointsInView directly, which C# allows
        /// for fields but not for properties. The parameters here are bottomToTop then leftToRight,
        /// the reverse of the order in GetMostDistantPoints.
        /// </summary>
        public static MostDistantPointsInView GetFourMostDistantPointsDirections<T>(List<T> elements,
            XYZ bottomToTop, XYZ leftToRight) where T : Element
        {
            var points = new MostDistantPointsInView();
            GetFourMostDistantPointsDirections(elements, bottomToTop, leftToRight, 
                out points.Left, out points.Right, out points.Bottom, out points.Top);
            return points;
        }

        /// <summary>
        /// left and right are the two ends of one sort by leftToRight, and bottom and top are the
        /// two ends of a sort by bottomToTop, over the distinct edge points of all elements. With a
        /// single distinct point, all four outs are that point. With no points, or on any
        /// exception, they stay null.
        /// </summary>
        public static void GetFourMostDistantPointsDirections<T>(List<T> elements, XYZ bottomToTop, XYZ leftToRight, 
            out XYZ left, out XYZ right, out XYZ bottom, out XYZ top) where T : Element
        {
            left = null;
            right = null;
            bottom = null;
            top = null;

            try
            {
                if (!elements.IsNullOrEmptyIList())
                {
                    var allPoints = new List<XYZ>();
                    foreach (var e in elements)
                    {
                        var edges = EdgeExtensionUtils.GetEdgesAsCurves(e);

                        if (!edges.IsNullOrEmptyIList())
                        {
                            var p = CurveUtils.GetPointsOfCurves(edges, true);

                            if (!p.IsNullOrEmptyIList())
                                allPoints.AddRange(p);
                        }
                    }

                    if (!allPoints.IsNullOrEmptyIList())
                    {
                        allPoints = allPoints.GetDistinctPoints();
                        var x = new XYZ_ByDirectionComparer(leftToRight);
                        allPoints.Sort(x);

                        left = allPoints.First();
                        right = allPoints.LastOrDefault();
                        x = new XYZ_ByDirectionComparer(bottomToTop);
                        allPoints.Sort(x);
                        bottom = allPoints.First();
                        top = allPoints.LastOrDefault();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Uses the same two-sort scheme on a ready point list, but without a try block, so an
        /// empty list throws from First().
        /// </summary>
        public static MostDistantPointsInView GetMostDistantPoints(List<XYZ> points,
            XYZ leftToRight, XYZ bottomToTop)
        {
            var d = new MostDistantPointsInView();
            points = points.GetDistinctPoints();
            var x = new XYZ_ByDirectionComparer(leftToRight);
            points.Sort(x);

            d.Left = points.First();
            d.Right = points.LastOrDefault();
            x = new XYZ_ByDirectionComparer(bottomToTop);
            points.Sort(x);
            d.Bottom = points.First();
            d.Top = points.LastOrDefault();
            return d;
        }

        /// <summary>
        /// A null list gives an empty result. Points from each element are appended without
        /// removing duplicates, so corners shared by elements repeat.
        /// </summary>
        public static List<XYZ> GetAllPointsInGeometry<T>(this List<T> elements) where T : Element
        {
            var points = new List<XYZ>();

            if (elements != null)
            {
                foreach (var e in elements)
                    points.AddRange(GetAllPointsInGeometry(e));
            }

            return points;
        }

        public static List<XYZ> GetAllPointsInGeometry(this Element element)
        {
            var points = new List<XYZ>();

            if (element != null)
            {
                // Points come from the element's edges only; mesh geometry is read by
                // GetAllPointsInGeometryIncludeMesh.
                var edges = EdgeExtensionUtils.GetEdgesAsCurves(element);
                points = CurveUtils.GetPointsOfCurves(edges);
            }

            return points;
        }

        public static List<XYZ> GetAllPointsInGeometryIncludeMesh(Element element)
        {
            var points = new List<XYZ>();

            if (element != null)
            {
                var edges = EdgeExtensionUtils.GetEdgesAsCurves(element);
                points = CurveUtils.GetPointsOfCurves(edges);
                // Each mesh vertex is mapped through the transform paired with its mesh
                // (Item1.OfPoint) before being appended after the edge points.
                points.AddRange(MeshExtensionUtils.GetMeshAndTransforms(element).SelectMany(mt => mt.Item2.Vertices.Select(p => mt.Item1.OfPoint(p))));
            }
            return points;
        }

        public static List<XYZ> GetAllPointsInGeometry(IEnumerable<Tuple<Transform, Solid>> solids)
        {
            // The edges of each solid, with its paired transform, become curves and then points.
            return CurveUtils.GetPointsOfCurves(EdgeExtensionUtils.GetCurvesFromSolid(solids));
        }

        public static List<XYZ> GetAllPointsInGeometry(this Face face)
        {
            var points = new List<XYZ>();

            if (face != null)
            {
                // Only the face's edges are used, so interior surface points are not included.
                var edges = EdgeExtensionUtils.GetEdgesAsCurves(face);
                points = CurveUtils.GetPointsOfCurves(edges);
            }

            return points;
        }

        /// <summary>
        /// Measures the element's extent along direction with GetDistance between the two extreme
        /// points from the overload whose optional parameters are left at their defaults. Returns
        /// 0.0 when either point is missing, so a zero can mean failure as well as no extent.
        /// </summary>
        public static double GetElementDimensionFromGeometry(this Element element, XYZ direction)
        {
            GetMostDistantPointsOfElement(element, direction, out XYZ p1, out XYZ p2);
            if (p1 != null && p2 != null)
                return p1.GetDistance(p2, direction);

            return 0.0;
        }

        /// <summary>
        /// LocaitonCurve is based on wall Centerline. This rebuilds it for wall (or any object that is contructed on centerline bigest solid.
        /// </summary>
        public static Line GetLocationLineBySolid(this Element element)
        {
            try
            {
                // Keeps the location line's direction and axis but sets its ends from the
                // geometry: the extreme points along that direction are projected perpendicularly
                // onto the unbound line. For example, a location line from x=0 to x=10 over
                // geometry spanning x=-0.5 to x=10.5 gives a line from -0.5 to 10.5 on the same
                // axis. A missing location line or any exception returns null.
                var curve = LocationUtils.GetLocationCurveLine(element);
                if (curve != null)
                {
                    GetMostDistantPointsOfElement(element, curve.Direction, out XYZ p1, out XYZ p2);

                    if (p1 != null && p2 != null)
                    {
                        // Making the line unbound lets the projections fall beyond the original
                        // ends of the location line.
                        curve = curve.MakeLineUnbound();
                        p1 = ProjectionUtils.GetPointProjectedWith90Deg(curve, p1);
                        p2 = ProjectionUtils.GetPointProjectedWith90Deg(curve, p2);
                        return LineUtils.NewLineBound(p1, p2);
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
