// Stand-in for the Revit host (RevitAPI): Curve, the base of Line, Arc, Ellipse and HermiteSpline, with real math:
// a curve is a point function of a raw parameter, bound to [T0, T1] or unbound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Curve : GeometryObject
    {
        protected double T0, T1;

        public bool IsBound { get; protected set; } = true;
        public Reference Reference { get; internal set; }

        internal abstract XYZ PointAt(double t);
        internal abstract XYZ Derivative(double t, int order);
        internal abstract Curve Copy();
        internal abstract Curve Transformed(Transform transform);

        public virtual bool IsCyclic => false;
        public virtual double Period => 0;

        public XYZ GetEndPoint(int index)
        {
            if (!IsBound) throw new Exceptions.InvalidOperationException("The curve is unbound.");
            return PointAt(index == 0 ? T0 : T1);
        }

        public double GetEndParameter(int index) => index == 0 ? T0 : T1;
        /// <summary>
        /// Both ends give the curve's own reference here, unlike Revit, which gives a reference to
        /// the chosen end point.
        /// </summary>
        public Reference GetEndPointReference(int index) => Reference;

        public virtual double Length => IsBound ? ArcLength(T0, T1) : double.PositiveInfinity;
        public double ApproximateLength => Length;

        internal double ArcLength(double a, double b)
        {
            const int n = 256;
            double sum = 0;
            var prev = PointAt(a);
            for (int i = 1; i <= n; i++) { var p = PointAt(a + (b - a) * i / n); sum += p.DistanceTo(prev); prev = p; }
            return sum;
        }

        public double ComputeNormalizedParameter(double rawParameter) => (rawParameter - T0) / (T1 - T0);
        public double ComputeRawParameter(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
        public XYZ Evaluate(double parameter, bool normalized) => PointAt(normalized ? ComputeRawParameter(parameter) : parameter);

        /// <summary>Origin: the point; BasisX: 1st derivative; BasisY: 2nd derivative; BasisZ: their cross product.</summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            var t = normalized ? ComputeRawParameter(parameter) : parameter;
            var scale = normalized ? T1 - T0 : 1;
            var d1 = Derivative(t, 1) * scale;
            var d2 = Derivative(t, 2) * (scale * scale);
            var result = Transform.Identity;
            result.Origin = PointAt(t); result.BasisX = d1; result.BasisY = d2; result.BasisZ = d1.CrossProduct(d2);
            return result;
        }

        /// <summary>Closest point on the curve (within its bounds if bound).</summary>
        public virtual IntersectionResult Project(XYZ point)
        {
            // Unlike Revit's exact closest point, this stub searches 128 samples and then narrows
            // by ternary search, so an unbound curve is only searched for t within ±1e6.
            double a = IsBound ? T0 : -1e6, b = IsBound ? T1 : 1e6;
            const int n = 128;
            int best = 0;
            for (int i = 1; i <= n; i++)
                if (PointAt(a + (b - a) * i / n).DistanceTo(point) < PointAt(a + (b - a) * best / n).DistanceTo(point)) best = i;
            double lo = a + (b - a) * Math.Max(0, best - 1) / n, hi = a + (b - a) * Math.Min(n, best + 1) / n;
            for (int k = 0; k < 100; k++)
            {
                double m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (PointAt(m1).DistanceTo(point) < PointAt(m2).DistanceTo(point)) hi = m2; else lo = m1;
            }
            return ProjectResult((lo + hi) / 2, point);
        }

        internal IntersectionResult ProjectResult(double t, XYZ point)
        {
            var p = PointAt(t);
            return new IntersectionResult { XYZPoint = p, Parameter = t, Distance = p.DistanceTo(point) };
        }

        public double Distance(XYZ point) => Project(point).Distance;

        public bool IsInside(double parameter) => !IsBound || (parameter >= T0 - 1e-9 && parameter <= T1 + 1e-9);

        public Curve Clone() => Copy();

        public void MakeBound(double startParameter, double endParameter)
        {
            if (endParameter <= startParameter) throw new Exceptions.ArgumentException("The end parameter must be greater than the start parameter.");
            T0 = startParameter; T1 = endParameter; IsBound = true;
        }

        public void MakeUnbound() => IsBound = false;

        public Curve CreateTransformed(Transform transform) => Transformed(transform);

        public virtual Curve CreateReversed()
        {
            // Revit keeps the curve's kind when reversing, but this stub gives a HermiteSpline
            // through the tessellated points in reverse order.
            var pts = Tessellate().Reverse().ToList();
            return HermiteSpline.Create(pts, false);
        }

        public virtual IList<XYZ> Tessellate()
        {
            // This stub always gives 33 evenly spaced points, where Revit spaces its points to fit
            // the curve's shape.
            const int n = 32;
            return Enumerable.Range(0, n + 1).Select(i => PointAt(T0 + (T1 - T0) * i / n)).ToList();
        }

        public Curve CreateOffset(double offsetDist, XYZ referenceVector) => Offset(offsetDist, referenceVector.Normalize());
        internal virtual Curve Offset(double d, XYZ normal) =>
            HermiteSpline.Create(Enumerable.Range(0, 33).Select(i =>
            {
                var t = T0 + (T1 - T0) * i / 32;
                return PointAt(t) + Derivative(t, 1).CrossProduct(normal).Normalize() * d;
            }).ToList(), false);

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray) =>
            CurveIntersector.Intersect(this, curve, out resultArray);
    }
}
