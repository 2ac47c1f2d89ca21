/*
 * Records points on Revit edges (the two ends and, for arcs, the middle point) together with the
 * edge, an index saying which point it is, and the edge's curve. GetEdgesAndPoints produces these
 * entries from edges. GetMostDistantPointsByDirection sorts them along a direction to pick the two
 * extremes. It then sets PlaneNormal on both, so GetPlane can build a plane through each point
 * with that direction as its normal.
 */
using BelveTra.Geometry.Comparers;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry.DataClasses
{
    public class PointAndItem
    {
        /// <summary>
        /// 0 or 1 for a curve end, 2 for an arc's middle point.
        /// </summary>
        private int endPoint;
        private Edge item;
        private XYZ point;
        /// <summary>
        /// Must be set before GetPlane is called; GetMostDistantPointsByDirection assigns it.
        /// </summary>
        public XYZ PlaneNormal;
        public Curve C;

        public PointAndItem(XYZ point, Edge item, int endPoint, Curve c = null)
        {
            this.C = c;
            this.point = point;
            this.item = item;
            this.endPoint = endPoint;
        }

        public Edge Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
            }
        }

        public XYZ Point
        {
            get
            {
                return point;
            }
            set
            {
                point = value;
            }
        }

        /// <summary>
        /// For index 2 the edge's own reference is returned, since a middle point has no end-point
        /// reference; any exception gives null.
        /// </summary>
        public Reference GetEndPointReference()
        {
            try
            {
                if (endPoint == 2)
                    return item.Reference;
                else
                    return item.GetEndPointReference(endPoint);
            }
            catch { }
            return null;
        }

        public Plane GetPlane()
        {
            return PlaneUtils.NewPlane(PlaneNormal, point);
        }

        /// <summary>
        /// The edge's curve direction from VectorUtils.GetVectorOfCurve, rotated by the transform
        /// when one is given; a failure returns null.
        /// </summary>
        public XYZ GetVector(Transform transform)
        {
            try
            {
                var outVector = VectorUtils.GetVectorOfCurve(item.AsCurve());
                if (transform != null)
                    return transform.OfVector(outVector);
                else
                    return outVector;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Both outs stay null when anything before the PlaneNormal step throws, for example when
        /// the faces yield no usable edges and First meets an empty list.
        /// </summary>
        public static void GetMostDistantPointsByDirection(Document doc, List<Face> allFaces, XYZ vec, Transform t, out PointAndItem mdp0, out PointAndItem mdp1)
        {
            mdp0 = null;
            mdp1 = null;
            try
            {
                var edges = FaceUtils.GetEdges(allFaces);
                var edgesAndPoints = PointAndItem.GetEdgesAndPoints(doc, edges, t);
                var comp = new PointAndEdgeDirectionComaparer(vec, doc);
                // The order is set by PointAndEdgeDirectionComaparer for vec, and the first and
                // last entries are taken as the two extremes along it.
                edgesAndPoints.Sort(comp);
                mdp0 = edgesAndPoints.First();
                mdp1 = edgesAndPoints.Last();

                #region NEW try to find the most distant by preferring lines over any other curves

                try
                {
                    var mdp0try = edgesAndPoints.First();
                    // Several entries share one point where edges meet at a corner, so every
                    // candidate at the first point is collected.
                    var mdp0tryList = edgesAndPoints.FindAll(x => mdp0try.Point.IsAlmostEqualTo(x.Point));
                    if (mdp0tryList.Count > 1)
                    {
                        var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                        try
                        {
                            // Among those, the first straight edge whose direction changes when
                            // projected onto a plane built from vec is taken, that is one with a
                            // component along vec. If none qualifies, FirstOrDefault gives null
                            // and the sorted first entry is kept.
                            mdp0try = (mdp0tryList.Where(x => x.C is Line).FirstOrDefault(x => !VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C))));
                        }
                        catch { }
                        if(mdp0try != null)
                            mdp0 = mdp0try;
                    }
                }
                catch { }

                try
                {
                    // The same preference applied to the last entry, and the result updates mdp1.
                    var mdp0try = edgesAndPoints.Last();
                    var mdp0tryList = edgesAndPoints.FindAll(x => mdp0try.Point.IsAlmostEqualTo(x.Point));
                    if (mdp0tryList.Count > 1)
                    {
                        var tstPlane = PlaneUtils.NewPlane(vec, XYZ.Zero);
                        try
                        {
                            mdp0try = (mdp0tryList.Where(x => x.C is Line).FirstOrDefault(x => !VectorUtils.GetVectorOnPlane(VectorUtils.GetVectorOfCurve(x.C), tstPlane).IsAlmostEqualTo(VectorUtils.GetVectorOfCurve(x.C))));
                        }
                        catch { }
                        if (mdp0try != null)
                            mdp1 = mdp0try;
                    }
                }
                catch { }

                #endregion
                
                mdp0.PlaneNormal = vec;
                mdp1.PlaneNormal = vec;
            }
            catch { }
        }

        /// <summary>
        /// Edges without a reference or a curve are skipped. Each kept edge adds two entries, or
        /// three for an arc, and a null transform means identity: one line plus one arc yield five
        /// entries.
        /// </summary>
        public static List<PointAndItem> GetEdgesAndPoints(Document doc, List<Edge> edges, Transform t)
        {
            List<PointAndItem> result = new List<PointAndItem>();
            try
            {
                if (edges != null)
                {
                    if (t == null)
                        t = Transform.Identity;
                    foreach (var e in edges)
                    {
                        if (e != null && e.Reference != null)
                        {
                            var c = e.AsCurve();
                            if(c != null)
                            {
                                result.Add(new PointAndItem(t.OfPoint(CurveUtils.GetEndPoint(c, 0)), e, 0, c));
                                result.Add(new PointAndItem(t.OfPoint(CurveUtils.GetEndPoint(c, 1)), e, 1, c));
                                if(c is Arc)
                                    result.Add(new PointAndItem(t.OfPoint(CurveUtils.GetMiddlePointOfCurve(c)), e, 2, c));
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }
    }
}
