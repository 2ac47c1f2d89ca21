using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Intersections of curves, lines, planes and faces. "Projection" (or "outside") means the
    /// curve counts as extended past its ends; "real" means only the bound curve counts.
    /// </summary>
    public static class IntersectionUtils
    {
        private const double Tolerance = 1e-9;

        #region curve and plane

        /// <summary>The intersection of the curve with the plane nearest to the curve's start, or null.</summary>
        public static XYZ CurvePlaneIntersection(this Curve curve, Plane plane, bool includeFacesOutSide = true)
        {
            var points = CurvePlaneIntersections(curve, plane, includeFacesOutSide);
            if (points.Count < 2 || !curve.IsBound) return points.FirstOrDefault();
            return points.OrderBy(p => p.DistanceTo(curve.GetEndPoint(0))).First();
        }

        /// <summary>The intersection of the curve with the plane nearest to the point, or null.</summary>
        public static XYZ CurvePlaneIntersection(this Curve curve, Plane plane, XYZ nearestTo, bool includeFacesOutSide) =>
            CurvePlaneIntersections(curve, plane, includeFacesOutSide).OrderBy(p => nearestTo == null ? 0 : p.DistanceTo(nearestTo)).FirstOrDefault();

        /// <summary>The intersection of each curve with the plane, where there is one.</summary>
        public static List<XYZ> CurvePlaneIntersection(this IEnumerable<Curve> curves, Plane plane, bool includeFacesOutSide = true) =>
            curves.Select(c => c.CurvePlaneIntersection(plane, includeFacesOutSide)).Where(p => p != null).ToList();

        public static List<XYZ> CurvePlaneIntersections(Curve curve, Plane plane, bool includeFacesOutSide = true)
        {
            var result = new List<XYZ>();
            if (curve == null || plane == null) return result;
            if (curve is Line line)
            {
                var p = includeFacesOutSide || !line.IsBound
                    ? LinePlaneIntersection(plane.Normal, plane.Origin, line.Origin, line.Origin + line.Direction)
                    : LinePlaneIntersectionRealNotProjection(plane, line);
                if (p != null) result.Add(p);
            }
            else if (curve is Arc arc)
            {
                var unbound = arc.Clone();
                if (includeFacesOutSide) unbound.MakeUnbound();
                result.AddRange(ArcPlaneIntersection((Arc)unbound, plane));
            }
            else
            {
                // other curves: sign changes of the distance to the plane along the curve, refined by bisection
                double Side(double t) => (curve.Evaluate(t, true) - plane.Origin).DotProduct(plane.Normal);
                const int n = 256;
                for (int i = 0; i < n; i++)
                {
                    double a = (double)i / n, b = (double)(i + 1) / n;
                    if (Side(a) * Side(b) > 0) continue;
                    for (int k = 0; k < 60; k++) { var m = (a + b) / 2; if (Side(a) * Side(m) <= 0) b = m; else a = m; }
                    var p = curve.Evaluate(a, true);
                    if (!result.Any(q => q.IsAlmostEqualTo(p, 1e-6))) result.Add(p);
                }
            }
            return result;
        }

        /// <summary>Points of the arc (its circle when unbound) on the plane.</summary>
        public static List<XYZ> ArcPlaneIntersection(Arc arc, Plane plane)
        {
            var result = new List<XYZ>();
            // C + r (cos t X + sin t Y) on the plane: a cos t + b sin t = c
            double a = arc.Radius * arc.XDirection.DotProduct(plane.Normal), b = arc.Radius * arc.YDirection.DotProduct(plane.Normal);
            double c = (plane.Origin - arc.Center).DotProduct(plane.Normal), r = Math.Sqrt(a * a + b * b);
            if (r < Tolerance || Math.Abs(c) > r + Tolerance) return result;
            double phi = Math.Atan2(b, a), delta = Math.Acos(Math.Max(-1, Math.Min(1, c / r)));
            foreach (var t in new[] { phi - delta, phi + delta })
            {
                var p = arc.Center + (arc.XDirection * Math.Cos(t) + arc.YDirection * Math.Sin(t)) * arc.Radius;
                if ((!arc.IsBound || arc.Distance(p) < 1e-6) && !result.Any(q => q.IsAlmostEqualTo(p, 1e-6))) result.Add(p);
            }
            return result;
        }

        #endregion

        #region line and plane

        /// <summary>The point of the infinite line through the two points on the plane (normal, origin), or null when parallel.</summary>
        public static XYZ LinePlaneIntersection(XYZ normal, XYZ origin, XYZ point0, XYZ point1)
        {
            var dir = point1 - point0;
            var den = normal.DotProduct(dir);
            if (Math.Abs(den) < Tolerance) return null;
            return point0 + dir * (normal.DotProduct(origin - point0) / den);
        }

        public static XYZ LinePlaneIntersection(this Plane plane, XYZ point0, XYZ point1) =>
            plane == null ? null : LinePlaneIntersection(plane.Normal, plane.Origin, point0, point1);

        /// <summary>Intersection of the line, extended past its ends, with the plane.</summary>
        public static XYZ LinePlaneIntersection(this Plane plane, Line line) =>
            plane == null || line == null ? null : LinePlaneIntersection(plane.Normal, plane.Origin, line.Origin, line.Origin + line.Direction);

        /// <summary>Intersection with the plane only where the bound line really crosses it.</summary>
        public static XYZ LinePlaneIntersectionRealNotProjection(this Plane plane, Line line)
        {
            var p = LinePlaneIntersection(plane, line);
            return p != null && (!line.IsBound || line.Distance(p) < 1e-6) ? p : null;
        }

        #endregion

        /// <summary>The unbound line where the two planes meet, or null when they are parallel.</summary>
        public static Line PlanePlaneIntersection(this Plane plane1, Plane plane2)
        {
            if (plane1 == null || plane2 == null) return null;
            XYZ n1 = plane1.Normal, n2 = plane2.Normal, dir = n1.CrossProduct(n2);
            var den = dir.DotProduct(dir);
            if (den < Tolerance) return null;
            double h1 = n1.DotProduct(plane1.Origin), h2 = n2.DotProduct(plane2.Origin), d = n1.DotProduct(n2);
            var point = (n1 * (h1 * n2.DotProduct(n2) - h2 * d) + n2 * (h2 * n1.DotProduct(n1) - h1 * d)) / den;
            return Line.CreateUnbound(point, dir.Normalize());
        }

        #region curve and curve

        /// <summary>All points where the curves (as they are, bound or not) cross; empty when they don't or when they overlap.</summary>
        public static List<XYZ> GetIntersectPointsReal(this Curve curve1, Curve curve2)
        {
            var result = new List<XYZ>();
            if (curve1 == null || curve2 == null) return result;
            if (curve1.Intersect(curve2, out var results) == SetComparisonResult.Overlap && results != null)
                foreach (IntersectionResult r in results) result.Add(r.XYZPoint);
            return result;
        }

        public static XYZ GetIntersectPointFirst(this Curve curve1, Curve curve2) => GetIntersectPointsReal(curve1, curve2).FirstOrDefault();

        /// <summary>The crossing point of the curves; of several, the one nearest to the given point.</summary>
        public static XYZ GetCurvesIntersectionPoint(this Curve curve1, Curve curve2, XYZ nearPoint = null)
        {
            var points = GetIntersectPointsReal(curve1, curve2);
            return nearPoint == null ? points.FirstOrDefault() : points.OrderBy(p => p.DistanceTo(nearPoint)).FirstOrDefault();
        }

        public static XYZ GetCurvesIntersectionPointOnPlane(Plane plane, Curve curve1, Curve curve2) =>
            GetCurvesIntersectionPoint(ProjectOnPlane(plane, curve1), ProjectOnPlane(plane, curve2));

        public static XYZ GetLinesIntersectionPoint(this Line line1, Line line2) => GetCurvesIntersectionPoint(line1, line2);

        /// <summary>The crossing point with its coordinates rounded to the given digits.</summary>
        public static XYZ GetLinesIntersectionPoint(this Line line1, Line line2, int digits)
        {
            var p = GetCurvesIntersectionPoint(line1, line2);
            return p == null ? null : new XYZ(Math.Round(p.X, digits), Math.Round(p.Y, digits), Math.Round(p.Z, digits));
        }

        /// <summary>The crossing point; the comparison result of the curves is handed back.</summary>
        public static XYZ GetLinesIntersectionPoint(this Curve curve1, Curve curve2, ref SetComparisonResult compareResult)
        {
            compareResult = curve1.Intersect(curve2, out var results);
            return compareResult == SetComparisonResult.Overlap && results != null ? results.get_Item(0).XYZPoint : null;
        }

        public static XYZ GetLinesIntersectionPointOnPlane(Plane plane, Line line1, Line line2) =>
            GetCurvesIntersectionPointOnPlane(plane, line1, line2);

        /// <summary>The middle between the nearest pair of end points of the two lines.</summary>
        public static XYZ GetIntersectionPointByMinimumDistanceBetweenEndPoints(Line line1, Line line2)
        {
            var pairs = from i in new[] { 0, 1 } from j in new[] { 0, 1 } select (a: line1.GetEndPoint(i), b: line2.GetEndPoint(j));
            var nearest = pairs.OrderBy(x => x.a.DistanceTo(x.b)).First();
            return (nearest.a + nearest.b) / 2;
        }

        public static bool IsCurvesSubsetOrEqual(this Curve curve1, Curve curve2)
        {
            var r = curve1.Intersect(curve2);
            return r == SetComparisonResult.Subset || r == SetComparisonResult.Equal;
        }

        public static bool IsCurvesIntersectingInAnyWay(this Curve curve1, Curve curve2) =>
            curve1 != null && curve2 != null && curve1.Intersect(curve2) != SetComparisonResult.Disjoint;

        public static bool IsCurvesIntersectingInAnyWayOnPlane(this Curve curve1, Curve curve2, Plane plane) =>
            IsCurvesIntersectingInAnyWay(ProjectOnPlane(plane, curve1), ProjectOnPlane(plane, curve2));

        /// <summary>Crossings of the curve with the curves of the list, leaving out the given points.</summary>
        public static List<XYZ> GetIntersectionsWithCurves(this List<Curve> curves, Curve curve, List<XYZ> excludedPoints = null)
        {
            return curves.SelectMany(c => GetIntersectPointsReal(c, curve))
                .Where(p => excludedPoints == null || !excludedPoints.Any(e => e.IsAlmostEqualTo(p, 1e-6))).ToList();
        }

        /// <summary>Each crossing point once, with the curve of the list it lies on (both projected on the plane when given).</summary>
        public static List<Tuple<XYZ, Curve>> GetIntersectionPointsAndCurvesWithCurve(this List<Curve> curves, Curve curve, Plane plane = null)
        {
            var result = new List<Tuple<XYZ, Curve>>();
            foreach (var item in GetAllIntersectionPointsAndCurvesWithCurve(curves, curve, plane))
                if (!result.Any(r => r.Item1.IsAlmostEqualTo(item.Item1, 1e-6))) result.Add(item);
            return result;
        }

        /// <summary>Every crossing point with the curve of the list it lies on; a point shared by two curves comes twice.</summary>
        public static List<Tuple<XYZ, Curve>> GetAllIntersectionPointsAndCurvesWithCurve(List<Curve> curves, Curve curve, Plane plane = null)
        {
            var probe = plane == null ? curve : ProjectOnPlane(plane, curve);
            return curves.SelectMany(c => GetIntersectPointsReal(plane == null ? c : ProjectOnPlane(plane, c), probe).Select(p => Tuple.Create(p, c))).ToList();
        }

        /// <summary>The crossing of the line with the curves nearest to the line's start.</summary>
        public static XYZ FindIntersectionReal(Line line, List<Curve> curves) =>
            curves.SelectMany(c => GetIntersectPointsReal(line, c)).OrderBy(p => p.DistanceTo(line.Origin)).FirstOrDefault();

        /// <summary>The crossing of the curve with the curves nearest to the curve's start (a line's origin), other than the excluded point.</summary>
        public static XYZ FindIntersectionReal(this Curve curve, List<Curve> curves, XYZ excludedPoint)
        {
            var start = curve is Line line ? line.Origin : curve.GetEndPoint(0);
            return curves.SelectMany(c => GetIntersectPointsReal(curve, c)).Where(p => excludedPoint == null || !p.IsAlmostEqualTo(excludedPoint))
                .OrderBy(p => p.DistanceTo(start)).FirstOrDefault();
        }

        private static Curve ProjectOnPlane(Plane plane, Curve curve)
        {
            if (plane == null || !(curve is Line line)) return curve;
            XYZ OnPlane(XYZ p) => p - plane.Normal * (p - plane.Origin).DotProduct(plane.Normal);
            if (line.IsBound) return Line.CreateBound(OnPlane(line.GetEndPoint(0)), OnPlane(line.GetEndPoint(1)));
            return Line.CreateUnbound(OnPlane(line.Origin), line.Direction - plane.Normal * line.Direction.DotProduct(plane.Normal));
        }

        #endregion

        #region curve and faces

        /// <summary>Points where the curve crosses the face.</summary>
        public static List<XYZ> FindIntersectionMethod(this Curve curve, Face face)
        {
            var result = new List<XYZ>();
            if (curve != null && face != null && face.Intersect(curve, out var results) == SetComparisonResult.Overlap && results != null)
                foreach (IntersectionResult r in results) result.Add(r.XYZPoint);
            return result;
        }

        public static List<XYZ> GetIntersections(this Curve curve, Face face) => FindIntersectionMethod(curve, face);

        /// <summary>Every face crossed by the line, with the crossing point.</summary>
        public static List<Tuple<Face, XYZ>> GetIntersectingFaces(this Line line, List<Face> faces) =>
            faces.SelectMany(f => FindIntersectionMethod(line, f).Select(p => Tuple.Create(f, p))).ToList();

        /// <summary>Points where the curve crosses the element's faces (in the model); the crossed faces are handed back, one per point.</summary>
        public static List<XYZ> GetIntersections(this Curve curve, Element element, ref List<Face> faces)
        {
            faces = new List<Face>();
            var points = new List<XYZ>();
            foreach (var face in FaceUtils.GetFacesAll(element) ?? new List<Face>())
                foreach (var p in FindIntersectionMethod(curve, face)) { points.Add(p); faces.Add(face); }
            return points;
        }

        public static List<XYZ> FindIntersectionsMethod(Curve curve, Element element)
        {
            List<Face> faces = null;
            return GetIntersections(curve, element, ref faces);
        }

        public static List<XYZ> FindIntersectionsMethod(this Curve curve, Element element, ref List<Face> faces) =>
            GetIntersections(curve, element, ref faces);

        public static List<XYZ> FindIntersectionsMethod(Curve curve, Element element, ref List<Face> faces, Application app) =>
            GetIntersections(curve, element, ref faces);

        public static List<XYZ> FindIntersectionsMethod(Curve curve, Element element, ref List<Face> faces, Autodesk.Revit.UI.UIApplication uiApp) =>
            GetIntersections(curve, element, ref faces);

        /// <summary>Points where the curve crosses the solid's faces; the crossed faces are handed back, one per point.</summary>
        public static List<XYZ> FindIntersectionsMethod(this Curve curve, Solid solid, out List<Face> faces, Application app)
        {
            faces = new List<Face>();
            var points = new List<XYZ>();
            foreach (Face face in solid?.Faces ?? new FaceArray())
                foreach (var p in FindIntersectionMethod(curve, face)) { points.Add(p); faces.Add(face); }
            return points;
        }

        public static List<XYZ> FindIntersectionsWithFaces(Curve curve, Element element, Options options = null)
        {
            List<Face> faces = null;
            return GetIntersections(curve, element, ref faces);
        }

        /// <summary>Points where the line crosses the element's faces, each with its face (and the given transform).</summary>
        public static List<Tuple<XYZ, FaceAndTransfom>> FindIntersectionsWithFaces(Line line, Element element, Transform transform)
        {
            List<Face> faces = null;
            var points = GetIntersections(line, element, ref faces);
            return points.Select((p, i) => Tuple.Create(p, new FaceAndTransfom(faces[i], transform))).ToList();
        }

        /// <summary>
        /// Crossings with the faces of the element's own geometry first (transform null), else with its instance's
        /// symbol faces: the curve is taken into the symbol, the points back to the model, and the instance transform
        /// is handed back. Faces come one per point.
        /// </summary>
        public static List<XYZ> FindIntersectionsMethodEPP(Curve curve, Element element, ref List<Face> faces, Application app, ref Transform transform)
        {
            faces = new List<Face>();
            var points = new List<XYZ>();
            var geometry = GeometryObjectUtils.GetGeometryElement(element, app?.Create, true);
            if (geometry == null) return points;
            foreach (var solid in geometry.OfType<Solid>())
                foreach (Face face in solid.Faces)
                    foreach (var p in FindIntersectionMethod(curve, face)) { points.Add(p); faces.Add(face); }
            if (points.Count > 0) { transform = null; return points; }
            foreach (var instance in geometry.OfType<GeometryInstance>())
            {
                var local = curve.CreateTransformed(instance.Transform.Inverse);
                foreach (var solid in instance.GetSymbolGeometry().OfType<Solid>())
                    foreach (Face face in solid.Faces)
                        foreach (var p in FindIntersectionMethod(local, face)) { points.Add(instance.Transform.OfPoint(p)); faces.Add(face); }
                if (points.Count > 0) { transform = instance.Transform; break; }
            }
            return points;
        }

        public static List<XYZ> FindIntersectionsMethodEPP(Curve curve, Element element, ref List<Face> faces, ref Transform transform, Application app) =>
            FindIntersectionsMethodEPP(curve, element, ref faces, app, ref transform);

        /// <summary>Crossings of a curve given in the instance's own coordinates with its symbol faces, in those coordinates.</summary>
        public static List<XYZ> GetIntersectionsGeometryInstanceLocal(Curve curve, Element element, ref List<Face> faces)
        {
            faces = new List<Face>();
            var points = new List<XYZ>();
            var geometry = GeometryObjectUtils.GetGeometryElement(element, null, true);
            if (geometry == null) return points;
            foreach (var instance in geometry.OfType<GeometryInstance>())
                foreach (var solid in instance.GetSymbolGeometry().OfType<Solid>())
                    foreach (Face face in solid.Faces)
                        foreach (var p in FindIntersectionMethod(curve, face)) { points.Add(p); faces.Add(face); }
            return points;
        }

        /// <summary>Crossings of the curve with the edges of the face.</summary>
        public static List<XYZ> GetIntersectionsWtihFaceEdges(Face face, Curve curve) =>
            FaceUtils.GetEdgesAsCurves(face).SelectMany(e => GetIntersectPointsReal(e, curve)).ToList();

        #endregion
    }
}
