/*
 * Tests whether a straight segment meets an axis-aligned box given by its min corner B1 and max
 * corner B2, and measures the gap between two parallel curves. IsLineIntersectingBox rounds its
 * inputs and rejects segments that lie wholly beyond one face. It then either accepts a start
 * point inside the box or looks for a crossing, using GetIntersection on each of the six face
 * planes and InBox on that face's bounds. The checkForIsEqual flag chooses between counting mere
 * contact with the box surface as a hit and requiring the segment to pass through the interior.
 * _threshold is the shared tolerance for the face-plane checks that reject surface-only contact.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Utilities;
using System;
using System.Linq;

namespace BelveTra.Revit.Extentions.Calculate.Intersections
{
    public class IntersectUtil
    {
        /// <summary>
        /// Tolerance passed to DoubleUtilities.IsDoublesEqual when deciding whether a point lies on
        /// a face plane; it is public and static, so changing it affects every caller.
        /// </summary>
        public static double _threshold = 1e-05;
        /// <summary>
        /// Every comparison assumes B1 holds the smallest and B2 the largest coordinate on each
        /// axis. With checkForIsEqual true, touching the surface counts. With false, a segment that
        /// only runs along a face, edge or corner is rejected. Hit is written through ref.
        /// </summary>
        public static bool IsLineIntersectingBox(XYZ B1, XYZ B2, XYZ L1, XYZ L2, ref XYZ Hit, bool checkForIsEqual)
        {
            // Keeps the caller's choice, because checkForIsEqual itself is overwritten before the
            // face tests below.
            var _checkForIsEqual = checkForIsEqual;

            // Rounding to five decimals, e.g. 1.2345678 to 1.23457, lets the exact == comparisons
            // further down treat nearly equal coordinates as the same.
            B1 = new XYZ(Math.Round(B1.X, 5), Math.Round(B1.Y, 5), Math.Round(B1.Z, 5));
            B2 = new XYZ(Math.Round(B2.X, 5), Math.Round(B2.Y, 5), Math.Round(B2.Z, 5));
            L1 = new XYZ(Math.Round(L1.X, 5), Math.Round(L1.Y, 5), Math.Round(L1.Z, 5));
            L2 = new XYZ(Math.Round(L2.X, 5), Math.Round(L2.Y, 5), Math.Round(L2.Z, 5));


            // Both endpoints beyond the same face plane means the segment cannot reach the box;
            // e.g. with B1.X = 0, endpoints at x = -3 and x = -1 are rejected here.
            if ((L2.X < B1.X) && (L1.X < B1.X)) return false;
            if ((L2.X > B2.X) && (L1.X > B2.X)) return false;
            if ((L2.Y < B1.Y) && (L1.Y < B1.Y)) return false;
            if ((L2.Y > B2.Y) && (L1.Y > B2.Y)) return false;
            if ((L2.Z < B1.Z) && (L1.Z < B1.Z)) return false;
            if ((L2.Z > B2.Z) && (L1.Z > B2.Z)) return false;
            
            if (checkForIsEqual)
            {
                if ((L1.X >= B1.X) && (L1.X <= B2.X) && (L1.Y >= B1.Y) && (L1.Y <= B2.Y) && (L1.Z >= B1.Z) && (L1.Z <= B2.Z))
                {
                    Hit = L1;
                    return true;
                }
            }
            else
            {
                // When contact does not count, an inside start is accepted only if the inside part
                // of the segment does not lie on one face. The second point of that part is L2 if
                // L2 is inside, or else a face-plane crossing.
                if ((L1.X >= B1.X) && (L1.X <= B2.X) && (L1.Y >= B1.Y) && (L1.Y <= B2.Y) && (L1.Z >= B1.Z) && (L1.Z <= B2.Z))
                {
                    Hit = L1;
                    XYZ intersectionPoint = null;
                    if ((L2.X >= B1.X) && (L2.X <= B2.X) && (L2.Y >= B1.Y) && (L2.Y <= B2.Y) && (L2.Z >= B1.Z) && (L2.Z <= B2.Z)) intersectionPoint = L2;
                    // Crossings here need a strict sign change. The if body is empty; the result
                    // is whatever GetIntersection last wrote to intersectionPoint through ref.
                    if (intersectionPoint is null)
                        if (
                            GetIntersection(L1.X - B1.X, L2.X - B1.X, L1, L2, ref intersectionPoint, true) && InBox(intersectionPoint, B1, B2, 1, true) ||
                            GetIntersection(L1.Y - B1.Y, L2.Y - B1.Y, L1, L2, ref intersectionPoint, true) && InBox(intersectionPoint, B1, B2, 2, true) ||
                            GetIntersection(L1.Z - B1.Z, L2.Z - B1.Z, L1, L2, ref intersectionPoint, true) && InBox(intersectionPoint, B1, B2, 3, true) ||
                            GetIntersection(L1.X - B2.X, L2.X - B2.X, L1, L2, ref intersectionPoint, true) && InBox(intersectionPoint, B1, B2, 1, true) ||
                            GetIntersection(L1.Y - B2.Y, L2.Y - B2.Y, L1, L2, ref intersectionPoint, true) && InBox(intersectionPoint, B1, B2, 2, true) ||
                            GetIntersection(L1.Z - B2.Z, L2.Z - B2.Z, L1, L2, ref intersectionPoint, true) && InBox(intersectionPoint, B1, B2, 3, true)
                        ) { }
                    if (intersectionPoint is not null)
                    {
                        // Exact tests, valid after rounding: if both points share a Z value on the
                        // bottom or top face, the inside part lies in that face and only touches
                        // the box.
                        if ((Hit.X == intersectionPoint.X) && (Hit.Z == intersectionPoint.Z) && ((Hit.Z == B1.Z) || (Hit.Z == B2.Z)))
                        {
                            Hit = null;
                            return false;
                        }
                        if ((Hit.Y == intersectionPoint.Y) && (Hit.Z == intersectionPoint.Z) && ((Hit.Z == B1.Z) || (Hit.Z == B2.Z)))
                        {
                            Hit = null;
                            return false;
                        }
                        if ((Hit.Z == intersectionPoint.Z) && ((Hit.Z == B1.Z)
                                                               || (Hit.Z == B2.Z)
                        ))
                        {
                            Hit = null;
                            return false;
                        }

                        // Same idea with tolerance on all three axes: if both points sit on the
                        // same face plane, judged by IsDoublesEqual against B1 or B2 on one axis,
                        // the inside part lies on that face.
                        var checkHitIsEqualFirstBorder = DoubleUtilities.IsDoublesEqual(Hit.Z, B1.Z, _threshold) &&
                                                         DoubleUtilities.IsDoublesEqual(intersectionPoint.Z, B1.Z, _threshold);
                        var checkHitIsEqualSecondBorder = DoubleUtilities.IsDoublesEqual(Hit.Z, B2.Z, _threshold) &&
                                                         DoubleUtilities.IsDoublesEqual(intersectionPoint.Z, B2.Z, _threshold);
                        var checkHitIsEqualZ = checkHitIsEqualFirstBorder || checkHitIsEqualSecondBorder;

                        var checkHitIsEqualFirstBorder1 = DoubleUtilities.IsDoublesEqual(Hit.X, B1.X, _threshold) &&
                                                         DoubleUtilities.IsDoublesEqual(intersectionPoint.X, B1.X, _threshold);
                        var checkHitIsEqualSecondBorder1 = DoubleUtilities.IsDoublesEqual(Hit.X, B2.X, _threshold) &&
                                                          DoubleUtilities.IsDoublesEqual(intersectionPoint.X, B2.X, _threshold);
                        var checkHitIsEqualX = checkHitIsEqualFirstBorder1 || checkHitIsEqualSecondBorder1;

                        var checkHitIsEqualFirstBorder2 = DoubleUtilities.IsDoublesEqual(Hit.Y, B1.Y, _threshold) &&
                                                          DoubleUtilities.IsDoublesEqual(intersectionPoint.Y, B1.Y, _threshold);
                        var checkHitIsEqualSecondBorder2 = DoubleUtilities.IsDoublesEqual(Hit.Y, B2.Y, _threshold) &&
                                                           DoubleUtilities.IsDoublesEqual(intersectionPoint.Y, B2.Y, _threshold);
                        var checkHitIsEqualY = checkHitIsEqualFirstBorder2 || checkHitIsEqualSecondBorder2;

                        if (checkHitIsEqualZ || checkHitIsEqualX || checkHitIsEqualY)
                        {
                            Hit = null;
                            return false;
                        }

                        return true;
                    }
                }
            }
            
            // From here every face test uses closed face bounds, whatever the caller passed, and
            // needs a strict sign change only when contact does not count. This is reached when
            // the start is outside, or when no second point was found.
            checkForIsEqual = true;
            // Tries the face planes in the order min X, Y, Z, then max X, Y, Z, and stops at the
            // first crossing that lies inside that face's closed bounds, leaving it in Hit.
            if (
                GetIntersection(L1.X - B1.X, L2.X - B1.X, L1, L2, ref Hit, !_checkForIsEqual) && InBox(Hit, B1, B2, 1, checkForIsEqual) ||
                GetIntersection(L1.Y - B1.Y, L2.Y - B1.Y, L1, L2, ref Hit, !_checkForIsEqual) && InBox(Hit, B1, B2, 2, checkForIsEqual) ||
                GetIntersection(L1.Z - B1.Z, L2.Z - B1.Z, L1, L2, ref Hit, !_checkForIsEqual) && InBox(Hit, B1, B2, 3, checkForIsEqual) ||
                GetIntersection(L1.X - B2.X, L2.X - B2.X, L1, L2, ref Hit, !_checkForIsEqual) && InBox(Hit, B1, B2, 1, checkForIsEqual) ||
                GetIntersection(L1.Y - B2.Y, L2.Y - B2.Y, L1, L2, ref Hit, !_checkForIsEqual) && InBox(Hit, B1, B2, 2, checkForIsEqual) ||
                GetIntersection(L1.Z - B2.Z, L2.Z - B2.Z, L1, L2, ref Hit, !_checkForIsEqual) && InBox(Hit, B1, B2, 3, checkForIsEqual)
            )
            {


                // A crossing that lies on two or three face planes at once is on an edge or
                // corner, and with contact not counting it is not a hit. E.g. Hit on x = B1.X and
                // y = B2.Y gives a count of 2.
                if (!_checkForIsEqual)
                {
                    var checkHitIsEqualFirstBorder = DoubleUtilities.IsDoublesEqual(Hit.Z, B1.Z, _threshold);
                    var checkHitIsEqualSecondBorder = DoubleUtilities.IsDoublesEqual(Hit.Z, B2.Z, _threshold);
                    var checkHitIsEqualZ = checkHitIsEqualFirstBorder || checkHitIsEqualSecondBorder;

                    var checkHitIsEqualFirstBorder1 = DoubleUtilities.IsDoublesEqual(Hit.X, B1.X, _threshold);
                    var checkHitIsEqualSecondBorder1 = DoubleUtilities.IsDoublesEqual(Hit.X, B2.X, _threshold);
                    var checkHitIsEqualX = checkHitIsEqualFirstBorder1 || checkHitIsEqualSecondBorder1;

                    var checkHitIsEqualFirstBorder2 = DoubleUtilities.IsDoublesEqual(Hit.Y, B1.Y, _threshold);
                    var checkHitIsEqualSecondBorder2 = DoubleUtilities.IsDoublesEqual(Hit.Y, B2.Y, _threshold);
                    var checkGetIntersectionIsEqualY = checkHitIsEqualFirstBorder2 || checkHitIsEqualSecondBorder2;


                    if (Truth(checkHitIsEqualZ, checkHitIsEqualX, checkGetIntersectionIsEqualY) >= 2)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the true values; used above to find how many face planes a point lies on.
        /// </summary>
        public static int Truth(params bool[] booleans) =>
            booleans.Count(b => b);
        /// <summary>
        /// True only when both endpoints lie in the closed box; since a box is convex, the whole
        /// segment is then inside.
        /// </summary>
        public static bool IsInBox(XYZ B1, XYZ B2, XYZ L1, XYZ L2)
        {
            if ((L1.X >= B1.X) && (L1.X <= B2.X) && (L1.Y >= B1.Y) && (L1.Y <= B2.Y) && (L1.Z >= B1.Z) && (L1.Z <= B2.Z))
            {
                if ((L2.X >= B1.X) && (L2.X <= B2.X) && (L2.Y >= B1.Y) && (L2.Y <= B2.Y) && (L2.Z >= B1.Z) && (L2.Z <= B2.Z))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// fDst1 and fDst2 are the signed offsets of P1 and P2 from one face plane along one axis.
        /// With checkForIsEqual true they need strictly opposite signs. With false, one of them may
        /// be zero, so an endpoint on the plane counts.
        /// </summary>
        public static bool GetIntersection(double fDst1, double fDst2, XYZ P1, XYZ P2, ref XYZ Hit, bool checkForIsEqual)
        {
            if (checkForIsEqual)
            {
                if ((fDst1 * fDst2) >= 0.0f)
                {
                    return false;
                }
            }
            else
            {
                if ((fDst1 * fDst2) > 0.0f)
                {
                    return false;
                }
            }
            
            // Guards the division below; under the non-strict rule both offsets can be zero,
            // meaning the segment lies in the plane.
            if (fDst1 == fDst2)
            {
                return false;
            }

            // Linear interpolation to the plane. E.g. for the plane x = 2, P1 (0,0,0) and P2
            // (5,0,0) give fDst1 = -2 and fDst2 = 3, so the fraction is 2/5 and Hit is (2,0,0).
            Hit = P1 + ((P2 - P1) * (-fDst1 / (fDst2 - fDst1)));
            
            return true;
        }
        /// <summary>
        /// Axis 1 is an X face, so Y and Z are checked; 2 is a Y face checking X and Z; 3 is a Z
        /// face checking X and Y. Any other Axis gives false. checkForIsEqual picks closed or open
        /// bounds.
        /// </summary>
        public static bool InBox(XYZ Hit, XYZ B1, XYZ B2, int Axis, bool checkForIsEqual = true)
        {
            if (checkForIsEqual)
            {
                if ((Axis == 1) && (Hit.Z >= B1.Z) && (Hit.Z <= B2.Z) && (Hit.Y >= B1.Y) && (Hit.Y <= B2.Y)) return true;
                if ((Axis == 2) && (Hit.Z >= B1.Z) && (Hit.Z <= B2.Z) && (Hit.X >= B1.X) && (Hit.X <= B2.X)) return true;
                if ((Axis == 3) && (Hit.X >= B1.X) && (Hit.X <= B2.X) && (Hit.Y >= B1.Y) && (Hit.Y <= B2.Y)) return true;
            }
            else
            {
                if ((Axis == 1) && (Hit.Z > B1.Z) && (Hit.Z < B2.Z) && (Hit.Y > B1.Y) && (Hit.Y < B2.Y)) return true;
                if ((Axis == 2) && (Hit.Z > B1.Z) && (Hit.Z < B2.Z) && (Hit.X > B1.X) && (Hit.X < B2.X)) return true;
                if ((Axis == 3) && (Hit.X > B1.X) && (Hit.X < B2.X) && (Hit.Y > B1.Y) && (Hit.Y < B2.Y)) return true;
            }

            return false;
        }
        
        /// <summary>
        /// For parallel curves, the perpendicular distance from curve1's start to the unbounded
        /// line through curve2 equals their gap. The result is 0 when either curve is null or a
        /// call throws, so 0 also stands for failure.
        /// </summary>
        public static double GetDistanceBetweenParallelLines(Document doc,Curve curve1, Curve curve2)
        {
            try
            {
                if ((curve1 != null) && (curve2 != null))
                {
                    Line line = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(curve2,0),VectorUtils.GetVectorOfCurve(curve2));
                    XYZ XYZ3 = ProjectionUtils.GetPointProjected(line,CurveUtils.GetEndPoint(curve1, 0));
                    return XYZ3.DistanceTo(CurveUtils.GetEndPoint(curve1,0));
                }
            }
            catch
            {
                // ignored
            }
            return 0.0;
        }

        
    }
}
