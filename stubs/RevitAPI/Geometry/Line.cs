// Stand-in for the Revit host (RevitAPI): Line, origin + t * unit direction; a bound line runs from t = 0 to its length.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Line : Curve
    {
        /// <summary>Revit's short curve tolerance in feet (Application.ShortCurveTolerance).</summary>
        internal const double ShortCurveTolerance = 0.0025602645572916664;

        private Line(XYZ origin, XYZ direction, double t0, double t1, bool bound)
        {
            Origin = origin; Direction = direction; T0 = t0; T1 = t1; IsBound = bound;
        }

        public XYZ Origin { get; }
        public XYZ Direction { get; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            var length = endpoint1.DistanceTo(endpoint2);
            if (length < ShortCurveTolerance) throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, (endpoint2 - endpoint1) / length, 0, length, true);
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            if (direction.IsZeroLength()) throw new Exceptions.ArgumentException("The direction has zero length.");
            return new Line(origin, direction.Normalize(), 0, 1, false);
        }

        /// <summary>Makes the line unbound, and gives it back (callers use it both ways).</summary>
        public new Line MakeUnbound() { base.MakeUnbound(); return this; }

        internal override XYZ PointAt(double t) => Origin + Direction * t;
        internal override XYZ Derivative(double t, int order) => order == 1 ? Direction : XYZ.Zero;
        internal override Curve Copy() => new Line(Origin, Direction, T0, T1, IsBound);
        public override double Length => IsBound ? T1 - T0 : double.PositiveInfinity;
        internal override Curve Transformed(Transform transform) =>
            new Line(transform.OfPoint(Origin), transform.OfVector(Direction).Normalize(), T0 * transform.OfVector(Direction).GetLength(), T1 * transform.OfVector(Direction).GetLength(), IsBound);

        public override IntersectionResult Project(XYZ point)
        {
            var t = (point - Origin).DotProduct(Direction);
            if (IsBound) t = Math.Max(T0, Math.Min(T1, t));
            return ProjectResult(t, point);
        }

        public override Curve CreateReversed()
        {
            if (!IsBound) return new Line(Origin, Direction.Negate(), 0, 1, false);
            return CreateBound(GetEndPoint(1), GetEndPoint(0));
        }

        public override IList<XYZ> Tessellate() => new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };

        internal override Curve Offset(double d, XYZ normal)
        {
            var shift = Direction.CrossProduct(normal).Normalize() * d;
            return new Line(Origin + shift, Direction, T0, T1, IsBound);
        }
    }
}
