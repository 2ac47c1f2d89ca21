// Stand-in for the Revit host (RevitAPI): SetComparisonResult, IntersectionResult(Array), and the curve/curve
// intersection behind Curve.Intersect (analytic for lines, alternating projection for other curves).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SetComparisonResult { LeftEmpty = 1, RightEmpty = 2, BothEmpty = 3, Disjoint = 4, Overlap = 8, Subset = 16, Superset = 32, Equal = 64 }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; set; }
        public UV UVPoint { get; set; }
        public double Parameter { get; set; }
        public double Distance { get; set; }
        public Edge EdgeObject { get; set; }
        public double EdgeParameter { get; set; }
    }

    public class IntersectionResultArray : IEnumerable
    {
        private readonly List<IntersectionResult> _items = new List<IntersectionResult>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public IntersectionResult get_Item(int index) => _items[index];
        [System.Runtime.CompilerServices.IndexerName("Items")] public IntersectionResult this[int index] => _items[index];
        public void Append(IntersectionResult item) => _items.Add(item);
        public void Insert(IntersectionResult item, int index) => _items.Insert(index, item);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    internal static class CurveIntersector
    {
        private const double Tol = 1e-6;

        public static SetComparisonResult Intersect(Curve a, Curve b, out IntersectionResultArray result)
        {
            result = null;
            var points = a is Line la && b is Line lb ? LineLine(la, lb, out var set) : General(a, b, out set);
            if (set != SetComparisonResult.Overlap) return set;
            result = new IntersectionResultArray();
            foreach (var p in points)
            {
                double ta = a.Project(p).Parameter, tb = b.Project(p).Parameter;
                result.Append(new IntersectionResult { XYZPoint = p, Parameter = ta, UVPoint = new UV(ta, tb) });
            }
            return set;
        }

        private static double Param(Line l, XYZ p) => (p - l.Origin).DotProduct(l.Direction);

        private static List<XYZ> LineLine(Line a, Line b, out SetComparisonResult set)
        {
            var none = new List<XYZ>();
            var cross = a.Direction.CrossProduct(b.Direction);
            if (cross.GetLength() < 1e-9)
            {
                var off = b.Origin - a.Origin;
                if (off.Subtract(a.Direction * off.DotProduct(a.Direction)).GetLength() > Tol) { set = SetComparisonResult.Disjoint; return none; }
                if (!a.IsBound || !b.IsBound)
                {
                    set = a.IsBound == b.IsBound ? SetComparisonResult.Equal : a.IsBound ? SetComparisonResult.Subset : SetComparisonResult.Superset;
                    return none;
                }
                double a0 = a.GetEndParameter(0), a1 = a.GetEndParameter(1);
                double s0 = Param(a, b.GetEndPoint(0)), s1 = Param(a, b.GetEndPoint(1));
                if (s0 > s1) { var t = s0; s0 = s1; s1 = t; }
                double lo = Math.Max(a0, s0), hi = Math.Min(a1, s1);
                if (hi < lo - Tol) { set = SetComparisonResult.Disjoint; return none; }
                set = SetComparisonResult.Overlap;
                if (hi - lo <= Tol) return new List<XYZ> { a.Evaluate(lo, false) };
                // Bound lines that lie on each other over a stretch are Equal, whichever is the longer.
                set = SetComparisonResult.Equal;
                return none;
            }
            // closest points of the two infinite lines
            var w = a.Origin - b.Origin;
            double d1 = a.Direction.DotProduct(w), d2 = b.Direction.DotProduct(w), c = a.Direction.DotProduct(b.Direction);
            double den = 1 - c * c, ta = (c * d2 - d1) / den, tb = (d2 - c * d1) / den;
            XYZ pa = a.Evaluate(ta, false), pb = b.Evaluate(tb, false);
            if (pa.DistanceTo(pb) > Tol || !a.IsInside(ta) || !b.IsInside(tb)) { set = SetComparisonResult.Disjoint; return none; }
            set = SetComparisonResult.Overlap;
            return new List<XYZ> { pa };
        }

        private static bool Lies(Curve c, XYZ p) => c.Project(p).Distance < Tol;

        private static List<XYZ> Samples(Curve c) => c is Line l && !l.IsBound
            ? new List<XYZ> { l.Evaluate(-1e5, false), l.Evaluate(1e5, false) }
            : Enumerable.Range(0, 65).Select(i => c.Evaluate(i / 64.0, true)).ToList();

        /// <summary>
        /// Curves that are not both lines are intersected from samples here. Each curve becomes a
        /// 64-segment polyline, or a single segment from -1e5 to 1e5 for an unbound line. Close
        /// segment pairs seed points, which are refined by projecting alternately onto the two
        /// curves for up to 500 rounds, and points within 1e-4 of one already found are merged.
        /// Crossings outside these tolerances can therefore be missed or merged, unlike in Revit,
        /// which does not work from samples.
        /// </summary>
        private static List<XYZ> General(Curve a, Curve b, out SetComparisonResult set)
        {
            List<XYZ> sa = Samples(a), sb = Samples(b);
            bool aOnB = sa.All(p => Lies(b, p)), bOnA = sb.All(p => Lies(a, p));
            var found = new List<XYZ>();
            if (aOnB || bOnA)
            {
                set = aOnB && bOnA ? SetComparisonResult.Equal : aOnB ? SetComparisonResult.Subset : SetComparisonResult.Superset;
                return found;
            }
            bool shared = sa.Count(p => Lies(b, p)) > 2;
            for (int i = 0; i + 1 < sa.Count; i++)
                for (int j = 0; j + 1 < sb.Count; j++)
                {
                    var p = SegmentClosest(sa[i], sa[i + 1], sb[j], sb[j + 1], out var gap);
                    if (gap > Math.Max(1e-3, 0.1 * Math.Max(sa[i].DistanceTo(sa[i + 1]), sb[j].DistanceTo(sb[j + 1])))) continue;
                    for (int k = 0; k < 500 && !(Lies(a, p) && Lies(b, p)); k++) p = a.Project(b.Project(p).XYZPoint).XYZPoint;
                    if (Lies(a, p) && Lies(b, p) && !found.Any(q => q.DistanceTo(p) < 1e-4)) found.Add(p);
                }
            if (shared) found = found.Where(p => (a.IsBound && (p.DistanceTo(a.GetEndPoint(0)) < 1e-4 || p.DistanceTo(a.GetEndPoint(1)) < 1e-4))
                                           || (b.IsBound && (p.DistanceTo(b.GetEndPoint(0)) < 1e-4 || p.DistanceTo(b.GetEndPoint(1)) < 1e-4))).ToList();
            set = found.Count > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
            return found;
        }

        /// <summary>Midpoint of the closest points of two segments, and their distance.</summary>
        private static XYZ SegmentClosest(XYZ p0, XYZ p1, XYZ q0, XYZ q1, out double gap)
        {
            XYZ u = p1 - p0, v = q1 - q0, w = p0 - q0;
            double a = u.DotProduct(u), b = u.DotProduct(v), c = v.DotProduct(v), d = u.DotProduct(w), e = v.DotProduct(w);
            double den = a * c - b * b, s = den < 1e-18 ? 0 : Math.Max(0, Math.Min(1, (b * e - c * d) / den));
            double t = c < 1e-18 ? 0 : Math.Max(0, Math.Min(1, (b * s + e) / c));
            s = a < 1e-18 ? 0 : Math.Max(0, Math.Min(1, (b * t - d) / a));
            XYZ pa = p0 + u * s, pb = q0 + v * t;
            gap = pa.DistanceTo(pb);
            return (pa + pb) / 2;
        }
    }
}
