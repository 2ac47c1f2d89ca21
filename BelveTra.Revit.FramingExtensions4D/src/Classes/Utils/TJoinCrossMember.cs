/*
 * Represents one wall core that takes part in a T or cross join. It holds the core width, the core
 * curve and the join info it came from, and it tests whether two such members come close enough to
 * meet. IsIntersecting does the geometric check. WallAndInteger keeps a list of these members and
 * picks the widest one as the main core.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public class TJoinCrossMember
    {
        public double CoreWidth
        {
            get { return _coreWidth; }
            set { _coreWidth = value; }
        }

        public Curve CoreCurve
        {
            get { return _coreCurve; }
            set { _coreCurve = value; }
        }
        public WallAndInteger Info
        {
            get { return _info; }
            set { _info = value; }
        }

        /// <summary>
        /// Starts at 0 and is replaced by the constructor. Every width test in IsIntersecting
        /// compares against half of this value.
        /// </summary>
        double _coreWidth = 0;
        WallAndInteger _info;
        Curve _coreCurve;

        public TJoinCrossMember(double coreWidth, Curve coreCurve, WallAndInteger info)
        {
            _coreWidth = coreWidth;
            _coreCurve = coreCurve;
            _info = info;

        }

        /// <summary>
        /// Returns true when either member's nearer end lies within the other's core band. Returns
        /// false for null input, or when any step throws, because the catch swallows all
        /// exceptions.
        /// </summary>
        public bool IsIntersecting(TJoinCrossMember otherMember)
        {
            try
            {
                if(otherMember != null)
                {
                    // Each plane is built from the cross product of a curve's vector with the Z
                    // axis and that curve's start point. plane1 belongs to the other member and
                    // plane2 belongs to this one.
                    Plane plane1 = PlaneUtils.NewPlane(otherMember.CoreCurve.GetVectorOfCurve().CrossProduct(XYZ.BasisZ), CurveUtils.GetEndPoint(otherMember.CoreCurve, 0));
                    Plane plane2 = PlaneUtils.NewPlane(CoreCurve.GetVectorOfCurve().CrossProduct(XYZ.BasisZ), CurveUtils.GetEndPoint(CoreCurve, 0));

                    // The distance from an end point to its projection is that point's distance
                    // from plane1. Of this member's two ends, the nearer one is kept.
                    XYZ point1 = ProjectionUtils.PointProjectionOnPlane(plane1, CurveUtils.GetEndPoint(CoreCurve, 0));
                    XYZ point2 = ProjectionUtils.PointProjectionOnPlane(plane1, CurveUtils.GetEndPoint(CoreCurve, 1));
                    double distance = point1.DistanceTo(CurveUtils.GetEndPoint(CoreCurve, 0));
                    if (point2.DistanceTo(CurveUtils.GetEndPoint(CoreCurve, 1)) < distance)
                        distance = point2.DistanceTo(CurveUtils.GetEndPoint(CoreCurve, 1));
                    // Example: CoreWidth 0.5 with the nearest end 0.2 from plane1 gives 0.2 <
                    // 0.25, so the result is true. The tolerance comparison also accepts a
                    // distance of exactly half the width.
                    if (distance < CoreWidth / 2 || DoubleUtilities.IsDoublesEqual(distance, CoreWidth / 2))
                        return true;

                    // The second test runs the other way. The other member's nearer end is
                    // measured against plane2, then widened by half this member's width before it
                    // is compared with half the other member's width.
                    point1 = ProjectionUtils.PointProjectionOnPlane(plane2, CurveUtils.GetEndPoint(otherMember.CoreCurve, 0));
                    point2 = ProjectionUtils.PointProjectionOnPlane(plane2, CurveUtils.GetEndPoint(otherMember.CoreCurve, 1));
                    distance = point1.DistanceTo(CurveUtils.GetEndPoint(otherMember.CoreCurve, 0));
                    if (point2.DistanceTo(CurveUtils.GetEndPoint(otherMember.CoreCurve, 1)) < distance)
                        distance = point2.DistanceTo(CurveUtils.GetEndPoint(otherMember.CoreCurve, 1));
                    // Example: this width 0.4, other width 1.0 and nearest end 0.25 from plane2
                    // give 0.25 + 0.2 = 0.45. That is under 0.5, so the result is true.
                    distance += CoreWidth / 2;
                    if (distance < otherMember.CoreWidth / 2 || DoubleUtilities.IsDoublesEqual(distance, otherMember.CoreWidth / 2))
                        return true;
                }


            }
            catch { }


            return false;
        }

    }
}
