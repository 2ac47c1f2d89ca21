/*
 * Extension methods on Revit XYZ vectors and points for parallel, perpendicular and equality
 * tests, directions to lines, angles on a plane and left-side tests, mostly delegating to
 * VectorUtils, AngleUtils and PlaneUtils. Two shared comparers are created once in the static
 * constructor. IsBetweenParallelLines uses them for its tolerant distance and direction checks.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Geometry.Extensions
{
    public static class VectorExtentions
    {
        private static readonly IEqualityComparer<XYZ> _pointEqualityComparer;
        private static readonly IEqualityComparer<double> _doubleEqualityComparer;

        static VectorExtentions()
        {
            _pointEqualityComparer = new PointEqualityComparer();
            _doubleEqualityComparer = new DoubleEqualityComparerWithTolerance();
        }

        public static bool IsParallel(this XYZ v1, XYZ v2)
        {
            return v1.IsParallel(v2, 0.0001);
        }

        /// <summary>
        /// The cross-product length equals the product of the two lengths times the sine of the
        /// angle between the vectors. For unit vectors, a precision of 0.0001 allows about 0.0057
        /// degrees; longer vectors get a stricter test.
        /// </summary>
        public static bool IsParallel(this XYZ v1, XYZ v2, double precision)
        {
            XYZ crossProduct = v1.CrossProduct(v2);
            return crossProduct.GetLength() < precision;
        }

        public static bool IsPerpendicular(this XYZ v1, XYZ v2)
        {
            return VectorUtils.IsVectorsPerpendicular(v1, v2);
        }

        /// <summary>
        /// Gives a unit vector from the point to its projection on the curve; for a point on the
        /// curve the difference is zero and gives no direction.
        /// </summary>
        public static XYZ DirectionToLine(this XYZ point, Curve line)
        {
            return (ProjectionUtils.GetPointProjected(line, point) - point).Normalize();
        }

        public static bool IsBetweenParallelLines(this XYZ point, Line line1, Line line2)
        {
            // A point lying on either line counts as between them, and this check also keeps
            // DirectionToLine away from a zero vector.
            if (_doubleEqualityComparer.Equals(line1.Distance(point), 0) || _doubleEqualityComparer.Equals(line2.Distance(point), 0))
            {
                return true;
            }
            // Otherwise the point is between the lines when its directions to them are opposite.
            // With lines y=0 and y=3 and the point (0,1,0), the directions are (0,-1,0) and
            // (0,1,0), and the negated second matches the first.
            return _pointEqualityComparer.Equals(point.DirectionToLine(line1).Normalize(), -point.DirectionToLine(line2).Normalize());
        }

        public static bool AreEqual(this XYZ v1, XYZ v2)
        {
            return VectorUtils.IsVectorsEqual(v1, v2, 0.0001);
        }

        public static bool AreEqualInAnyDirection(this XYZ v1, XYZ v2, double treshold = 0.0001)
        {
            return VectorUtils.IsVectorsEqualAnySideByPointCompare(v1, v2, treshold);
        }

        public static bool AreEqualInAnyDirection(this XYZ v1, Plane plane, double treshold = 0.0001)
        {
            return VectorUtils.IsVectorsEqualAnySideByPointCompare(v1, plane?.Normal, treshold);
        }

        public static XYZ GetVector(this XYZ sp, XYZ ep)
        {
            return VectorUtils.GetVector(sp, ep);
        }

        /// <summary>
        /// The raw difference ep minus sp, whose length is the distance between the points.
        /// </summary>
        public static XYZ GetTranslationVector(this XYZ sp, XYZ ep)
        {
            return ep - sp;
        }

        public static bool IsVectorPointingToPlaneDirection(this XYZ dir, Plane plane)
        {
            // A point 100000 units from the plane origin along dir is tested against the plane; a
            // null plane gives false.
            if(plane != null)
                return PlaneUtils.IsPointInFrontOfPlaneByNormal(plane.Origin + dir * 100000, plane, false, 0.017);
            return false;
        }

        public static double GetAngleOnPlane(this XYZ dir, XYZ to, XYZ planeNormal, bool returnMinAngle = false, bool return0if180 = false, bool return90if270 = false)
        {
            return AngleUtils.GetAngleOnPlane(dir, to, planeNormal, returnMinAngle, return0if180, return90if270);
        }

        public static double GetAngleOnPlane(this XYZ dir, XYZ to, Plane plane, bool returnMinAngle = false, bool return0if180 = false, bool return90if270 = false)
        {
            return AngleUtils.GetAngleOnPlane(dir, to, plane.Normal, returnMinAngle, return0if180, return90if270);
        }

        public static bool IsOnLeft(this XYZ dir, XYZ to, XYZ on)
        {
            return VectorUtils.isOnTheLeftByPlane(dir, to, on);
        }

        public static bool IsOnLeft(this XYZ dir, XYZ to, Plane on)
        {
            return VectorUtils.isOnTheLeftByPlane(dir, to, on.Normal);
        }

        /// <summary>
        /// Both vectors are tried in both senses, so the result ignores orientation and is at most
        /// a right angle. Vectors 120 degrees apart give 60 degrees, and opposite vectors give 0.
        /// The starting double.MaxValue comes back when no pair could be measured.
        /// </summary>
        public static double GetSmallestAngle(this XYZ dir, XYZ to)
        {
            var angle = double.MaxValue;
            try
            {
                List<XYZ> dirs = new List<XYZ> { dir, dir.Negate() };
                List<XYZ> tos = new List<XYZ> { to, to.Negate() };
                foreach (var d in dirs)
                {
                    foreach (var t in tos)
                    {
                        var angleTo1 = d.AngleTo(t);
                        // Both argument orders are measured and the smaller result is kept.
                        var angleTo2 = t.AngleTo(d);
                        if (angleTo1 > angleTo2)
                            angleTo1 = angleTo2;
                        if (angleTo1 < angle)
                            angle = angleTo1;
                    }
                }
            }
            catch { }
            return angle;
        }

        public static XYZ GetCrossProduct(this XYZ v1, XYZ v2)
        {
            return VectorUtils.GetCrossProduct(v1, v2);
        }
    }
}
