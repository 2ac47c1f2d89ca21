/*
 * Helpers over Revit Edge objects. They convert edges and edge arrays to curves or lines, test
 * endpoint connectivity and loop closure, and group touching edges. They also filter edges by
 * plane or direction, collect tessellated points, and pick the edge or endpoint that lies furthest
 * along a given direction. Most methods catch every exception and return what they had built so
 * far: an empty or partial list, null, or false. The distant-point overloads run in a fixed order:
 * GetEdgesAndPoints builds PointAndItem records, a direction comparer sorts them, and the first
 * and last records are taken. A tie at a shared position then goes to a line edge that has a
 * component outside the plane built from the direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using Plane = Autodesk.Revit.DB.Plane;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Stateless static class, so every result depends only on the arguments and on the helper
    /// classes it calls.
    /// </summary>
    public static class EdgeUtils
    {
        /// <summary>The loop with the greatest total edge length (a face's outer loop), or null.</summary>
        public static EdgeArray GetLongestEdgeLoop(this EdgeArrayArray loops) =>
            loops.Cast<EdgeArray>().OrderByDescending(l => l.Cast<Edge>().Sum(e => e.ApproximateLength)).FirstOrDefault();

        /// <summary>
        /// Treats two edges as equal when their curves match within 0.0001, whichever way each one
        /// runs. GroupConnectedEdges uses this as its identity test, so an edge and a duplicate of
        /// it are never put in a group twice.
        /// </summary>
        public static bool IsEqual(this Edge e1, Edge e2)
        {
            return CurveUtils.IsCurvesEqualAnyDirection(e1.AsCurve(), e2.AsCurve(), 0.0001);
        }

        /// <summary>
        /// Tests all four pairings of the two curves' endpoints, so edges that meet head to tail,
        /// tail to tail or head to head all count as connected. A null edge, or an exception while
        /// reading the curves, gives false.
        /// </summary>
        public static bool AreConnected(Edge e1, Edge e2)
        {
            try
            {
                // Only null edges are excluded here; any other failure falls through to the catch
                // and returns false.
                if (e1 != null && e2 != null)
                {
                    var c1 = e1.AsCurve();
                    var c2 = e2.AsCurve();

                    if (CurveUtils.GetEndPoint(c1, 1).IsAlmostEqualTo(CurveUtils.GetEndPoint(c2, 0)) ||
                        CurveUtils.GetEndPoint(c1, 0).IsAlmostEqualTo(CurveUtils.GetEndPoint(c2, 1)) ||
                        CurveUtils.GetEndPoint(c1, 0).IsAlmostEqualTo(CurveUtils.GetEndPoint(c2, 0))
                        || CurveUtils.GetEndPoint(c1, 1).IsAlmostEqualTo(CurveUtils.GetEndPoint(c2, 1)))
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Returns only the edges whose curve is a Line; arcs and other curves are dropped without
        /// notice. A null document or a null list gives an empty list.
        /// </summary>
        public static List<Line> GetEdgesAsLines(Document doc, List<Edge> edges, Transform t)
        {
            var lines = new List<Line>();
            try
            {
                if (doc != null && edges != null)
                {
                    foreach (Edge e in edges)
                    {
                        if (e != null)
                        {
                            Curve c = e.AsCurve();
                            if (c != null && c is Line)
                            {
                                Line l = c as Line;
                                // With a null transform the lines come back in the edges' own
                                // coordinates.
                                if (t != null)
                                {
                                    l = TransformUtils.GetLineTransformed(t, l);
                                }
                                if (l != null)
                                {
                                    lines.Add(l);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return lines;
        }

        /// <summary>
        /// Skips null edges and edges whose AsCurve gives null. If an exception is thrown mid-way,
        /// the caller gets the curves collected up to that point.
        /// </summary>
        public static List<Curve> GetEdgesAsCurves(this EdgeArray edges)
        {
            var curves = new List<Curve>();
            try
            {
                if (edges != null)
                {
                    foreach (Edge e in edges)
                    {
                        if (e != null)
                        {
                            Curve c = e.AsCurve();
                            if (c != null)
                            {
                                curves.Add(c);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return curves;
        }

        /// <summary>
        /// Same logic as the EdgeArray overload, for a List of edges.
        /// </summary>
        public static List<Curve> GetEdgesAsCurves(this List<Edge> edges)
        {
            var curves = new List<Curve>();
            try
            {
                if (edges != null)
                {
                    foreach (Edge e in edges)
                    {
                        if (e != null)
                        {
                            Curve c = e.AsCurve();
                            if (c != null)
                            {
                                curves.Add(c);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return curves;
        }

        /// <summary>
        /// Thin alias that keeps both method names working on the same conversion.
        /// </summary>
        public static List<Edge> ConvertToList(EdgeArray edgeArray)
        {
            return GetEgdesFromEdgeArray(edgeArray);
        }

        /// <summary>
        /// A null array makes the foreach throw, and the catch turns that into an empty list. Edges
        /// are added as they come, including any null entries.
        /// </summary>
        public static List<Edge> GetEgdesFromEdgeArray(EdgeArray ea)
        {
            var edgesList = new List<Edge>();
            try
            {
                foreach (Edge e in ea)
                {
                    edgesList.Add(e);
                }
            }
            catch (Exception)
            {
            }
            return edgesList;
        }

        /// <summary>
        /// endPoint picks the curve end (0 for the start, 1 for the end). An edge matches when that
        /// end's distance to point is zero under DoubleUtilities' tolerance. Returns the first
        /// match or null; a null list makes LINQ throw, because there is no try here.
        /// </summary>
        public static Edge FindEdgeWithEndPointInPoint(List<Edge> edges, int endPoint, XYZ point)
        {
            return edges.Where(x => DoubleUtilities.
                    IsDoublesEqual(CurveUtils.GetEndPoint(x.AsCurve(), endPoint).
                        DistanceTo(point), 0)).FirstOrDefault();

        }

        /// <summary>
        /// Reports true when every non-null edge has both of its endpoints within 0.0001 of some
        /// endpoint of a different edge in the list. For example, a triangle of three edges gives
        /// true, while an open chain of two edges gives false because its outer ends touch nothing.
        /// </summary>
        public static bool CheckIfLoopIsClosed(this List<Edge> edges)
        {
            // Starts as true, so an empty list or a list of only nulls reports closed.
            bool edgesEndPointConnected = true;

            // Keys are list indexes, so an edge is skipped against itself by index rather than by
            // reference. A duplicate entry therefore counts as a neighbour: two identical edges
            // alone report true.
            var inListEdges = new Dictionary<int, Edge>();
            for (int i = 0; i < edges.Count; i++)
            {
                inListEdges.Add(i, edges[i]);
            }

            var connectedEdges = new Dictionary<int, Edge>();
            var notConnectedEdges = new Dictionary<int, Edge>();

            var edgesWhichEndPointsMustBeEnded = new Dictionary<int, XYZ>();

            foreach (var edge in inListEdges)
            {
                try
                {
                    if (edge.Value != null)
                    {
                        bool t0 = false;
                        bool t1 = false;

                        var sc0 = CurveUtils.GetEndPoint(edge.Value.AsCurve(), 0);
                        var sc1 = CurveUtils.GetEndPoint(edge.Value.AsCurve(), 1);

                        // Every edge is compared with every other edge, so the cost grows with the
                        // square of the count.
                        foreach (var tstEdge in inListEdges)
                        {
                            try
                            {
                                if (tstEdge.Key != edge.Key)
                                {
                                    if (tstEdge.Value != null)
                                    {
                                        var tst0 = CurveUtils.GetEndPoint(tstEdge.Value.AsCurve(), 0);
                                        var tst1 = CurveUtils.GetEndPoint(tstEdge.Value.AsCurve(), 1);

                                        // t0 records whether the start point touches another edge;
                                        // t1 does the same for the end point. Either end of the
                                        // tested edge may match.
                                        if (sc0.DistanceTo(tst0) < 0.0001 ||
                                              sc0.DistanceTo(tst1) < 0.0001)
                                        {
                                            t0 = true;
                                        }
                                        if (sc1.DistanceTo(tst0) < 0.0001 ||
                                                sc1.DistanceTo(tst1) < 0.0001)
                                        {
                                            t1 = true;
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }

                        // The check is local to each endpoint, so two separate closed triangles in
                        // one list still report true.
                        if (t0 & t1)
                        {
                            connectedEdges.Add(edge.Key, edge.Value);
                        }
                        else
                        {
                            notConnectedEdges.Add(edge.Key, edge.Value);

                            // An edge touched at only one end gets its loose endpoint recorded. An
                            // edge touched at neither end is only marked not connected.
                            if (!t0 & t1)
                            {
                                edgesWhichEndPointsMustBeEnded.Add(edge.Key, sc0);
                            }
                            else if (!t1 & t0)
                            {
                                edgesWhichEndPointsMustBeEnded.Add(edge.Key, sc1);
                            }
                        }
                    }
                }
                catch
                {

                }
            }

            // The result depends only on whether any edge failed the two-ended test.
            if (notConnectedEdges != null && notConnectedEdges.Count > 0)
            {
                edgesEndPointConnected = false;
            }

            return edgesEndPointConnected;
        }


        /// <summary>
        /// Builds groups of touching edges. For each edge not yet in a group, it seeds a group and
        /// makes one pass over the list in order, adding any edge connected to a member already in
        /// the group. Because there is only one pass, membership depends on order.
        /// </summary>
        public static List<List<Edge>> GroupConnectedEdges(List<Edge> edges)
        {
            var edgesGroup = new List<List<Edge>>();
            try
            {
                // Copying the list throws for a null argument; the catch then returns an empty
                // result.
                var listEdges = new List<Edge>(edges);
                if (!CollectionUtils.IsNullOrEmptyIList(listEdges))
                {
                    foreach (var edge in edges)
                    {
                        // An edge already placed in a group, by IsEqual, does not seed a new one.
                        // Only the seed is checked against earlier groups, not the edges added
                        // during the pass.
                        if (!edgesGroup.Any(x => x.Any(i => IsEqual(i, edge))))
                        {

                            var beffedges = new List<Edge>() { edge };
                            foreach (var edge2 in edges)
                            {
                                // Example with edges A, C and B, where A touches C, C touches B,
                                // and A does not touch B. Seeding A adds C, giving {A, C}. B then
                                // seeds {B, C}, so C appears in two groups.
                                if (!beffedges.Any(x => IsEqual(x, edge2)))
                                {
                                    if (beffedges.Any(x => AreConnected(x, edge2)))
                                    {
                                        beffedges.Add(edge2);
                                    }
                                }
                            }

                            edgesGroup.Add(beffedges);
                        }
                    }
                }
            }
            catch
            {

            }
            return edgesGroup;
        }


        /// <summary>
        /// Keeps an edge when both of its endpoints project onto the plane at their own position,
        /// within IsAlmostEqualTo's tolerance. Only the endpoints are tested, so a curved edge
        /// whose ends lie on the plane is kept even if its middle leaves it.
        /// </summary>
        public static List<Edge> FindEdgesOnPlane(List<Edge> edges, Plane p)
        {
            var edgesList = new List<Edge>();
            // A null or empty list, or a null plane, gives an empty list.
            if (!CollectionUtils.IsNullOrEmptyIList(edges) && p != null)
            {
                foreach (var edge in edges)
                {
                    if (ProjectionUtils.PointProjectionOnPlane(p, CurveUtils.GetEndPoint(edge.AsCurve(), 0)).IsAlmostEqualTo(CurveUtils.GetEndPoint(edge.AsCurve(), 0)) &&
                        ProjectionUtils.PointProjectionOnPlane(p, CurveUtils.GetEndPoint(edge.AsCurve(), 1)).IsAlmostEqualTo(CurveUtils.GetEndPoint(edge.AsCurve(), 1)))
                    {
                        edgesList.Add(edge);
                    }
                }
            }
            return edgesList;
        }

        /// <summary>
        /// Concatenates the point lists of each edge. Points are de-duplicated only within one
        /// edge, so a vertex shared by two edges appears once for each edge.
        /// </summary>
        public static List<XYZ> GetPoints(IEnumerable<Edge> edges)
        {
            var lst = new List<XYZ>();
            try
            {
                foreach (var edge in edges)
                {
                    var pts = GetPoints(edge);
                    if (!CollectionUtils.IsNullOrEmptyIList(pts))
                    {
                        lst.AddRange(pts);
                    }
                }
            }
            catch
            {

            }
            return lst;
        }

        /// <summary>
        /// Walks the tessellation points in order and keeps a point only if no point already kept
        /// lies within 0.001 of it. The first point of any close cluster wins.
        /// </summary>
        public static List<XYZ> GetPoints(Edge e)
        {
            var lst = new List<XYZ>();
            try
            {
                foreach (var p in e.Tessellate())
                {
                    // Each new point is compared with the whole kept list, so this is quadratic in
                    // the number of tessellation points.
                    var srch = lst.Select(item => new { item, distace = Math.Abs(p.DistanceTo(item)) })
                       .Where(a => a.distace < 0.001)
                       .Select(a => new { a.distace, a.item });

                    if (srch.Count() == 0)
                    {
                        lst.Add(p);
                    }
                }
            }
            catch
            {

            }
            return lst;
        }

        /// <summary>
        /// Converts each edge with AsCurve. A null array, or a failure on any edge, stops the loop
        /// and returns the curves gathered so far.
        /// </summary>
        internal static List<Curve> ConvertToCurveList(EdgeArray ea)
        {
            var edgesList = new List<Curve>();
            try
            {
                foreach (Edge e in ea)
                {
                    edgesList.Add(e.AsCurve());
                }
            }
            catch (Exception)
            {
            }
            return edgesList;
        }

        /// <summary>
        /// Enumerable counterpart of the EdgeArray overload, with the same partial-result rule on
        /// failure.
        /// </summary>
        internal static List<Curve> ConvertToCurveList(IEnumerable<Edge> ea)
        {
            var edgesList = new List<Curve>();
            try
            {
                foreach (Edge e in ea)
                {
                    edgesList.Add(e.AsCurve());
                }
            }
            catch (Exception)
            {
            }
            return edgesList;
        }

        /// <summary>
        /// Picks one edge by walking the list and projecting each edge's midpoint onto tstLine. The
        /// first usable edge becomes the candidate without further checks. A later edge replaces it
        /// only if two things hold: its curve vector crossed with crossWith is parallel (in either
        /// sense) to crossWitZResult, and the vector from the candidate's projected midpoint to its
        /// own equals tstLine.Direction.
        /// </summary>
        public static Edge GetMostDistantEdge(Document doc, List<Edge> edges, XYZ vec, XYZ crossWitZResult, XYZ crossWith, Line tstLine)
        {
            try
            {
                Edge distantEdge = null;
                XYZ distantEdgeMidPoint = null;
                if (edges != null)
                {
                    foreach (var edge in edges)
                    {
                        // Edges without a Reference are ignored. Edges whose curve yields no
                        // vector are also ignored.
                        if (edge != null && edge.Reference != null)
                        {
                            var crvEdge = edge.AsCurve();

                            var crvVec = VectorUtils.GetVectorOfCurve(crvEdge);

                            if (crvVec != null)
                            {
                                var etalonCrveVec = crvVec.CrossProduct(crossWith);
                                var edgeMiddlePoint = CurveUtils.GetMiddlePointOfCurve(crvEdge);
                                var middlePointProjected = ProjectionUtils.GetPointProjected(tstLine, edgeMiddlePoint);
                                if (distantEdge == null)
                                {
                                    distantEdge = edge; distantEdgeMidPoint = middlePointProjected;
                                    // continue moves straight on to the next edge once the seed is
                                    // set.
                                    continue;
                                }
                                else
                                {
                                    var distancePoitntsVec = VectorUtils.GetVector(distantEdgeMidPoint, middlePointProjected);
                                    if (VectorUtils.IsVectorsEqualAnySide(etalonCrveVec, crossWitZResult))
                                    {
                                        // A vector that points against the direction, or a zero
                                        // vector (the same projected position), leaves the current
                                        // candidate unchanged. The earlier of two tied edges is
                                        // therefore kept.
                                        if (distancePoitntsVec.IsAlmostEqualTo(tstLine.Direction))
                                        {
                                            distantEdge = edge; distantEdgeMidPoint = middlePointProjected;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A non-null list that contributes no usable edge gives null. So does a null
                    // list or an exception.
                    return distantEdge;
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Same walk as GetMostDistantEdge without the cross-product filter. Any edge whose
        /// projected midpoint steps along tstLine.Direction from the candidate replaces it,
        /// whatever its own orientation.
        /// </summary>
        public static Edge GetMostDistantEdgeDontCheckNoDirectionOfEdges(Document doc, List<Edge> edges, XYZ vec, XYZ crossWitZResult, XYZ crossWith, Line tstLine)
        {
            try
            {
                Edge distantEdge = null;
                XYZ distantEdgeMidPoint = null;
                if (edges != null)
                {
                    foreach (var edge in edges)
                    {
                        if (edge != null && edge.Reference != null)
                        {
                            var crvEdge = edge.AsCurve();

                            var crvVec = VectorUtils.GetVectorOfCurve(crvEdge);

                            if (crvVec != null)
                            {
                                var edgeMiddlePoint = CurveUtils.GetMiddlePointOfCurve(crvEdge);
                                var middlePointProjected = ProjectionUtils.GetPointProjected(tstLine, edgeMiddlePoint);
                                if (distantEdge == null)
                                {
                                    distantEdge = edge; distantEdgeMidPoint = middlePointProjected;
                                    continue;
                                }
                                else
                                {
                                    var distancePoitntsVec = VectorUtils.GetVector(distantEdgeMidPoint, middlePointProjected);
                                    if (distancePoitntsVec.IsAlmostEqualTo(tstLine.Direction))
                                    {
                                        distantEdge = edge; distantEdgeMidPoint = middlePointProjected;
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    return distantEdge;
                }
            }
            catch
            {

            }
            return null;
        }


        /// <summary>
        /// Returns every edge that became the candidate during the walk, in order, so the last item
        /// is the final pick. An edge at the same projected position as the candidate also joins,
        /// through the zero-length test, provided it passes the cross-product filter.
        /// </summary>
        public static List<Edge> GetMostDistantEdges(Document doc, List<Edge> edges, XYZ vec, XYZ crossWitZResult, XYZ crossWith, Line tstLine)
        {
            var lst = new List<Edge>();
            try
            {
                Edge distantEdge = null;
                XYZ distantEdgeMidPoint = null;
                if (edges != null)
                {
                    foreach (var edge in edges)
                    {
                        if (edge != null && edge.Reference != null)
                        {
                            var crvEdge = edge.AsCurve();

                            // There is no null check on crvVec here. A null vector makes
                            // CrossProduct throw, and the catch returns the edges gathered so far.
                            var crvVec = VectorUtils.GetVectorOfCurve(crvEdge);

                            var etalonCrveVec = crvVec.CrossProduct(crossWith);
                            var edgeMiddlePoint = CurveUtils.GetMiddlePointOfCurve(crvEdge);
                            var middlePointProjected = ProjectionUtils.GetPointProjected(tstLine, edgeMiddlePoint);
                            if (distantEdge == null)
                            {
                                distantEdge = edge; distantEdgeMidPoint = middlePointProjected;
                                lst.Add(distantEdge);
                                continue;
                            }
                            else
                            {
                                var distancePoitntsVec = VectorUtils.GetVector(distantEdgeMidPoint, middlePointProjected);
                                if (VectorUtils.IsVectorsEqualAnySide(etalonCrveVec, crossWitZResult))
                                {
                                    // Unlike GetMostDistantEdge, ties count: an edge whose
                                    // projected midpoint coincides with the candidate's is added
                                    // and becomes the new candidate.
                                    if (distancePoitntsVec.IsAlmostEqualTo(tstLine.Direction) || distancePoitntsVec.IsZeroLength())
                                    {
                                        distantEdge = edge; distantEdgeMidPoint = middlePointProjected;
                                        lst.Add(distantEdge);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return lst;
        }


        /// <summary>
        /// Finds the face edge whose midpoint lies furthest along vec and returns its Reference.
        /// Midpoints are mapped through t when one is given, then projected onto an unbounded line
        /// through the origin along vec.
        /// </summary>
        public static Reference GetMostDistantEdge(Document doc, Face face, XYZ vec, Transform t = null)
        {
            try
            {
                List<Edge> edges = FaceUtils.GetEdges(face);
                Edge m_distantEdge = null;
                XYZ m_distantEdgeMidPoint = null;
                if (edges != null)
                {
                    var tstLine = LineUtils.NewLineUnbound(XYZ.Zero, vec);

                    foreach (var edge in edges)
                    {
                        if (edge != null && edge.Reference != null)
                        {
                            var edgeMiddlePoint = CurveUtils.GetMiddlePointOfCurve(edge.AsCurve());
                            if (t != null)
                            {
                                edgeMiddlePoint = t.OfPoint(edgeMiddlePoint);
                            }
                            var middlePointProjected = ProjectionUtils.GetPointProjected(tstLine, edgeMiddlePoint);

                            if (m_distantEdge == null)
                            {
                                m_distantEdge = edge; m_distantEdgeMidPoint = middlePointProjected;
                            }
                            else
                            {
                                // Replacement requires the vector between projected midpoints to
                                // equal vec itself, so the comparison is made against vec as
                                // passed in.
                                if (VectorUtils.GetVector(m_distantEdgeMidPoint, middlePointProjected).IsAlmostEqualTo(vec))
                                {
                                    m_distantEdge = edge;
                                    m_distantEdgeMidPoint = middlePointProjected;
                                }
                            }
                        }
                    }
                    // If no edge had a Reference, m_distantEdge is null here. The resulting
                    // exception is caught and the face's own Reference is returned instead.
                    return m_distantEdge.Reference;
                }
            }
            catch
            {

            }
            // A null list from FaceUtils.GetEdges also ends here. A null face makes this fallback
            // line itself throw, because it sits outside the try.
            return face.Reference;
        }


        /// <summary>
        /// Gathers every edge of every loop of f and keeps only edges whose two adjacent faces are
        /// both CylindricalFace and that have a Reference. It orders them by the distance from lcP
        /// to each edge's start, taken along the curve that follows f, then by length, and returns
        /// the last.
        /// </summary>
        public static Edge GetLongestEdge(Face f, XYZ lcP)
        {
            List<Edge> ledges;
            Edge rmax;

            try
            {
                ledges = new List<Edge>();
                foreach (EdgeArray edgearray in f.EdgeLoops)
                {
                    foreach (Edge edge in edgearray)
                    {
                        ledges.Add(edge);
                    }
                }
                ledges = ledges.FindAll(x => x != null && x.GetFace(0) is CylindricalFace && x.GetFace(1) is CylindricalFace);
                // The last item is the edge whose start is farthest from lcP, with the longest
                // edge winning ties. Example: start distances 2, 5 and 5 with lengths 3, 1 and 4
                // pick the edge at distance 5 with length 4. No match gives null.
                rmax = ledges.FindAll(x => x.Reference != null).OrderBy(x => CurveUtils.GetEndPoint(x.AsCurveFollowingFace(f), 0).DistanceTo(lcP)).ThenBy(x => x.ApproximateLength).ToList().LastOrDefault();
            }
            catch
            {
                rmax = null;
            }
            return rmax;
        }

        /// <summary>
        /// Collects every referenced edge of the element whose curve vector is parallel to
        /// searchVec in either sense. t is set by FaceUtils.GetFacesAll and passed back to the
        /// caller for use on the returned geometry.
        /// </summary>
        public static List<Edge> GetAllEdgesByDirection(Element element, XYZ searchVec, out Transform t, bool onlyMaxVolumeSolid = false)
        {
            t = null;
            var retedges = new List<Edge>();
            try
            {
                var facesall = FaceUtils.GetFacesAll(element, out t, false, false);
                var edgesall = FaceUtils.GetEdges(facesall);
                if (t != null)
                {
                    // The edges stay in the faces' own coordinates, so the search vector is mapped
                    // back through the inverse transform before the comparison.
                    searchVec = t.Inverse.OfVector(searchVec);
                }
                foreach (var edge in edgesall)
                {
                    if (edge != null && edge.Reference != null)
                    {
                        var vec = VectorUtils.GetVectorOfCurve(edge.AsCurve());
                        if (VectorUtils.IsVectorsEqualAnySide(searchVec, vec))
                        {
                            // The == check keeps the same edge object from being added twice when
                            // it comes through more than one face.
                            if (!retedges.Any(x => x == edge))
                            {
                                retedges.Add(edge);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return retedges;
        }

        /// <summary>
        /// Same filtering as the element overload, but the caller supplies the faces and the
        /// transform that maps them.
        /// </summary>
        public static List<Edge> GetAllEdgesByDirection(List<Face> allFaces, XYZ searchVec, Transform t)
        {
            var retedges = new List<Edge>();
            try
            {
                var edgesall = FaceUtils.GetEdges(allFaces);
                if (t != null)
                {
                    searchVec = t.Inverse.OfVector(searchVec);
                }
                foreach (var edge in edgesall)
                {
                    if (edge != null && edge.Reference != null)
                    {
                        var vec = VectorUtils.GetVectorOfCurve(edge.AsCurve());
                        if (VectorUtils.IsVectorsEqualAnySide(searchVec, vec))
                        {
                            if (!retedges.Any(x => x == edge))
                            {
                                retedges.Add(edge);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return retedges;
        }

        /// <summary>
        /// Takes the Face of each FaceAndReference and delegates to the List&lt;Face&gt; overload
        /// with the single transform t. Both outputs stay null if the projection or the call fails.
        /// </summary>
        public static void GetMostDistantPointsByDirection(Document doc, List<FaceAndReference> allFaces, XYZ vec, Transform t, out PointAndItem mdp0, out PointAndItem mdp1)
        {
            mdp0 = null;
            mdp1 = null;

            try
            {
                GetMostDistantPointsByDirection(doc, allFaces.Select(x => x.Face).Cast<Face>().ToList(), vec, t, out mdp0, out mdp1);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Uses each face's own transform f.T rather than one shared transform. Points from all
        /// faces are pooled, sorted by PointAndEdgeDirectionComaparer along vec, and the two
        /// extremes are returned.
        /// </summary>
        public static void GetMostDistantPointsByDirection(Document doc, List<FaceAndReference> allFaces, XYZ vec, out PointAndItem mdp0, out PointAndItem mdp1)
        {
            mdp0 = null;
            mdp1 = null;
            try
            {
                List<PointAndItem> ptCache = new List<PointAndItem>();

                foreach (var f in allFaces)
                {
                    var allEedgesForFace = FaceUtils.GetEdges(f.Face);
                    if (allEedgesForFace != null && allEedgesForFace.Count > 0)
                    {
                        var edgesPoints = GetEdgesAndPoints(doc, allEedgesForFace, f.T);
                        if (edgesPoints != null && edgesPoints.Count > 0)
                        {
                            ptCache.AddRange(edgesPoints);
                        }
                    }
                }

                var comparer = new PointAndEdgeDirectionComaparer(vec, doc);

                ptCache.Sort(comparer);

                // An empty cache makes First throw before either output is assigned, so the outer
                // catch leaves both null.
                mdp0 = ptCache.First(); //Min
                mdp1 = ptCache.Last(); //Max

                try
                {
                    var tstMdp0 = ptCache.First();
                    // Several records share a position when edges meet at a vertex. Among them,
                    // the first Line whose direction changes on projection onto the plane built
                    // from vec is preferred. That is a line edge that does not lie within the
                    // plane.
                    var samePositionPoints = ptCache.FindAll(x => tstMdp0.Point.IsAlmostEqualTo(x.Point));
                    if (samePositionPoints.Count > 1)
                    {
                        var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                        tstMdp0 = samePositionPoints.Where(x => x.C is Line).FirstOrDefault(x => !VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C)));

                        // When no line qualifies, the sorted first record is kept.
                        if (tstMdp0 != null)
                        {
                            mdp0 = tstMdp0;
                        }
                    }
                }
                catch
                {

                }


                try
                {
                    // The same tie-break is applied at the maximum end, and the result goes to
                    // mdp1.
                    var tstMdp0 = ptCache.Last();
                    var samePositionPoints = ptCache.FindAll(x => tstMdp0.Point.IsAlmostEqualTo(x.Point));
                    if (samePositionPoints.Count > 1)
                    {
                        var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                        tstMdp0 = samePositionPoints.Where(x => x.C is Line).FirstOrDefault(x => !VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C)));

                        if (tstMdp0 != null)
                        {
                            mdp1 = tstMdp0;
                        }
                    }
                }
                catch
                {

                }

                // Both results carry vec as their plane normal so callers know which direction
                // they were measured along.
                mdp0.PlaneNormal = vec;
                mdp1.PlaneNormal = vec;

            }
            catch
            {

            }
        }

        /// <summary>
        /// Single-transform version: every face is mapped through t. The empty check means an empty
        /// cache leaves both outputs null without throwing.
        /// </summary>
        public static void GetMostDistantPointsByDirection(Document doc, List<Face> allFaces, XYZ vec, Transform t, out PointAndItem mdp0, out PointAndItem mdp1)
        {
            mdp0 = null;
            mdp1 = null;
            try
            {
                var allEedgesForFace = FaceUtils.GetEdges(allFaces);

                var ptCache = GetEdgesAndPoints(doc, allEedgesForFace, t);

                if (!CollectionUtils.IsNullOrEmptyIList(ptCache))
                {
                    var comparer = new PointAndEdgeDirectionComaparer(vec, doc);

                    ptCache.Sort(comparer);

                    mdp0 = ptCache.First(); //Min
                    mdp1 = ptCache.Last(); //Max

                    try
                    {
                        var tstMdp0 = ptCache.First();
                        var samePositionPoints = ptCache.FindAll(x => tstMdp0.Point.IsAlmostEqualTo(x.Point));
                        if (samePositionPoints.Count > 1)
                        {
                            var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                            // A failure inside the selection leaves tstMdp0 as the sorted first
                            // record, so mdp0 is simply reassigned to itself.
                            try
                            {
                                tstMdp0 = samePositionPoints.Where(x => x.C is Line).
                                    FirstOrDefault(x => !VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C)));
                            }
                            catch
                            {

                            }

                            if (tstMdp0 != null)
                            {
                                mdp0 = tstMdp0;
                            }
                        }
                    }
                    catch
                    {

                    }


                    try
                    {
                        var tstMdp0 = ptCache.Last();
                        var samePositionPoints = ptCache.FindAll(x => tstMdp0.Point.IsAlmostEqualTo(x.Point));
                        if (samePositionPoints.Count > 1)
                        {
                            var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                            // The same guard at the maximum end keeps mdp1 as the sorted last
                            // record when the selection fails.
                            try
                            {
                                tstMdp0 = samePositionPoints.Where(x => x.C is Line).
                               FirstOrDefault(x => !VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C)));

                            }
                            catch
                            {

                            }
                            if (tstMdp0 != null)
                            {
                                mdp1 = tstMdp0;
                            }
                        }
                    }
                    catch
                    {

                    }

                    mdp0.PlaneNormal = vec;
                    mdp1.PlaneNormal = vec;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Produces the candidate points for the distant-point searches. For each referenced edge
        /// it adds records for both endpoints, with index 0 and 1, plus an index-2 midpoint for
        /// arcs. All points are mapped through t. For example, one line and one arc give five
        /// records.
        /// </summary>
        public static List<PointAndItem> GetEdgesAndPoints(Document doc, List<Edge> edges, Transform t)
        {
            var ret = new List<PointAndItem>();
            try
            {
                if (edges != null)
                {
                    if (t == null)
                    {
                        // A null transform becomes the identity, so the points remain in the
                        // edges' own coordinates.
                        t = Transform.Identity;
                    }

                    foreach (var edge in edges)
                    {
                        if (edge != null && edge.Reference != null)
                        {
                            var crv = edge.AsCurve();
                            if (crv != null)
                            {
                                ret.Add(new PointAndItem(t.OfPoint(CurveUtils.GetEndPoint(crv, 0)), edge, 0, crv));
                                ret.Add(new PointAndItem(t.OfPoint(CurveUtils.GetEndPoint(crv, 1)), edge, 1, crv));

                                if (crv is Arc)
                                {
                                    ret.Add(new PointAndItem(t.OfPoint(CurveUtils.GetMiddlePointOfCurve(crv)), edge, 2, crv));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return ret;
        }

        /// <summary>
        /// Averages each edge's Evaluate(0) point, which is the edge's start at normalized
        /// parameter 0. Example: a square loop with corners (0,0), (2,0), (2,2) and (0,2) averages
        /// to (1,1). Any exception gives null.
        /// </summary>
        internal static XYZ GetEdgeArrayCenter(EdgeArray ea)
        {

            XYZ ret;
            try
            {
                var sum = XYZ.Zero;
                foreach (Edge e in ea)
                {
                    sum += e.Evaluate(0);
                }
                ret = sum / (double)(ea.Size);
            }
            catch
            {
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Uses the same average of edge start points. If that average does not lie on the face
        /// within 0.0001, the midpoint of the edge whose Evaluate(0.5) point is nearest the average
        /// is returned instead. The out flag is true only when the plain average lies on the face.
        /// </summary>
        internal static XYZ GetEdgeArrayCenter(EdgeArray ea, Face face, out bool pointIsInMidleOfFace)
        {
            pointIsInMidleOfFace = false;
            XYZ ret;
            try
            {
                var sum = XYZ.Zero;
                foreach (Edge e in ea)
                {
                    sum += e.Evaluate(0);
                }
                var center = sum / (double)(ea.Size);

                if (!PointUtils.IsPointOnFace(face, center, 0.0001))
                {
                    var notInside = new List<Tuple<double, Edge>>();
                    foreach (Edge e in ea)
                    {
                        // Evaluate(0.5) is each edge's midpoint at normalized parameter 0.5. Its
                        // distance to the average is what ranks the edges.
                        notInside.Add(new Tuple<double, Edge>(e.Evaluate(0.5).DistanceTo(center), e));
                    }

                    notInside = notInside.OrderBy(x => x.Item1).ToList();
                    // The count check keeps an empty ordering from reaching First; center then
                    // stays as the off-face average.
                    if (notInside.Count > 0)
                    {
                        center = notInside.First().Item2.Evaluate(0.5);
                    }
                }
                else
                {
                    pointIsInMidleOfFace = true;
                }
                ret = center;
            }
            catch
            {
                ret = null;
            }
            return ret;
        }


    }
}
