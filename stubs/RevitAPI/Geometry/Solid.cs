// Stand-in for the Revit host (RevitAPI): Face/PlanarFace/CylindricalFace, Edge, Solid and their arrays.
// Solids are made of planar faces bounded by curve loops (boxes and extrusions of planar profiles).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
        public EdgeArrayArray EdgeLoops { get; } = new EdgeArrayArray();
        public ElementId MaterialElementId { get; internal set; } = ElementId.InvalidElementId;
        /// <summary>
        /// Both of these are fixed values in this stub, whereas in Revit IsTwoSided and
        /// OrientationMatchesSurfaceOrientation depend on the face.
        /// </summary>
        public bool IsTwoSided => false;
        public bool OrientationMatchesSurfaceOrientation => true;
        public abstract double Area { get; }
        public abstract XYZ Evaluate(UV params_);
        public abstract XYZ ComputeNormal(UV point);
        public abstract IntersectionResult Project(XYZ point);
        public abstract bool IsInside(UV point);
        /// <summary>Triangles fanned from the first point of each edge loop (exact for the convex faces of the stand-in's solids).</summary>
        public Mesh Triangulate()
        {
            // Inner loops are fanned just like the outer one, so a hole ends up covered by
            // triangles, whereas Revit's mesh of a face with a hole leaves the hole open.
            var vertices = new List<XYZ>();
            foreach (var loop in GetEdgesAsCurveLoops())
            {
                var points = loop.SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList();
                for (int i = 1; i + 1 < points.Count; i++)
                    vertices.AddRange(new[] { points[0], points[i], points[i + 1] });
            }
            return new Mesh(vertices);
        }

        public IList<CurveLoop> GetEdgesAsCurveLoops() =>
            EdgeLoops.Cast<EdgeArray>().Select(loop => CurveLoop.Create(loop.Cast<Edge>().Select(e => e.AsCurveFollowingFace(this)).ToList())).ToList();

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);
        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results);

        public FaceIntersectionFaceResult Intersect(Face face) => Intersect(face, out _);

        /// <summary>Planar faces only: the first stretch of the planes' common line that lies on both faces.</summary>
        public FaceIntersectionFaceResult Intersect(Face face, out Curve result)
        {
            result = null;
            // Any face that is not planar gives Failure here, while Revit also intersects curved
            // faces.
            if (!(this is PlanarFace a) || !(face is PlanarFace b)) return FaceIntersectionFaceResult.Failure;
            var dir = a.FaceNormal.CrossProduct(b.FaceNormal);
            if (dir.GetLength() < 1e-9) return FaceIntersectionFaceResult.NonIntersecting;
            double h1 = a.FaceNormal.DotProduct(a.Origin), h2 = b.FaceNormal.DotProduct(b.Origin), d = a.FaceNormal.DotProduct(b.FaceNormal), den = dir.DotProduct(dir);
            var line = Line.CreateUnbound((a.FaceNormal * (h1 - h2 * d) + b.FaceNormal * (h2 - h1 * d)) / den, dir);
            List<double> ia = a.Stretches(line), ib = b.Stretches(line);
            for (int i = 0; i + 1 < ia.Count; i += 2)
                for (int j = 0; j + 1 < ib.Count; j += 2)
                {
                    double lo = Math.Max(ia[i], ib[j]), hi = Math.Min(ia[i + 1], ib[j + 1]);
                    if (hi - lo < 1e-9) continue;
                    result = Line.CreateBound(line.Evaluate(lo, false), line.Evaluate(hi, false));
                    return FaceIntersectionFaceResult.Intersecting;
                }
            return FaceIntersectionFaceResult.NonIntersecting;
        }
    }

    /// <summary>A plane region: Origin, XVector, YVector, FaceNormal; bounded by its edge loops (outer loop first).</summary>
    public class PlanarFace : Face
    {
        internal PlanarFace(IList<CurveLoop> loops)
        {
            var plane = loops[0].GetPlane();
            Origin = plane.Origin; XVector = plane.XVec; YVector = plane.YVec; FaceNormal = plane.Normal;
            foreach (var loop in loops)
            {
                var array = new EdgeArray();
                foreach (var c in loop) array.Append(new Edge(c, this));
                EdgeLoops.Append(array);
            }
        }

        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public XYZ FaceNormal { get; }

        private UV ToUV(XYZ p) { var d = p - Origin; return new UV(d.DotProduct(XVector), d.DotProduct(YVector)); }
        private IEnumerable<List<UV>> Polygons() =>
            EdgeLoops.Cast<EdgeArray>().Select(l => l.Cast<Edge>().SelectMany(e => e.Tessellate().Skip(1)).Select(ToUV).ToList());

        public override double Area => Math.Abs(Polygons().Sum(poly =>
            Enumerable.Range(0, poly.Count).Sum(i => poly[i].CrossProduct(poly[(i + 1) % poly.Count])) / 2));
        public override XYZ Evaluate(UV params_) => Origin + XVector * params_.U + YVector * params_.V;
        public override XYZ ComputeNormal(UV point) => FaceNormal;

        /// <summary>Even-odd rule over all loops; a point on an edge is inside.</summary>
        public override bool IsInside(UV point)
        {
            bool inside = false;
            foreach (var poly in Polygons())
                for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                {
                    UV a = poly[j], b = poly[i];
                    double du = b.U - a.U, dv = b.V - a.V, len2 = du * du + dv * dv;
                    double t = len2 < 1e-24 ? 0 : Math.Max(0, Math.Min(1, ((point.U - a.U) * du + (point.V - a.V) * dv) / len2));
                    double eu = a.U + du * t - point.U, ev = a.V + dv * t - point.V;
                    if (eu * eu + ev * ev <= 1e-18) return true;
                }
            foreach (var poly in Polygons())
                for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                    if ((poly[i].V > point.V) != (poly[j].V > point.V) &&
                        point.U < (poly[j].U - poly[i].U) * (point.V - poly[i].V) / (poly[j].V - poly[i].V) + poly[i].U)
                        inside = !inside;
            return inside;
        }

        public override IntersectionResult Project(XYZ point)
        {
            var uv = ToUV(point);
            if (!IsInside(uv)) return null;
            var p = Evaluate(uv);
            return new IntersectionResult { XYZPoint = p, UVPoint = uv, Distance = p.DistanceTo(point) };
        }

        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = null;
            var found = new IntersectionResultArray();
            var pts = curve is Line line ? new List<XYZ> { line.Origin } : curve.Tessellate().ToList();
            if (curve is Line l)
            {
                var den = l.Direction.DotProduct(FaceNormal);
                if (Math.Abs(den) < 1e-12) return SetComparisonResult.Disjoint;
                var t = (Origin - l.Origin).DotProduct(FaceNormal) / den;
                if (!l.IsInside(t)) return SetComparisonResult.Disjoint;
                AddIfInside(found, l.Evaluate(t, false), t);
            }
            else
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    double d0 = (pts[i] - Origin).DotProduct(FaceNormal), d1 = (pts[i + 1] - Origin).DotProduct(FaceNormal);
                    if (d0 * d1 > 0 || d0 == d1) continue;
                    var p = pts[i] + (pts[i + 1] - pts[i]) * (d0 / (d0 - d1));
                    AddIfInside(found, p, curve.Project(p).Parameter);
                }
            if (found.IsEmpty) return SetComparisonResult.Disjoint;
            results = found;
            return SetComparisonResult.Overlap;
        }

        /// <summary>Parameters of a line in the face's plane where it enters and leaves the face, in pairs.</summary>
        internal List<double> Stretches(Line line)
        {
            var ts = new List<double>();
            UV o = ToUV(line.Origin), dv = ToUV(line.Origin + line.Direction) - o;
            foreach (var poly in Polygons())
                for (int i = 0; i < poly.Count; i++)
                {
                    UV p = poly[i], e = poly[(i + 1) % poly.Count] - p;
                    var den = dv.CrossProduct(e);
                    if (Math.Abs(den) < 1e-12) continue;
                    double t = (p - o).CrossProduct(e) / den, s = (p - o).CrossProduct(dv) / den;
                    if (s >= 0 && s < 1) ts.Add(t);
                }
            ts.Sort();
            return ts;
        }

        private void AddIfInside(IntersectionResultArray found, XYZ p, double t)
        {
            var uv = ToUV(p);
            if (IsInside(uv)) found.Append(new IntersectionResult { XYZPoint = p, UVPoint = uv, Parameter = t });
        }
    }

    public class Edge : GeometryObject
    {
        private readonly Curve _curve;
        private readonly List<Face> _faces = new List<Face>();

        internal Edge(Curve curve, Face face) { _curve = curve; _faces.Add(face); }

        public Reference Reference { get; internal set; }
        public double ApproximateLength => _curve.Length;
        public Curve AsCurve() => _curve.Clone();
        /// <summary>
        /// The face argument is ignored and the curve is never reversed, whereas Revit reverses the
        /// curve for the face on which the edge is flipped.
        /// </summary>
        public Curve AsCurveFollowingFace(Face face) => _curve.Clone();
        public XYZ Evaluate(double param) => _curve.Evaluate(param, true);
        public Face GetFace(int index) => index < _faces.Count ? _faces[index] : null;
        internal void AddFace(Face face) => _faces.Add(face);
        /// <summary>
        /// This is always false here, while Revit reports true for one of the two faces that share
        /// an edge.
        /// </summary>
        public bool IsFlippedOnFace(Face face) => false;
        public IList<XYZ> Tessellate() => _curve.Tessellate();
        public IntersectionResult Project(XYZ point) => _curve.Project(point);
        public Reference GetEndPointReference(int index) => Reference == null ? null : new Reference(Reference.ElementId, this, index);
    }

    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> _items = new List<Edge>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Edge get_Item(int index) => _items[index];
        public void Append(Edge item) => _items.Add(item);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
        public EdgeArrayIterator ForwardIterator() => new EdgeArrayIterator(_items);
    }

    public class EdgeArrayIterator
    {
        private readonly List<Edge> _items; private int _index = -1;
        internal EdgeArrayIterator(List<Edge> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public object Current => _items[_index];
        public void Reset() => _index = -1;
    }

    public class EdgeArrayArray : IEnumerable
    {
        private readonly List<EdgeArray> _items = new List<EdgeArray>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public EdgeArray get_Item(int index) => _items[index];
        public void Append(EdgeArray item) => _items.Add(item);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> _items = new List<Face>();
        public FaceArray() { }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Face get_Item(int index) => _items[index];
        public void Append(Face item) => _items.Add(item);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
        public FaceArrayIterator ForwardIterator() => new FaceArrayIterator(_items);
    }

    public class FaceArrayIterator
    {
        private readonly List<Face> _items; private int _index = -1;
        internal FaceArrayIterator(List<Face> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public object Current => _items[_index];
        public void Reset() => _index = -1;
    }

    public enum FaceIntersectionFaceResult { NonIntersecting = 0, Intersecting = 1, Failure = 2 }

    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<PlanarFace> faces)
        {
            foreach (var f in faces) Faces.Append(f);
            // Edges are appended once for each face loop that holds them, with no merging, so an
            // Edge object found in two faces' loops is listed twice; Revit lists each edge of a
            // solid once.
            foreach (var e in faces.SelectMany(f => f.EdgeLoops.Cast<EdgeArray>().SelectMany(l => l.Cast<Edge>())))
                Edges.Append(e);
            // Faces, then edges, are numbered in order: the index that their references' stable representations carry.
            int id = 0;
            foreach (Face f in Faces) f.Id = ++id;
            foreach (Edge e in Edges) if (e.Id < 0) e.Id = ++id;
        }

        public FaceArray Faces { get; } = new FaceArray();
        public EdgeArray Edges { get; } = new EdgeArray();
        public double SurfaceArea => Faces.Cast<Face>().Sum(f => f.Area);

        /// <summary>Divergence theorem over the planar faces (outward normals).</summary>
        public double Volume => Faces.Cast<PlanarFace>().Sum(f => f.Origin.DotProduct(f.FaceNormal) * f.Area) / 3;

        private IEnumerable<XYZ> Vertices => Edges.Cast<Edge>().SelectMany(e => e.Tessellate());

        /// <summary>
        /// This averages the tessellation points of all edges, and a vertex counts once for every
        /// edge that ends there, instead of giving the solid's volume centroid as Revit does.
        /// </summary>
        public XYZ ComputeCentroid()
        {
            var pts = Vertices.ToList();
            return pts.Aggregate(XYZ.Zero, (a, p) => a + p) / Math.Max(1, pts.Count);
        }

        /// <summary>Even-odd count of the face crossings of a ray from the point.</summary>
        internal bool IsInside(XYZ point)
        {
            var ray = Line.CreateBound(point, point + new XYZ(0.5773, 0.5774, 0.5775) * 1e5);
            int count = 0;
            foreach (Face f in Faces)
                if (f.Intersect(ray, out var r) == SetComparisonResult.Overlap) count += r.Size;
            return count % 2 == 1;
        }

        /// <summary>The pieces of the bound curve inside (or outside) the solid, between its crossings with the faces.</summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            var ts = new List<double> { curve.GetEndParameter(0), curve.GetEndParameter(1) };
            foreach (Face f in Faces)
                if (f.Intersect(curve, out var r) == SetComparisonResult.Overlap)
                    foreach (IntersectionResult x in r) ts.Add(x.Parameter);
            ts = ts.Distinct().OrderBy(t => t).ToList();
            bool inside = options?.ResultType != SolidCurveIntersectionMode.CurveSegmentsOutside;
            var segments = new List<Curve>();
            for (int i = 0; i + 1 < ts.Count; i++)
            {
                if (ts[i + 1] - ts[i] < 1e-9 || IsInside(curve.Evaluate((ts[i] + ts[i + 1]) / 2, false)) != inside) continue;
                var piece = curve.Clone();
                piece.MakeBound(ts[i], ts[i + 1]);
                segments.Add(piece);
            }
            return new SolidCurveIntersection(segments);
        }

        public BoundingBoxXYZ GetBoundingBox()
        {
            var pts = Vertices.ToList();
            var o = new Outline(pts[0], pts[0]);
            pts.ForEach(o.AddPoint);
            return new BoundingBoxXYZ { Min = o.MinimumPoint, Max = o.MaximumPoint };
        }
    }
}
