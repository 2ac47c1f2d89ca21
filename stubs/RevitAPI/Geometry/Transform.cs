// Stand-in for the Revit host (RevitAPI): Transform, an affine map (3 basis vectors and an origin) with real math.
using System;

namespace Autodesk.Revit.DB
{
    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }

        private Transform(XYZ x, XYZ y, XYZ z, XYZ origin) { BasisX = x; BasisY = y; BasisZ = z; Origin = origin; }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public bool IsValidObject => true;

        public static Transform Identity => new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero);
        public static Transform CreateTranslation(XYZ vector) => new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, vector);
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        /// <summary>Rotation by the right-hand rule about the axis through the point (Rodrigues).</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var k = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform(Rot(XYZ.BasisX), Rot(XYZ.BasisY), Rot(XYZ.BasisZ), XYZ.Zero);
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public static Transform CreateReflection(Plane plane)
        {
            var n = plane.Normal.Normalize();
            XYZ Ref(XYZ v) => v - n * (2 * v.DotProduct(n));
            var t = new Transform(Ref(XYZ.BasisX), Ref(XYZ.BasisY), Ref(XYZ.BasisZ), XYZ.Zero);
            t.Origin = n * (2 * plane.Origin.DotProduct(n));
            return t;
        }

        public XYZ get_Basis(int index) => index == 0 ? BasisX : index == 1 ? BasisY : BasisZ;
        public void set_Basis(int index, XYZ value) { if (index == 0) BasisX = value; else if (index == 1) BasisY = value; else BasisZ = value; }

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;
        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public double Determinant => BasisX.TripleProduct(BasisY, BasisZ);
        public bool HasReflection => Determinant < 0;
        public double Scale => BasisX.GetLength();
        public bool IsIdentity => IsTranslation && Origin.IsZeroLength();
        public bool IsTranslation =>
            BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
        public bool IsConformal =>
            Math.Abs(BasisX.DotProduct(BasisY)) < 1e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1e-9 && Math.Abs(BasisZ.DotProduct(BasisX)) < 1e-9 &&
            Math.Abs(BasisX.GetLength() - BasisY.GetLength()) < 1e-9 && Math.Abs(BasisX.GetLength() - BasisZ.GetLength()) < 1e-9;

        public Transform Multiply(Transform right) =>
            new Transform(OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ), OfPoint(right.Origin));
        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public Transform ScaleBasis(double scale) => new Transform(BasisX * scale, BasisY * scale, BasisZ * scale, Origin);
        public Transform ScaleBasisAndOrigin(double scale) => new Transform(BasisX * scale, BasisY * scale, BasisZ * scale, Origin * scale);

        public Transform Inverse
        {
            get
            {
                // A transform that cannot be inverted gives infinite or NaN values here, because
                // det is zero and nothing checks it, whereas Revit throws instead.
                var det = Determinant;
                // rows of the inverse of the matrix whose columns are the basis vectors
                var r0 = BasisY.CrossProduct(BasisZ) / det;
                var r1 = BasisZ.CrossProduct(BasisX) / det;
                var r2 = BasisX.CrossProduct(BasisY) / det;
                var t = new Transform(new XYZ(r0.X, r1.X, r2.X), new XYZ(r0.Y, r1.Y, r2.Y), new XYZ(r0.Z, r1.Z, r2.Z), XYZ.Zero);
                t.Origin = -t.OfVector(Origin);
                return t;
            }
        }

        public bool AlmostEqual(Transform right) =>
            Origin.IsAlmostEqualTo(right.Origin) && BasisX.IsAlmostEqualTo(right.BasisX) &&
            BasisY.IsAlmostEqualTo(right.BasisY) && BasisZ.IsAlmostEqualTo(right.BasisZ);
    }
}
