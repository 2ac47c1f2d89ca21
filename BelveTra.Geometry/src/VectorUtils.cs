/*
 * Static helpers for Revit XYZ vectors. They turn point pairs and curve endpoints into normalized
 * directions, flip a direction's sign by a fixed rule (upward, toward +X or toward +Y), and test
 * vectors for being vertical, horizontal, parallel, collinear, perpendicular or on one side of
 * another. They also read facing and hand orientations from walls, floors, family instances and
 * other elements. Most methods wrap their work in try/catch and return null, false, XYZ.Zero or a
 * default value when any step throws, so callers must check the result. Curve helpers read
 * endpoints through CurveUtils.GetEndPoint(curve, 0/1) and pass them to GetVector; the class holds
 * no fields, so no state is shared between calls.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Microsoft.VisualBasic;
using System;
using BelveTra.Utilities;

namespace BelveTra.Geometry
{
    public static class VectorUtils
    {
        public static XYZ NegateVector(XYZ v) => v.Negate();

        public static XYZ Normalize(XYZ v) => v.Normalize();

        /// <summary>
        /// Returns the unit direction from p0 to p1, or null when either point is null or
        /// normalization throws.
        /// </summary>
        public static XYZ GetVector(XYZ p0, XYZ p1)
        {
            try
            {
                if (p0 != null && p1 != null)
                {
                    return (p1 - p0).Normalize();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Lines and arcs give the normalized chord from end 0 to end 1, so for an arc this is the
        /// chord, not the tangent. For example, a quarter arc from (1,0,0) to (0,1,0) gives about
        /// (-0.707, 0.707, 0). Any curve type other than Line, Arc or HermiteSpline returns null.
        /// </summary>
        public static XYZ GetVectorOfCurve(this Curve curve)
        {
            try
            {
                if (curve != null)
                {
                    if (curve is Line || curve is Arc)
                    {
                        // An unbound line has no endpoints to subtract, so its own Direction is
                        // returned instead.
                        if (!curve.IsBound && curve is Line)
                        {
                            Line lineUnbounded = (Line)curve;
                            return lineUnbounded.Direction;
                        }
                        var p0 = CurveUtils.GetEndPoint(curve, 0);
                        var p1 = CurveUtils.GetEndPoint(curve, 1);
                        return (p1 - p0).Normalize();
                    }
                    else if (curve is HermiteSpline)
                    {
                        // Hermite splines use the same endpoint chord, ignoring the shape between
                        // the ends.
                        var p0 = CurveUtils.GetEndPoint(curve, 0);
                        var p1 = CurveUtils.GetEndPoint(curve, 1);
                        return (p1 - p0).Normalize();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Orients a line or arc chord so it runs toward increasing X, or toward increasing Y when
        /// the ends share X within 0.001. For example, p0=(5,0,0), p1=(1,0,0) gives (1,0,0). Other
        /// curve types, and null input, give null.
        /// </summary>
        public static XYZ GetVectorOfCurveByXY(Curve curve)
        {
            try
            {
                if (curve is Line || curve is Arc)
                {
                    var p0 = CurveUtils.GetEndPoint(curve, 0);
                    var p1 = CurveUtils.GetEndPoint(curve, 1);
                    var vector = (p1 - p0).Normalize();
                    // Near-equal X means the chord is parallel to the Y axis in plan, so the tie
                    // is broken by Y instead of X.
                    if (Math.Abs(p0.X - p1.X) < 0.001)
                    {
                        if (p0.Y > p1.Y)
                        {
                            return (p0 - p1).Normalize();
                        }
                        else return vector;
                    }
                    else if (p0.X > p1.X)
                    {
                        return (p0 - p1).Normalize();
                    }
                    else return vector;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Picks a sign for the chord direction of a line or arc using the point overload below;
        /// any other curve type gives null.
        /// </summary>
        public static XYZ GetVectorOfCurveByToPositiveDirection(this Curve curve)
        {
            try
            {
                if (curve is Line || curve is Arc)
                {
                    var p0 = CurveUtils.GetEndPoint(curve, 0);
                    var p1 = CurveUtils.GetEndPoint(curve, 1);
                    return GetVectorOfCurveByToPositiveDirection(p0, p1);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Sign rule in priority order: if the Z values differ, point upward; otherwise, if X is
        /// equal, point toward +Y; otherwise point toward +X. For example, p0=(3,0,0), p1=(0,4,0)
        /// gives vector (-0.6,0.8,0); Z is equal, X differs and X&lt;0, so (0.6,-0.8,0) is
        /// returned. A null point makes GetVector return null and the Z read throw, which ends in
        /// null.
        /// </summary>
        public static XYZ GetVectorOfCurveByToPositiveDirection(XYZ p0, XYZ p1)
        {
            try
            {
                var vector = GetVector(p0, p1);
                if (!DoubleUtilities.IsDoublesEqual(p0.Z, p1.Z))
                {
                    if (p0.Z > p1.Z)
                    {
                        return GetVector(p1, p0);
                    }
                    else return vector;
                }
                else if (DoubleUtilities.IsDoublesEqual(p0.X, p1.X))
                {
                    // When p0.Y <= p1.Y this branch falls through, and the X test below also fails
                    // because X is equal, so the original vector is returned.
                    if (p0.Y > p1.Y)
                    {
                        return GetVector(p1, p0);
                    }
                }
                if (!DoubleUtilities.IsDoublesEqual(p0.X, p1.X) && vector.X < 0)
                {
                    return GetVector(p1, p0);
                }
                else return vector;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns UseDefault when testPoint lies within 0.001 of the infinite line through
        /// fromPoint along lookDirection. Otherwise it measures the angle from the direction to the
        /// test point to planeNormal, taken around the reversed look direction. An angle below pi
        /// gives False and any other gives True.
        /// </summary>
        public static TriState isOnTheLeft(Application app, XYZ fromPoint, XYZ lookDirection, XYZ planeNormal, XYZ testPoint)
        {
            var upVector = planeNormal.Normalize();
            var doorLookVec = lookDirection.Normalize();
            var lookToPoint = (testPoint - fromPoint).Normalize();
            var doorLine = LineUtils.NewLine(fromPoint, doorLookVec, false);
            var distance = doorLine.Distance(testPoint);
            if (distance < 0.001)
            {
                return TriState.UseDefault;
            }
            // AngleOnPlaneTo returns a value in [0, 2*pi), so the pi split divides the two
            // half-spaces around the look line.
            var angleOfVector = lookToPoint.AngleOnPlaneTo(upVector, doorLookVec * -1);
            if (angleOfVector < Math.PI)
            {
                return TriState.False;
            }
            else return TriState.True;
        }

        /// <summary>
        /// True when the angle from cross to isOnLeftVector, measured around plane, is at most pi;
        /// the equality case comes from DoubleUtilities.IsLessOrEqual. Any exception gives false.
        /// </summary>
        public static bool isOnTheLeftByCrossProduct(this XYZ isOnLeftVector, XYZ cross, XYZ plane)
        {
            try
            {
                var angleOfVector = cross.AngleOnPlaneTo(isOnLeftVector, plane);
                if (DoubleUtilities.IsLessOrEqual(angleOfVector, Math.PI))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same test as the overload above, but the reference vector is first built as v1 x v2. A
        /// null v1 or v2 makes GetCrossProduct return null, and the call then throws and gives
        /// false.
        /// </summary>
        public static bool isOnTheLeftByCrossProduct(this XYZ isOnLeftVector, XYZ v1, XYZ v2, XYZ plane)
        {
            try
            {
                var cross = GetCrossProduct(v1, v2);
                var angleOfVector = cross.AngleOnPlaneTo(isOnLeftVector, plane);
                if (DoubleUtilities.IsLessOrEqual(angleOfVector, Math.PI))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Measures from isOnLeftVector toward vectorBy around plane; angles 0 and pi both pass the
        /// at-most-pi test, so collinear vectors count as left.
        /// </summary>
        public static bool isOnTheLeftByPlane(this XYZ isOnLeftVector, XYZ vectorBy, XYZ plane)
        {
            try
            {
                var angleOfVector = isOnLeftVector.AngleOnPlaneTo(vectorBy, plane);
                if (DoubleUtilities.IsLessOrEqual(angleOfVector, Math.PI))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A line is vertical when its Direction passes the vector test below.
        /// </summary>
        public static bool IsVertical(this Line line) => IsVertical(line.Direction);

        /// <summary>
        /// Vertical means within 0.001 radians of +Z or -Z, so both up and down vectors qualify. A
        /// null or zero vector ends in the catch and gives false.
        /// </summary>
        public static bool IsVertical(this XYZ vector)
        {
            try
            {
                var angle = XYZ.BasisZ.AngleTo(vector);
                if (Math.Abs(angle) < 0.001 || Math.Abs(Math.PI - angle) < 0.001)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static bool IsHorizontal(this XYZ vector)
        {
            try
            {
                // Compares the raw Z component, not a normalized one, so the outcome depends on
                // the vector's length as well as its angle.
                if (Math.Abs(vector.Z) < 0.001)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Tests the dot product against zero with DoubleUtilities' default tolerance; because the
        /// vectors are not normalized, long vectors need a smaller angle error to pass.
        /// </summary>
        public static bool IsVectorsPerpendicular(this XYZ vec1, XYZ vec2)
        {
            try
            {
                var dot = vec1.DotProduct(vec2);
                if (DoubleUtilities.IsDoublesEqual(dot, 0))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Facing x hand of a family instance; a null instance, or an exception from either
        /// property, gives null.
        /// </summary>
        public static XYZ GetFamilyInstanceCrossProduct(this FamilyInstance familyInstance)
        {
            try
            {
                return familyInstance.FacingOrientation.CrossProduct(familyInstance.HandOrientation);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Rotates the XY part of the vector counterclockwise (seen from +Z) by angle radians,
        /// keeps the original Z, then normalizes. For example, (1,0,0) rotated by pi/2 gives
        /// (0,1,0).
        /// </summary>
        public static XYZ RotateVectorAroundZ(XYZ vector, double angle)
        {
            var vectorXY = new XYZ(vector.X, vector.Y, 0);
            var rotatedVectorXY = new XYZ(vectorXY.X * Math.Cos(angle) - vectorXY.Y * Math.Sin(angle),
                                         vectorXY.Y * Math.Cos(angle) + vectorXY.X * Math.Sin(angle),
                                         vectorXY.Y);
            var rotatedVector = new XYZ(rotatedVectorXY.X, rotatedVectorXY.Y, vector.Z);
            return rotatedVector.Normalize();
        }

        /// <summary>
        /// Signed distance between the points: positive when the direction point1-&gt;point2 lies
        /// within 0.1 radians of vector, otherwise negative. For example, point1=(0,0,0),
        /// point2=(0,0,-2) and vector=+Z give an angle of pi, so the result is -2. Any exception
        /// returns defaultValue.
        /// </summary>
        public static double GetDistanceByVector(XYZ point1, XYZ point2, XYZ vector, double defaultValue = 0)
        {
            try
            {
                var vect = (point2 - point1).Normalize();
                var dist = point1.DistanceTo(point2);
                var difference = vector.AngleTo(vect);
                if (difference > 0.1)
                {
                    return dist * -1;
                }
                else
                    return dist;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Classifies sideVector against mainVector around global +Z. The angle from main to side
        /// is in [0, 2*pi). Values within 0.001 of 0 or pi are Undefined, values below pi are Left
        /// and values above pi are Right. For example, main=+X and side=+Y give pi/2, so Left.
        /// </summary>
        public static VectorDirection GetVectorDirection(XYZ mainVector, XYZ sideVector)
        {
            XYZ pV = new XYZ(0, 0, 1);
            VectorDirection vectorDirection = VectorDirection.Undefined;
            double angle = mainVector.AngleOnPlaneTo(sideVector, pV);
            if (Math.Abs(angle) < 0.001 || Math.Abs(angle - Math.PI) < 0.001)
            {
                return VectorDirection.Undefined;
            }
            if (angle > Math.PI)
            {
                return VectorDirection.Right;
            }
            if (angle < Math.PI)
            {
                return VectorDirection.Left;
            }

            return vectorDirection;
        }

        /// <summary>
        /// Collinear here includes opposite directions: the angle must be within tolerance radians
        /// (0.001 by default) of 0 or pi. A null argument gives false.
        /// </summary>
        public static bool IsCollinearVectors(this XYZ vector1, XYZ vector2, double tolerance = 0.001)
        {
            try
            {
                if (vector1 != null && vector2 != null)
                {
                    var angle = vector1.AngleTo(vector2);
                    if (Math.Abs(angle) < tolerance || Math.Abs(Math.PI - angle) < tolerance)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool IsVectorsEqual(this XYZ vector1, XYZ vector2) => PointUtils.IsTwoPointsEqual(vector1, vector2);

        /// <summary>
        /// True when the vectors match per PointUtils, or when vector1 alone equals XYZ.Zero;
        /// vector2 being zero does not count.
        /// </summary>
        public static bool IsVectorsEqualOrZero(XYZ vector1, XYZ vector2)
        {
            try
            {
                return PointUtils.IsTwoPointsEqual(vector1, vector2)
                    ||
                    IsVectorsEqual(vector1, XYZ.Zero);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Each component must be within 0.0001 of zero; null is treated as not zero.
        /// </summary>
        public static bool IsZero(XYZ p)
        {
            if (p == null)
            {
                return false;
            }
            return
                    DoubleUtilities.IsDoublesEqual(p.X, 0, 0.0001)
                    &&
                    DoubleUtilities.IsDoublesEqual(p.Y, 0, 0.0001)
                    &&
                    DoubleUtilities.IsDoublesEqual(p.Z, 0, 0.0001);
        }

        /// <summary>
        /// True when the dot product with side exceeds tolerance. With the default of 0, a vector
        /// perpendicular to side returns false.
        /// </summary>
        public static bool IsVectorPointingToSide(this XYZ vector, XYZ side, double tolerance = 0)
        {
            try
            {
                return side.DotProduct(vector) > tolerance;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Adds the zero-vector case to the side test, using the tolerance-free IsVectorsEqual
        /// overload against XYZ.Zero.
        /// </summary>
        public static bool IsVectorPointingToSideOrZero(this XYZ vector, XYZ side)
        {
            try
            {
                return
                    IsVectorPointingToSide(vector, side)
                    ||
                    IsVectorsEqual(vector, XYZ.Zero);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Component-wise comparison with a strict less-than; a difference exactly equal to
        /// treshold fails. Null on either side gives false.
        /// </summary>
        public static bool IsVectorsEqual(this XYZ vector1, XYZ vector2, double treshold)
        {
            try
            {
                if (vector1 != null && vector2 != null)
                {
                    if (Math.Abs(vector1.X - vector2.X) < treshold && Math.Abs(vector1.Y - vector2.Y) < treshold && Math.Abs(vector1.Z - vector2.Z) < treshold)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Uses Revit's IsAlmostEqualTo against vector2 and its negation, so opposite directions
        /// count as equal.
        /// </summary>
        public static bool IsVectorsEqualAnySide(this XYZ vector1, XYZ vector2)
        {
            try
            {
                if (vector1.IsAlmostEqualTo(vector2) || vector1.IsAlmostEqualTo(vector2.Negate()))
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
        /// Same either-direction test as above, but each component is compared through PointUtils
        /// with an explicit treshold (0.0001 by default).
        /// </summary>
        public static bool IsVectorsEqualAnySideByPointCompare(this XYZ vector1, XYZ vector2, double treshold = 0.0001)
        {
            try
            {
                if (PointUtils.IsTwoPointsEqualByDoubleComparison(vector1, vector2, treshold)
                            ||
                        PointUtils.IsTwoPointsEqualByDoubleComparison(vector1, vector2.Negate(), treshold)
                    )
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
        /// The cast throws for any element that is not a FamilyInstance, and the catch turns that
        /// into null.
        /// </summary>
        public static XYZ GetFacingOrientation(this Element element)
        {
            try
            {
                return ((FamilyInstance)element).FacingOrientation;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same cast-and-catch pattern as GetFacingOrientation, reading HandOrientation.
        /// </summary>
        public static XYZ GetHandOrientation(Element element)
        {
            try
            {
                return ((FamilyInstance)element).HandOrientation;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Null on either side gives null instead of throwing; the result is not normalized.
        /// </summary>
        public static XYZ GetCrossProduct(XYZ vector0, XYZ vector1)
        {
            try
            {
                if (vector0 != null && vector1 != null)
                {
                    return vector0.CrossProduct(vector1);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Возвращение координат по модулю.
        /// </summary>
        public static XYZ AbsXYZ(XYZ vector)
        {
            // A null vector throws on the first property read, and the catch returns null.
            try
            {
                return new XYZ(Math.Abs(vector.X),
                        Math.Abs(vector.Y),
                        Math.Abs(vector.Z));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Drops both points to Z=0 before taking the direction, so the result is a horizontal unit
        /// vector or null.
        /// </summary>
        public static XYZ Get2DVector(XYZ p0, XYZ p1)
        {
            try
            {
                if (p0 != null && p1 != null)
                {
                    return GetVector(PointUtils.GetXYZWithZ(p0, 0), PointUtils.GetXYZWithZ(p1, 0));
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static XYZ Get2DVector(this XYZ vec)
        {
            try
            {
                if (vec != null)
                {
                    // Zeroes Z and renormalizes, so (1,0,1) becomes (1,0,0).
                    return PointUtils.GetXYZWithZ(vec, 0).Normalize();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static XYZ Get2DVector(this Curve curve)
        {
            try
            {
                if (curve != null)
                {
                    // Plan direction of the curve's chord from end 0 to end 1.
                    return Get2DVector(CurveUtils.GetEndPoint(curve, 0), CurveUtils.GetEndPoint(curve, 1));
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Both refs are reset to null first, so callers see null when the element's axis is
        /// vertical or any step throws.
        /// </summary>
        public static void GetVectorsOfElementCrossSection(Element element, ref XYZ vectorX, ref XYZ vectorY)
        {
            vectorX = vectorY = null;
            try
            {
                var mainVector = LocationUtils.GetVectorOfElementLocationLine(element);
                if (IsVertical(mainVector))
                {
                    return;
                }
                // vectorX is horizontal and perpendicular to the axis, and vectorY is
                // perpendicular to both. For example, an axis along +X gives vectorX = X x Z = -Y
                // and vectorY = (-Y) x X = +Z. Neither is renormalized, so for a sloped axis their
                // lengths are below 1.
                vectorX = mainVector.CrossProduct(XYZ.BasisZ);
                vectorY = vectorX.CrossProduct(mainVector);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parallel when the cross product is shorter than 0.01; for unit vectors that is roughly a
        /// sine of the angle below 0.01. Opposite vectors also pass, and a null argument gives
        /// false.
        /// </summary>
        public static bool AreParallel(this XYZ v1, XYZ v2)
        {
            var result = false;
            try
            {
                XYZ crossProduct = GetCrossProduct(v1, v2);
                if (crossProduct.GetLength() < 0.01)
                {
                    result = true;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Projects both points onto the plane and returns the unit direction between the
        /// projections.
        /// </summary>
        public static XYZ GetVectorOnPlane(this XYZ p0, XYZ p1, Plane tspPlane)
        {
            try
            {
                var newP0 = ProjectionUtils.PointProjectionOnPlane(tspPlane, p0);
                var newP1 = ProjectionUtils.PointProjectionOnPlane(tspPlane, p1);
                return GetVector(newP0, newP1);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Projects the origin and the point reached by 10 times vec. Projection onto a plane is
        /// affine, so the factor changes only the length, not the direction.
        /// </summary>
        public static XYZ GetVectorOnPlane(this XYZ vec, Plane tspPlane)
        {
            try
            {
                var newP0 = ProjectionUtils.PointProjectionOnPlane(tspPlane, XYZ.Zero);
                var newP1 = ProjectionUtils.PointProjectionOnPlane(tspPlane, XYZ.Zero + vec * 10);
                return GetVector(newP0, newP1);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a plane through the origin with normal faceNormal and projects two points onto it
        /// that differ by 10 times the horizontal part of the normal. The result is the normalized
        /// reverse of that projected offset, so it depends only on faceNormal. For example, normal
        /// (sin t, 0, cos t) gives a vector proportional to (-cos t, 0, sin t), the uphill
        /// direction within the face.
        /// </summary>
        public static XYZ GetSlopeVector(XYZ point, XYZ faceNormal)
        {
            var tempPlane = PlaneUtils.NewPlane(faceNormal, XYZ.Zero);
            var projectedPoint = ProjectionUtils.PointProjectionOnPlane(tempPlane, point + PointUtils.GetXYZWithZ(faceNormal, 0) * 10);
            return GetVector(projectedPoint, ProjectionUtils.PointProjectionOnPlane(tempPlane, point));
        }

        /// <summary>
        /// Arc walls have no useful Orientation here, so the normal is built from the chord:
        /// -(chord x Z). For example, chord +X gives +Y. It is then flipped once for wall.Flipped
        /// and once more for negateArcNormal. Curtain walls use the negated Orientation, restored
        /// when flipped; other walls return Orientation as is.
        /// </summary>
        public static XYZ GetWallNormal(this Wall wall, bool negateArcNormal = false)
        {
            try
            {
                var locationCurve = LocationUtils.GetLocationCurveCurve(wall);
                if (locationCurve is Arc)
                {
                    var rightDirectionVector = GetVectorOfCurve(locationCurve).CrossProduct(XYZ.BasisZ).Negate();
                    if (wall.Flipped)
                    {
                        rightDirectionVector = rightDirectionVector.Negate();
                    }
                    if (negateArcNormal)
                    {
                        rightDirectionVector = rightDirectionVector.Negate();
                    }
                    return rightDirectionVector;
                }
                else if (wall.WallType.Kind == WallKind.Curtain)
                {
                    var rightDirectionVector = wall.Orientation.Negate();
                    if (wall.Flipped)
                    {
                        rightDirectionVector = rightDirectionVector.Negate();
                    }
                    return rightDirectionVector;
                }
                else
                {
                    return wall.Orientation;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Dispatches on element type in a fixed order. Family instances return FacingOrientation,
        /// walls use GetWallNormal, floors span direction x bottom normal, and roofs a helper's
        /// bottom-to-top vector. Trusses use location vector x Z, assemblies the transform's
        /// BasisY, and parts recurse into their host. Unmatched types and failures give null.
        /// </summary>
        public static XYZ CalculateFacingOrientation(Element el)
        {
            try
            {
                if (el != null)
                {
                    if (el is FamilyInstance)
                    {
                        return (el as FamilyInstance).FacingOrientation;
                    }
                    if (el is Wall)
                    {
                        return GetWallNormal(el as Wall);
                    }
                    if (el is Floor)
                    {
                        var tempFloor = el as Floor;
                        return
                            GetFloorSpanDirection(tempFloor)
                            .CrossProduct(GetFloorNormal(tempFloor));
                    }
                    if (el is RoofBase)
                    {
                        return PartUtilsHelperInGeometry.GetRoofBottomToTopVector(el as RoofBase);
                    }
                    if (el is Autodesk.Revit.DB.Structure.Truss)
                    {
                        return LocationUtils.GetVectorOfElementLocationLine(el)
                                .CrossProduct(XYZ.BasisZ);
                    }
                    if (el is AssemblyInstance)
                    {
                        return (el as AssemblyInstance).GetTransform().BasisY;
                    }
                }
                // Sits outside the null check, but `is Part` is false for null, so a null element
                // still reaches the final null.
                if (el is Part)
                {
                    Element host = PartUtilsHelperInGeometry.GetPartsHost(el as Part);
                    if (host != null)
                    {
                        return CalculateFacingOrientation(host);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Rotates +X about +Z by the floor's span angle; for example, pi/2 gives +Y. On failure it
        /// returns XYZ.Zero, not null.
        /// </summary>
        public static XYZ GetFloorSpanDirection(this Floor floor)
        {
            try
            {
                Transform tr = Transform.CreateRotationAtPoint(XYZ.BasisZ, floor.SpanDirectionAngle, XYZ.Zero);
                return tr.OfVector(XYZ.BasisX).Normalize();
            }
            catch
            {
            }
            return XYZ.Zero;
        }

        /// <summary>
        /// Projects the origin vertically onto the floor's bottom face and reads the normal there,
        /// so the face must cover that plan position. Failure returns XYZ.Zero.
        /// </summary>
        public static XYZ GetFloorNormal(this Floor floor)
        {
            try
            {
                var origin = XYZ.Zero;
                var pr = floor.GetVerticalProjectionPoint(origin, FloorFace.Bottom);
                var norm = floor.GetNormalAtVerticalProjectionPoint(pr, FloorFace.Bottom);
                return RoundOffMicroValues(norm);
            }
            catch
            {
            }
            return XYZ.Zero;
        }

        /// <summary>
        /// Округляем микрозначения до нуля
        /// </summary>
        public static XYZ RoundOffMicroValues(XYZ p)
        {
            // Components with a magnitude below 1e-6 become zero, and the vector is then
            // renormalized so it stays unit length.
            var p1 = new XYZ(RoundOffMicroDouble(p.X), RoundOffMicroDouble(p.Y), RoundOffMicroDouble(p.Z));
            return p1.Normalize();
        }

        private static double RoundOffMicroDouble(double x)
        {
            var result = x;
            if (Math.Abs(x) < 0.000001)
            {
                result = 0;
            }
            else { result = x; }
            return result;
        }

        /// <summary>
        /// Only structural framing family instances yield a hand orientation; every other element,
        /// including null, returns null.
        /// </summary>
        public static XYZ CalculateHandOrientation(Element el)
        {
            try
            {
                if (el != null)
                {
                    if (el is FamilyInstance)
                    {
                        if (el.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                        {
                            return (el as FamilyInstance).HandOrientation;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the chord pointing away from the endpoint nearer to point; on a tie, p0 - p1 is
        /// used. For example, ends (0,0,0) and (10,0,0) with point (1,0,0) give +X. With normalized
        /// false the raw chord, including its length, is returned. A null curve or point reaches
        /// Normalize on null and ends as null.
        /// </summary>
        public static XYZ GetVectorFromPoint(Curve curve, XYZ point, bool normalized = true)
        {
            XYZ result = null;
            try
            {
                if (curve != null && point != null)
                {
                    var p0 = CurveUtils.GetEndPoint(curve, 0);
                    var p1 = CurveUtils.GetEndPoint(curve, 1);
                    var dist0 = p0.DistanceTo(point);
                    var dist1 = p1.DistanceTo(point);
                    if (dist0 < dist1)
                    {
                        result = (p1 - p0);
                    }
                    else
                    {
                        result = (p0 - p1);
                    }
                }
                if (normalized)
                {
                    result = result.Normalize();
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Ordering is delegated to XYZ_ByDirectionComparer built on vector; any exception is
        /// reported as false.
        /// </summary>
        public static bool IsPointGreatherThenInVector(XYZ x, XYZ y, XYZ vector)
        {
            try
            {
                var comparator = new Comparers.XYZ_ByDirectionComparer(vector);
                return comparator.IsGreater(x, y);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns baseVector or its negation so that its dot product with pickBaseByVector is
        /// positive. A zero dot product fails the side test, so the negation is returned.
        /// </summary>
        public static XYZ PickVector(this XYZ baseVector, XYZ pickBaseByVector)
        {
            try
            {
                if (!IsVectorPointingToSide(pickBaseByVector, baseVector))
                {
                    return baseVector.Negate();
                }
                return baseVector;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// endPoint 0 keeps the end-0-to-end-1 direction; any other value reverses it. For a bound
        /// line or arc, the result points away from the chosen end.
        /// </summary>
        public static XYZ GetVectorOfCurveFromEndPoint(this Curve curve, int endPoint)
        {
            var result = GetVectorOfCurve(curve);
            if (endPoint != 0 && result != null)
            {
                result = result.Negate();
            }
            return result;
        }

        /// <summary>
        /// Shifts a copy of the line up by one unit along +Z, makes it unbound and projects the
        /// point at raw parameter 0 onto it. The direction from that point to its projection is
        /// perpendicular to the line, within the vertical plane that contains the line.
        /// </summary>
        public static XYZ GetPerpendicularVectorToCurveUp(Line line)
        {
            try
            {
                var upCurve = line.CreateTransformed(Transform.CreateTranslation(XYZ.BasisZ * 1));
                upCurve = CurveUtils.MakeUnbound(upCurve);
                var pt = line.Evaluate(0, false);

                var pro = ProjectionUtils.GetPointProjected(upCurve, pt);
                if (pro != null)
                {
                    return GetVector(pt, pro);
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Same construction as above, but the copy is shifted along upVector, so the result is the
        /// part of upVector perpendicular to the line, normalized.
        /// </summary>
        public static XYZ GetPerpendicularVectorToCurveUp(Line line, XYZ upVector)
        {
            try
            {
                var upCurve = line.CreateTransformed(Transform.CreateTranslation(upVector * 1));
                upCurve = CurveUtils.MakeUnbound(upCurve);
                var pt = line.Evaluate(0, false);

                var pro = ProjectionUtils.GetPointProjected(upCurve, pt);
                if (pro != null)
                {
                    return GetVector(pt, pro);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Like AreParallel, but with an explicit null check and a tighter default threshold
        /// (0.0001) on the cross product length.
        /// </summary>
        public static bool IsParallel(XYZ v1, XYZ v2, double precision = 0.0001)
        {
            if (v1 == null || v2 == null)
            {
                return false;
            }
            var crossProduct = v1.CrossProduct(v2);
            return crossProduct.GetLength() < precision;
        }

        /// <summary>
        /// Sloped means neither within 0.001 radians of the Z axis nor with a raw Z below 0.001.
        /// </summary>
        public static bool IsSlopedButNotVertical(this XYZ hostLengthVector)
        {
            return !IsVertical(hostLengthVector) && !IsHorizontal(hostLengthVector);
        }

        public static XYZ GetPerpendicularVectorToVectorInPlane(this XYZ vector, XYZ planeNormal)
        {
            // The cross product is perpendicular to both inputs and is not normalized. For
            // example, vector +X with normal +Z gives -Y, which lies in the plane when the vector
            // does.
            return vector.CrossProduct(planeNormal);
        }

        public static bool IsVectorOnZPlane(this XYZ vector)
        {
            // Null is treated as not on the plane; otherwise the Z component is checked with
            // DoubleUtilities.IsZero.
            if (vector != null)
                return DoubleUtilities.IsZero(vector.Z);
            return false;
        }

        public static XYZ GetVectorBetweenVectors(XYZ v1, XYZ v2)
        {
            // The sum's direction bisects the two vectors when they have equal length; dividing by
            // 2 does not change the direction before normalization.
            return ((v1 + v2) / 2).Normalize();
        }
    }
}
