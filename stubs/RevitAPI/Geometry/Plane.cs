// Stand-in for the Revit host (RevitAPI): Plane (origin and orthonormal XVec, YVec, Normal) with real math.
using System;

namespace Autodesk.Revit.DB
{
    public class Plane : GeometryObject
    {
        private Plane(XYZ origin, XYZ xVec, XYZ yVec, XYZ normal) { Origin = origin; XVec = xVec; YVec = yVec; Normal = normal; }

        public XYZ Origin { get; }
        public XYZ Normal { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            if (n.IsZeroLength()) throw new Exceptions.ArgumentException("normal has zero length");
            var x = (Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(n).Normalize();
            return new Plane(origin, x, n.CrossProduct(x), n);
        }

        /// <summary>
        /// Revit throws unless basisX and basisY are unit length and perpendicular; this stub
        /// instead normalizes basisX and rebuilds YVec perpendicular to it in the same plane, so
        /// any pair of non-parallel vectors is accepted.
        /// </summary>
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            var x = basisX.Normalize();
            var n = x.CrossProduct(basisY).Normalize();
            if (n.IsZeroLength()) throw new Exceptions.ArgumentException("basis vectors are parallel");
            return new Plane(origin, x, n.CrossProduct(x), n);
        }

        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3) =>
            CreateByOriginAndBasis(point1, point2 - point1, point3 - point1);

        /// <summary>Projects the point on the plane: its UV in (XVec, YVec) and its unsigned distance.</summary>
        public void Project(XYZ point, out UV uv, out double distance)
        {
            var d = point - Origin;
            uv = new UV(d.DotProduct(XVec), d.DotProduct(YVec));
            distance = Math.Abs(d.DotProduct(Normal));
        }
    }
}
