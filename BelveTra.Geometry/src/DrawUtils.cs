using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Debug drawing: shows points, vectors, curves, faces and solids as model curves in the
    /// document. Needs an open transaction, as every model change does.
    /// </summary>
    public static class DrawUtils
    {
        private const double PointSize = 0.1;

        /// <summary>A sketch plane that holds the curve.</summary>
        private static SketchPlane GetSketchPlane(Document doc, Curve curve)
        {
            XYZ p0 = curve.GetEndPoint(0), p1 = curve.GetEndPoint(1);
            XYZ normal = curve is Arc arc ? arc.Normal : null;
            if (normal == null)
            {
                var dir = (p1 - p0).Normalize();
                normal = dir.CrossProduct(Math.Abs(dir.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).Normalize();
            }
            return SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(normal, p0));
        }

        /// <summary>
        /// An area boundary line of the plan's area scheme along the curve, on the plan's level.
        /// </summary>
        public static ModelCurve DrawAreaBoundaryCurve(Document doc, Curve curve, ViewPlan viewPlan)
        {
            SketchPlane sketchPlane = SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, viewPlan.GenLevel?.Elevation ?? 0)));
            return doc.Create.NewAreaBoundaryLine(sketchPlane, curve, viewPlan);
        }

        public static ModelCurve DrawCurve(this Document doc, Curve curve)
        {
            if (doc == null || curve == null || !curve.IsBound) return null;
            return doc.Create.NewModelCurve(curve, GetSketchPlane(doc, curve));
        }

        public static ModelLine DrawLine(Document doc, XYZ p0, XYZ p1) =>
            p0 == null || p1 == null || p0.DistanceTo(p1) < doc.Application.ShortCurveTolerance
                ? null : DrawCurve(doc, Line.CreateBound(p0, p1)) as ModelLine;

        public static ModelLine DrawLine(Document doc, Curve curve) =>
            curve is Line line && line.IsBound ? DrawLine(doc, line.GetEndPoint(0), line.GetEndPoint(1)) : null;

        /// <summary>The line from the point along the direction, plus long.</summary>
        public static ModelLine DrawLine(Document doc, XYZ point, XYZ direction, double plus) =>
            DrawLine(doc, point, point + direction.Normalize() * plus);

        /// <summary>The vector drawn from the point, moved along itself by the offset.</summary>
        public static ModelLine DrawVector(Document doc, XYZ origin, XYZ vector, double offset = 0)
        {
            var start = origin + vector.Normalize() * offset;
            return DrawLine(doc, start, start + vector);
        }

        /// <summary>A small cross of three lines along the axes.</summary>
        public static void DrawPoint(Document doc, XYZ point)
        {
            foreach (var axis in new[] { XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ })
                DrawLine(doc, point - axis * PointSize, point + axis * PointSize);
        }

        /// <summary>The face's edges (lines only are drawn), and its normal from its centre when asked.</summary>
        public static List<ModelLine> DrawFaceEadges(Document doc, Face face, bool drawNormal = false, double normalLength = 1)
        {
            var lines = face.GetEdgesAsCurveLoops().SelectMany(l => l).Select(c => DrawLine(doc, c)).Where(l => l != null).ToList();
            if (drawNormal)
                lines.Add(DrawVector(doc, FaceUtils.GetFaceCenter(face), FaceUtils.GetNormal(face) * normalLength));
            return lines;
        }

        /// <summary>The plane's X and Y axes from its origin, and its normal.</summary>
        public static void DrawPlane(Document doc, Plane plane, XYZ origin = null, double? size = null)
        {
            var o = origin ?? plane.Origin;
            var s = size ?? 1;
            DrawVector(doc, o, plane.XVec * s);
            DrawVector(doc, o, plane.YVec * s);
            DrawVector(doc, o, plane.Normal * s);
        }

        public static void DrawSolid(Document doc, Solid solid)
        {
            foreach (Edge edge in solid.Edges)
                DrawCurve(doc, edge.AsCurve());
        }

        /// <summary>The twelve edges of the box, in the box's transform.</summary>
        public static void DrawBoundingBox(Document doc, BoundingBoxXYZ box)
        {
            var t = box.Transform ?? Transform.Identity;
            XYZ min = box.Min, max = box.Max;
            var corners = new List<XYZ>();
            foreach (var z in new[] { min.Z, max.Z })
                foreach (var y in new[] { min.Y, max.Y })
                    foreach (var x in new[] { min.X, max.X })
                        corners.Add(t.OfPoint(new XYZ(x, y, z)));
            foreach (var (a, b) in new[] { (0, 1), (2, 3), (4, 5), (6, 7), (0, 2), (1, 3), (4, 6), (5, 7), (0, 4), (1, 5), (2, 6), (3, 7) })
                DrawLine(doc, corners[a], corners[b]);
        }
    }
}
