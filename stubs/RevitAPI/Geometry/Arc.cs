// Stand-in for the Revit host (RevitAPI): Arc, center + r * (cos t * XDirection + sin t * YDirection), counterclockwise about Normal.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Arc : Curve
    {
        private Arc(XYZ center, double radius, double t0, double t1, XYZ xAxis, XYZ yAxis, bool bound = true)
        {
            Center = center; Radius = radius; XDirection = xAxis.Normalize();
            Normal = XDirection.CrossProduct(yAxis).Normalize(); YDirection = Normal.CrossProduct(XDirection);
            T0 = t0; T1 = t1; IsBound = bound;
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ Normal { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public override bool IsCyclic => true;
        public override double Period => 2 * Math.PI;

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
            new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) =>
            new Arc(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);

        /// <summary>The arc from end0 to end1 through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc);
            if (normal.GetLength() < 1e-12) throw new Exceptions.ArgumentException("The points are collinear.");
            normal = normal.Normalize();
            // circumcenter of the three points
            XYZ a = end0 - pointOnArc, b = end1 - pointOnArc;
            var axb = a.CrossProduct(b);
            var center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / (2 * axb.DotProduct(axb));
            var x = (end0 - center).Normalize();
            var end = x.AngleOnPlaneTo(end1 - center, normal);
            return new Arc(center, center.DistanceTo(end0), 0, end, x, normal.CrossProduct(x));
        }

        internal override XYZ PointAt(double t) => Center + (XDirection * Math.Cos(t) + YDirection * Math.Sin(t)) * Radius;
        internal override XYZ Derivative(double t, int order) =>
            order == 1 ? (XDirection * -Math.Sin(t) + YDirection * Math.Cos(t)) * Radius : (XDirection * -Math.Cos(t) - YDirection * Math.Sin(t)) * Radius;
        internal override Curve Copy() => new Arc(Center, Radius, T0, T1, XDirection, YDirection, IsBound);
        public override double Length => Radius * (IsBound ? T1 - T0 : 2 * Math.PI);

        internal override Curve Transformed(Transform transform)
        {
            var x = transform.OfVector(XDirection);
            return new Arc(transform.OfPoint(Center), Radius * x.GetLength(), T0, T1, x, transform.OfVector(YDirection), IsBound);
        }

        /// <summary>Angle of the point about the center, mapped into [T0, T0 + 2 PI).</summary>
        internal double AngleOf(XYZ point)
        {
            var a = XDirection.AngleOnPlaneTo(point - Center, Normal);
            while (a < T0 - 1e-12) a += 2 * Math.PI;
            while (a >= T0 + 2 * Math.PI) a -= 2 * Math.PI;
            return a;
        }

        public override IntersectionResult Project(XYZ point)
        {
            var inPlane = point - Normal * (point - Center).DotProduct(Normal);
            if (inPlane.IsAlmostEqualTo(Center)) return ProjectResult(T0, point);
            var t = AngleOf(inPlane);
            if (IsBound && t > T1 + 1e-12)
                t = PointAt(T0).DistanceTo(point) <= PointAt(T1).DistanceTo(point) ? T0 : T1;
            return ProjectResult(t, point);
        }

        public override Curve CreateReversed() =>
            IsBound ? new Arc(Center, Radius, -T1, -T0, XDirection, YDirection.Negate()) : new Arc(Center, Radius, T0, T1, XDirection, YDirection.Negate(), false);

        public override IList<XYZ> Tessellate()
        {
            var span = IsBound ? T1 - T0 : 2 * Math.PI;
            var n = Math.Max(2, (int)Math.Ceiling(span / (Math.PI / 24)));
            return Enumerable.Range(0, n + 1).Select(i => PointAt(T0 + span * i / n)).ToList();
        }

        internal override Curve Offset(double d, XYZ normal)
        {
            var r = Radius + (Normal.DotProduct(normal) > 0 ? d : -d);
            return new Arc(Center, r, T0, T1, XDirection, YDirection, IsBound);
        }
    }
}
