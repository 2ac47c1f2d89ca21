/*
 * Angle helpers for Revit geometry. They measure unsigned angles with XYZ.AngleTo, which runs from
 * 0 to π, and counterclockwise angles around a plane normal with AngleOnPlaneTo, which runs from 0
 * to 2π. The results are then folded, snapped or given a sign to fit the range each caller needs.
 * Curve and element overloads reduce their input to an endpoint chord or a location Line and hand
 * it to the vector methods. Several methods swallow exceptions and return 0 or a given default, so
 * 0 can mean a real zero angle or a failure.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;

namespace BelveTra.Geometry
{
    public static class AngleUtils
    {
        /// <summary>
        /// Gives the counterclockwise angle from v to "to" around planeNormal, with optional
        /// snapping. Equal vectors skip every branch and fall through to 0, and any exception also
        /// returns 0.
        /// </summary>
        public static double GetAngleOnPlane(XYZ v, XYZ to, XYZ planeNormal, bool returnMin = false, bool return0if180 = false, bool return90if270 = false)
        {
            try
            {
                // A vector that AreEqualInAnyDirection matches with the normal has no direction on
                // the plane, so 0 is returned before the null checks.
                if (v.AreEqualInAnyDirection(planeNormal) || to.AreEqualInAnyDirection(planeNormal))
                {
                    return 0;
                }
                if (v != null && to != null && !PointUtils.IsTwoPointsEqualByDoubleComparison(v, to))
                {
                    // Opposite vectors are handled before AngleOnPlaneTo: π, or 0 when
                    // return0if180 asks to treat lines as undirected.
                    if (PointUtils.IsTwoPointsEqualByDoubleComparison(v, to.Negate()))
                    {
                        if (return0if180)
                        {
                            return 0;
                        }
                        return Math.PI;
                    }
                    if (!returnMin)
                    {
                        var angle = v.AngleOnPlaneTo(to, planeNormal);
                        // Results near 2π are snapped to 0, so a nearly complete turn reads as no
                        // turn.
                        if (Is0Or360(angle))
                        {
                            angle = 0;
                        }
                        if (return0if180 && Is0Or180(angle))
                        {
                            angle = 0;
                        }
                        if (return90if270 && angle.Is90Or270AnglePlusOrMinus())
                        {
                            angle = Math.PI / 2;
                        }
                        return angle;
                    }
                    // With returnMin the smaller of the two turning directions is used. For
                    // example, 300° from v to "to" gives 60° from "to" to v, so 60° is returned.
                    var v1 = v.AngleOnPlaneTo(to, planeNormal);
                    var v2 = to.AngleOnPlaneTo(v, planeNormal);
                    return Math.Min(v1, v2);
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Unlike GetAngleOnPlane, opposite vectors give 0 here. Otherwise the result is the
        /// smaller of the two counterclockwise angles, so it lies between 0 and π: 270° one way and
        /// 90° the other gives 90°.
        /// </summary>
        public static double GetSmallestAngleOnPlane(this XYZ v, XYZ to, XYZ planeNormal)
        {
            try
            {
                if (v != null && to != null && !PointUtils.IsTwoPointsEqualByDoubleComparison(v, to))
                {
                    if (PointUtils.IsTwoPointsEqualByDoubleComparison(v, to.Negate()))
                    {
                        return 0;
                    }
                    var v1 = v.AngleOnPlaneTo(to, planeNormal);
                    var v2 = to.AngleOnPlaneTo(v, planeNormal);
                    return new List<double>() { v1, v2 }.Min();
                }
            }
            catch
            {
            }
            return 0;
        }

        public const double Degres89 = 1.55334303;

        /// <summary>90 degrees in radians (π / 2); HalfPiAngle is its other name.</summary>
        public const double PI_Div_2 = Math.PI / 2;
        public const double HalfPiAngle = PI_Div_2;
        public const double FullCircle = 2 * Math.PI;

        public static double FromDegreesToRadians(double degrees) => degrees * Math.PI / 180;

        /// <summary>
        /// Folds any angle of π or more to 2π − angle, so 300° becomes 60°. Angles below π are
        /// returned unchanged, and values above 2π come out negative.
        /// </summary>
        public static double RecalculateAngle(this double angle)
        {
            if (angle > 1.5 * Math.PI)
                angle = 2 * Math.PI - angle;
            else if (angle >= Math.PI)
                angle = 2 * Math.PI - angle;
            return angle;
        }

        /// <summary>
        /// True only for a finite number. NaN and either infinity give false.
        /// </summary>
        public static bool IsValid(this double angleTan)
        {
            try
            {
                return !(double.IsInfinity(angleTan) || double.IsNaN(angleTan)
                    || double.IsNegativeInfinity(angleTan) || double.IsPositiveInfinity(angleTan));
            }
            catch
            {
            }
            return true;
        }

        public static bool IsAngle0(double angle)
        {
            try
            {
                // The distance to 2π is taken as an absolute value, so angles just above a full
                // turn also count as 0.
                if (Math.Abs(angle) < 0.001 || Math.Abs(2 * Math.PI - angle) < 0.001)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Unsigned angle between the vectors GetVectorOfCurve returns for each curve, from 0 to π.
        /// </summary>
        public static double CurveAngle(Curve oCurve1, Curve oCurve2)
        {
            XYZ v1 = oCurve1.GetVectorOfCurve();
            XYZ v2 = oCurve2.GetVectorOfCurve();
            return v1.AngleTo(v2);
        }

        public static double CurveAngle(Curve oCurve1, XYZ vec)
        {
            // Uses the chord from start to end without normalizing it, which AngleTo does not need
            // because only direction matters.
            XYZ v1 = CurveUtils.GetEndPoint(oCurve1, 1) - CurveUtils.GetEndPoint(oCurve1, 0);
            return v1.AngleTo(vec);
        }

        public static double GetAngleWithHorizontalPlain(this Element element)
        {
            // Only a location curve that is a Line is measured. Arcs, point-based elements and
            // missing locations give 0.
            Line location = LocationUtils.GetLocationCurveCurve(element) as Line;
            if (location != null)
            {
                return GetAngleWithHorizontalPlain(location);
            }
            return 0;
        }

        /// <summary>
        /// Elevation of the line's chord above the horizontal, from 0 to π/2. A negative value is
        /// returned only when returnMinusValuesAlso is set and the line was drawn downward.
        /// </summary>
        public static double GetAngleWithHorizontalPlain(Curve line, bool returnMinusValuesAlso = false)
        {
            try
            {
                if (line != null)
                {
                    XYZ point1 = CurveUtils.GetEndPoint(line, 0);
                    XYZ point2 = CurveUtils.GetEndPoint(line, 1);

                    XYZ tempVec;
                    XYZ tempP1;
                    XYZ tempP2;
                    bool modified = false;

                    // End heights within 0.001 of each other count as flat.
                    if (Math.Abs(point1.Z - point2.Z) < 0.001)
                    {
                        return 0;
                    }
                    else if (point1.Z < point2.Z)
                    {
                        // The direction is always taken from the lower end to the upper end, so
                        // the angle to its horizontal projection never exceeds π/2. modified
                        // records that the line ran downward.
                        tempVec = (point2 - point1).Normalize();
                        tempP1 = new XYZ(point1.X, point1.Y, 0);
                        tempP2 = new XYZ(point2.X, point2.Y, 0);
                    }
                    else
                    {
                        tempVec = (point1 - point2).Normalize();
                        tempP1 = new XYZ(point2.X, point2.Y, 0);
                        tempP2 = new XYZ(point1.X, point1.Y, 0);
                        modified = true;
                    }

                    // Projected ends that meet mean the line is vertical, so π/2 is returned
                    // without normalizing a zero vector.
                    if (Math.Abs(tempP2.DistanceTo(tempP1)) < 0.001)
                    {
                        return Math.PI / 2;
                    }

                    XYZ vector = (tempP2 - tempP1).Normalize();

                    // Example: from (0,0,0) to (1,0,1), tempVec is (0.707,0,0.707) and vector is
                    // (1,0,0), giving π/4. The reversed line gives −π/4 when negatives are
                    // requested.
                    double angle = tempVec.AngleTo(vector);
                    if (returnMinusValuesAlso & modified)
                        angle *= -1;

                    return angle;
                }
            }
            catch (Exception)
            { }
            return 0;
        }

        public static double GetAngleWithPlain(this Element element, Plane plane)
        {
            Line location = LocationUtils.GetLocationCurveCurve(element) as Line;
            if (location != null)
            {
                return GetAngleWithPlain(location, plane);
            }
            return 0;
        }
        /// <summary>
        /// Angle between the line direction and its projection onto the plane, from 0 to π/2. A
        /// sign is added only when returnMinusValuesAlso is set.
        /// </summary>
        public static double GetAngleWithPlain(Line line, Plane plane, bool returnMinusValuesAlso = false)
        {
            try
            {
                if (line != null)
                {
                    XYZ point1 = LineUtils.GetEndPoint(line, 0);
                    XYZ point2 = LineUtils.GetEndPoint(line, 1);

                    // Equal end heights return 0 at once when the plane itself is horizontal.
                    if (Math.Abs(point1.Z - point2.Z) < 0.001 && Math.Abs(Math.Abs(plane.Normal.Z) - 1) < 0.001)
                    {
                        return 0;
                    }

                    XYZ lineVector = line.Direction;
                    // GetVectorOnPlane supplies the projection. The early returns below handle the
                    // two limits, a line lying in the plane and a line along the normal.
                    XYZ flatProjectionVector = lineVector.GetVectorOnPlane(plane);

                    if (lineVector.IsVectorsPerpendicular(plane.Normal))
                    {
                        return 0;
                    }
                    // A zero projection means the line runs along the normal, so the angle is a
                    // right angle.
                    if (flatProjectionVector.IsVectorsEqualAnySideByPointCompare(XYZ.Zero))
                    {
                        return Math.PI / 2;
                    }

                    double angle = lineVector.AngleTo(flatProjectionVector);

                    if (returnMinusValuesAlso)
                    {
                        // The angle becomes negative when IsVectorPointingToSide reports that the
                        // direction does not point to the normal's side.
                        var isPointingToNormalSide = lineVector.IsVectorPointingToSide(plane.Normal, 0);
                        if (!isPointingToNormalSide)
                        {
                            angle *= -1;
                        }
                    }
                    return angle;
                }
            }
            catch (Exception)
            { }
            return 0;
        }

        /// <summary>
        /// Returns null, not 0, when either vector is null or AngleTo throws, so callers can tell a
        /// failure from a zero angle.
        /// </summary>
        public static double? GetAngleNullable(XYZ vector1, XYZ vector2)
        {
            try
            {
                if (vector1 != null && vector2 != null)
                {
                    return vector1.AngleTo(vector2);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// No null check: a null vector or an exception yields defaultValue.
        /// </summary>
        public static double GetAngle(XYZ vector1, XYZ vector2, double defaultValue = 0)
        {
            try
            {
                return vector1.AngleTo(vector2);
            }
            catch (Exception)
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Elevation of a direction above the horizontal plane, from 0 to π/2 and never negative.
        /// </summary>
        public static double SlopeAngle(this XYZ direction)
        {
            XYZ normDirection = direction.Normalize();
            XYZ flat = new XYZ(normDirection.X, normDirection.Y, 0);
            // A horizontal part shorter than 0.01 of the unit vector means it lies within about
            // 0.57° of vertical, which is treated as exactly π/2.
            if (flat.GetLength() < 0.01)
            {
                return Math.PI / 2;
            }
            else
            {
                flat = flat.Normalize();
                // Example: (3,0,4) normalizes to (0.6,0,0.8), its flat part is (1,0,0), and the
                // result is acos(0.6) ≈ 0.927 rad.
                return normDirection.AngleTo(flat);
            }
        }

        public static double SlopeAngle(this Curve curve)
        {
            XYZ direction = CurveUtils.GetEndPoint(curve, 1) - CurveUtils.GetEndPoint(curve, 0);
            return SlopeAngle(direction);
        }

        /// <summary>
        /// Same as ConnectedLinesHorAngleOnPlane, measured around the world Z axis.
        /// </summary>
        public static double ConnectedLinesHorAngle(Curve oLineMain, Curve oLineOther, Document oDocument = null)
        {
            return ConnectedLinesHorAngleOnPlane(oLineMain, oLineOther, new XYZ(0, 0, 1), oDocument);
        }

        /// <summary>
        /// Measures the angle at the endpoint two curves share, with both vectors pointing away
        /// from that joint. Curves with no endpoints within 0.01 of each other give 0.
        /// </summary>
        public static double ConnectedLinesHorAngleOnPlane(Curve oLineMain, Curve oLineOther, XYZ normal, Document oDocument = null)
        {
            if (oLineMain == null | oLineOther == null)
            {
                return 0;
            }
            bool main0 = false;
            bool main1 = false;
            bool other0 = false;
            bool other1 = false;

            // The pairs are tested in a fixed order: main start with other start, main start with
            // other end, main end with other start, then main end with other end. Only the first
            // match is used.
            if (CurveUtils.GetEndPoint(oLineMain, 0).DistanceTo(CurveUtils.GetEndPoint(oLineOther, 0)) < 0.01)
            {
                main0 = true;
                other0 = true;
            }
            else if (CurveUtils.GetEndPoint(oLineMain, 0).DistanceTo(CurveUtils.GetEndPoint(oLineOther, 1)) < 0.01)
            {
                main0 = true;
                other1 = true;
            }
            else if (CurveUtils.GetEndPoint(oLineMain, 1).DistanceTo(CurveUtils.GetEndPoint(oLineOther, 0)) < 0.01)
            {
                main1 = true;
                other0 = true;
            }
            else if (CurveUtils.GetEndPoint(oLineMain, 1).DistanceTo(CurveUtils.GetEndPoint(oLineOther, 1)) < 0.01)
            {
                main1 = true;
                other1 = true;
            }

            if ((!main0 && !main1) | (!other0 && !other1))
            {
                return 0;
            }

            XYZ vec1 = null;
            XYZ vec2 = null;

            if (main0)
                vec1 = CurveUtils.GetEndPoint(oLineMain, 1) - CurveUtils.GetEndPoint(oLineMain, 0);
            else
                vec1 = CurveUtils.GetEndPoint(oLineMain, 0) - CurveUtils.GetEndPoint(oLineMain, 1);

            if (other0)
                vec2 = CurveUtils.GetEndPoint(oLineOther, 1) - CurveUtils.GetEndPoint(oLineOther, 0);
            else
                vec2 = CurveUtils.GetEndPoint(oLineOther, 0) - CurveUtils.GetEndPoint(oLineOther, 1);

            double angle = 0;

            // The order of the arguments depends on which end of the main curve is shared. At its
            // start the angle is measured from the other curve to the main one, and at its end
            // from the main curve to the other.
            if (main0)
                angle = HorAngleOnPlane(vec2, vec1, normal, CurveUtils.GetEndPoint(oLineMain, 0), oDocument);
            else
                angle = HorAngleOnPlane(vec1, vec2, normal, CurveUtils.GetEndPoint(oLineMain, 1), oDocument);

            // Passing a Document draws the vectors at the main curve's start and opens a modal
            // message box showing the angle, which halts execution until it is dismissed.
            if (oDocument != null)
            {
                if (main0)
                {
                    DrawUtils.DrawVector(oDocument, CurveUtils.GetEndPoint(oLineMain, 0), vec1);
                    DrawUtils.DrawVector(oDocument, CurveUtils.GetEndPoint(oLineMain, 0), vec2);
                }
                else
                {
                    DrawUtils.DrawVector(oDocument, CurveUtils.GetEndPoint(oLineMain, 0), vec1);
                    DrawUtils.DrawVector(oDocument, CurveUtils.GetEndPoint(oLineMain, 0), vec2);
                }
                DrawUtils.DrawVector(oDocument, CurveUtils.GetEndPoint(oLineMain, 0), normal);
                Microsoft.VisualBasic.Interaction.MsgBox(angle);
            }

            return angle;
        }

        /// <summary>
        /// Vectors whose normalized Z is about 1 or -1 are treated as vertical and give 0.
        /// </summary>
        public static double HorAngleOnPlane(XYZ vectorFrom, XYZ vectorTo, XYZ normal, XYZ point = null, Document oDocument = null)
        {
            // The vertical test below looks at world Z whatever normal is passed.
            XYZ vector1 = vectorFrom.Normalize();
            XYZ vector2 = vectorTo.Normalize();
            if (Math.Abs(Math.Abs(vector1.Z) - 1) < 0.01)
            {
                return 0;
            }
            else if (Math.Abs(Math.Abs(vector2.Z) - 1) < 0.01)
            {
                return 0;
            }

            XYZ normDir = normal.Normalize();

            // Counterclockwise angle around the normalized normal, from 0 to 2π. Drawing and the
            // message box happen only when both point and oDocument are given, with the vectors
            // drawn three times longer.
            var angle = vector1.AngleOnPlaneTo(vector2, normDir);
            if (point != null && oDocument != null)
            {
                DrawUtils.DrawVector(oDocument, point, vector1 * 3);
                DrawUtils.DrawVector(oDocument, point, vector2 * 3);
                DrawUtils.DrawVector(oDocument, point, normDir * 3);
                Microsoft.VisualBasic.Interaction.MsgBox(angle);
            }

            return angle;
        }

        /// <summary>
        /// AngleTo gives the same value in either order, and the angle to −v2 is π − θ, so the
        /// result is min(θ, π − θ). That is the angle between the two lines regardless of
        /// direction, from 0 to π/2: 120° gives 60°.
        /// </summary>
        public static double GetMinAngle(this XYZ v1, XYZ v2)
        {
            var r1 = v1.AngleTo(v2);
            var r2 = v2.AngleTo(v1);
            var r3 = v1.AngleTo(v2.Negate());
            var r4 = v2.Negate().AngleTo(v1);
            var list = new List<double>() { r1, r2, r3, r4 };
            return list.Min();
        }

        /// <summary>
        /// Takes the least of four counterclockwise angles, which folds the result to 0 to π/2. For
        /// example, v1→v2 = 100° gives v2→v1 = 260°, v1→−v2 = 280° and −v2→v1 = 80°, so 80° is
        /// returned.
        /// </summary>
        public static double GetMinAngleOnPlane(XYZ v1, XYZ v2, XYZ planeNormal)
        {
            var v1v2 = v1.AngleOnPlaneTo(v2, planeNormal);
            var v2v1 = v2.AngleOnPlaneTo(v1, planeNormal);
            var v1v2n = v1.AngleOnPlaneTo(v2.Negate(), planeNormal);
            var v2nv1 = v2.Negate().AngleOnPlaneTo(v1, planeNormal);
            var list = new List<double>() { v1v2, v2v1, v1v2n, v2nv1 };
            
            return list.Min();
        }


        /// <summary>
        /// Both orders give the same AngleTo result, so this is the plain unsigned angle from 0 to
        /// π.
        /// </summary>
        public static double GetSmallestAngle(XYZ v1, XYZ v2)
        {
            var r1 = v1.AngleTo(v2);
            var r2 = v2.AngleTo(v1);
            var list = new List<double>() { r1, r2 };
            return list.Min();
        }

        /// <summary>
        /// The smaller of the two counterclockwise turns around the given normal, from 0 to π.
        /// </summary>
        public static double GetMinAngle(this XYZ v1, XYZ v2, XYZ plane)
        {
            var r1 = v1.AngleOnPlaneTo(v2,plane);
            var r2 = v2.AngleOnPlaneTo(v1, plane);
            var list = new List<double>() { r1, r2 };
            return list.Min();
        }

        /// <summary>
        /// When the dot product is zero or positive the angle is at most π/2, so GetMinAngle's
        /// min(θ, π − θ) is θ itself. Otherwise the unsigned angle above π/2 is returned. Both
        /// branches give the AngleTo value.
        /// </summary>
        public static double GetRealAngle(this XYZ v1, XYZ v2)
        {
            var dotProduct = v1.DotProduct(v2);
            if (dotProduct > 0 || dotProduct.IsDoublesEqual(0))
            {
                return GetMinAngle(v1, v2);
            }
            var a1 = v1.AngleTo(v2);
            var a2 = v2.AngleTo(v1);
            var list = new List<double>() { a1, a2 };
            return list.Min();
        }

        /// <summary>
        /// The branch is chosen by the 3D dot product, not by the projected vectors. A non-negative
        /// dot folds the result to 0 to π/2; otherwise the smaller of the two counterclockwise
        /// turns is returned, up to π.
        /// </summary>
        public static double GetRealAngleOnPlane(XYZ v1, XYZ v2, XYZ planeNormal)
        {
            var dotProduct = v1.DotProduct(v2);
            if (dotProduct > 0 || dotProduct.IsDoublesEqual(0))
            {
                return GetMinAngleOnPlane(v1, v2,planeNormal);
            }

            var a1 = v1.AngleOnPlaneTo(v2, planeNormal);
            var a2 = v2.AngleOnPlaneTo(v1, planeNormal);
            var list = new List<double>() { a1, a2 };
            return list.Min();
        }




        /// <summary>
        /// Starts from the direction-free angle between the vectors, from 0 to π/2, and gives it a
        /// sign from the turn between them. No exception handling here.
        /// </summary>
        public static double GetMinSlopeWithSign(this XYZ current, XYZ next)
        {
            double slope = GetMinAngle(current, next);

            // The normal is flipped through −next when IsVectorPointingToSide reports that next
            // does not point to current's side. Around the flipped normal, the counterclockwise
            // angle from current to next becomes 2π minus the unflipped one.
            XYZ normal = current.CrossProduct(next).Normalize();
            if (!next.IsVectorPointingToSide(current))
            {
                normal = current.CrossProduct(next.Negate()).Normalize();
            }
            
            var turnAngle = current.AngleOnPlaneTo(next, normal);
            // && binds tighter than ||, and any turn above 270° is also above 90°, so this test
            // negates the slope exactly when the turn exceeds π/2.
            if (turnAngle > 0 && turnAngle > Math.PI / 2 || turnAngle > 270 * Math.PI / 180)
                slope = -slope;

            return slope;
        }

        /// <summary>
        /// Same sign rule as GetMinSlopeWithSign, but the magnitude comes from the plane-folded
        /// GetMinAngleOnPlane. Null input or an exception returns 0.
        /// </summary>
        public static double GetMinSlopeWithSignOnPlane(XYZ current, XYZ next, XYZ planeNormal)
        {
            double slope = 0;
            try
            {
                if (current != null && next != null && planeNormal != null)
                {
                    slope = GetMinAngleOnPlane(current, next,planeNormal);

                    XYZ normal = current.CrossProduct(next).Normalize();
                    if (!next.IsVectorPointingToSide(current))
                    {
                        normal = current.CrossProduct(next.Negate()).Normalize();
                    }

                    var turnAngle = current.AngleOnPlaneTo(next, normal);
                    if (turnAngle > 0 && turnAngle > Math.PI / 2 || turnAngle > 270 * Math.PI / 180)
                        slope = -slope;
                }

            }
            catch
            {
            }

            return slope;
        }

        /// <summary>
        /// Signed angle, within the measure plane, between the line's in-plane perpendicular and
        /// the cut plane's trace in that plane. Null input or an exception returns 0.
        /// </summary>
        public static double GetMinSlopeWithSignToCutPlane(XYZ currentDirection, XYZ cutPlaneNormal, XYZ measurePlaneNormal)
        {
            double slope = 0;
            try
            {
                if (currentDirection != null && cutPlaneNormal != null && measurePlaneNormal != null)
                {
                    // The cross product of the two normals is a direction lying in both planes,
                    // the line where the cut plane meets the measure plane.
                    XYZ measureNorm = cutPlaneNormal.CrossProduct(measurePlaneNormal).Normalize();

                    XYZ lineNorm = currentDirection.CrossProduct(measurePlaneNormal).Normalize().Negate();
                    
                    // Angles to a direction and to its negation differ by π, so the smaller of the
                    // two lies from 0 to just under π.
                    slope = DoubleUtilities.GetMin(lineNorm.AngleOnPlaneTo(measureNorm, measurePlaneNormal),lineNorm.AngleOnPlaneTo(measureNorm.Negate(), measurePlaneNormal));

                    // Values up to π/2 come back negated and larger ones become π − slope. For
                    // example, 0.3 gives −0.3 and 2.0 gives about 1.14.
                    if(DoubleUtilities.IsBetween(slope,0,Math.PI/2))
                    {
                        slope = -slope;
                    }
                    else
                    {
                        slope = Math.PI - slope;
                    }
                }

            }
            catch
            {
            }

            return slope;
        }

        /// <summary>
        /// Uses the same construction as GetMinSlopeWithSignToCutPlane, with the line perpendicular
        /// not negated and the opposite sign rule. Null input or an exception returns 0.
        /// </summary>
        public static double GetMinSlopeWithSignOnPlaneV2(XYZ lcVec,  XYZ cutPlaneNormal, XYZ hPlaneNormal)
        {
            double slope = 0;
            try
            {
                if (lcVec != null && cutPlaneNormal != null && hPlaneNormal != null)
                {

                    XYZ lineNorm = lcVec.CrossProduct(hPlaneNormal).Normalize();

                    XYZ currProjectedToFacePlaneVector = cutPlaneNormal.CrossProduct(hPlaneNormal).Normalize();

                    slope = DoubleUtilities.GetMin(lineNorm.AngleOnPlaneTo(currProjectedToFacePlaneVector, hPlaneNormal), lineNorm.AngleOnPlaneTo(currProjectedToFacePlaneVector.Negate(), hPlaneNormal));

                    // Values up to π/2 are kept and larger ones map to −(π − slope). For example,
                    // 0.3 stays 0.3 and 2.0 gives about −1.14.
                    if (!DoubleUtilities.IsBetween(slope, 0, Math.PI / 2))
                    {
                        slope = -(Math.PI - slope);
                    }
                }
            }
            catch
            {
            }

            return slope;
        }

        /// <summary>
        /// Derives a rotation from the flattened HandOrientation and FacingOrientation against the
        /// flattened heightVector. An exception returns the value reached so far, or 0 if the first
        /// step fails.
        /// </summary>
        public static double GetFamilyRotateAngle(XYZ heightVector, FamilyInstance oFamilyInstance)
        {
            double angle = 0;
            try
            {
                angle = oFamilyInstance.HandOrientation.GetXYZWithZ(0).AngleTo(heightVector.GetXYZWithZ(0));
                double angle2 = oFamilyInstance.FacingOrientation.GetXYZWithZ(0).AngleTo(heightVector.GetXYZWithZ(0));
                // A facing within π/2 of the height vector mirrors the hand angle to 2π − angle,
                // and anything above π/2 is then shifted by −π. For example, hand 0.5 with facing
                // 1.0 gives 2π − 0.5 ≈ 5.78, then 5.78 − π ≈ 2.64. Hand 0.5 with facing 2.0 stays
                // 0.5.
                if (angle2 <= Math.PI / 2)
                {
                    angle = 2 * Math.PI - angle;
                }
                if (angle > Math.PI / 2)
                {
                    angle = -(Math.PI - angle);
                }
                // A hand angle of 0 with facing within π/2 becomes 2π, then π, and this check
                // turns it into 0.
                if (BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(2 * Math.PI, angle) || BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(Math.PI, angle))
                {
                    angle = 0;
                }
            }
            catch { }

            return angle;
        }

        /// <summary>
        /// True for any multiple of π/2 within 0.001 by remainder; values just under a multiple
        /// leave a remainder near π/2 and are caught by that too.
        /// </summary>
        public static bool IsAnglePerpendicular(double p)
        {
            try
            {
                // C# % keeps the sign of the dividend, and Abs lets negative angles such as −π/2
                // pass the same test.
                if (Math.Abs(p % (Math.PI / 2)) < 0.001 || Math.PI / 2 - Math.Abs(p % (Math.PI / 2)) < 0.001)
                {
                    return true;
                }
                if ((Math.PI / 2).IsDoublesEqual(p))
                {
                    return true;
                }

            }
            catch { }

            return false;
        }

        public static bool IsAngle90(double angle)
        {
            return angle.IsDoublesEqual(Math.PI / 2);
        }

        public static bool IsAngle180(double angle)
        {
            return angle.IsDoublesEqual(Math.PI);
        }

        public static bool Is0Or180(double angle)
        {
            return angle.IsDoublesEqual(0) || angle.IsDoublesEqual(Math.PI);
        }

        public static bool Is0Or360(double angle)
        {
            return angle.IsDoublesEqual(0) || angle.IsDoublesEqual(2 * Math.PI);
        }

        public static bool Is0Or90(double angle)
        {
            return angle.IsDoublesEqual(0) || angle.IsDoublesEqual(Math.PI / 2);
        }



        /// <summary>
        /// The difference is not reduced modulo 2π. Angles 0.1 and π + 0.1 match, but 0.1 and 2π +
        /// 0.1 differ by 2π and do not.
        /// </summary>
        public static bool IsAngleDifference0Or180(this double angle1, double angle2)
        {
            var diff = Math.Abs(angle1 - angle2);
            return diff.IsDoublesEqual(0) || diff.IsDoublesEqual(Math.PI);
        }

        public static bool IsAngle90OrMore(double angle)
        {
            // True from π/2 upward, with equality judged by IsMoreOrEqual.
            return angle.IsMoreOrEqual(Math.PI / 2);
        }
    }
}
