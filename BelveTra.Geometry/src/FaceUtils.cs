using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Faces of elements and solids: collecting them, their normals, centres, edges, and
    /// whether points, curves or other faces lie on them.
    /// </summary>
    public static class FaceUtils
    {
        /// <summary>The facing orientation of the element (as VectorUtils.GetFacingOrientation).</summary>
        public static XYZ GetFacingOrientation(Element element) => VectorUtils.GetFacingOrientation(element);

        private const double Tolerance = 1e-6;

        #region collecting

        /// <summary>All faces of the element in model coordinates (instance geometry transformed).</summary>
        public static List<Face> GetFacesAll(this Element element) => GetFacesAll(element, (View)null).Select(f => f.Face).ToList();

        /// <summary>The element's faces as seen in the view, in model coordinates (no transform).</summary>
        public static List<FaceAndTransfom> GetFacesAll(this Element element, View view)
        {
            var geometry = GeometryObjectUtils.GetGeometryElement(element, null, true, false, ViewDetailLevel.Fine, view);
            if (geometry == null) return new List<FaceAndTransfom>();
            return geometry.SelectMany(g => g is GeometryInstance gi ? gi.GetInstanceGeometry().AsEnumerable() : new[] { g })
                .OfType<Solid>().SelectMany(GetFacesAll).Select(f => new FaceAndTransfom(f, null)).ToList();
        }

        /// <summary>
        /// The faces of the element's geometry read with the options. With useSymbolGeometry, instance geometry gives
        /// its symbol's faces with the instance transform; otherwise faces in model coordinates with no transform.
        /// </summary>
        public static List<FaceAndTransfom> GetFacesAll(this Element element, Options options, bool useSymbolGeometry = false)
        {
            var geometry = element?.get_Geometry(options);
            if (geometry == null) return new List<FaceAndTransfom>();
            return geometry.SelectMany(g => !(g is GeometryInstance gi) ? new[] { Tuple.Create(g, (Transform)null) }
                    : useSymbolGeometry ? gi.GetSymbolGeometry().Select(x => Tuple.Create(x, gi.Transform))
                    : gi.GetInstanceGeometry().Select(x => Tuple.Create(x, (Transform)null)))
                .Where(x => x.Item1 is Solid).SelectMany(x => GetFacesAll((Solid)x.Item1).Select(f => new FaceAndTransfom(f, x.Item2)))
                .ToList();
        }

        public static List<FaceAndTransfom> GetFacesAndTransformAll(Element element, bool useSymbolGeometry) =>
            GetFacesAll(element, new Options(), useSymbolGeometry);

        public static List<FaceAndTransfom> GetFacesAndTransformAll(IEnumerable<Element> elements) =>
            elements.SelectMany(e => GetFacesAndTransformAll(e, true)).ToList();

        /// <summary>The faces the point lies on (within 1e-6), each face taken with its transform.</summary>
        public static List<FaceAndTransfom> GetFacesOnPoint(List<FaceAndTransfom> faces, XYZ point) =>
            faces.Where(f => f.Face.Project(f.T == null ? point : f.T.Inverse.OfPoint(point))?.Distance < Tolerance).ToList();

        public static List<Face> GetFacesAll(this Solid solid) => solid?.Faces.Cast<Face>().ToList() ?? new List<Face>();

        /// <summary>
        /// The faces of the element's own solids, or else of its instance's symbol solids; then the instance
        /// transform to the model is handed back (null for the element's own solids). Without
        /// sideWalls the faces square to the largest face (its side walls) are left out.
        /// </summary>
        public static List<Face> GetFacesAll(this Element element, out Transform transform, bool onlyMaxVolumeSolid = false, bool includeNotVisible = false, bool sideWalls = true)
        {
            transform = null;
            var geometry = GeometryObjectUtils.GetGeometryElement(element, null, true, includeNotVisible);
            if (geometry == null) return new List<Face>();
            var solids = geometry.OfType<Solid>().Where(s => s.Faces.Size > 0).ToList();
            if (solids.Count == 0)
            {
                var instance = geometry.OfType<GeometryInstance>().FirstOrDefault();
                if (instance != null)
                {
                    transform = instance.Transform;
                    solids = instance.GetSymbolGeometry().OfType<Solid>().Where(s => s.Faces.Size > 0).ToList();
                }
            }
            if (onlyMaxVolumeSolid) solids = solids.OrderByDescending(s => s.Volume).Take(1).ToList();
            var faces = solids.SelectMany(GetFacesAll).ToList();
            var main = faces.OfType<PlanarFace>().OrderByDescending(f => f.Area).FirstOrDefault();
            return sideWalls || main == null ? faces : faces.Where(f => !(f is PlanarFace pf) || Math.Abs(pf.FaceNormal.DotProduct(main.FaceNormal)) > 1e-9).ToList();
        }

        /// <summary>The faces of the element's solids, or of its instance's symbol solids taken into the model.</summary>
        public static List<Face> GetFacesInstanceAll(Element element)
        {
            GetFacesAll(element, out Transform transform);
            if (transform == null)
                return GetFacesAll(element);
            var geometry = GeometryObjectUtils.GetGeometryElement(element, null, true);
            return geometry.OfType<GeometryInstance>().SelectMany(i => i.GetSymbolGeometry().OfType<Solid>())
                .Select(s => SolidUtils.CreateTransformed(s, transform)).SelectMany(GetFacesAll).ToList();
        }

        public static bool HasFaces(Element element) => GetFacesAll(element).Count > 0;

        /// <summary>The face the reference points at, with the transform of its element's instance.</summary>
        public static FaceAndTransfom GetFaceFromReference(Reference reference, Document doc)
        {
            var element = doc?.GetElement(reference);
            if (!(element?.GetGeometryObjectFromReference(reference) is Face face)) return null;
            // Only a face of the type's geometry (a geometry instance) is placed by the instance's
            // transform; the element's own geometry is in model coordinates already.
            var placed = element.get_Geometry(new Options())?.OfType<GeometryInstance>().Any() == true;
            return new FaceAndTransfom(face, placed ? (element as Instance)?.GetTransform() : null) { Element = element };
        }

        /// <summary>Planar faces whose normal (taken by the transform when given) points along the direction.</summary>
        public static List<PlanarFace> FindPlannarFacesByDirection(XYZ direction, Transform transform, List<Face> faces) =>
            faces.OfType<PlanarFace>().Where(f => (transform == null ? f.FaceNormal : transform.OfVector(f.FaceNormal))
                .Normalize().IsAlmostEqualTo(direction.Normalize(), Tolerance)).ToList();

        public static List<PlanarFace> FindPlannarFacesByDirection(XYZ direction, List<Face> faces) =>
            FindPlannarFacesByDirection(direction, null, faces);

        /// <summary>Planar faces whose normal points along the direction, then those pointing against it.</summary>
        public static List<PlanarFace> FindFacesByDirectionAndNegate(XYZ direction, Transform transform, List<Face> faces) =>
            FindPlannarFacesByDirection(direction, transform, faces).Concat(FindPlannarFacesByDirection(direction.Negate(), transform, faces)).ToList();

        /// <summary>The planar faces whose normal, in model coordinates (taken by each face's transform), points along the direction.</summary>
        public static List<FaceAndTransfom> FindPlannarFacesByDirection(XYZ direction, List<FaceAndTransfom> faces) =>
            faces.Where(f => f.Face is PlanarFace && f.GetNormal().Normalize().IsAlmostEqualTo(direction.Normalize(), Tolerance)).ToList();

        /// <summary>The element's biggest planar faces (all of the biggest area) whose normal, in model coordinates, points
        /// along the direction, each with the transform to the model; empty when there is none.</summary>
        public static List<FaceAndTransfom> GetBiggestFacesAndTransformByDirection(Element element, XYZ direction)
        {
            if (element == null || direction == null) return new List<FaceAndTransfom>();
            var all = element.GetFacesAll(out Transform transform);
            var faces = FindPlannarFacesByDirection(direction, transform, all);
            double maxArea = faces.Select(f => f.Area).DefaultIfEmpty(0).Max();
            return faces.Where(f => f.Area > maxArea - Tolerance).Select(f => new FaceAndTransfom(f, transform ?? Transform.Identity) { Element = element }).ToList();
        }

        /// <summary>The element's biggest planar face whose normal, in model coordinates, points along the direction, with
        /// the transform to the model (identity when its geometry is in model coordinates), or null.</summary>
        public static FaceAndTransfom GetBiggestFaceAndTransformByDirection(Element element, XYZ direction) =>
            GetFacesOnBiggestFacePlaneAndTransformByDirection(element, direction).OrderByDescending(f => f.Face.Area).FirstOrDefault();

        /// <summary>The element's planar faces that point along the direction and lie in the plane of its biggest such face
        /// (a face split by a notch gives several), each with the transform to the model.</summary>
        public static List<FaceAndTransfom> GetFacesOnBiggestFacePlaneAndTransformByDirection(Element element, XYZ direction)
        {
            if (element == null || direction == null) return new List<FaceAndTransfom>();
            var all = element.GetFacesAll(out Transform transform);
            var faces = FindPlannarFacesByDirection(direction, transform, all);
            var biggest = faces.OrderByDescending(f => f.Area).FirstOrDefault();
            return faces.Where(f => Math.Abs((f.Origin - biggest.Origin).DotProduct(f.FaceNormal)) < Tolerance)
                .Select(f => new FaceAndTransfom(f, transform ?? Transform.Identity) { Element = element }).ToList();
        }

        /// <summary>The element's biggest planar face whose normal, in model coordinates, points along the direction, or null;
        /// onlyMaxVolumeSolid searches only its biggest solid.</summary>
        public static PlanarFace GetBiggestFaceByDirection(this Element element, XYZ direction, bool onlyMaxVolumeSolid = false)
        {
            if (element == null || direction == null) return null;
            var faces = element.GetFacesAll(out Transform transform, onlyMaxVolumeSolid);
            return FindPlannarFacesByDirection(direction, transform, faces).OrderByDescending(f => f.Area).FirstOrDefault();
        }

        /// <summary>The face and point nearest to the line's start, and the one nearest to its end (two items), or null.</summary>
        public static List<Tuple<Face, XYZ>> FindNearestFacesToLineEndPoints(Line line, List<Tuple<Face, XYZ>> data)
        {
            if (line == null || data == null || data.Count < 2) return null;
            var start = data.OrderBy(d => d.Item2.DistanceTo(line.GetEndPoint(0))).First();
            var end = data.Where(d => d != start).OrderBy(d => d.Item2.DistanceTo(line.GetEndPoint(1))).First();
            return new List<Tuple<Face, XYZ>> { start, end };
        }

        #endregion

        #region normals and points

        private static UV CenterUV(Face face)
        {
            var pts = GetPointsOfFaceEadges(face);
            var center = pts.Aggregate(XYZ.Zero, (a, p) => a + p) / Math.Max(1, pts.Count);
            return face.Project(center)?.UVPoint ?? UV.Zero;
        }

        public static XYZ GetNormal(Face face) =>
            face is PlanarFace pf ? pf.FaceNormal : face?.ComputeNormal(CenterUV(face));

        /// <summary>The normal at the point's projection on the face.</summary>
        public static XYZ GetNormal(Face face, XYZ point)
        {
            if (face is PlanarFace pf) return pf.FaceNormal;
            var uv = point == null ? null : face.Project(point)?.UVPoint;
            return face.ComputeNormal(uv ?? CenterUV(face));
        }

        public static XYZ GetNormal(this Face face, Transform transform, bool normalize)
        {
            var n = GetNormal(face);
            if (n == null) return null;
            if (transform != null) n = transform.OfVector(n);
            return normalize ? n.Normalize() : n;
        }

        /// <summary>The face's own origin (a planar face's origin, else its point at UV zero), before any instance transform.</summary>
        public static XYZ GetNotTransformedOrigin(this Face face) => face is PlanarFace pf ? pf.Origin : face?.Evaluate(UV.Zero);

        /// <summary>The middle of the face's edge points, brought onto the face.</summary>
        public static XYZ GetFaceCenter(Face face)
        {
            if (face == null) return null;
            var pts = GetPointsOfFaceEadges(face);
            var center = pts.Aggregate(XYZ.Zero, (a, p) => a + p) / Math.Max(1, pts.Count);
            return face is PlanarFace pf ? center - pf.FaceNormal * (center - pf.Origin).DotProduct(pf.FaceNormal) : face.Evaluate(CenterUV(face));
        }

        public static XYZ GetFaceCenter(this Face face, Transform transform)
        {
            var c = GetFaceCenter(face);
            return c == null || transform == null ? c : transform.OfPoint(c);
        }

        public static XYZ GetMiddlePointOfFace(this Face face) => GetFaceCenter(face);

        /// <summary>A point inside the face: its centre when that lies on the face, else a point of its edges.</summary>
        public static XYZ GetAnyPointOnFace(Face face)
        {
            var center = GetFaceCenter(face);
            return center != null && face.Project(center) != null ? center : GetPointsOfFaceEadges(face).FirstOrDefault();
        }

        /// <summary>The direction of the line (which lies in the face), from the point into the face.</summary>
        public static XYZ GetVectorToFaceInsideFromPointAndLine(XYZ point, Line line, Face face, double shortCurveTolerance)
        {
            var across = line.Direction.Normalize();
            var test = point + across * shortCurveTolerance * 2;
            var projected = face.Project(test);
            return projected != null && projected.Distance < shortCurveTolerance ? across : across.Negate();
        }

        public static double GetCylindricalFaceRadius(this CylindricalFace face) => BelveTra.Geometry.Extensions.FaceExtensions.CylindricalFaceRadius(face);

        #endregion

        #region edges

        public static List<Edge> GetEdges(this Face face) =>
            face?.EdgeLoops.Cast<EdgeArray>().SelectMany(l => l.Cast<Edge>()).ToList() ?? new List<Edge>();

        public static List<Edge> GetEdges(this List<Face> faces) => faces?.SelectMany(GetEdges).ToList() ?? new List<Edge>();

        public static List<Curve> GetEdgesAsCurves(Face face) => GetEdges(face).Select(e => e.AsCurve()).ToList();

        public static List<XYZ> GetPointsOfFaceEadges(Face face) => GetEdges(face).SelectMany(e => e.Tessellate()).ToList();

        public static List<XYZ> GetPointsOfFaceEadges(IEnumerable<Face> faces) => faces.SelectMany(GetPointsOfFaceEadges).ToList();

        /// <summary>The outer edge loop of the face as a curve array.</summary>
        public static CurveArray GetCurveArray(Document doc, Face face)
        {
            var array = new CurveArray();
            foreach (var c in face.GetEdgesAsCurveLoops().FirstOrDefault() ?? new CurveLoop()) array.Append(c);
            return array;
        }

        #endregion

        #region on face

        private static bool IsPointOnFace(Face face, XYZ point, double treshold)
        {
            var r = face.Project(point);
            return r != null && r.Distance <= treshold;
        }

        /// <summary>Both ends and the middle of the curve lie on the face.</summary>
        public static bool IsOnFace(Face face, Curve curve, double treshold = Tolerance) =>
            face != null && curve != null && curve.IsBound &&
            new[] { curve.GetEndPoint(0), curve.GetEndPoint(1), curve.Evaluate(0.5, true) }.All(p => IsPointOnFace(face, p, treshold));

        /// <summary>The other face's edges lie on the face.</summary>
        public static bool IsOnFace(Face face, Face other) => IsOnFaceByPointDoubleCompare(face, other, Tolerance);

        public static bool IsOnFaceByPointDoubleCompare(this Face mainFace, Face face, double treshold = 0.0001) =>
            mainFace != null && face != null && GetPointsOfFaceEadges(face).All(p => IsPointOnFace(mainFace, p, treshold));

        /// <summary>Same normal, same area and each lies on the other.</summary>
        public static bool IsFacesEqual(this Face face1, Face face2) =>
            face1 != null && face2 != null && Math.Abs(face1.Area - face2.Area) < Tolerance &&
            GetNormal(face1).IsAlmostEqualTo(GetNormal(face2), Tolerance) && IsOnFace(face1, face2) && IsOnFace(face2, face1);

        #endregion
    }
}
