// Stand-in for the Revit host (RevitAPI): CylindricalFace, origin + cos(u) * Radius(0) + sin(u) * Radius(1) + v * Axis,
// bounded by u in [U0, U1] and v in [V0, V1].
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class CylindricalFace : Face
    {
        private readonly XYZ _rx, _ry;
        private readonly double _u0, _u1, _v0, _v1;

        public CylindricalFace(XYZ origin, XYZ axis, XYZ radiusX, XYZ radiusY, double u0, double u1, double v0, double v1)
        {
            Origin = origin; Axis = axis.Normalize(); _rx = radiusX; _ry = radiusY; _u0 = u0; _u1 = u1; _v0 = v0; _v1 = v1;
        }

        public XYZ Origin { get; }
        public XYZ Axis { get; }
        public XYZ get_Radius(int index) => index == 0 ? _rx : _ry;
        /// <summary>Period of the parametrization: 2*pi around the axis (direction 0), none along it.</summary>
        public double get_Period(int direction) => direction == 0 ? 2 * Math.PI : 0;

        public override double Area => _rx.GetLength() * (_u1 - _u0) * (_v1 - _v0);
        public override XYZ Evaluate(UV params_) => Origin + _rx * Math.Cos(params_.U) + _ry * Math.Sin(params_.U) + Axis * params_.V;
        public override XYZ ComputeNormal(UV point) => (_rx * Math.Cos(point.U) + _ry * Math.Sin(point.U)).Normalize();
        public override bool IsInside(UV point) => point.U >= _u0 - 1e-9 && point.U <= _u1 + 1e-9 && point.V >= _v0 - 1e-9 && point.V <= _v1 + 1e-9;

        private UV ToUV(XYZ p)
        {
            var d = p - Origin;
            var u = _rx.AngleOnPlaneTo(d, Axis);
            return new UV(u, d.DotProduct(Axis));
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
            var r = _rx.GetLength();
            double Gap(XYZ p) { var d = p - Origin; return (d - Axis * d.DotProduct(Axis)).GetLength() - r; }
            // Crossings come from 257 samples of the curve, bisecting each sign change of the
            // distance to the cylinder, so a curve that only touches the face, or crosses it twice
            // between samples, gives Disjoint here; Revit does not work from samples.
            var pts = Enumerable.Range(0, 257).Select(i => curve.Evaluate(i / 256.0, true)).ToList();
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                double g0 = Gap(pts[i]), g1 = Gap(pts[i + 1]);
                if (g0 * g1 > 0 || g0 == g1) continue;
                XYZ a = pts[i], b = pts[i + 1];
                for (int k = 0; k < 60; k++) { var m = (a + b) / 2; if (Gap(a) * Gap(m) <= 0) b = m; else a = m; }
                var uv = ToUV(a);
                if (IsInside(uv)) found.Append(new IntersectionResult { XYZPoint = a, UVPoint = uv, Parameter = curve.Project(a).Parameter });
            }
            if (found.IsEmpty) return SetComparisonResult.Disjoint;
            results = found;
            return SetComparisonResult.Overlap;
        }
    }
}
