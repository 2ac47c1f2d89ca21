using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Lists of curves: joining, dividing, ordering, removing repeats, and testing curves
    /// against closed loops of curves.
    /// </summary>
    public static class CurveArrayUtils
    {
        private const double Tolerance = 1e-6;

        private static bool Same(XYZ a, XYZ b) => a.IsAlmostEqualTo(b, Tolerance);

        private static bool IsEqualAnyDirection(Curve a, Curve b) =>
            a.IsBound && b.IsBound && Math.Abs(a.Length - b.Length) < Tolerance && Same(a.Evaluate(0.5, true), b.Evaluate(0.5, true)) &&
            ((Same(a.GetEndPoint(0), b.GetEndPoint(0)) && Same(a.GetEndPoint(1), b.GetEndPoint(1))) ||
             (Same(a.GetEndPoint(0), b.GetEndPoint(1)) && Same(a.GetEndPoint(1), b.GetEndPoint(0))));

        #region joining

        /// <summary>Shared end point of two collinear lines, or null.</summary>
        private static XYZ CollinearJoint(Curve a, Curve b)
        {
            if (!(a is Line la) || !(b is Line lb) || !la.IsBound || !lb.IsBound) return null;
            if (la.Direction.CrossProduct(lb.Direction).GetLength() > Tolerance) return null;
            foreach (var p in new[] { la.GetEndPoint(0), la.GetEndPoint(1) })
                foreach (var q in new[] { lb.GetEndPoint(0), lb.GetEndPoint(1) })
                    if (Same(p, q)) return p;
            return null;
        }

        /// <summary>
        /// Joins lines that lie on one line and meet end to end into one line. No joint is made where a curve of
        /// curvesOnCurves ends, nor at one of the kept points.
        /// </summary>
        public static List<Curve> ConnectecConnectedParallelCurves(this List<Curve> curves, List<Curve> curvesOnCurves = null, List<XYZ> keepPoints = null)
        {
            if (curves == null) return null;
            var kept = (keepPoints ?? new List<XYZ>()).Concat((curvesOnCurves ?? new List<Curve>()).Where(c => c.IsBound)
                .SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) })).ToList();
            var result = curves.ToList();
            bool joined = true;
            while (joined)
            {
                joined = false;
                for (int i = 0; i < result.Count && !joined; i++)
                    for (int j = i + 1; j < result.Count && !joined; j++)
                    {
                        var joint = CollinearJoint(result[i], result[j]);
                        if (joint == null || kept.Any(k => Same(k, joint))) continue;
                        XYZ a = Same(result[i].GetEndPoint(0), joint) ? result[i].GetEndPoint(1) : result[i].GetEndPoint(0);
                        XYZ b = Same(result[j].GetEndPoint(0), joint) ? result[j].GetEndPoint(1) : result[j].GetEndPoint(0);
                        // keep the direction of the first line
                        var line = Same(result[i].GetEndPoint(1), joint) ? Line.CreateBound(a, b) : Line.CreateBound(b, a);
                        result[i] = line;
                        result.RemoveAt(j);
                        joined = true;
                    }
            }
            return result;
        }

        /// <summary>Each curve once (see Distinct), then lines on one line that meet end to end joined into one.</summary>
        /// <summary>One closed loop from each list of curves, the largest (by enclosed plan area) first.</summary>
        /// <summary>
        /// The loop with the greatest total curve length (a sketch's outer loop) as a curve loop;
        /// null when there is none or its curves do not form a loop.
        /// </summary>
        public static CurveLoop GetLongestCurveLoop(this CurveArrArray loops)
        {
            CurveArray longest = loops?.Cast<CurveArray>()
                .OrderByDescending(l => l.Cast<Curve>().Sum(c => c.Length))
                .FirstOrDefault();
            if (longest == null || longest.Size == 0)
            {
                return null;
            }
            try
            {
                return CurveLoop.Create(longest.Cast<Curve>().ToList());
            }
            catch
            {
                return null;
            }
        }

        public static List<CurveLoop> GetCurveLoopListMax(List<List<Curve>> curveLists) =>
            curveLists.Select(c => CurveLoop.Create(c)).OrderByDescending(l => Math.Abs(PlanArea(l))).ToList();

        private static double PlanArea(CurveLoop loop)
        {
            var points = loop.SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList();
            double area = 0;
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
                area += (points[j].X + points[i].X) * (points[j].Y - points[i].Y);
            return area / 2;
        }

        /// <summary>The curve nearest to the point; its nearest point to it is handed back (null when there are no curves).</summary>
        public static Curve GetNearestCurve(List<Curve> curves, XYZ point, ref XYZ nearestPoint)
        {
            Curve nearest = null;
            double distance = double.MaxValue;
            foreach (var curve in curves ?? new List<Curve>())
            {
                var projection = curve.Project(point);
                if (projection == null || projection.Distance >= distance)
                    continue;
                distance = projection.Distance;
                nearest = curve;
                nearestPoint = projection.XYZPoint;
            }
            return nearest;
        }

        public static List<Curve> ConnectAndRemoveRedundantLines(List<Curve> curves) => ConnectecConnectedParallelCurves(Distinct(curves));

        /// <summary>Points where lines on one line meet end to end.</summary>
        public static List<XYZ> CollectAllConnectionPointsFromConnectedParallelCurves(List<Curve> curves)
        {
            var result = new List<XYZ>();
            for (int i = 0; i < curves.Count; i++)
                for (int j = i + 1; j < curves.Count; j++)
                {
                    var joint = CollinearJoint(curves[i], curves[j]);
                    if (joint != null && !result.Any(p => Same(p, joint))) result.Add(joint);
                }
            return result;
        }

        /// <summary>The curves chained end to start from the first one; curves are reversed where needed.</summary>
        public static List<Curve> GetContinuosLinesFromCurveList(List<Curve> curves)
        {
            if (curves == null || curves.Count == 0) return curves;
            var rest = curves.Skip(1).ToList();
            var result = new List<Curve> { curves[0] };
            while (rest.Count > 0)
            {
                var end = result.Last().GetEndPoint(1);
                var next = rest.FirstOrDefault(c => Same(c.GetEndPoint(0), end)) ?? rest.FirstOrDefault(c => Same(c.GetEndPoint(1), end));
                if (next == null) break;
                rest.Remove(next);
                result.Add(Same(next.GetEndPoint(0), end) ? next : next.CreateReversed());
            }
            return result.Concat(rest).ToList();
        }

        #endregion

        #region dividing and ordering

        /// <summary>The curve cut at its crossings with the other curves; pieces shorter than the tolerance are dropped.</summary>
        public static List<Curve> DivideCurveByIntersections(Curve curve, List<Curve> curves, double shortCurveTolerance, Document doc = null)
        {
            var parameters = curves.Where(c => c != curve).SelectMany(c => IntersectionUtils.GetIntersectPointsReal(curve, c))
                .Select(p => curve.Project(p).Parameter)
                .Concat(new[] { curve.GetEndParameter(0), curve.GetEndParameter(1) }).Distinct().OrderBy(t => t).ToList();
            var result = new List<Curve>();
            for (int i = 0; i + 1 < parameters.Count; i++)
            {
                if (curve.Evaluate(parameters[i], false).DistanceTo(curve.Evaluate(parameters[i + 1], false)) < shortCurveTolerance) continue;
                var piece = curve.Clone();
                piece.MakeBound(parameters[i], parameters[i + 1]);
                result.Add(piece);
            }
            return result;
        }

        public static List<Curve> DivideCurvesByIntersections(this List<Curve> curves, double shortCurveTolerance, Document doc = null) =>
            curves.SelectMany(c => DivideCurveByIntersections(c, curves, shortCurveTolerance, doc)).ToList();

        /// <summary>The curves ordered by where their middle (the origin of unbound lines) lies along the direction.</summary>
        public static List<Curve> OrderCurvesByDirection(List<Curve> curves, XYZ dir, bool possibleUnboundCurves = false) =>
            curves.OrderBy(c => (possibleUnboundCurves && !c.IsBound && c is Line l ? l.Origin : c.Evaluate(0.5, true)).DotProduct(dir)).ToList();

        /// <summary>Each curve once: a curve equal to an earlier one (in either direction) is left out.</summary>
        public static List<Curve> Distinct(List<Curve> curves)
        {
            var result = new List<Curve>();
            foreach (var c in curves)
                if (!result.Any(r => IsEqualAnyDirection(r, c))) result.Add(c);
            return result;
        }

        public static List<Curve> RemoveDuplicates(List<Curve> curves) => Distinct(curves);

        public static bool AreEqual(List<Curve> curves, List<Curve> other) =>
            curves != null && other != null && curves.Count == other.Count &&
            curves.All(c => other.Any(o => IsEqualAnyDirection(c, o))) && other.All(o => curves.Any(c => IsEqualAnyDirection(c, o)));

        public static CurveArray ConvertToArray(this List<Curve> curves)
        {
            var array = new CurveArray();
            curves.ForEach(array.Append);
            return array;
        }

        public static CurveArray GetCurveArray(this List<Curve> curves) => ConvertToArray(curves);

        /// <summary>The loops of a face other than its outer one, the loop with the largest outline.</summary>
        public static List<EdgeArray> GetInnerEdgeLoops(this EdgeArrayArray loops)
        {
            var all = loops.Cast<EdgeArray>().ToList();
            var outer = all.OrderByDescending(l => { var o = BoundingBoxUtils.GetOutline(l); return o.MinimumPoint.DistanceTo(o.MaximumPoint); }).FirstOrDefault();
            return all.Where(l => l != outer).ToList();
        }

        /// <summary>End points of the curves (and middles of arcs), each once when distinct.</summary>
        public static List<XYZ> GetAllPoints(this List<Curve> curves, bool includeMidPointOfArc = false, bool distinct = false)
        {
            var points = new List<XYZ>();
            foreach (var c in curves.Where(c => c.IsBound))
            {
                points.Add(c.GetEndPoint(0));
                if (includeMidPointOfArc && c is Arc) points.Add(c.Evaluate(0.5, true));
                points.Add(c.GetEndPoint(1));
            }
            return distinct ? points.Where((p, i) => !points.Take(i).Any(q => Same(p, q))).ToList() : points;
        }

        public static List<XYZ> GetPointsAll(CurveArray curves) => GetAllPoints(curves.Cast<Curve>().ToList());

        /// <summary>Lowest Z of the curves' end points.</summary>
        public static double FindSmallestZ(CurveArray curves) => GetPointsAll(curves).Min(p => p.Z);

        #endregion

        #region loops

        /// <summary>Inside the planar loop or on it (even-odd rule on the loop's points in its plane).</summary>
        public static bool IsPointInsideLoop(XYZ point, List<Curve> loop)
        {
            if (loop.Any(c => c.Distance(point) < Tolerance)) return true;
            // The loop's curves may run either way (contour loops are chained without reversing).
            var chained = GetContinuosLinesFromCurveList(loop);
            var pts = chained.SelectMany(c => c.Tessellate().Skip(1)).ToList();
            var plane = CurveLoop.Create(chained).GetPlane();
            UV ToUV(XYZ p) => new UV((p - plane.Origin).DotProduct(plane.XVec), (p - plane.Origin).DotProduct(plane.YVec));
            var uv = ToUV(point);
            var poly = pts.Select(ToUV).ToList();
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].V > uv.V) != (poly[j].V > uv.V) &&
                    uv.U < (poly[j].U - poly[i].U) * (uv.V - poly[i].V) / (poly[j].V - poly[i].V) + poly[i].U)
                    inside = !inside;
            return inside;
        }

        private static bool IsOnLoop(XYZ point, List<Curve> loop) => loop.Any(c => c.Distance(point) < Tolerance);

        public static bool IsCurveIsInsideLoopByEndPoints(Curve curve, List<Curve> loop) =>
            IsPointInsideLoop(curve.GetEndPoint(0), loop) && IsPointInsideLoop(curve.GetEndPoint(1), loop);

        /// <summary>One end on the loop, the other strictly inside.</summary>
        public static bool IsInsideLoopByOneEndPointOnLoop(Curve curve, List<Curve> loop)
        {
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            return (IsOnLoop(a, loop) && !IsOnLoop(b, loop) && IsPointInsideLoop(b, loop)) ||
                   (IsOnLoop(b, loop) && !IsOnLoop(a, loop) && IsPointInsideLoop(a, loop));
        }

        /// <summary>
        /// For a line with one end on the loop and the other inside it: the nearest point where the line, continued
        /// past its inner end, meets the loop (null if none); outIntersectionPoint is the end on the loop.
        /// </summary>
        public static XYZ GetNearestIntersectingPointForPointInsideLoopByCurveBeingInsideWithOneEndPointOnLoop(Curve curve, List<Curve> loop, ref XYZ outIntersectionPoint)
        {
            XYZ onLoop = curve.GetEndPoint(0), inside = curve.GetEndPoint(1);
            if (!IsOnLoop(onLoop, loop)) { onLoop = inside; inside = curve.GetEndPoint(0); }
            if (!(curve is Line) || !IsOnLoop(onLoop, loop) || IsOnLoop(inside, loop)) return null;
            outIntersectionPoint = onLoop;
            var ray = Line.CreateBound(inside, inside + (inside - onLoop).Normalize() * loop.Sum(c => c.Length));
            return loop.SelectMany(c => IntersectionUtils.GetIntersectPointsReal(ray, c)).Where(p => !Same(p, inside))
                .OrderBy(p => p.DistanceTo(inside)).FirstOrDefault();
        }

        /// <summary>Both ends and the middle inside the loop or on it.</summary>
        public static bool IsCurveInsideLoopCompletelyOrEndPoint(this Curve curve, List<Curve> loop, Document doc = null) =>
            new[] { curve.GetEndPoint(0), curve.Evaluate(0.5, true), curve.GetEndPoint(1) }.All(p => IsPointInsideLoop(p, loop));

        public static bool IsLoopInsideLoopByCurveInsideCompletelyOrEndPoint(this List<Curve> innerLoop, List<Curve> loop) =>
            innerLoop.All(c => IsCurveInsideLoopCompletelyOrEndPoint(c, loop));

        #endregion

        /// <summary>A closed circle (two half arcs) around the center in the plane of the two axes, as one profile loop.</summary>
        public static List<CurveLoop> GetCircle(Autodesk.Revit.ApplicationServices.Application application, XYZ center, double radius, XYZ xAxis, XYZ yAxis)
        {
            var loop = new CurveLoop();
            loop.Append(Arc.Create(center, radius, 0, Math.PI, xAxis, yAxis));
            loop.Append(Arc.Create(center, radius, Math.PI, 2 * Math.PI, xAxis, yAxis));
            return new List<CurveLoop> { loop };
        }
    }
}
