// Stand-in for the Revit host (RevitAPI): GeometryElement (what Element.get_Geometry returns), GeometryInstance,
// Options, SolidCurveIntersection(+Options) and GeometryCreationUtilities.CreateExtrusionGeometry (planar profiles; arcs give faceted sides).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public View View { get; set; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>, IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, while in Revit disposing a GeometryElement releases
        /// the native object behind it.
        /// </summary>
        public void Dispose() { }
        private readonly List<GeometryObject> _objects;
        public GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }

        public GeometryElement GetTransformed(Transform transform) =>
            new GeometryElement(_objects.Select(o => Transformed(o, transform)));

        internal static GeometryObject Transformed(GeometryObject o, Transform t) =>
            o is Curve c ? c.CreateTransformed(t)
            : o is Solid s ? SolidUtils.CreateTransformed(s, t)
            : o is GeometryInstance gi ? new GeometryInstance(gi.SymbolGeometry, t.Multiply(gi.Transform))
            : o;

        public BoundingBoxXYZ GetBoundingBox()
        {
            var pts = _objects.SelectMany(Points).ToList();
            if (pts.Count == 0) return null;
            var o = new Outline(pts[0], pts[0]);
            pts.ForEach(o.AddPoint);
            return new BoundingBoxXYZ { Min = o.MinimumPoint, Max = o.MaximumPoint };
        }

        private static IEnumerable<XYZ> Points(GeometryObject o) =>
            o is Curve c && c.IsBound ? c.Tessellate()
            : o is Solid s && s.Edges.Size > 0 ? new[] { s.GetBoundingBox().Min, s.GetBoundingBox().Max }
            : o is GeometryInstance gi ? gi.GetInstanceGeometry().SelectMany(Points)
            : Enumerable.Empty<XYZ>();

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A family symbol's geometry placed by a transform.</summary>
    public class GeometryInstance : GeometryObject
    {
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform) { SymbolGeometry = symbolGeometry; Transform = transform; }
        public GeometryElement SymbolGeometry { get; }
        public Transform Transform { get; }
        public ElementType Symbol { get; internal set; }
        public GeometryElement GetSymbolGeometry() => SymbolGeometry;
        public GeometryElement GetSymbolGeometry(Transform transform) => SymbolGeometry.GetTransformed(transform);
        public GeometryElement GetInstanceGeometry() => SymbolGeometry.GetTransformed(Transform);
        public GeometryElement GetInstanceGeometry(Transform transform) => SymbolGeometry.GetTransformed(transform.Multiply(Transform));
    }

    public enum SolidCurveIntersectionMode { CurveSegmentsInside = 0, CurveSegmentsOutside = 1 }

    public class SolidCurveIntersectionOptions
    {
        public SolidCurveIntersectionMode ResultType { get; set; } = SolidCurveIntersectionMode.CurveSegmentsInside;
    }

    public class SolidCurveIntersection : IEnumerable<Curve>
    {
        private readonly List<Curve> _segments;
        internal SolidCurveIntersection(List<Curve> segments) { _segments = segments; }
        public int SegmentCount => _segments.Count;
        public Curve GetCurveSegment(int index) => _segments[index];
        public IEnumerator<Curve> GetEnumerator() => _segments.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class SolidUtils
    {
        /// <summary>
        /// Only solids whose faces are all PlanarFace can be transformed here, since any other face
        /// makes the Cast throw InvalidCastException; Revit transforms solids with curved faces
        /// too.
        /// </summary>
        public static Solid CreateTransformed(Solid solid, Transform transform) =>
            new Solid(solid.Faces.Cast<PlanarFace>().Select(f => new PlanarFace(f.GetEdgesAsCurveLoops().Select(l => CurveLoop.CreateViaTransform(l, transform)).ToList())));

        public static Solid Clone(Solid solid) => CreateTransformed(solid, Transform.Identity);
    }

    /// <summary>A coordinate system: origin and three axes.</summary>
    public class Frame
    {
        /// <summary>
        /// The axes are not checked here, unlike Revit, whose Frame constructor throws
        /// ArgumentException when the basis vectors are not orthonormal.
        /// </summary>
        public Frame(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ) { Origin = origin; BasisX = basisX; BasisY = basisY; BasisZ = basisZ; }
        public XYZ Origin { get; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }
    }

    public enum BooleanOperationsType { Union = 0, Difference = 1, Intersect = 2 }

    public static class BooleanOperationsUtils
    {
        /// <summary>
        /// Union of solids that do not overlap (their faces together); overlapping solids are not merged here.
        /// Intersect of convex solids: the first cut by the inner side of each face of the second (null when nothing is common).
        /// </summary>
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType)
        {
            if (booleanType == BooleanOperationsType.Intersect)
            {
                var result = solid0;
                foreach (PlanarFace f in solid1.Faces)
                    if (result != null) result = CutWithHalfSpace(result, Plane.CreateByNormalAndOrigin(f.FaceNormal.Negate(), f.Origin));
                return result;
            }
            BoundingBoxXYZ a = solid0.GetBoundingBox(), b = solid1.GetBoundingBox();
            var overlap = new Outline(a.Min, a.Max).Intersects(new Outline(b.Min, b.Max), -1e-9);
            // Difference always throws in this stub, and so does a Union of solids whose bounding
            // boxes overlap; Revit computes differences and merges overlapping solids.
            if (booleanType != BooleanOperationsType.Union || overlap)
                throw new Exceptions.InvalidOperationException("Failed to perform the Boolean operation for the two solids.");
            return new Solid(solid0.Faces.Cast<PlanarFace>().Concat(solid1.Faces.Cast<PlanarFace>()));
        }

        /// <summary>
        /// The part of a convex solid on the side the plane's normal points to: its faces clipped by the plane and
        /// the cut closed by a face in the plane; null when nothing is left.
        /// </summary>
        public static Solid CutWithHalfSpace(Solid solid, Plane plane)
        {
            double D(XYZ p) => (p - plane.Origin).DotProduct(plane.Normal);
            var faces = new List<PlanarFace>();
            var cut = new List<XYZ>();
            var segments = new List<XYZ[]>();
            foreach (PlanarFace f in solid.Faces)
            {
                // Only the first edge loop of each face is clipped and any further loops are
                // dropped, so a face with an opening loses it here; Revit keeps all loops of the
                // cut faces.
                var poly = f.EdgeLoops.get_Item(0).Cast<Edge>().SelectMany(e => e.Tessellate().Skip(1)).ToList();
                var kept = new List<XYZ>();
                var mine = new List<XYZ>();
                for (int i = 0; i < poly.Count; i++)
                {
                    XYZ p = poly[i], q = poly[(i + 1) % poly.Count];
                    if (D(p) >= -1e-9) kept.Add(p);
                    if (Math.Abs(D(p)) <= 1e-9) mine.Add(p);
                    if (D(p) * D(q) < 0 && Math.Abs(D(p)) > 1e-9 && Math.Abs(D(q)) > 1e-9) { var x = p + (q - p) * (D(p) / (D(p) - D(q))); kept.Add(x); mine.Add(x); }
                }
                cut.AddRange(mine);
                // Where the face crosses the plane: its crossings in pairs along the crossing line.
                var along = f.FaceNormal.CrossProduct(plane.Normal);
                if (along.GetLength() > 1e-9 && mine.Count % 2 == 0)
                    for (int i = 0, n = (mine = mine.OrderBy(p => p.DotProduct(along)).ToList()).Count; i + 1 < n; i += 2)
                        if (!mine[i].IsAlmostEqualTo(mine[i + 1], 1e-9)) segments.Add(new[] { mine[i], mine[i + 1] });
                if (kept.Count > 2 && kept.Any(p => D(p) > 1e-9)) faces.Add(Polygon(kept));
            }
            cut = cut.Where((p, i) => !cut.Take(i).Any(q => q.IsAlmostEqualTo(p, 1e-9))).ToList();
            if (faces.Count == 0) return null;
            // The crossings chained into one loop close the cut of any solid that the plane cuts in one piece.
            var chain = segments.Count > 2 ? new List<XYZ> { segments[0][0], segments[0][1] } : null;
            for (var rest = segments.Skip(1).ToList(); chain != null && rest.Count > 0;)
            {
                var next = rest.FirstOrDefault(g => g.Any(p => p.IsAlmostEqualTo(chain.Last(), 1e-9)));
                if (next == null) chain = null;
                else { rest.Remove(next); chain.Add(next[0].IsAlmostEqualTo(chain.Last(), 1e-9) ? next[1] : next[0]); }
            }
            if (chain != null && chain.Last().IsAlmostEqualTo(chain[0], 1e-9) && chain.Count > 3)
            {
                chain.RemoveAt(chain.Count - 1);
                var cutFace = Polygon(chain);
                if (cutFace.FaceNormal.DotProduct(plane.Normal) > 0) { chain.Reverse(); cutFace = Polygon(chain); }
                faces.Add(cutFace);
            }
            else if (cut.Count > 2)
            {
                var c = cut.Aggregate(XYZ.Zero, (a, p) => a + p) / cut.Count;
                XYZ x = plane.XVec, y = plane.YVec.Negate();
                faces.Add(Polygon(cut.OrderBy(p => Math.Atan2((p - c).DotProduct(y), (p - c).DotProduct(x))).ToList()));
            }
            return new Solid(faces);
        }

        /// <summary>A planar face bounded by the closed polygon through the points, in their order.</summary>
        internal static PlanarFace Polygon(List<XYZ> pts) =>
            new PlanarFace(new List<CurveLoop> { CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Count])).ToList()) });
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>The profile turned about the frame's Z axis, faceted: each step of at most 15 degrees gives planar faces.</summary>
        public static Solid CreateRevolvedGeometry(Frame coordinateFrame, IList<CurveLoop> profileLoops, double startAngle, double endAngle)
        {
            int steps = Math.Max(1, (int)Math.Ceiling((endAngle - startAngle) / (Math.PI / 12)));
            var profile = profileLoops.SelectMany(l => l.SelectMany(c => c.Tessellate().Skip(1))).ToList();
            var center = profile.Aggregate(XYZ.Zero, (s, p) => s + p) / profile.Count;
            var faces = new List<PlanarFace>();
            for (int k = 0; k < steps; k++)
            {
                var r0 = Transform.CreateRotationAtPoint(coordinateFrame.BasisZ, startAngle + (endAngle - startAngle) * k / steps, coordinateFrame.Origin);
                var r1 = Transform.CreateRotationAtPoint(coordinateFrame.BasisZ, startAngle + (endAngle - startAngle) * (k + 1) / steps, coordinateFrame.Origin);
                for (int i = 0; i < profile.Count; i++)
                {
                    XYZ p = profile[i], q = profile[(i + 1) % profile.Count];
                    var pts = new List<XYZ> { r0.OfPoint(p), r0.OfPoint(q), r1.OfPoint(q), r1.OfPoint(p) };
                    pts = pts.Where((x, j) => x.DistanceTo(pts[(j + 1) % pts.Count]) >= Line.ShortCurveTolerance).ToList();
                    if (pts.Count < 3) continue;
                    var loop = CurveLoop.Create(pts.Select((x, j) => (Curve)Line.CreateBound(x, pts[(j + 1) % pts.Count])).ToList());
                    var mid = pts.Aggregate(XYZ.Zero, (s, x) => s + x) / pts.Count;
                    if (loop.GetPlane().Normal.DotProduct(mid - r0.OfPoint(center)) < 0) loop.Flip();
                    faces.Add(new PlanarFace(new List<CurveLoop> { loop }));
                }
            }
            return new Solid(faces);
        }

        /// <summary>A prism: the profile (loops of curves, outer first; sides faceted along arcs) swept along the direction by the distance.</summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            var d = extrusionDir.Normalize();
            var loops = profileLoops.Select(CurveLoop.CreateViaCopy).ToList();
            if (loops[0].GetPlane().Normal.DotProduct(d) < 0) loops.ForEach(l => l.Flip());
            var shift = Transform.CreateTranslation(d * extrusionDist);
            var faces = new List<PlanarFace>
            {
                new PlanarFace(loops.Select(l => { var c = CurveLoop.CreateViaCopy(l); c.Flip(); return c; }).ToList()),
                new PlanarFace(loops.Select(l => CurveLoop.CreateViaTransform(l, shift)).ToList()),
            };
            var h = d * extrusionDist;
            foreach (var pts in loops.SelectMany(l => l).Select(c => c.Tessellate()))
                for (int k = 0; k + 1 < pts.Count; k++)
                    faces.Add(BooleanOperationsUtils.Polygon(new List<XYZ> { pts[k], pts[k + 1], pts[k + 1] + h, pts[k] + h }));
            return new Solid(faces);
        }
    }
}
