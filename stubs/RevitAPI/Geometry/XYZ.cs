// Stand-in for the Revit host (RevitAPI): XYZ, a point or vector in model space (feet), with real vector math.
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        internal const double Tolerance = 1.0e-9;

        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int index] => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new ArgumentOutOfRangeException(nameof(index));

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public bool IsValidObject => true;

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZeroLength() => GetLength() < Tolerance;
        public bool IsUnitLength() => Math.Abs(GetLength() - 1) < Tolerance;
        public XYZ Normalize() { var l = GetLength(); return l < 1e-300 ? Zero : Divide(l); }
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source) =>
            new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double TripleProduct(XYZ middle, XYZ right) => DotProduct(middle.CrossProduct(right));
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, Tolerance);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) =>
            Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance && Math.Abs(Z - source.Z) <= tolerance;

        /// <summary>Angle between the two vectors, 0 to PI.</summary>
        public double AngleTo(XYZ source)
        {
            var l = GetLength() * source.GetLength();
            if (l < 1e-300) return 0;
            return Math.Atan2(CrossProduct(source).GetLength(), DotProduct(source));
        }

        /// <summary>Counterclockwise angle about the normal from this vector to the other, both projected on the plane, 0 to 2 PI.</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            var n = normal.Normalize();
            var a = Subtract(n.Multiply(DotProduct(n)));
            var b = right.Subtract(n.Multiply(right.DotProduct(n)));
            var angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000}, {2:0.000000000})", X, Y, Z);
    }

    /// <summary>Stand-in: a 2D point or vector in a surface's parameter space.</summary>
    public class UV
    {
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
        public static UV Zero => new UV(0, 0);
        public static UV BasisU => new UV(1, 0);
        public static UV BasisV => new UV(0, 1);
        public UV Add(UV source) => new UV(U + source.U, V + source.V);
        public UV Subtract(UV source) => new UV(U - source.U, V - source.V);
        public UV Multiply(double value) => new UV(U * value, V * value);
        public UV Negate() => new UV(-U, -V);
        public double GetLength() => Math.Sqrt(U * U + V * V);
        public bool IsZeroLength() => GetLength() < XYZ.Tolerance;
        public UV Normalize() { var l = GetLength(); return l < 1e-300 ? Zero : Multiply(1 / l); }
        public double DotProduct(UV source) => U * source.U + V * source.V;
        public double CrossProduct(UV source) => U * source.V - V * source.U;
        public double DistanceTo(UV source) => Subtract(source).GetLength();
        public bool IsAlmostEqualTo(UV source) => IsAlmostEqualTo(source, XYZ.Tolerance);
        public bool IsAlmostEqualTo(UV source, double tolerance) => Math.Abs(U - source.U) <= tolerance && Math.Abs(V - source.V) <= tolerance;
        public double AngleTo(UV source) { var a = Math.Atan2(CrossProduct(source), DotProduct(source)); return a < 0 ? a + 2 * Math.PI : a; }
        public static UV operator +(UV left, UV right) => left.Add(right);
        public static UV operator -(UV left, UV right) => left.Subtract(right);
        public static UV operator -(UV source) => source.Negate();
        public static UV operator *(UV left, double value) => left.Multiply(value);
        public static UV operator *(double value, UV right) => right.Multiply(value);
        public static UV operator /(UV left, double value) => left.Multiply(1 / value);
        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000})", U, V);
    }
}
