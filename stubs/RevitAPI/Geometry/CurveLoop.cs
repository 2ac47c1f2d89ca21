// Stand-in for the Revit host (RevitAPI): CurveLoop (a chain of curves, closed when its ends meet) and CurveArray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private List<Curve> _curves = new List<Curve>();

        public CurveLoop() { }

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var c in curves) loop.Append(c);
            return loop;
        }

        public static CurveLoop CreateViaCopy(CurveLoop original) => Create(original._curves.Select(c => c.Clone()).ToList());
        public static CurveLoop CreateViaTransform(CurveLoop loop, Transform transform) =>
            Create(loop._curves.Select(c => c.CreateTransformed(transform)).ToList());

        /// <summary>A closed loop around the curve: the curve offset by half the thickness to each side, joined at the ends.</summary>
        public static CurveLoop CreateViaThicken(Curve curve, double thickness, XYZ normal)
        {
            Curve right = curve.CreateOffset(thickness / 2, normal), left = curve.CreateOffset(-thickness / 2, normal).CreateReversed();
            return Create(new List<Curve> { right, Line.CreateBound(right.GetEndPoint(1), left.GetEndPoint(0)), left,
                Line.CreateBound(left.GetEndPoint(1), right.GetEndPoint(0)) });
        }

        /// <summary>Each line offset to its right looking down the normal (outwards for a counterclockwise loop), ends rejoined.</summary>
        public static CurveLoop CreateViaOffset(CurveLoop original, double offsetDist, XYZ normal)
        {
            var lines = original._curves.Select(c => c.CreateOffset(offsetDist, normal)).ToList();
            // Only loops made wholly of lines are offset in this stub, and any arc or other curve
            // makes it throw; Revit also offsets loops that contain arcs.
            if (!lines.All(c => c is Line)) throw new Exceptions.InternalException("Only loops of lines are offset here.");
            int n = lines.Count;
            bool closed = !original.IsOpen();
            var pts = new List<XYZ>();
            for (int i = 0; i < n; i++)
            {
                Curve prev = lines[(i + n - 1) % n].Clone(), cur = lines[i].Clone();
                prev.MakeUnbound(); cur.MakeUnbound();
                pts.Add((!closed && i == 0) || prev.Intersect(cur, out var r) != SetComparisonResult.Overlap ? lines[i].GetEndPoint(0) : r.get_Item(0).XYZPoint);
            }
            pts.Add(closed ? pts[0] : lines[n - 1].GetEndPoint(1));
            return Create(Enumerable.Range(0, n).Select(i => (Curve)Line.CreateBound(pts[i], pts[i + 1])).ToList());
        }

        /// <summary>Four lines, each at a right angle to the next, in the plane.</summary>
        public bool IsRectangular(Plane plane)
        {
            if (_curves.Count != 4 || IsOpen() || !_curves.All(c => c is Line)) return false;
            var dirs = _curves.Cast<Line>().Select(l => l.Direction).ToList();
            return dirs.All(d => Math.Abs(d.DotProduct(plane.Normal)) < 1e-9) &&
                   Enumerable.Range(0, 4).All(i => Math.Abs(dirs[i].DotProduct(dirs[(i + 1) % 4])) < 1e-9);
        }

        public int NumberOfCurves() => _curves.Count;

        public void Append(Curve curve)
        {
            if (_curves.Count > 0 && !_curves.Last().GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6))
                throw new Exceptions.ArgumentException("The curve does not start at the end of the loop.");
            _curves.Add(curve);
        }

        public bool IsOpen() => _curves.Count == 0 || !_curves.Last().GetEndPoint(1).IsAlmostEqualTo(_curves[0].GetEndPoint(0), 1e-6);

        public double GetExactLength() => _curves.Sum(c => c.Length);

        public void Transform(Transform transform) => _curves = _curves.Select(c => c.CreateTransformed(transform)).ToList();

        public void Flip() => _curves = _curves.AsEnumerable().Reverse().Select(c => c.CreateReversed()).ToList();

        public bool HasPlane()
        {
            try { GetPlane(); return true; } catch (Exceptions.InvalidOperationException) { return false; }
        }

        /// <summary>The plane of the loop, its normal by the right-hand rule of the loop's direction.</summary>
        public Plane GetPlane()
        {
            var pts = _curves.SelectMany(c => c.Tessellate()).ToList();
            var n = XYZ.Zero;
            for (int i = 0; i < pts.Count; i++) n = n + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
            if (n.GetLength() < 1e-9 || pts.Any(p => Math.Abs((p - pts[0]).DotProduct(n.Normalize())) > 1e-6))
                throw new Exceptions.InvalidOperationException("The curve loop is not planar.");
            return Plane.CreateByNormalAndOrigin(n, pts[0]);
        }

        public bool IsCounterclockwise(XYZ normal) => GetPlane().Normal.DotProduct(normal) > 0;

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : IEnumerable
    {
        private readonly List<Curve> _items = new List<Curve>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Curve get_Item(int index) => _items[index];
        public void set_Item(int index, Curve value) => _items[index] = value;
        [System.Runtime.CompilerServices.IndexerName("Items")] public Curve this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Append(Curve item) => _items.Add(item);
        public void Insert(Curve item, int index) => _items.Insert(index, item);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class CurveArrArray : IEnumerable
    {
        private readonly List<CurveArray> _items = new List<CurveArray>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public CurveArray get_Item(int index) => _items[index];
        public void Append(CurveArray item) => _items.Add(item);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
