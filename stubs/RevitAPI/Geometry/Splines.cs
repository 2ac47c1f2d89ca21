// Stand-in for the Revit host (RevitAPI): HermiteSpline (cubic Hermite through control points, chord-length
// parameters, tangents by finite differences) and Ellipse, with real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class HermiteSpline : Curve
    {
        private HermiteSpline(IList<XYZ> points, IList<XYZ> tangents, bool periodic)
        {
            ControlPoints = points.ToList(); IsPeriodic = periodic;
            Parameters = new List<double> { 0 };
            for (int i = 1; i < points.Count; i++) Parameters.Add(Parameters[i - 1] + Math.Max(points[i].DistanceTo(points[i - 1]), 1e-12));
            Tangents = tangents?.ToList() ?? Enumerable.Range(0, points.Count).Select(i =>
            {
                int a = Math.Max(0, i - 1), b = Math.Min(points.Count - 1, i + 1);
                return (points[b] - points[a]) / (Parameters[b] - Parameters[a]);
            }).ToList();
            T0 = 0; T1 = Parameters.Last();
        }

        public IList<XYZ> ControlPoints { get; }
        public IList<XYZ> Tangents { get; }
        public IList<double> Parameters { get; }
        public bool IsPeriodic { get; }

        /// <summary>
        /// The periodic flag only sets IsPeriodic here, and parameters, tangents and evaluation
        /// stay those of an open spline, whereas Revit builds a closed curve.
        /// </summary>
        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic)
        {
            if (controlPoints == null || controlPoints.Count < 2) throw new Exceptions.ArgumentException("At least two control points are needed.");
            return new HermiteSpline(controlPoints, null, periodic);
        }

        private int Segment(double t)
        {
            int i = 0;
            while (i < Parameters.Count - 2 && t > Parameters[i + 1]) i++;
            return i;
        }

        internal override XYZ PointAt(double t)
        {
            int i = Segment(t);
            double h = Parameters[i + 1] - Parameters[i], s = (t - Parameters[i]) / h;
            double h00 = 2 * s * s * s - 3 * s * s + 1, h10 = s * s * s - 2 * s * s + s, h01 = -2 * s * s * s + 3 * s * s, h11 = s * s * s - s * s;
            return ControlPoints[i] * h00 + Tangents[i] * (h10 * h) + ControlPoints[i + 1] * h01 + Tangents[i + 1] * (h11 * h);
        }

        internal override XYZ Derivative(double t, int order)
        {
            const double e = 1e-6;
            return order == 1 ? (PointAt(t + e) - PointAt(t - e)) / (2 * e) : (PointAt(t + e) - PointAt(t) * 2 + PointAt(t - e)) / (e * e);
        }

        internal override Curve Copy() => new HermiteSpline(ControlPoints, Tangents, IsPeriodic) { IsBound = IsBound };
        internal override Curve Transformed(Transform transform) =>
            new HermiteSpline(ControlPoints.Select(transform.OfPoint).ToList(), Tangents.Select(transform.OfVector).ToList(), IsPeriodic);
        public override Curve CreateReversed() =>
            new HermiteSpline(ControlPoints.Reverse().ToList(), Tangents.Reverse().Select(v => v.Negate()).ToList(), IsPeriodic);
    }

    public class Ellipse : Curve
    {
        private Ellipse(XYZ center, double rx, double ry, XYZ x, XYZ y, double t0, double t1)
        {
            Center = center; RadiusX = rx; RadiusY = ry; XDirection = x.Normalize(); YDirection = y.Normalize(); T0 = t0; T1 = t1;
        }

        public XYZ Center { get; }
        public double RadiusX { get; }
        public double RadiusY { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);
        public override bool IsCyclic => true;
        public override double Period => 2 * Math.PI;

        /// <summary>
        /// The axes are only normalized here and never checked to be perpendicular, while Revit
        /// rejects axes that are not orthogonal.
        /// </summary>
        public static Curve CreateCurve(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter) =>
            new Ellipse(center, xRadius, yRadius, xAxis, yAxis, startParameter, endParameter);

        internal override XYZ PointAt(double t) => Center + XDirection * (RadiusX * Math.Cos(t)) + YDirection * (RadiusY * Math.Sin(t));
        internal override XYZ Derivative(double t, int order) => order == 1
            ? XDirection * (-RadiusX * Math.Sin(t)) + YDirection * (RadiusY * Math.Cos(t))
            : XDirection * (-RadiusX * Math.Cos(t)) - YDirection * (RadiusY * Math.Sin(t));
        internal override Curve Copy() => new Ellipse(Center, RadiusX, RadiusY, XDirection, YDirection, T0, T1) { IsBound = IsBound };
        internal override Curve Transformed(Transform transform)
        {
            XYZ x = transform.OfVector(XDirection * RadiusX), y = transform.OfVector(YDirection * RadiusY);
            return new Ellipse(transform.OfPoint(Center), x.GetLength(), y.GetLength(), x, y, T0, T1) { IsBound = IsBound };
        }
    }
}
