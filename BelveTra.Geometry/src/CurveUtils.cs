/*
 * Static helpers, many of them extension methods, that measure, compare, split, join, extend and
 * reorder Revit curves. Most of the arithmetic targets lines and circular arcs, with some branches
 * for Hermite splines. Arc methods convert between arc length, chord length and central angle
 * (angle = arc length / radius, chord = 2·r·sin(angle/2)), and they move points along an arc by
 * rotating them about its centre and normal. Comparison and connection checks rest on GetEndPoint
 * and GetMiddlePointOfCurve, which return null for null or unbound curves, and on PointUtils
 * tolerance comparisons. The loop methods build on those checks: CheckIfLoopIsClosed gates
 * GetContiguosCurves, and ConnectCurves, SplitCurve and TryToCloseLoopByOneMissing reuse the
 * connection helpers. The class keeps no fields, so nothing is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Most members catch every exception and fall back to null, false, 0, XYZ.Zero or the input
    /// curve, so a failure shows up as that fallback rather than as a throw, and callers must test
    /// for it. Point matches mostly use 0.0001 through PointUtils, while on-curve tests use a
    /// projection distance of 0.001.
    /// </summary>
    public static class CurveUtils
    {
        /// <summary>
        /// Offsets the arc by |offset| within its own plane and picks the sign from the arc's
        /// geometry, so the caller need not know which way the arc runs; reversed flips the chosen
        /// side. The inward vector at the start point is compared with tangent × normal at the
        /// start. When they differ the offset is made positive, and when they match it is made
        /// negative. If anything throws, the input arc is returned.
        /// </summary>
        public static Arc GetArcOffsetedToPlusRadiusSide(this Arc arc, double offset, bool reversed = false)
        {
            try
            {
                // Inward direction at the start point, from GetArcNormalAtPoint.
                var arc2DirectedToRadius = GetArcNormalAtPoint(arc, GetEndPoint(arc, 0));
                // The tangent at normalized parameter 0 crossed with the arc normal gives an
                // in-plane vector perpendicular to the tangent. It points inward or outward
                // depending on how the arc is oriented about its normal.
                var positiveNormalToArc = arc.ComputeDerivatives(0, true).BasisX.Normalize().CrossProduct(arc.Normal);

                if (!VectorUtils.IsVectorsEqual(positiveNormalToArc, arc2DirectedToRadius))
                {
                    // it moves toward radius
                    offset = Math.Abs(offset);
                }
                else
                {
                    // it moves opposite
                    offset = -Math.Abs(offset);
                }

                // reversed flips the sign chosen above.
                if (reversed)
                    offset = -offset;

                // A CreateOffset result that is not an Arc becomes null through this cast rather
                // than falling back to the input.
                return arc.CreateOffset(offset, arc.Normal) as Arc;
            }
            catch { }

            return arc;
        }


        /// <summary>
        /// Converts a distance measured along the arc into the straight chord between its ends.
        /// With angle = arcDistance / Radius, the chord is 2·r·sin(angle/2). For r = 10 and
        /// arcDistance ≈ 10.472 (π/3·10), the angle is π/3 and the result is 2·10·sin(π/6) = 10. A
        /// radius of 0 gives NaN rather than an exception.
        /// </summary>
        public static double GetLinearDistanceFromArDistance(this Arc arc, double arcDistance)
        {
            var angle = arcDistance / arc.Radius;
            var pi = Math.PI;
            var perimeter = 2 * pi * arc.Radius;
            var arcLength = perimeter * (angle / (2 * pi));
            return Math.Sin(angle / 2) * arc.Radius * 2; // also cord of arc
        }

        /// <summary>
        /// Rescales a length measured on a circle of radius Radius + arcRadiusOffset to the
        /// matching length at this arc's radius. The angle is offset / (r + arcRadiusOffset), and
        /// the result is r times that angle. For r = 10, arcRadiusOffset = 2 and offset = 12, the
        /// angle is 1 rad and the result is 10. With the default 0, the input comes back unchanged
        /// apart from rounding.
        /// </summary>
        public static double GetDistanceOnArc(this Arc arc, double offset, double arcRadiusOffset = 0)
        {
            var pi = 3.14159265358979;
            var angle = offset / (arc.Radius + arcRadiusOffset);
            return 2 * pi * arc.Radius * (angle / (2 * pi));
        }


        /// <summary>
        /// Unit tangent at the start (end = 0) or the end (end = 1), using normalized parameters.
        /// Any other end value, a null arc or a throwing call yields null.
        /// </summary>
        public static XYZ GetArcTangetVectorAtEnd(Arc arc, int end)
        {
            try
            {
                if (arc != null && (end == 0 || end == 1))
                    return arc.ComputeDerivatives(end, true).BasisX.Normalize();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Calculates arc mid point in the middle of startDegree and endDegree
        /// In direction from spart to end degree
        /// </summary>
        /// <param name="arc"></param>
        /// <param name="startDegree"></param>
        /// <param name="endDegree"></param>
        /// <returns></returns>
        public static XYZ CalculateArcMidPoint(Arc arc, double startDegree, double endDegree)
        {
            var pi = 3.14159265358979;

            startDegree = GetArcStartEndDegree(arc, startDegree, ref endDegree);

            // The inputs are used as radians with Math.Cos and Math.Sin. Averaging a start of 0.5
            // and an end of 1.5 gives 1.0, and the point becomes Center + Radius·(cos 1.0, sin
            // 1.0) in X and Y.
            double middleDegrees = (startDegree + endDegree) * 0.5;

            // Hack to cope with arcs crossing 0
            while (middleDegrees > 2 * pi) middleDegrees -= 2 * pi;
            while (middleDegrees < -2 * pi) middleDegrees += 2 * pi;

            // The angle is measured from the world X axis, not from the arc's XDirection, and Z is
            // set to 0. The result therefore lies on the arc's circle only for an arc in the Z = 0
            // plane whose start angle is measured from world X.
            return new XYZ(
              arc.Center.X + arc.Radius * Math.Cos(middleDegrees),
              arc.Center.Y + arc.Radius * Math.Sin(middleDegrees),
              0);
        }

        /// <summary>
        /// Merges lines along one direction into a single bound line spanning their outermost
        /// points. All endpoints are projected perpendicularly onto the unbound first line and
        /// sorted along its direction. The first and last points become the new ends, so lines off
        /// that axis contribute only their projections. Returns null for a null or empty list, or
        /// when any curve is not a Line.
        /// </summary>
        public static Curve ConnectToOneLineByMostDistantPoints(List<Curve> curves)
        {
            if (CollectionUtils.IsNullOrEmptyIList(curves))
                return null;

            if (!curves.All(x => x is Line))
                return null;

            // The curve is cloned before MakeUnbound so the caller's first curve stays bound. The
            // unbound copy lets points beyond its ends project onto the axis.
            var t_currentCurve = curves[0].Clone();
            t_currentCurve.MakeUnbound();
            var points = GetPointsOfCurves(curves, true);
            points = ProjectionUtils.GetPointsProjectedPerpendicular(t_currentCurve, points);
            points = PointUtils.SortPointsInDirection(points, (t_currentCurve as Line).Direction);
            return LineUtils.NewLineBound(points.First(), points.Last());
        }

        public static double GetArcStartEndDegree(this Arc arc, double startDegree, ref double endDegree)
        {
            var pi = 3.14159265358979;

            var IsUpside = arc.Normal.Z == -1;

            IsUpside = false;

            if (IsUpside && startDegree > 0 && endDegree > 0)
            {
                startDegree = 2 * pi - startDegree;
                endDegree = 2 * pi - endDegree;
            }
            else if (IsUpside && startDegree < 0)
            {
                var t_end = endDegree;
                endDegree = -1 * startDegree;
                startDegree = -1 * t_end;
            }

            return startDegree;
        }

        /// <summary>
        /// Only works properly when leftP and rightP are equally distant form arc center
        /// </summary>
        public static double GetDistanceOnArc(this Arc arc, XYZ leftP, XYZ rightP)
        {
            // Both points are dropped into the arc's plane first, so offsets along the normal do
            // not change the measured length.
            var t_arcPlane = GetArcPlane(arc);

            leftP = ProjectionUtils.PointProjectionOnPlane(t_arcPlane, leftP);
            rightP = ProjectionUtils.PointProjectionOnPlane(t_arcPlane, rightP);

            // Coincident projected points give 0 before Arc.Create could be handed a degenerate
            // triple.
            if (leftP.AreEqual(rightP))
                return 0;

            var middle = PointUtils.GetMiddlePoint(leftP, rightP);
            // The chord midpoint is pulled onto the arc to serve as the third point. This selects
            // the sub-arc between the two points that passes nearest that midpoint.
            middle = ProjectionUtils.GetPointProjected(arc, middle);

            // Arc.Create throws on collinear or coincident points. Here that exception reaches the
            // caller, unlike in the variant below.
            var arcByTreePoints = Arc.Create(leftP, rightP, middle);

            return arcByTreePoints.ApproximateLength;
        }

        /// <summary>
        /// Fows same as GetDistanceOnArc, but in rare cases, when leftP and rightP are equally distant form arc center, it returs stright distance between that points projected on arc plane
        /// </summary>
        public static double GetDistanceOnArcWithCoincidentError(this Arc arc, XYZ leftP, XYZ rightP)
        {
            try
            {
                var t_arcPlane = GetArcPlane(arc);

                leftP = ProjectionUtils.PointProjectionOnPlane(t_arcPlane, leftP);
                rightP = ProjectionUtils.PointProjectionOnPlane(t_arcPlane, rightP);

                if (leftP.AreEqual(rightP))
                    return 0;

                var middle = PointUtils.GetMiddlePoint(leftP, rightP);
                middle = ProjectionUtils.GetPointProjected(arc, middle);
                var arcByTreePoints = Arc.Create(leftP, rightP, middle);
                return arcByTreePoints.ApproximateLength;
            }

            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
            {
                // When the failure comes from Arc.Create, leftP and rightP already hold their
                // plane projections, so this is the straight chord within the arc plane. Only
                // ArgumentsInconsistentException is caught; other exceptions propagate.
                return leftP.DistanceTo(rightP);
            }
        }

        /// <summary>
        /// Treats linearLength as a chord and returns the arc length it subtends: angle = 2·asin(L
        /// / 2r) and result = r·angle. For r = 10 and L = 10, the angle is π/3 and the result is
        /// about 10.472. A chord longer than the diameter makes Math.Asin return NaN rather than
        /// throw, so the result is NaN. Only an exception, such as one from a null arc, falls back
        /// to returning linearLength unchanged.
        /// </summary>
        public static double GetLengthOnArc(Arc arc, double linearLength)
        {
            try
            {
                var arcAngleOffset = CurveUtils.GetArcAngleOfOffset(linearLength, arc);
                return 2 * Math.PI * arc.Radius * (arcAngleOffset / (2 * Math.PI));
            }
            catch { }
            return linearLength;
        }

        /// <summary>
        /// Estimates the raw parameter of a point on the arc from the nearer end. The straight
        /// distance to that end is turned into a central angle by GetArcAngleOfOffset. That angle
        /// is added to the start parameter, or subtracted from the end parameter. For an arc with
        /// parameters 0..π/2 and radius 10, a point 10 from the start gives 0 + π/3. Returns 0 if
        /// anything throws.
        /// </summary>
        public static double GetRawParameterByPoint(this Arc arc, XYZ pointOnArc)
        {
            try
            {
                var end0 = GetEndPoint(arc, 0);
                var end1 = GetEndPoint(arc, 1);

                var nearestPoint = PointUtils.GetClossetPointTo(pointOnArc, new XYZ[] { end0, end1 });

                // Default sign is positive
                var rawParameter = arc.GetEndParameter(0);

                // The paramater becomes negative if nearestPoint is not an arc start point
                var isNearestPointToStart = false;
                // IsAlmostEqualTo uses Revit's default tolerance. When the nearer end is end1, the
                // base becomes the end parameter and the flag makes the angle count backward from
                // it.
                if (nearestPoint.IsAlmostEqualTo(end1))
                {
                    rawParameter = arc.GetEndParameter(1);
                    isNearestPointToStart = true;
                }

                var distance = PointUtils.GetDistance(nearestPoint, pointOnArc, 0);
                var offset = GetArcAngleOfOffset(distance, arc);

                // Adjust sign of offset
                if (isNearestPointToStart)
                    offset = -offset;

                // Add parameter to offset
                return rawParameter + offset;
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Moves a point along the curve by an arc length. On an arc, the point is rotated about
        /// the centre by offset / Radius radians, so r = 5 and offset = 5 give 1 rad; linerVector
        /// decides the sign. For any other curve, or when the rotation fails, the point is
        /// translated by linerVector·offset, which makes offset a length only if linerVector has
        /// unit length.
        /// </summary>
        public static XYZ PushOnCurveByCurve(Curve curve, XYZ point, XYZ linerVector, double offset)
        {
            try
            {
                if (curve is Arc)
                {
                    var rotateTransform = GetArcRotateTransform(curve, linerVector, offset);
                    return rotateTransform.OfPoint(point);
                }

            }
            catch { }

            return point + linerVector * offset;
        }

        /// <summary>
        /// Builds the rotation used by PushOnCurveByCurve: an angle of offset / Radius about the
        /// arc normal through its centre. A non-arc curve makes arc null, so reading Radius throws
        /// a NullReferenceException. PushOnCurveByCurve catches that and translates instead.
        /// </summary>
        public static Transform GetArcRotateTransform(this Curve curve, XYZ linerVector, double offset)
        {
            var arc = curve as Arc;
            var arcAngle = offset / arc.Radius;

            // Adjust sign of arcAngle based on arc and linear line vectors comparison
            var arcVector = VectorUtils.GetVectorOfCurve(arc);
            // Any linerVector that is not equal to the curve vector flips the angle, not only its
            // exact opposite.
            if (!VectorUtils.IsVectorsEqual(arcVector, linerVector))
                arcAngle = -arcAngle;

            // Set up a rotation about the arc
            return Transform.CreateRotationAtPoint(arc.Normal, arcAngle, arc.Center);
        }

        /// <summary>
        /// Returns the point that lies offset along the curve from its start, taking param = offset
        /// / ApproximateLength. An offset of 5 on a curve 20 long evaluates at 0.25. Passing true
        /// to Evaluate makes param a normalized fraction of the curve. Returns null if anything
        /// throws.
        /// </summary>
        public static XYZ PushOnCurveStarPoint(Curve curve, double offset)
        {
            try
            {
                var param = offset / curve.ApproximateLength;

                // Find the offset point by evaluating the parameter on the curve
                // This deliberately uses the unnormalised parameter
                return curve.Evaluate(param, true);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Works like PushOnCurveByCurve, except that offset is the straight distance between the
        /// old and new point. On an arc, the rotation angle is 2·asin(offset / 2r) from
        /// GetArcAngleOfOffset. For r = 10 and offset = 10, the point rotates by π/3 and ends up
        /// exactly 10 from where it was. Non-arcs, or a failure, translate the point by
        /// linerVector·offset.
        /// </summary>
        public static XYZ PushOnCurveLineary(Curve curve, XYZ point, XYZ linerVector, double offset)
        {
            try
            {
                if (curve is Arc)
                {
                    var arc = curve as Arc;
                    var arcAngle = GetArcAngleOfOffset(offset, arc);

                    var arcVector = VectorUtils.GetVectorOfCurve(arc);
                    if (!VectorUtils.IsVectorsEqual(arcVector, linerVector))
                        arcAngle = -arcAngle;

                    // Up to this point arc can be point to left or right
                    // But it always starts at startPoint
                    var rotate = Transform.CreateRotationAtPoint(arc.Normal, arcAngle, arc.Center);

                    // offset point with above arc transform
                    return rotate.OfPoint(point);
                }
            }
            catch { }

            return point + linerVector * offset;
        }

        /// <summary>
        /// Central angle subtended by a chord of length offset, computed as 2·asin(offset / 2r). An
        /// offset of 10 on radius 10 gives 2·asin(0.5) = π/3. Negative offsets give negative
        /// angles, and |offset| &gt; 2r gives NaN.
        /// </summary>
        public static double GetArcAngleOfOffset(double offset, Arc arc)
        {
            var divideByTwo = offset / 2 / arc.Radius;
            var arcAngleOffset = Math.Asin(divideByTwo);
            arcAngleOffset *= 2;
            return arcAngleOffset;
        }

        /// <summary>
        /// Central angle in radians, from length over radius; a quarter circle of radius 2 (length
        /// π) gives π/2.
        /// </summary>
        public static double GetArcAngle(this Arc arc)
        {
            return arc.ApproximateLength / arc.Radius;
        }

        /// <summary>
        /// Extends a curve at both ends, or shortens it with negative values. For an arc, each end
        /// is pushed along the arc by an arc length through PushOnCurveByCurve, the start against
        /// the curve vector and the end along it. A new arc is then fitted through the moved ends
        /// and the original midpoint. Other curves become a straight line through their extended
        /// endpoints. A null c or a throwing step returns c, while a failed NewArc returns null.
        /// </summary>
        public static Curve LenthenCurveArc(Curve c, double lengthenStart, double lenthenEnd)
        {
            try
            {
                if (c != null)
                {
                    if (c is Arc)
                    {
                        // The midpoint is taken before the ends move. Since the rotated ends stay
                        // on the same circle, the three-point arc keeps the original centre and
                        // radius.
                        var midPoint = c.Evaluate(0.5, true);

                        var startPoint = PushOnCurveByCurve(c, GetEndPoint(c, 0), VectorUtils.GetVectorOfCurve(c).Negate(), lengthenStart);
                        var endPoint = PushOnCurveByCurve(c, GetEndPoint(c, 1), VectorUtils.GetVectorOfCurve(c), lenthenEnd);

                        return NewArc(startPoint, endPoint, midPoint);
                    }
                    else
                    {
                        var sp = GetEndPoint(c, 0);
                        var ep = GetEndPoint(c, 1);
                        LineUtils.LengthenLine(ref sp, ref ep, lengthenStart, lenthenEnd);
                        return LineUtils.NewLineBound(sp, ep);
                    }
                }

            }
            catch { }

            return c;
        }

        /// <summary>
        /// Works also with curves, not only lines
        /// </summary>
        /// <param name="c"></param>
        /// <param name="lengthenStart"></param>
        /// <param name="lenthenEnd"></param>
        /// <returns></returns>
        public static Curve LenthenCurve(Curve c, double lengthenStart, double lenthenEnd)
        {
            try
            {
                // Only bound curves are handled. Unbound curves, and curve types other than Arc
                // and Line, come back unchanged.
                if (c != null && c.IsBound)
                {
                    if (c is Arc)
                    {
                        var midPoint = c.Evaluate(0.5, true);

                        // Uses PushOnCurveLineary, so lengthenStart and lenthenEnd are straight
                        // distances from the old ends, whereas LenthenCurveArc treats them as arc
                        // lengths.
                        var startPoint = PushOnCurveLineary(c, GetEndPoint(c, 0), VectorUtils.GetVectorOfCurve(c).Negate(), lengthenStart);
                        var endPoint = PushOnCurveLineary(c, GetEndPoint(c, 1), VectorUtils.GetVectorOfCurve(c), lenthenEnd);

                        // All three points stay on the original circle, so the centre and radius
                        // are kept.
                        return NewArc(startPoint, endPoint, midPoint);
                    }
                    else if (c is Line)
                    {
                        var sp = GetEndPoint(c, 0);
                        var ep = GetEndPoint(c, 1);
                        LineUtils.LengthenLine(ref sp, ref ep, lengthenStart, lenthenEnd);
                        return LineUtils.NewLineBound(sp, ep);
                    }
                }

            }
            catch { }

            return c;
        }

        /// <summary>
        /// Adds arc to linear
        /// Returns linear in other cases
        /// </summary>
        /// <param name="c"></param>
        /// <param name="lengthenStart"></param>
        /// <param name="lenthenEnd"></param>
        /// <returns></returns>
        public static Curve LenthenCurveAsLine(Curve c, double lengthenStart, double lenthenEnd)
        {
            try
            {
                if (c != null)
                {
                    // Any bound curve, an arc included, becomes a straight line between its two
                    // endpoints moved outward along that chord.
                    var sp = GetEndPoint(c, 0);
                    var ep = GetEndPoint(c, 1);
                    LineUtils.LengthenLine(ref sp, ref ep, lengthenStart, lenthenEnd);

                    return LineUtils.NewLineBound(sp, ep);
                }

            }
            catch { }

            return c;
        }

        /// <summary>
        /// Returns an unbound copy and leaves the caller's curve bound. An already unbound curve is
        /// returned as the same instance, so changing the result also changes the input. A null c
        /// throws.
        /// </summary>
        public static Curve MakeUnbound(Curve c)
        {
            if (c.IsBound)
            {
                var cu = c.Clone();
                cu.MakeUnbound();
                return cu;
            }

            return c;
        }

        /// <summary>
        /// Overload for callers that do not need to know whether the curve was flipped.
        /// </summary>
        public static Curve MakeCurveGoDirection(Curve c, XYZ directionForCurve)
        {
            var t_curveWasReversed = false;
            return MakeCurveGoDirection(c, directionForCurve, out t_curveWasReversed);
        }

        /// <summary>
        /// Reverses c when its curve vector points away from directionForCurve, that is, when the
        /// dot product is negative. Perpendicular or aligned curves, and a null c, come back as
        /// given with curveWasReversed false. For a line along +X and a direction of −X, the dot
        /// product is negative, so a reversed copy is returned and the flag is set.
        /// </summary>
        public static Curve MakeCurveGoDirection(Curve c, XYZ directionForCurve, out bool curveWasReversed)
        {
            curveWasReversed = false;

            if (c != null)
            {
                var dotProduct = VectorUtils.GetVectorOfCurve(c).DotProduct(directionForCurve);
                if (dotProduct < 0)
                {
                    c = c.CreateReversed();
                    curveWasReversed = true;
                }
            }

            return c;
        }

        /// <summary>
        /// Tests whether two curves share one end in a chain-like way, and each check is an
        /// exclusive or. Head-to-tail (c1 end to c2 start, or c1 start to c2 end) counts only if
        /// exactly one of the pair matches; start-start and end-end work the same way. So c1 from
        /// (0,0) to (1,0) and c2 from (1,0) to (2,0) are connected. If c2 equals c1, or is c1
        /// reversed, both checks fail because both or neither pairs match. Nulls or a throw give
        /// false.
        /// </summary>
        public static bool AreConnected(this Curve c1, Curve c2, double tolerance = 0.0001)
        {
            try
            {
                if (c1 != null && c2 != null)
                {
                    if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(c1, 1), GetEndPoint(c2, 0), tolerance)
                        ^ PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(c1, 0), GetEndPoint(c2, 1), tolerance))
                        return true;

                    if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(c1, 0), GetEndPoint(c2, 0), tolerance)
                        ^ PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(c1, 1), GetEndPoint(c2, 1), tolerance))
                        return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True when the curves are not the same geometry and GetConnectionPoint finds a shared end
        /// within 0.0001. That end must also match point under PointUtils' default tolerance.
        /// </summary>
        public static bool AreConnectedInEndPoint(this Curve c1, Curve c2, XYZ point)
        {
            try
            {
                if (c1 != null && c2 != null)
                {
                    if (!IsCurvesEqualAnyDirection(c1, c2))
                    {
                        var connectionPoint = GetConnectionPoint(c1, c2);
                        if (connectionPoint != null && PointUtils.IsTwoPointsEqualByDoubleComparison(connectionPoint, point))
                            return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Uses GetConnectionPoint's default threshold of 0.0001. Curves equal in either direction
        /// give false, because GetConnectionPoint rejects them.
        /// </summary>
        public static bool IsCurvesConnectedWithEndPoints(Curve c1, Curve c2)
        {
            return GetConnectionPoint(c1, c2) != null;
        }

        /// <summary>
        /// Returns the shared end of two distinct curves, always as c1's copy of that point. Pairs
        /// are tried in this order: c1 end with c2 start, c1 start with c2 end, start with start,
        /// then end with end. The first match wins. Curves equal in either direction, nulls or no
        /// match give null.
        /// </summary>
        public static XYZ GetConnectionPoint(this Curve c1, Curve c2, double treshold = 0.0001)
        {
            try
            {
                if (c1 != null && c2 != null)
                {
                    if (!IsCurvesEqualAnyDirection(c1, c2, treshold))
                    {
                        var c1EndPoint1 = GetEndPoint(c1, 1);
                        var c2EndPoint0 = GetEndPoint(c2, 0);
                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(c1EndPoint1, c2EndPoint0, treshold))
                            return c1EndPoint1;

                        var c1EndPoint0 = GetEndPoint(c1, 0);
                        var c2EndPoint1 = GetEndPoint(c2, 1);
                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(c1EndPoint0, c2EndPoint1, treshold))
                            return c1EndPoint0;

                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(c1EndPoint0, c2EndPoint0, treshold))
                            return c1EndPoint0;

                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(c1EndPoint1, c2EndPoint1, treshold))
                            return c1EndPoint1;
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Runs GetConnectionPoint over every ordered pair, including each curve paired with
        /// itself, which the equality check turns into null. A connection between a and b is found
        /// twice, once as (a, b) and once as (b, a), so two lines meeting at one point yield that
        /// point twice. A null list makes the foreach throw; that is caught and gives an empty
        /// list.
        /// </summary>
        public static List<XYZ> GetConnectionPoints(List<Curve> curves, double treshold = 0.0001)
        {
            var result = new List<XYZ>();

            try
            {
                foreach (var currentCurve in curves)
                    foreach (var inner in curves)
                    {
                        var t_point = GetConnectionPoint(currentCurve, inner, treshold);
                        if (t_point != null)
                            result.Add(t_point);
                    }

            }
            catch { }

            return result;
        }

        /// <summary>
        /// Same-direction equality. Both curves must have the same runtime type and the same
        /// boundedness, and their starts, ends and midpoints must match within treshold. A null on
        /// either side gives false. Nothing is caught here.
        /// </summary>
        public static bool IsCurvesEqual(this Curve curve, Curve curve_2, double treshold = 0.0001)
        {
            if (curve != null && curve_2 != null)
            {
                if (curve.GetType() != curve_2.GetType())
                    return false;

                if (curve.IsBound != curve_2.IsBound)
                    return false;

                // If unbounded, when bund it manually checking (no transform, crashes sometimes)
                if (!curve.IsBound && !curve_2.IsBound)
                {
                    // Unbound curves have no ends to compare, so clones are bounded to the same
                    // parameter range (0..π for arcs, 0..1 otherwise) and compared. They match
                    // only if both are parameterized alike over that range.
                    if (curve is Arc)
                    {
                        var c = curve.Clone() as Arc;
                        c.MakeBound(0, Math.PI);
                        var c2 = curve_2.Clone() as Arc;
                        c2.MakeBound(0, Math.PI);
                        return IsCurvesEqual(c, c2, treshold);
                    }
                    else
                    {
                        var c = curve.Clone();
                        c.MakeBound(0, 1);
                        var c2 = curve_2.Clone();
                        c2.MakeBound(0, 1);
                        return IsCurvesEqual(c, c2, treshold);
                    }
                }

                // The start is compared first, then the end, then the normalized midpoint. The
                // midpoint separates two arcs that share both ends but bulge to opposite sides.
                var curversEP1 = GetEndPoint(curve, 0);
                var curversEP2 = GetEndPoint(curve_2, 0);

                if (PointUtils.IsTwoPointsEqualByDoubleComparison(curversEP1, curversEP2, treshold))
                    if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(curve, 1), GetEndPoint(curve_2, 1), treshold))
                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetMiddlePointOfCurve(curve), GetMiddlePointOfCurve(curve_2), treshold))
                            return true;
            }

            return false;
        }

        /// <summary>
        /// Like IsCurvesEqual, but the second curve may run the other way. Unlike IsCurvesEqual,
        /// exceptions are caught and give false.
        /// </summary>
        public static bool IsCurvesEqualAnyDirection(this Curve curve, Curve curve_2, double treshold = 0.0001)
        {
            try
            {
                if (curve != null && curve_2 != null)
                {
                    if (curve.GetType() != curve_2.GetType())
                        return false;

                    if (curve.IsBound != curve_2.IsBound)
                        return false;

                    // If unbounded, when bund it manually checking (no transform, crashes sometimes)
                    if (!curve.IsBound && !curve_2.IsBound)
                    {
                        if (curve is Arc)
                        {
                            var c = curve.Clone() as Arc;
                            c.MakeBound(0, Math.PI);
                            var c2 = curve_2.Clone() as Arc;
                            c2.MakeBound(0, Math.PI);
                            return IsCurvesEqualAnyDirection(c, c2, treshold);
                        }
                        else
                        {
                            var c = curve.Clone();
                            c.MakeBound(0, 1);
                            var c2 = curve_2.Clone();
                            c2.MakeBound(0, 1);
                            return IsCurvesEqualAnyDirection(c, c2, treshold);
                        }
                    }

                    // For lines and arcs the normalized midpoint does not depend on direction. It
                    // is checked once before both end pairings are tried, which rejects
                    // opposite-bulging arcs early.
                    if (!PointUtils.IsTwoPointsEqualByDoubleComparison(GetMiddlePointOfCurve(curve), GetMiddlePointOfCurve(curve_2), treshold))
                        return false;

                    if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(curve, 0), GetEndPoint(curve_2, 0), treshold))
                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(curve, 1), GetEndPoint(curve_2, 1), treshold))
                            return true;

                    if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(curve, 0), GetEndPoint(curve_2, 1), treshold))
                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(curve, 1), GetEndPoint(curve_2, 0), treshold))
                            return true;
                }

            }
            catch { }

            return false;
        }

        /// <summary>
        /// True if any curve in the list equals c in the same direction. A null list or any throw
        /// gives false.
        /// </summary>
        public static bool IsCurvesEqual(this Curve c, List<Curve> curves)
        {
            try
            {
                foreach (var curve in curves)
                    if (IsCurvesEqual(c, curve))
                        return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True if any curve in the list equals c in either direction. A null list gives false.
        /// </summary>
        public static bool IsCurvesEqualAnyDirection(this Curve c, List<Curve> curves)
        {
            try
            {
                foreach (var curve in curves)
                    if (IsCurvesEqualAnyDirection(c, curve))
                        return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Keeps the first occurrence of each curve, drops later ones equal in either direction,
        /// and preserves input order. The cost grows with the square of the count, and a null input
        /// list throws.
        /// </summary>
        public static List<Curve> RemoveEqualCurvesAnyDirection(this List<Curve> curves)
        {
            var currentCurves = new List<Curve>();

            foreach (var c in curves)
            {
                if (!IsCurvesEqualAnyDirection(c, currentCurves))
                    currentCurves.Add(c);
            }

            return currentCurves;
        }

        /// <summary>
        /// true maps to end index 0 (the start), false to 1.
        /// </summary>
        public static XYZ GetEndPoint(Curve curve, bool start) => GetEndPoint(curve, start ? 0 : 1);

        /// <summary>
        /// End lookup that returns null for a null or unbound curve, or when Revit's GetEndPoint
        /// throws, for instance on an index other than 0 or 1. Many methods here rely on this null
        /// rather than on an exception.
        /// </summary>
        public static XYZ GetEndPoint(Curve curve, int index)
        {
            try
            {
                if (curve != null && curve.IsBound)
                    return curve.GetEndPoint(index);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Point at normalized parameter 0.5; for lines and arcs this is halfway along the length.
        /// Returns null for a null curve or when evaluation throws.
        /// </summary>
        public static XYZ GetMiddlePointOfCurve(this Curve curve)
        {
            try
            {
                if (curve != null)
                    return curve.Evaluate(0.5, true);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Evaluates at raw parameter 0.5, which needs no bounds, so an unbound curve still yields
        /// a point on its line or circle.
        /// </summary>
        public static XYZ GetAnyPointOfUnboundCurve(Curve curve)
        {
            try
            {
                if (curve != null)
                    return curve.Evaluate(0.5, false);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Moves each end outward along the line's own direction: the start by lengthenStart away
        /// from the end, and the end by lengthenEnd away from the start. Negative values pull the
        /// ends inward. Both new points are computed from the original pair before either is
        /// written, so the second move is not skewed by the first.
        /// </summary>
        public static void LengthenLine(ref XYZ pStart, ref XYZ pEnd, double lengthenStart, double lengthenEnd)
        {
            var startP = pStart + (pStart - pEnd).Normalize() * lengthenStart;
            var endP = pEnd + (pEnd - pStart).Normalize() * lengthenEnd;
            pStart = startP;
            pEnd = endP;
        }

        /// <summary>
        /// Same arithmetic for a Line; if anything throws, the input line is returned.
        /// </summary>
        public static Line LengthenLine(Line inputLine, double lengthenStart, double lengthenEnd)
        {
            try
            {
                var pStart = GetEndPoint(inputLine, 0);
                var pEnd = GetEndPoint(inputLine, 1);
                var startP = pStart + (pStart - pEnd).Normalize() * lengthenStart;
                var endP = pEnd + (pEnd - pStart).Normalize() * lengthenEnd;
                pStart = startP;
                pEnd = endP;
                return LineUtils.NewLineBound(pStart, pEnd);
            }
            catch { }

            return inputLine;
        }

        /// <summary>
        /// Compares only the endpoint heights, within 0.001, so any curve whose two ends share a Z
        /// counts, even an arc that rises between them. A null or unbound curve makes GetEndPoint
        /// return null, and reading Z then throws, since nothing is caught here.
        /// </summary>
        public static bool IsHorizontal(this Curve curve)
        {
            var p0 = GetEndPoint(curve, 0);
            var p1 = GetEndPoint(curve, 1);

            if (Math.Abs(p0.Z - p1.Z) < 0.001)
                return true;

            return false;
        }

        /// <summary>
        /// True only for a Line whose ends share X and Y within 0.001, which means a line parallel
        /// to the Z axis. Other curve types, nulls and failures give false.
        /// </summary>
        public static bool IsCurveVertical(this Curve curve)
        {
            try
            {
                if (curve != null && curve is Line)
                {
                    XYZ p0 = GetEndPoint(curve, 0);
                    XYZ p1 = GetEndPoint(curve, 1);
                    if (Math.Abs(p0.X - p1.X) < 0.001 && Math.Abs(p0.Y - p1.Y) < 0.001)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// A point counts as on the curve when its projection onto the curve is strictly closer
        /// than 0.001.
        /// </summary>
        public static bool IsPointOnCurve(this Curve curve, XYZ point)
        {
            try
            {
                if (curve != null && point != null)
                {
                    XYZ p = ProjectionUtils.GetPointProjected(curve, point);
                    if (p.DistanceTo(point) < 0.001)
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
        /// Same test with a caller-supplied strict distance limit; a throw gives false.
        /// </summary>
        public static bool IsPointOnCurve(this Curve curve, XYZ point, double distanceToPoint)
        {
            try
            {
                if (curve != null && point != null)
                {
                    XYZ p = ProjectionUtils.GetPointProjected(curve, point);
                    if (p.DistanceTo(point) < distanceToPoint)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// True when any curve passes within distanceToPoint of the point; an empty list gives
        /// false.
        /// </summary>
        public static bool IsPointOnAnyOfCurves(this List<Curve> curves, XYZ point, double distanceToPoint)
        {
            return curves.Any(curve => IsPointOnCurve(curve, point, distanceToPoint));
        }

        /// <summary>
        /// The point must lie on the curve within 0.001 and yet be more than 0.0001 from both ends.
        /// </summary>
        public static bool IsPointOnMiddleOfCurveNotOnEnds(Curve curve, XYZ point)
        {
            try
            {
                if (IsPointOnCurve(curve, point))
                    return (!PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(curve, 0), point, 0.0001) && !PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(curve, 1), point, 0.0001));
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Wrapper that discards the common point.
        /// </summary>
        public static bool IsCollinearCurves(this Curve curve1, Curve curve2)
        {
            if (curve1 != null && curve2 != null)
            {
                XYZ interPoint = null;
                return IsCollinearCurves(curve1, curve2, ref interPoint);
            }

            return false;
        }

        /// <summary>
        /// Decides by direction only. Vectors equal in either direction within 0.0001, or an angle
        /// within 0.001 rad of 0 or π, return true, so parallel curves on different lines also
        /// pass. commonPoint is written only when both curves are lines and the directions were not
        /// already equal, and it takes whatever LineUtils.GetCommonPoint returns. On the early true
        /// it keeps the caller's value.
        /// </summary>
        public static bool IsCollinearCurves(this Curve curve1, Curve curve2, ref XYZ commonPoint)
        {
            try
            {
                XYZ dir1 = VectorUtils.GetVectorOfCurve(curve1);
                XYZ dir2 = VectorUtils.GetVectorOfCurve(curve2);
                if (dir1 != null && dir2 != null)
                {
                    if (dir1.AreEqualInAnyDirection(dir2, 0.0001))
                    {
                        return true;
                    }

                    try
                    {
                        var line1 = curve1 as Line;
                        var line2 = curve2 as Line;
                        if (line1 != null && line2 != null)
                        {
                            commonPoint = LineUtils.GetCommonPoint(line1, line2);
                        }
                    }
                    catch { }

                    var angle = dir1.AngleTo(dir2);
                    if (Math.Abs(angle) < 0.001 || Math.Abs(Math.PI - angle) < 0.001)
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
        /// Tests whether c lies on testCurve, and both must share a runtime type. For non-lines,
        /// every tessellated point of c must be within tolerance of testCurve. If that test fails,
        /// the start, end and midpoint test below is still tried. Lines use only those three
        /// points.
        /// </summary>
        public static bool IsOnCurve(Curve c, Curve testCurve, double tolerance = 0.001)
        {
            try
            {
                if (c != null && testCurve != null)
                {
                    if (c.GetType() != testCurve.GetType())
                        return false;

                    if (!(c is Line))
                    {
                        var points = c.Tessellate();
                        if (points.All(p => IsOnCurve(testCurve, p, tolerance)))
                            return true;
                    }

                    if (IsOnCurve(testCurve, GetEndPoint(c, 0), tolerance)
                        && IsOnCurve(testCurve, GetEndPoint(c, 1), tolerance)
                        && IsOnCurve(testCurve, GetMiddlePointOfCurve(c), tolerance))
                        return true;
                }

            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// True when every point that GetCurvePointsAll yields for curve1 lies within tolerance of
        /// at least one curve in the list. That means tessellation for arcs and ellipses, control
        /// points for splines, and start, middle and end otherwise, so curve1 may be covered by
        /// several pieces.
        /// </summary>
        public static bool IsOnCurves(this Curve curve1, List<Curve> curves, double tolerance = 0.001)
        {
            try
            {
                if (curve1 != null && !CollectionUtils.IsNullOrEmptyIList(curves))
                {
                    var points = GetCurvePointsAll(curve1);

                    if (!CollectionUtils.IsNullOrEmptyIList(points))
                        return points.All(p => curves.Any(c => IsOnCurve(c, p, tolerance)));
                }

            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Inclusive test: a projection distance equal to tolerance still counts, unlike
        /// IsPointOnCurve's strict comparison. A null projection or any throw gives false.
        /// </summary>
        public static bool IsOnCurve(Curve curve, XYZ point, double tolerance = 0.001)
        {
            try
            {
                var projection = ProjectionUtils.GetPointProjected(curve, point);

                if (projection != null)
                {
                    var distance = projection.DistanceTo(point);
                    if (DoubleUtilities.IsLessOrEqual(distance, tolerance))
                        return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Uses the curve's own Distance with a strict 0.001 limit; a throw, such as one from a
        /// null curve, gives false.
        /// </summary>
        public static bool IsOnCurveByDistance(this Curve curve, XYZ point)
        {
            try
            {
                if (curve.Distance(point) < 0.001)
                    return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Three-point arc from end0 to end1 through pointOnCurve. Returns null when Revit rejects
        /// the points, for example when they are collinear.
        /// </summary>
        public static Arc NewArc(XYZ end0, XYZ end1, XYZ pointOnCurve)
        {
            Arc arc = null;
            try
            {
                arc = Arc.Create(end0, end1, pointOnCurve);
            }
            catch
            {
            }

            return arc;
        }

        /// <summary>
        /// Arc in plane with the given radius and angles; null when Revit rejects the arguments.
        /// </summary>
        public static Arc NewArc(Plane plane, double radius, double startAngle, double endAngle)
        {
            Arc arc = null;
            try
            {
                arc = Arc.Create(plane, radius, startAngle, endAngle);
            }
            catch
            {
            }

            return arc;
        }

        /// <summary>
        /// Same null-on-failure wrapper for the centre, radius, angles and axes form.
        /// </summary>
        public static Arc NewArc(XYZ center, double radius, double startAngle, double endAngle, XYZ xDirection, XYZ yDirection)
        {
            Arc arc = null;
            try
            {
                arc = Arc.Create(center, radius, startAngle, endAngle, xDirection, yDirection);
            }
            catch
            {
            }

            return arc;
        }

        /// <summary>
        /// Tessellated points as a list, or null if Tessellate throws, for example on a null curve.
        /// </summary>
        public static List<XYZ> GetPointsTessellated(Curve curve)
        {
            try
            {
                return curve.Tessellate().ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True when every point passes IsPointOnCurve. An empty list gives true, and a null list
        /// is caught and gives false.
        /// </summary>
        public static bool ArePointsOnCurve(Curve curve, List<XYZ> points)
        {
            try
            {
                foreach (var point in points)
                    if (!IsPointOnCurve(curve, point))
                        return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Null for anything that is not a Grid.
        /// </summary>
        public static Curve GetGridCurve(Element gridElement)
        {
            try
            {
                if (gridElement is Grid)
                {
                    return GetGridCurve(gridElement as Grid);
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Returns grid.Curve, or null for a null grid, a missing curve or a throw.
        /// </summary>
        public static Curve GetGridCurve(Grid grid)
        {
            try
            {
                if (grid != null)
                {
                    if (grid.Curve != null)
                    {
                        return grid.Curve;
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Parallel when the angle from AngleUtils.CurveAngle is within tollerance (in radians,
        /// default 0.01) of 0 or π. Nulls give false.
        /// </summary>
        public static bool AreParallel(this Curve oCurve1, Curve oCurve2, double tollerance = 0.01)
        {
            if (oCurve1 != null && oCurve2 != null)
            {
                var angle = AngleUtils.CurveAngle(oCurve1, oCurve2);
                return (Math.Abs(angle) < tollerance || Math.Abs(angle - Math.PI) < tollerance);
            }
            else
                return false;
        }

        /// <summary>
        /// Same test against a direction vector instead of a second curve.
        /// </summary>
        public static bool AreParallel(this Curve oCurve1, XYZ dir, double tollerance = 0.01)
        {
            if (oCurve1 != null && dir != null)
            {
                var angle = AngleUtils.CurveAngle(oCurve1, dir);
                return (Math.Abs(angle) < tollerance || Math.Abs(angle - Math.PI) < tollerance);
            }
            else
                return false;
        }

        /// <summary>
        /// Compares the two end pairs in either orientation.
        /// </summary>
        public static bool IsTheSameLineBounds(Curve line1, Line line2)
        {
            return IsTheSameLineBounds(GetEndPoint(line1, 0), GetEndPoint(line1, 1), GetEndPoint(line2, 0), GetEndPoint(line2, 1));
        }

        /// <summary>
        /// Matches within 0.01 in either orientation. Nothing is caught, so a null endpoint, such
        /// as one from an unbound curve passed to the overload above, throws here.
        /// </summary>
        public static bool IsTheSameLineBounds(XYZ line1EndPoint0, XYZ line1EndPoint1, XYZ line2EndPoint0, XYZ line2EndPoint1)
        {
            if ((line1EndPoint0.DistanceTo(line2EndPoint0) < 0.01 & line1EndPoint1.DistanceTo(line2EndPoint1) < 0.01) | (line1EndPoint0.DistanceTo(line2EndPoint1) < 0.01 & line1EndPoint1.DistanceTo(line2EndPoint0) < 0.01))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Vector that moves curve1's start onto the infinite line through curve2's start along its
        /// curve vector. Only that one point is used, so the result is the separating offset only
        /// when the curves are parallel. Lines along X at y = 0 and y = 3 give (0, 3, 0). Failures
        /// give XYZ.Zero.
        /// </summary>
        public static XYZ GetTranslateVectorBetweenParallelLines(Curve curve1, Curve curve2)
        {
            try
            {
                if (curve1 != null && curve2 != null)
                {
                    var t_line = LineUtils.NewLineUnbound(GetEndPoint(curve2, 0), VectorUtils.GetVectorOfCurve(curve2));
                    var c1p0 = GetEndPoint(curve1, 0);
                    var c1p0prj = ProjectionUtils.GetPointProjected(t_line, c1p0);
                    return c1p0prj - c1p0;
                }
            }
            catch
            {
            }

            return XYZ.Zero;
        }

        /// <summary>
        /// Length of the same perpendicular offset; 0 on failure or null input.
        /// </summary>
        public static double GetDistanceBetweenParallelLines(this Curve curve1, Curve curve2)
        {
            try
            {
                if (curve1 != null && curve2 != null)
                {
                    var t_line = LineUtils.NewLineUnbound(GetEndPoint(curve2, 0), VectorUtils.GetVectorOfCurve(curve2));
                    var c1p0prj = ProjectionUtils.GetPointProjected(t_line, GetEndPoint(curve1, 0));
                    return c1p0prj.DistanceTo(GetEndPoint(curve1, 0));
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Same offset length, signed by PointUtils.GetDistanceWithSign from the projection to
        /// curve1's start against signVector; 0 on failure.
        /// </summary>
        public static double GetDistanceBetweenParallelLinesWithSign(Curve curve1, Curve curve2, XYZ signVector)
        {
            try
            {
                if (curve1 != null && curve2 != null)
                {
                    var t_line = LineUtils.NewLineUnbound(GetEndPoint(curve2, 0), VectorUtils.GetVectorOfCurve(curve2));
                    var c1p0prj = ProjectionUtils.GetPointProjected(t_line, GetEndPoint(curve1, 0));
                    return PointUtils.GetDistanceWithSign(c1p0prj, GetEndPoint(curve1, 0), signVector);
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Copies each item cast to Curve. A failure stops the copy and returns what was gathered
        /// up to that point.
        /// </summary>
        public static List<Curve> ConvertCurveArrayToList(this CurveArray curveArray)
        {
            var result = new List<Curve>();
            try
            {
                foreach (var c in curveArray)
                {
                    result.Add(c as Curve);
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// ApproximateLength, or 0 for null or on failure.
        /// </summary>
        public static double GetLength(this Curve insertCurve)
        {
            try
            {
                if (insertCurve != null)
                {
                    return insertCurve.ApproximateLength;
                }

            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Checks that each curve's start and end touch an endpoint of some other curve within
        /// tolerance, inclusively. Only local end matching is done, so two separate closed
        /// triangles in one list still pass, while an open chain fails at its free ends. A single
        /// curve has no partner and fails, and a null or empty list gives false. Null entries are
        /// skipped without failing the check, but an unbound curve has null ends and fails.
        /// </summary>
        public static bool CheckIfLoopIsClosed(this List<Curve> curves, Document doc = null, double tolerance = 0.0001)
        {
            var isOk = true;
            if (CollectionUtils.IsNullOrEmptyIList(curves))
                return false;

            // Index keys let a curve be skipped against itself by position, so two equal curves at
            // different indices still count as partners.
            var t_curvesWithKeys = new Dictionary<int, Curve>();

            // fill base curves with keys
            for (var i = 0; i < curves.Count; i++)
            {
                t_curvesWithKeys.Add(i, curves[i]);
            }

            // curves wich are head head tail and tail tail in the Dictionary
            var isCurvesLoopOk = new Dictionary<int, Curve>();

            // curves wich has error
            var isCurvesWrongWithPoints = new Dictionary<int, Curve>();

            var errrosWithPoints = new Dictionary<int, XYZ>();

            foreach (var currKeyCurve in t_curvesWithKeys)
            {
                try
                {
                    if (currKeyCurve.Value != null)
                    {
                        var headIsOk = false;
                        var tailIsOk = false;
                        var kcP0 = GetEndPoint(currKeyCurve.Value, 0);
                        var kvP1 = GetEndPoint(currKeyCurve.Value, 1);

                        if (kcP0 != null && kvP1 != null)
                        {

                            foreach (var valueCurve in t_curvesWithKeys)
                            {
                                try
                                {
                                    if (valueCurve.Key != currKeyCurve.Key && valueCurve.Value != null)
                                    {
                                        var vp0 = GetEndPoint(valueCurve.Value, 0);
                                        var vp1 = GetEndPoint(valueCurve.Value, 1);

                                        if (vp0 != null)
                                        {
                                            // The head matches if this curve's start touches
                                            // either end of the other curve, and the tail below
                                            // does the same for the end, so curve direction does
                                            // not matter.
                                            if ((kcP0.DistanceTo(vp0)).IsLesOrEqual(tolerance)
                                                || (kcP0.DistanceTo(vp1)).IsLesOrEqual(tolerance))
                                                headIsOk = true;
                                        }

                                        if (vp1 != null)
                                        {
                                            if ((kvP1.DistanceTo(vp0)).IsLesOrEqual(tolerance)
                                                || kvP1.DistanceTo(vp1).IsLesOrEqual(tolerance))
                                                tailIsOk = true;
                                        }
                                    }

                                }
                                catch
                                {

                                }
                            }
                        }

                        if (headIsOk && tailIsOk)
                        {
                            isCurvesLoopOk.Add(currKeyCurve.Key, currKeyCurve.Value);
                        }
                        else
                        {
                            isCurvesWrongWithPoints.Add(currKeyCurve.Key, currKeyCurve.Value);
                            if (!headIsOk && tailIsOk)
                            {
                                errrosWithPoints.Add(currKeyCurve.Key, kcP0);
                            }
                            else if (!tailIsOk && headIsOk)
                            {
                                errrosWithPoints.Add(currKeyCurve.Key, kvP1);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // Any curve that failed at either end makes the whole check false.
            if (isCurvesWrongWithPoints != null && isCurvesWrongWithPoints.Count > 0)
            {
                isOk = false;
            }

            return isOk;
        }

        /// <summary>
        /// Lines are reversed by LineUtils. Arcs are rebuilt through the swapped ends and the old
        /// midpoint, which keeps the same circle but runs the other way. Other curve types and null
        /// give null.
        /// </summary>
        public static Curve ReverseCurve(this Curve c)
        {
            if (c != null)
            {
                if (c is Line)
                {
                    return LineUtils.ReverseLine(c as Line);
                }
                else if (c is Arc)
                {
                    var oldP0 = GetEndPoint(c, 0);
                    var oldP1 = GetEndPoint(c, 1);
                    var t_middle = GetMiddlePointOfCurve(c);
                    return NewArc(oldP1, oldP0, t_middle);
                }
            }

            return null;
        }

        /// <summary>
        /// Orders a closed set of curves into a chain that starts from curves[0], reversing curves
        /// where needed so each one starts where the previous one ended. It runs only when
        /// CheckIfLoopIsClosed passes. It returns null unless every input curve ends up in the
        /// chain, which also happens when the list holds two curves equal in either direction,
        /// because the second is never added.
        /// </summary>
        public static List<Curve> GetContiguosCurves(this List<Curve> curves, bool recheckEndPoints = false)
        {
            try
            {
                if (CheckIfLoopIsClosed(curves))
                {
                    var finalContiguousCurvesLoop = new List<Curve> { curves[0] };
                    var contiguouseHasChanged = true;
                    // Each pass appends at most one curve: the first unplaced curve, in input
                    // order, that touches the end of the chain's last curve. The loop stops when a
                    // pass adds nothing or all curves are placed.
                    while (contiguouseHasChanged)
                    {
                        var somethingAdded = false;
                        var currentLastCurve = finalContiguousCurvesLoop.Last();
                        var currentP0 = GetEndPoint(currentLastCurve, 0);
                        var currentP1 = GetEndPoint(currentLastCurve, 1);

                        foreach (var baseC in curves)
                        {
                            if (!finalContiguousCurvesLoop.Any(g => IsCurvesEqualAnyDirection(g, baseC)))
                            {
                                var curveP0 = GetEndPoint(baseC, 0);
                                var curveP1 = GetEndPoint(baseC, 1);

                                // case1 means the candidate starts at the chain's end and is
                                // appended as is. case4 means it ends there and is appended
                                // reversed. case2 and case3 touch the last curve's start, the join
                                // behind it, and are ignored; when either holds, case4 is not
                                // considered for that candidate.
                                var case1 = currentP1.IsAlmostEqualTo(curveP0);
                                var case2 = currentP0.IsAlmostEqualTo(curveP0);
                                var case3 = currentP0.IsAlmostEqualTo(curveP1);
                                var case4 = currentP1.IsAlmostEqualTo(curveP1);

                                if (case1 || case2 || case3 || case4)
                                {
                                    if (case1)
                                    {
                                        // add baseC
                                        finalContiguousCurvesLoop.Add(baseC);
                                        somethingAdded = true;
                                        break;
                                    }
                                    else if (case2 || case3)
                                    {
                                        // do nothing
                                    }
                                    else if (case4)
                                    {
                                        var reversedBaseCurve = ReverseCurve(baseC);
                                        if (reversedBaseCurve != null)
                                        {
                                            finalContiguousCurvesLoop.Add(reversedBaseCurve);
                                            somethingAdded = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (!somethingAdded || finalContiguousCurvesLoop.Count == curves.Count)
                            contiguouseHasChanged = false;
                    }

                    if (finalContiguousCurvesLoop.Count == curves.Count)
                    {
                        // Optional second walk: any curve whose end sits on the previous curve's
                        // end is reversed, and each curve's end then becomes the reference for the
                        // next one. The curve at index 0 is never changed.
                        if (recheckEndPoints)
                        {
                            var previousP1 = finalContiguousCurvesLoop[0].EndPoint(1);
                            for (var i = 1; i < finalContiguousCurvesLoop.Count; i++)
                            {
                                var currentCurve = finalContiguousCurvesLoop[i];
                                if (currentCurve.EndPoint(1).AreEqual(previousP1))
                                    currentCurve = currentCurve.CreateReversed();

                                finalContiguousCurvesLoop[i] = currentCurve;

                                previousP1 = currentCurve.EndPoint(1);
                            }
                        }

                        return finalContiguousCurvesLoop;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Appends the curves to a CurveLoop in list order and asks Revit whether the loop is a
        /// rectangle in its own plane. Append throws on a gap and GetPlane on a non-planar loop,
        /// and either gives false, so the list must already be ordered and contiguous.
        /// </summary>
        public static bool IsRectangular(this List<Curve> curves)
        {
            try
            {
                var cl = new CurveLoop();
                foreach (var c in curves)
                {
                    cl.Append(c);
                }

                return cl.IsRectangular(cl.GetPlane());
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Start and end of a single curve, with default options.
        /// </summary>
        public static List<XYZ> GetPointsOfCurves(this Curve curve) => GetPointsOfCurves(new List<Curve> { curve });

        /// <summary>
        /// Gathers points from each curve. With includeAllHermitSplineControlPoints set, a Hermite
        /// spline contributes all its control points. Everything else goes through GetCurvePoints,
        /// which gives the ends plus the midpoint when asked. distinct then thins the list through
        /// PointUtils.GetDistinctPoints. A null or empty list gives an empty result.
        /// </summary>
        public static List<XYZ> GetPointsOfCurves(this List<Curve> curves, bool includeMidPointOfArc = false, bool distinct = false, bool includeAllHermitSplineControlPoints = false, bool includeMidPoint = false)
        {
            var result = new List<XYZ>();
            if (!CollectionUtils.IsNullOrEmptyIList(curves))
            {
                foreach (var c in curves)
                {
                    if (c is HermiteSpline && (c as HermiteSpline).ControlPoints != null && (c as HermiteSpline).ControlPoints.Count > 0 && includeAllHermitSplineControlPoints)
                    {
                        result.AddRange((c as HermiteSpline).ControlPoints);
                    }
                    else
                    {
                        var t_currentCurvePoints = GetCurvePoints(c, includeMidPointOfArc, includeMidPoint);

                        if (!CollectionUtils.IsNullOrEmptyIList(t_currentCurvePoints))
                            result.AddRange(t_currentCurvePoints);
                    }
                }
            }

            if (distinct && !CollectionUtils.IsNullOrEmptyIList(result))
            {
                result = PointUtils.GetDistinctPoints(result);
            }

            return result;
        }

        /// <summary>
        /// For a bound curve, returns the start, then the end, then the normalized midpoint when
        /// includeMidPoint is set, or when includeMidPointOfArc is set and the curve is an arc. An
        /// unbound arc has no ends, so its tessellation is used instead. Any other unbound curve
        /// adds two nulls from GetEndPoint.
        /// </summary>
        public static List<XYZ> GetCurvePoints(this Curve c, bool includeMidPointOfArc = false, bool includeMidPoint = false)
        {
            List<XYZ> result = new List<XYZ>();
            if (c != null)
            {
                if (c is Arc && !c.IsBound)
                {
                    // add all tessalated points
                    result.AddRange(c.Tessellate());
                }
                else
                {
                    result.Add(GetEndPoint(c, 0));
                    result.Add(GetEndPoint(c, 1));
                    if (includeMidPoint || (includeMidPointOfArc && c is Arc))
                    {
                        result.Add(GetMiddlePointOfCurve(c));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// All characteristic points of every curve, from GetCurvePointsAll, de-duplicated by
        /// default. Null curves contribute nothing.
        /// </summary>
        public static List<XYZ> GetAllPointsOfCurves(this IEnumerable<Curve> curves, bool distinct = true)
        {
            var result = new List<XYZ>();
            if (curves != null)
            {
                foreach (var c in curves)
                {
                    var t_currentCurvePoints = GetCurvePointsAll(c);

                    if (!CollectionUtils.IsNullOrEmptyIList(t_currentCurvePoints))
                        result.AddRange(t_currentCurvePoints);
                }
            }

            if (distinct && !CollectionUtils.IsNullOrEmptyIList(result))
            {
                result = PointUtils.GetDistinctPoints(result);
            }

            return result;
        }

        /// <summary>
        /// Collects the same points as GetAllPointsOfCurves through GetCurvePointsAll, so arcs add
        /// their tessellation and other curves add middle points as well.
        /// </summary>
        public static List<XYZ> GetEndPointsOfCurves(IEnumerable<Curve> curves, bool distinct = true)
        {
            var result = new List<XYZ>();
            if (curves != null)
            {
                foreach (var c in curves)
                {
                    var t_currentCurvePoints = GetCurvePointsAll(c);

                    if (!CollectionUtils.IsNullOrEmptyIList(t_currentCurvePoints))
                        result.AddRange(t_currentCurvePoints);
                }
            }

            if (distinct && !CollectionUtils.IsNullOrEmptyIList(result))
            {
                result = PointUtils.GetDistinctPoints(result);
            }

            return result;
        }

        /// <summary>
        /// Arcs and ellipses give their tessellation, and Hermite splines their control points.
        /// Everything else gives start, midpoint and end, in that order. A null curve gives an
        /// empty list.
        /// </summary>
        public static List<XYZ> GetCurvePointsAll(this Curve c)
        {
            var result = new List<XYZ>();
            if (c != null)
            {
                if (c is Arc || c is Ellipse)
                {
                    // add all tessalated points
                    result.AddRange(c.Tessellate());
                }
                else if (c is HermiteSpline)
                {
                    result.AddRange((c as HermiteSpline).ControlPoints);
                }
                else
                {
                    result.Add(GetEndPoint(c, 0));
                    result.Add(GetMiddlePointOfCurve(c));
                    result.Add(GetEndPoint(c, 1));
                }

            }
            return result;
        }

        /// <summary>
        /// Two ends per curve in list order, including nulls for unbound or null curves. distinct
        /// passes the result through PointUtils.GetDistinctPoints.
        /// </summary>
        public static List<XYZ> GetEndPoints(this List<Curve> curves, bool distinct = true)
        {
            var result = new List<XYZ>();
            if (!CollectionUtils.IsNullOrEmptyIList(curves))
            {
                foreach (var c in curves)
                {
                    result.Add(GetEndPoint(c, 0));
                    result.Add(GetEndPoint(c, 1));
                }
            }

            if (distinct)
                return PointUtils.GetDistinctPoints(result);
            else
                return result;
        }

        /// <summary>
        /// Lines only: true when all points of one line pass LineUtils.IsAllPointsInLine for the
        /// other, tried both ways. Other curve types go in as null through the casts, and a throw
        /// gives false.
        /// </summary>
        public static bool IsOneCurveFullyOnAnother(Curve curve1, Curve curve2)
        {
            try
            {
                return LineUtils.IsAllPointsInLine(curve1 as Line, LineUtils.GetPointsOfLine(curve2 as Line))
                || LineUtils.IsAllPointsInLine(curve2 as Line, LineUtils.GetPointsOfLine(curve1 as Line));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Splits the curve into number equal parameter steps and returns number + 1 points. For
        /// number = 4 that is the start, parameters 0.25, 0.5 and 0.75, and the end. The normToEval
        /// &lt; 1 guard drops an interior point once accumulated rounding reaches 1, so the end is
        /// not added twice. A number of 1 or less yields only the two ends.
        /// </summary>
        public static List<XYZ> GetNumberOfPointsFromCurve(Curve c, double number)
        {
            var result = new List<XYZ>();

            try
            {
                if (c != null)
                {
                    result.Add(GetEndPoint(c, 0));
                    var step = (1 / number);
                    var normToEval = (1 / number);
                    for (int i = 1; i < number; i++)
                    {
                        if (normToEval < 1)
                        {
                            result.Add(c.Evaluate(normToEval, true));
                            normToEval += step;
                        }
                    }

                    result.Add(GetEndPoint(c, 1));
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// First bound curve with either end within tolerance of point, or null.
        /// </summary>
        public static Curve GetCurveByEndPointEqualToPoint(this List<Curve> curves, XYZ point, double tolerance = 0.0001)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(curves))
                    foreach (var curve in curves)
                    {
                        if (curve.IsBound)
                            if (GetEndPoint(curve, 0).ArePointsEqual(point, tolerance) || GetEndPoint(curve, 1).ArePointsEqual(point, tolerance))
                                return curve;
                    }
            }
            catch
            {
            }


            return null;
        }

        /// <summary>
        /// Finds the first pair, scanning curves1 and then curves2 in order, whose curves are not
        /// equal in either direction and pass AreConnected; only then are the refs set. Returns
        /// false with the refs untouched when no pair qualifies or either list is null or empty.
        /// </summary>
        public static bool FindConnectedCurves(this List<Curve> curves1, List<Curve> curves2, ref Curve curve1, ref Curve curve2)
        {
            var curvesWereFound = false;
            try
            {
                if (CollectionUtils.IsNullOrEmptyIList(curves1) || CollectionUtils.IsNullOrEmptyIList(curves2))
                    return false;

                foreach (var c1 in curves1)
                {
                    foreach (var c2 in curves2)
                    {
                        if (!IsCurvesEqualAnyDirection(c1, c2) && AreConnected(c1, c2))
                        {
                            curve1 = c1;
                            curve2 = c2;
                            curvesWereFound = true;
                            break;
                        }
                    }

                    if (curvesWereFound)
                        break;
                }

            }
            catch
            {
            }

            return curvesWereFound;
        }

        /// <summary>
        /// Plane through the centre with the arc normal; null for a null arc.
        /// </summary>
        public static Plane GetArcPlane(Arc arc)
        {
            if (arc != null)
            {
                return PlaneUtils.NewPlane(arc.Normal, arc.Center);
            }
            else
                return null;
        }

        /// <summary>
        /// Projects the ends and midpoint onto the plane through point with the arc's normal. This
        /// translates the arc along its normal so that its plane passes through point, while its
        /// shape and in-plane position are kept. The input arc is returned on failure.
        /// </summary>
        public static Curve MoveArcOnPlaneWithOrigin(Arc arc, XYZ point)
        {
            try
            {
                var newPlane = PlaneUtils.NewPlane(arc.Normal, point);
                var p0 = ProjectionUtils.PointProjectionOnPlane(newPlane, GetEndPoint(arc, 0));
                var p1 = ProjectionUtils.PointProjectionOnPlane(newPlane, GetEndPoint(arc, 1));
                var m = ProjectionUtils.PointProjectionOnPlane(newPlane, GetMiddlePointOfCurve(arc));
                return Arc.Create(p0, p1, m);
            }
            catch { }

            return arc;
        }

        /// <summary>
        /// Projects the point onto the arc, recovers its raw parameter with GetRawParameterByPoint,
        /// and returns the normalized second derivative there. For a circular arc the second
        /// derivative points from the point toward the centre, and GetArcOffsetedToPlusRadiusSide
        /// uses it as the inward direction. Null on failure.
        /// </summary>
        public static XYZ GetArcNormalAtPoint(this Arc hostArc, XYZ pointOnArc)
        {
            try
            {
                var transf = hostArc.ComputeDerivatives(GetRawParameterByPoint(hostArc, ProjectionUtils.GetPointProjected(hostArc, pointOnArc)), false);
                return transf.BasisY.Normalize();
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Same lookup, but returns the unit first derivative, which is the tangent in the
        /// direction of increasing parameter.
        /// </summary>
        public static XYZ GetArcTangetVectorAtPoint(this Arc hostArc, XYZ pointOnArc)
        {
            try
            {
                var transf = hostArc.ComputeDerivatives(GetRawParameterByPoint(hostArc, ProjectionUtils.GetPointProjected(hostArc, pointOnArc)), false);
                return transf.BasisX.Normalize();
            }
            catch { }

            return null;
        }

        /// <summary>
        /// For an arc, the distance along it between the two points, via GetDistanceOnArc without
        /// its coincident-point fallback. For other curves, or when the arc path throws, it returns
        /// PointUtils.Get2DDistance between the points.
        /// </summary>
        public static double GetDistanceOnSurface(this Curve curve, XYZ leftP, XYZ rightP)
        {
            try
            {
                if (curve != null && curve is Arc)
                {
                    return GetDistanceOnArc(curve as Arc, leftP, rightP);
                }
            }
            catch { }

            return PointUtils.Get2DDistance(leftP, rightP);
        }

        /// <summary>
        /// On an arc, the offset is an arc length handled by PushOnCurveByCurve. Otherwise, or on
        /// failure, the point is translated by direction·offset.
        /// </summary>
        public static XYZ OffsetPointOnCurve(this Curve curve, XYZ point, XYZ direction, double offset)
        {
            try
            {
                if (curve is Arc)
                    return PushOnCurveByCurve(curve as Arc, point, direction, offset);
            }
            catch
            {
            }

            return point + direction * offset;
        }

        /// <summary>
        /// Splits curve at those points of curvesOnCurve that lie strictly inside it and at least
        /// shortCurveTolerance from both its ends; arc midpoints are added when includeMidle is
        /// set. The result is an empty list, not the original curve, when no point qualifies or
        /// anything throws.
        /// </summary>
        public static List<Curve> SplitCurveByLyingCurve(Curve curve, List<Curve> curvesOnCurve, bool includeMidle = true, double shortCurveTolerance = Constants.DefaultShortCurveTolerance)
        {
            var resultSplittedCurves = new List<Curve>();
            try
            {
                var sP = GetEndPoint(curve, 0);
                var eP = GetEndPoint(curve, 1);

                var points = GetPointsOfCurves(curvesOnCurve, includeMidle);
                if (!CollectionUtils.IsNullOrEmptyIList(points))
                {
                    points = points.FindAll(
                     p => IsOnCurveAndNotEndPoint(curve, p)
                     && DoubleUtilities.IsMoreOrEqual(sP.DistanceTo(p), shortCurveTolerance) 
                     && DoubleUtilities.IsMoreOrEqual(eP.DistanceTo(p), shortCurveTolerance));
                    if(!CollectionUtils.IsNullOrEmptyIList(points))
                    {
                        var searchHasChanged = true;
                        var currentCurves = new List<Curve> { curve };
                        // Each pass takes the points in order, finds the first piece that has the
                        // point strictly inside it, splits that piece and restarts. The loop ends
                        // after a full pass over the points splits nothing. A piece that
                        // SplitCurve refuses to split, because the point is too close to one of
                        // its ends, is skipped, so the loop does not repeat on it.
                        while (searchHasChanged)
                        {
                            foreach (var p in points)
                            {
                                searchHasChanged = false;
                                foreach (var c in currentCurves)
                                {
                                    if (IsOnCurveAndNotEndPoint(c, p))
                                    {
                                        var splitted = SplitCurve(c, p, shortCurveTolerance);

                                        if (!CollectionUtils.IsNullOrEmptyIList(splitted))
                                        {
                                            // The split piece is removed by geometric equality,
                                            // which also drops any other piece equal to it in the
                                            // same direction, and its two halves are added.
                                            currentCurves.RemoveAll(x => IsCurvesEqual(c, x));
                                            currentCurves.AddRange(splitted);
                                            searchHasChanged = true;
                                            break;
                                        }
                                    }

                                }

                                if (searchHasChanged)
                                    break;
                            }
                        }

                        resultSplittedCurves = currentCurves;
                    }
                    
                }

            }
            catch { }

            return resultSplittedCurves;
        }

        /// <summary>
        /// Splits c at p into two curves. p must be on c (IsPointOnCurve, 0.001), must not be an
        /// end, and must be at least shortCurveTolerance from each end, where equality counts. If
        /// returnSameCurveIfPointIsOnAnyEnd is set and p is an end, a one-element list holding a
        /// clone is returned instead. Returns null when a condition fails or a half cannot be
        /// built.
        /// </summary>
        public static List<Curve> SplitCurve(Curve c, XYZ p, double shortCurveTolerance = Constants.DefaultShortCurveTolerance, bool preserveDirection = true, bool returnSameCurveIfPointIsOnAnyEnd = false)
        {
            if (c != null && p != null && IsPointOnCurve(c, p))
            {
                var c0 = GetEndPoint(c, 0);
                var c1 = GetEndPoint(c, 1);

                if(returnSameCurveIfPointIsOnAnyEnd && (c0.AreEqual(p) || c1.AreEqual(p)))
                {
                    return new List<Curve> { c.Clone() };
                }

                if (!p.AreEqual(c0) && !p.AreEqual(c1) && (p.DistanceTo(c0) > shortCurveTolerance || DoubleUtilities.IsDoublesEqual(p.DistanceTo(c0), shortCurveTolerance)) && (p.DistanceTo(c1) > shortCurveTolerance || DoubleUtilities.IsDoublesEqual(p.DistanceTo(c1), shortCurveTolerance)))
                {
                    Curve nc1 = null;
                    Curve nc2 = null;

                    if (c is Arc)
                    {
                        var arc = c as Arc;
                        // The third point of each half is pushed along the arc from its outer end
                        // by half the straight distance to p, used as an arc length. That is
                        // shorter than the arc from that end to p.
                        var m1 = PushOnCurveByCurve(c, GetEndPoint(c, 0), VectorUtils.GetVectorOfCurve(c), c0.DistanceTo(p) / 2);
                        var m2 = PushOnCurveByCurve(c, GetEndPoint(c, 1), VectorUtils.GetVectorOfCurve(c).Negate(), c1.DistanceTo(p) / 2);
                        nc1 = Arc.Create(c0, p, m1);
                        nc2 = Arc.Create(p, c1, m2);

                        if (preserveDirection)
                        {
                            var orderedHalves = new List<Curve> { nc1, nc2 }.OrderCurves(c, c0).ToList();
                            if (!orderedHalves[0].GetEndPoint(1).AreEqual(p))
                            {
                                orderedHalves[0] = orderedHalves[0].CreateReversed();
                            }

                            if (!orderedHalves[1].GetEndPoint(0).AreEqual(p))
                            {
                                orderedHalves[1] = orderedHalves[1].CreateReversed();
                            }
                        }
                    }
                    else if (c is HermiteSpline)
                    {
                        var hs = c as HermiteSpline;
                        var controlPoints1 = new List<XYZ>();
                        var controlPoints2 = new List<XYZ>();

                        // For a Hermite spline, the control points are split by their position
                        // along the chord from the spline's start to its end. Each point is
                        // projected onto that infinite line; points no farther from the start than
                        // p's projection go to the first half, and the rest go to the second.
                        var l = LineUtils.NewLineBound(c.Evaluate(0, true), c.Evaluate(1, true));
                        var l_4_project = LineUtils.MakeLineUnbound(l);
                        var projPoint = ProjectionUtils.GetPointProjectedPerpendicular(l_4_project, p);
                        var maxDistanceToProj = projPoint.DistanceTo(c.Evaluate(0, true));
                        if (maxDistanceToProj > 0)
                        {
                            foreach (var cp in hs.ControlPoints)
                            {
                                var currP = ProjectionUtils.GetPointProjectedPerpendicular(l_4_project, cp);
                                var currDist = currP.DistanceTo(c.Evaluate(0, true));
                                if (DoubleUtilities.IsLessOrEqual(currDist, maxDistanceToProj))
                                {
                                    controlPoints1.Add(cp);
                                }
                                else
                                {
                                    controlPoints2.Add(cp);
                                }
                            }
                        }

                        // p closes the first half and opens the second, unless an equal control
                        // point is already there. Each half needs at least two points, so if p
                        // projects onto the start, both halves hold only p and the split fails.
                        if (!controlPoints1.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, p)))
                            controlPoints1.Add(p);

                        if (!controlPoints2.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, p)))
                            controlPoints2.Insert(0, p);

                        if (controlPoints1.Count > 1 && controlPoints2.Count > 1)
                        {
                            nc1 = HermiteSpline.Create(controlPoints1, false);
                            nc2 = HermiteSpline.Create(controlPoints2, false);
                        }
                    }
                    else
                    {
                        // For lines with preserveDirection, the halves run c0→p and p→c1. Without
                        // it, both halves start at p and run outward to their ends.
                        if (preserveDirection)
                        {
                            nc1 = LineUtils.NewLineBound(c0, p);
                            nc2 = LineUtils.NewLineBound(p, c1);
                        }
                        else
                        {
                            nc1 = LineUtils.NewLineBound(p, c0);
                            nc2 = LineUtils.NewLineBound(p, c1);
                        }
                    }

                    if (nc1 != null && nc2 != null)
                    {
                        return new List<Curve> { nc1, nc2 };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True when point is within 0.001 of its projection on the curve but is not equal to
        /// either end under PointUtils' default tolerance.
        /// </summary>
        public static bool IsOnCurveAndNotEndPoint(this Curve curve, XYZ point, double treshold = 0.0001)
        {
            try
            {
                if (curve != null && point != null)
                {
                    var p0 = GetEndPoint(curve, 0);
                    var p1 = GetEndPoint(curve, 1);
                    if (!PointUtils.IsTwoPointsEqualByDoubleComparison(p0, point) && !PointUtils.IsTwoPointsEqualByDoubleComparison(p1, point))
                    {
                        var projection = ProjectionUtils.GetPointProjected(curve, point);

                        var distance = projection.DistanceTo(point);
                        if (distance < 0.001)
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
        /// Either-end equality under PointUtils' default tolerance; false for nulls or failures.
        /// </summary>
        public static bool IsPointEqualToAnyOfCurveEndPoints(this Curve curve, XYZ point)
        {
            try
            {
                if (curve != null && point != null)
                {
                    var p0 = GetEndPoint(curve, 0);
                    var p1 = GetEndPoint(curve, 1);
                    return PointUtils.IsTwoPointsEqualByDoubleComparison(p0, point) || PointUtils.IsTwoPointsEqualByDoubleComparison(p1, point);
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// All curves with either end within treshold of point; null when curves or point is null.
        /// </summary>
        public static List<Curve> GetCurvesWithEndPoint(this List<Curve> curves, XYZ point, double treshold = 0.0001)
        {
            if (curves != null && point != null)
            {
                return curves.FindAll(x => PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(x, 0), point, treshold) || PointUtils.IsTwoPointsEqualByDoubleComparison(GetEndPoint(x, 1), point, treshold));
            }

            return null;
        }

        /// <summary>
        /// Neighbours of c: bound curves that touch c's start or end within treshold, excluding any
        /// curve equal to c in either direction. That equality filter is what keeps c itself out
        /// when it is in the list. Null for null input or an unbound c.
        /// </summary>
        public static List<Curve> GetConnectedCurvesOnEndsOfCurve(List<Curve> curves, Curve c, double treshold = 0.0001)
        {
            if (curves != null && c != null)
            {
                if (c.IsBound)
                {
                    var sp = GetEndPoint(c, 0);
                    var ep = GetEndPoint(c, 1);
                    return curves.FindAll(x => 
                    x.IsBound 
                    && !IsCurvesEqualAnyDirection(c, x, 0.0001) 
                    && ((PointUtils.IsTwoPointsEqualByDoubleComparison(x.GetEndPoint(0), sp, treshold) || PointUtils.IsTwoPointsEqualByDoubleComparison(x.GetEndPoint(1), sp, treshold)) 
                    || PointUtils.IsTwoPointsEqualByDoubleComparison(x.GetEndPoint(0), ep, treshold) || PointUtils.IsTwoPointsEqualByDoubleComparison(x.GetEndPoint(1), ep, treshold)));
                }
            }

            return null;
        }

        /// <summary>
        /// Returns c's start when no neighbour touches it. Otherwise it returns c's end when
        /// nothing touches that, and otherwise null, so the start is preferred when both ends are
        /// free.
        /// </summary>
        public static XYZ GetNotConnectedEndPointOfCurve(List<Curve> curves, Curve c)
        {
            if (curves != null && c != null)
            {
                if (c.IsBound)
                {
                    var sp = GetEndPoint(c, 0);
                    var ep = GetEndPoint(c, 1);

                    var connectedToSP = GetConnectedCurveOnEndPoint(curves, c, sp);
                    if (CollectionUtils.IsNullOrEmptyIList(connectedToSP))
                        return sp;

                    var connectedToEP = GetConnectedCurveOnEndPoint(curves, c, ep);
                    if (CollectionUtils.IsNullOrEmptyIList(connectedToEP))
                        return ep;
                }
            }

            return null;
        }

        /// <summary>
        /// Neighbours touching one given point, using fixed 0.0001 tolerances.
        /// </summary>
        public static List<Curve> GetConnectedCurveOnEndPoint(this List<Curve> curves, Curve c, XYZ endPoint)
        {
            if (curves != null && c != null)
            {
                if (c.IsBound)
                {
                    return curves.FindAll(x =>
                    x.IsBound
                    && !IsCurvesEqualAnyDirection(c, x, 0.0001)
                    && (PointUtils.IsTwoPointsEqualByDoubleComparison(x.GetEndPoint(0), endPoint, 0.0001) || PointUtils.IsTwoPointsEqualByDoubleComparison(x.GetEndPoint(1), endPoint, 0.0001)));
                }
            }

            return null;
        }

        /// <summary>
        /// Joins two curves that share an end into one curve, or returns null. Two arcs must share
        /// centre and radius within 0.001, and two Hermite splines are merged by their control
        /// points. Otherwise, curves judged collinear are merged into a line, or one of them is
        /// returned if it already covers the other. Any other combination, or a throw, gives null.
        /// </summary>
        public static Curve ConnectCurves(this Curve c1, Curve c2)
        {
            Curve result = null;
            try
            {
                if (c1 != null && c2 != null)
                {
                    var intersectionPoint = GetConnectionPoint(c1, c2);
                    if (intersectionPoint != null)
                    {
                        if (c1 is Arc && c2 is Arc)
                        {
                            var arcBaseDir = (c1 as Arc).XDirection;
                            var ac1 = c1 as Arc;
                            var ac2 = c2 as Arc;
                            if (DoubleUtilities.IsDoublesEqual(ac1.Radius, ac2.Radius, 0.001) && PointUtils.IsTwoPointsEqualByDoubleComparison(ac1.Center, ac2.Center, 0.001))
                            {
                                // Each arc's far end is the first of its start and end that is not
                                // at the junction. The two far ends are then ordered along c1's
                                // XDirection.
                                var op1 = GetCurvePoints(ac1).Find(p => !PointUtils.IsTwoPointsEqualByDoubleComparison(p, intersectionPoint));
                                var op2 = GetCurvePoints(ac2).Find(p => !PointUtils.IsTwoPointsEqualByDoubleComparison(p, intersectionPoint));
                                var sortDir = PointUtils.SortPointsInDirection(new List<XYZ> { op1, op2 }, arcBaseDir);
                                
                                
                                // Coincident far ends mean the two arcs close the circle, so a
                                // full circle on c1's axes is returned.
                                if (PointUtils.IsTwoPointsEqualByDoubleComparison(sortDir[0], sortDir[1]))
                                {
                                    result = Arc.Create(ac1.Center, ac1.Radius, 0, 2 * Math.PI, ac1.XDirection, ac1.YDirection);
                                }
                                else
                                {
                                    // Otherwise a three-point arc is built from the far ends
                                    // through the junction. If NewArc fails, the null result makes
                                    // the radius check below throw, which is caught and gives
                                    // null.
                                    result = NewArc(sortDir[0], sortDir[1], intersectionPoint);
                                }
                                 
                                // Rejects a join that does not reproduce the original radius.
                                if (!DoubleUtilities.IsDoublesEqual(ac1.Radius, (result as Arc).Radius, 0.001))
                                {
                                    result = null;
                                }
                            }
                        }
                        else if (c1 is HermiteSpline && c2 is HermiteSpline)
                        {
                            var h1 = c1 as HermiteSpline;
                            var h2 = c2 as HermiteSpline;
                            var cps = new List<XYZ>();
                            // If h1 begins at the junction, h2's control points come first and
                            // then h1's; otherwise h1's come first. Points equal under PointUtils'
                            // tolerance are kept once, so h2 = X, Y, J and h1 = J, B, C give X, Y,
                            // J, B, C.
                            if (PointUtils.IsTwoPointsEqualByDoubleComparison(h1.ControlPoints.FirstOrDefault(), intersectionPoint))
                            {
                                foreach (var cp in h2.ControlPoints)
                                    if (!cps.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, cp)))
                                        cps.Add(cp);


                                foreach (var cp in h1.ControlPoints)
                                    if (!cps.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, cp)))
                                        cps.Add(cp);
                            }
                            else
                            {
                                foreach (var cp in h1.ControlPoints)
                                    if (!cps.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, cp)))
                                        cps.Add(cp);

                                foreach (var cp in h2.ControlPoints)
                                    if (!cps.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, cp)))
                                        cps.Add(cp);
                            }

                            result = HermiteSpline.Create(cps, false);
                        }
                        else if (IsCollinearCurves(c1, c2))
                        {
                            // IsOnCurve(c1, c2) means c1 lies on c2, so c2 already covers both.
                            if (IsOnCurve(c1, c2))
                            {
                                result = c2;
                            }
                            else if (IsOnCurve(c2, c1))
                            {
                                result = c1;
                            }
                            else
                            {
                                // Otherwise the two ends away from the junction become the new
                                // line, directed like c1. A c1 that is not a Line makes the
                                // Direction access throw, which gives null.
                                var points = GetPointsOfCurves(new List<Curve> { c1, c2 });
                                points.RemoveAll(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, intersectionPoint));
                                result = LineUtils.NewLine(points[0], points[1], true);
                                result = LineUtils.MakeLineGoDirection(result as Line, (c1 as Line).Direction);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Both ends of every non-null curve, with the nulls from unbound curves removed and no
        /// de-duplication.
        /// </summary>
        public static List<XYZ> GetEndPoints(IEnumerable<Curve> curves)
        {
            var result = new List<XYZ>();
            if (curves != null)
            {
                foreach (var c in curves)
                {
                    if (c != null)
                    {
                        result.Add(GetEndPoint(c, 0));
                        result.Add(GetEndPoint(c, 1));
                    }
                }
            }

            result.RemoveAll(point => point == null);

            return result;
        }

        /// <summary>
        /// Ends of one curve; empty for a null or unbound curve.
        /// </summary>
        public static List<XYZ> GetEndPoints(this Curve curve)
        {
            var result = new List<XYZ>();
            try
            {
                if (curve != null)
                {
                    result.Add(GetEndPoint(curve, 0));
                    result.Add(GetEndPoint(curve, 1));
                }

                result.RemoveAll(point => point == null);
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Pairs each end with its index (0 for start, 1 for end). Ends of unbound curves are
        /// dropped.
        /// </summary>
        public static List<EndPoint> GetEndPointsWithIndex(IEnumerable<Curve> curves)
        {
            var result = new List<EndPoint>();
            if (curves != null)
            {
                foreach (var c in curves)
                {
                    if (c != null)
                    {
                        result.Add(new EndPoint(0, GetEndPoint(c, 0)));
                        result.Add(new EndPoint(1, GetEndPoint(c, 1)));
                    }
                }
            }

            result.RemoveAll(point => point.Point == null);

            return result;
        }

        /// <summary>
        /// Returns the curve whose projection of point is closest; ties keep the earlier curve
        /// because OrderBy is stable. An empty or null list throws inside and gives null.
        /// </summary>
        public static Curve GetNearestCurveToPoint(XYZ point, List<Curve> curves)
        {
            try
            {
                return curves.Select(item => new { item, pp = ProjectionUtils.GetPointProjected(item, point) })
                  .Select(a => new { a, dist = point.DistanceTo(a.pp) })
                  .OrderBy(a => a.dist)
                  .Select(a => new { P = a.a.item, D = a.dist })
                  .FirstOrDefault().P;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Finds the shared end through GetConnectionPoint and reports through connectedToC1At
        /// whether it is c1's start or end. Returns null with Undefined when there is no shared
        /// end, or when it matches neither end of c1 under DefineConnectionPosition's tolerance.
        /// </summary>
        public static XYZ GetConnectionPointAndPosition(Curve c1, Curve c2, out LineConection connectedToC1At)
        {
            connectedToC1At = LineConection.Undefined;
            var connectionPoint = GetConnectionPoint(c1, c2);
            if (connectionPoint != null)
            {
                connectedToC1At = DefineConnectionPosition(c1, connectionPoint);
                if (connectedToC1At != LineConection.Undefined)
                {
                    return connectionPoint;
                }
            }

            return null;
        }

        /// <summary>
        /// The start is tested first, so on a zero-length curve a matching point reports Start.
        /// </summary>
        public static LineConection DefineConnectionPosition(Curve c, XYZ p)
        {
            if (PointUtils.IsTwoPointsEqualByDoubleComparison(p, GetEndPoint(c, 0)))
            {
                return LineConection.Start;
            }
            else if (PointUtils.IsTwoPointsEqualByDoubleComparison(p, GetEndPoint(c, 1)))
            {
                return LineConection.End;
            }
            else
                return LineConection.Undefined;
        }

        /// <summary>
        /// Flattens a curve onto the Z = 0 plane. Bound arcs are rebuilt through their flattened
        /// ends and midpoint; a vertical arc flattens those three points onto a line, Arc.Create
        /// throws, and the result is null. Unbound arcs become a full circle of the same radius
        /// around the flattened centre. Hermite splines and lines have their points projected.
        /// Other types, null and failures give null.
        /// </summary>
        public static Curve GetHorizontalLineZ0(Curve c)
        {
            if (c != null)
            {
                try
                {
                    if (c is Arc)
                    {
                        var arc = c as Arc;
                        if (arc.IsBound)
                        {
                            var firstPoint = GetEndPoint(c, 0);
                            var lastPoint = GetEndPoint(c, 1);
                            var middlePoint = PointUtils.GetPointWithZ(GetMiddlePointOfCurve(c), 0);

                            firstPoint = new XYZ(firstPoint.X, firstPoint.Y, 0);
                            lastPoint = new XYZ(lastPoint.X, lastPoint.Y, 0);

                            return Arc.Create(firstPoint, lastPoint, middlePoint);
                        }
                        else
                        {
                            var arcCenter = new XYZ(arc.Center.X, arc.Center.Y, 0);
                            return Arc.Create(PlaneUtils.NewPlane(XYZ.BasisZ, arcCenter), arc.Radius, 0, 2 * Math.PI);
                        }
                    }
                    else if (c is HermiteSpline)
                    {
                        var hs = c as HermiteSpline;
                        var projected = ProjectionUtils.PointsProjectionOnPlane(PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero), hs.ControlPoints.ToList());
                        return HermiteSpline.Create(projected, false);
                    }
                    else if (c is Line)
                    {
                        var firstPoint = GetEndPoint(c, 0);
                        var lastPoint = GetEndPoint(c, 1);

                        var projectedFirstPoint = new XYZ(firstPoint.X, firstPoint.Y, 0);
                        var projectedLastPoint = new XYZ(lastPoint.X, lastPoint.Y, 0);

                        return LineUtils.NewLineBound(projectedFirstPoint, projectedLastPoint);
                    }
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Sorts all curve ends with XYZ_ByDirectionComparer along vector and returns the first and
        /// last. With no ends, First throws and both outputs stay null.
        /// </summary>
        public static void GetMostDistantPointsOfCurves(this IEnumerable<Curve> curves, XYZ vector, out XYZ firstPoint, out XYZ lastPoint)
        {
            firstPoint = null;
            lastPoint = null;
            try
            {
                var allPoints = GetEndPoints(curves);
                allPoints.Sort(new Comparers.XYZ_ByDirectionComparer(vector));
                firstPoint = allPoints.First();
                lastPoint = allPoints.Last();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes an open chain by adding one straight line. The two curves that have exactly one
        /// neighbour are taken as the chain's ends, and the end of each that lies away from its
        /// neighbour is joined to the other's. The line is added only if it meets none of the
        /// curves except at those two points. The input list itself is extended and returned;
        /// otherwise the method returns null.
        /// </summary>
        public static List<Curve> TryToCloseLoopByOneMissing(this List<Curve> curves)
        {
            try
            {
                // Exactly two single-neighbour curves are required, and any other count leaves the
                // list untouched.
                var curvesModi = curves.FindAll(x => GetConnectedCurvesOnEndsOfCurve(curves, x) != null && GetConnectedCurvesOnEndsOfCurve(curves, x).Count == 1);
                if (!CollectionUtils.IsNullOrEmptyIList(curvesModi) && curvesModi.Count == 2)
                {
                    var notConnected1 = curvesModi[0];
                    var notConnected2 = curvesModi[1];
                    var connected1 = GetConnectedCurvesOnEndsOfCurve(curves, notConnected1).FirstOrDefault();
                    var connected2 = GetConnectedCurvesOnEndsOfCurve(curves, notConnected2).FirstOrDefault();

                    var pointToPush1 = GetEndPoints(notConnected1).Find(x => !PointUtils.IsTwoPointsEqualByDoubleComparison(x, GetConnectionPoint(notConnected1, connected1)));
                    var pointToPush2 = GetEndPoints(notConnected2).Find(x => !PointUtils.IsTwoPointsEqualByDoubleComparison(x, GetConnectionPoint(notConnected2, connected2)));

                    var newLine = LineUtils.NewLine(pointToPush1, pointToPush2, true);

                    if (newLine != null)
                    {
                        var intpTmp = IntersectionUtils.GetIntersectionsWithCurves(curves, newLine, new List<XYZ> { pointToPush1, pointToPush2 });
                        if (CollectionUtils.IsNullOrEmptyIList(intpTmp))
                        {
                            curves.Add(newLine);
                            return curves;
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
        /// Moves one end of a line or arc to toPoint and keeps the other end. Lines are rebuilt
        /// directly. For an arc, the new midpoint is where the full circle meets a long segment
        /// from the centre through the midpoint of the chord between toPoint and the kept end, so
        /// the result is the arc on that side of the circle. It keeps the old circle only if
        /// toPoint lies on it. Other types give null.
        /// </summary>
        public static Curve PushCurveEndToPoint(Curve c, int end, XYZ toPoint, Document doc = null)
        {
            if (c is Line)
            {
                if (end == 0)
                {
                    return LineUtils.NewLineBound(toPoint, GetEndPoint(c, 1));
                }
                else
                {
                    return LineUtils.NewLineBound(GetEndPoint(c, 0), toPoint);
                }
            }
            else if (c is Arc)
            {
                var center = (c as Arc).Center;
                var arcOld = c.Clone();
                arcOld.MakeUnbound();

                var otherEnd = end == 0 ? 1 : 0;
                var p = GetEndPoint(c, otherEnd);
                var mid = PointUtils.GetMiddlePoint(toPoint, p);
                var centerMidLike = LineUtils.NewLineBound(center, center + VectorUtils.GetVector(center, mid) * 10000);
                var t_midPoint = IntersectionUtils.GetCurvesIntersectionPoint(arcOld, centerMidLike, null);

                if (end == 0)
                {
                    return NewArc(toPoint, p, t_midPoint);
                }
                else
                {
                    return NewArc(p, toPoint, t_midPoint);
                }
            }

            return null;
        }

        /// <summary>
        /// Point farthest from its own projection onto wCurve; points with no projection are
        /// skipped. Null for an empty list or a throw.
        /// </summary>
        public static XYZ GetMostDistantPoint(Curve wCurve, IEnumerable<XYZ> allPoints)
        {
            try
            {
                return
                  allPoints.Where(item => ProjectionUtils.GetPointProjected(wCurve, item) != null)
                  .Select(item => new { item, pp = ProjectionUtils.GetPointProjected(wCurve, item) })
                  .Select(a => new { a, dist = a.item.DistanceTo(a.pp) })
                  .OrderByDescending(a => a.dist)
                  .Select(a => a.a.item)
                  .FirstOrDefault();
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Leaves the choice to PointUtils.GetMostDistantPointInVector over all characteristic
        /// points of the curves.
        /// </summary>
        public static XYZ GetMostDistantPoint(IEnumerable<Curve> curves, XYZ direction)
        {
            try
            {
                return PointUtils.GetMostDistantPointInVector(GetAllPointsOfCurves(curves), direction);
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// As the overload above, but points whose vector from their projection to themselves
        /// equals dir, compared component-wise, are left out first.
        /// </summary>
        public static XYZ GetMostDistantPointInOpositeDirection(Curve wCurve, List<XYZ> allPoints, XYZ dir)
        {
            try
            {
                return
                  allPoints.Where(item => ProjectionUtils.GetPointProjected(wCurve, item) != null && !PointUtils.IsTwoPointsEqualByDoubleComparison(dir, VectorUtils.GetVector(ProjectionUtils.GetPointProjected(wCurve, item), item)))
                  .Select(item => new { item, pp = ProjectionUtils.GetPointProjected(wCurve, item) })
                  .Select(a => new { a, dist = a.item.DistanceTo(a.pp) })
                  .OrderByDescending(a => a.dist)
                  .Select(a => a.a.item)
                  .FirstOrDefault();
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// True when the circle of arc and the unbounded form of curve meet at most once after
        /// excludePoints are removed. A line crossing the circle twice therefore gives false unless
        /// one crossing is excluded. Both curves are cloned before unbinding so the inputs stay
        /// bound; nulls and throws give false.
        /// </summary>
        public static bool OnlyTouchesArc(Arc arc, Curve curve, List<XYZ> excludePoints)
        {
            try
            {
                if (arc != null && curve != null)
                {
                    var unboundArc = arc.Clone();
                    if (unboundArc.IsBound)
                        unboundArc.MakeUnbound();

                    var unboundCurve = curve.Clone();
                    if (unboundCurve.IsBound)
                        unboundCurve.MakeUnbound();

                    var sp = IntersectionUtils.GetIntersectPointsReal(unboundArc, unboundCurve);
                    if (excludePoints != null)
                        sp?.RemoveAll(x => excludePoints.Any(p => PointUtils.IsTwoPointsEqualByDoubleComparison(p, x)));
                    if (CollectionUtils.IsNullOrEmptyIList(sp) || sp.Count == 1)
                        return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Approximate lengths compared with DoubleUtilities' default tolerance; nulls give false.
        /// </summary>
        public static bool IsLengthOfCurvesEqual(Curve first, Curve second)
        {
            if (first != null && second != null)
            {
                return DoubleUtilities.IsDoublesEqual(first.ApproximateLength, second.ApproximateLength);
            }
            else
                return false;
        }

        /// <summary>
        /// Every pair, including each curve with itself, must meet at 0 or 90 degrees according to
        /// AngleUtils. An empty list gives true and a throw gives false.
        /// </summary>
        public static bool AreCurveDirectionWithAngle0or90(this List<Curve> curves)
        {
            try
            {
                return curves.All(c => curves.All(c1 => AngleUtils.Is0Or90(AngleUtils.GetMinAngle(c.Direction(), c1.Direction()))));
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Vector from the centre, raised to p's height, to p. For a horizontal arc this is the
        /// radial direction at p.
        /// </summary>
        public static XYZ GetArcNormalFromCenterInPointOnArc(Arc c, XYZ p)
        {
            try
            {
                var center = c.Center;
                center = new XYZ(center.X, center.Y, p.Z);
                return VectorUtils.GetVector(center, p);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Start and end of each curve, plus nine interior points at normalized 0.1 to 0.9 for
        /// arcs, which gives 11 points per arc and 2 otherwise. A throw stops the collection and
        /// returns what was gathered.
        /// </summary>
        public static List<XYZ> TessellatePointsOfCurves(IEnumerable<Curve> curves)
        {
            var allPoints = new List<XYZ>();
            try
            {
                foreach (var curve in curves)
                {
                    allPoints.Add(GetEndPoint(curve, 0));
                    if (curve is Arc)
                    {
                        for (int i = 1; i < 10; i++)
                        {
                            allPoints.Add(curve.Evaluate((double)i / 10, true));
                        }
                    }
                    allPoints.Add(GetEndPoint(curve, 1));
                }
            }
            catch
            {
            }

            return allPoints;
        }

        /// <summary>
        /// 0 for start and 1 for end
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static int CloserEndToPoint(this Curve curve, XYZ point)
        {
            // Ties go to 0. It uses Revit's GetEndPoint directly, so an unbound curve throws.
            return curve.GetEndPoint(0).DistanceTo(point) <= curve.GetEndPoint(1).DistanceTo(point) ? 0 : 1;
        }

        /// <summary>
        /// Arcs have their ends and midpoint projected onto plane and are refit. Hermite splines
        /// get Z set to 0 on each control point and keep IsPeriodic. Anything else goes to
        /// ProjectionUtils.LineProjectationOnPlane as a Line. Failure returns the input curve.
        /// </summary>
        public static Curve CurveProjectionOnPlane(this Curve curve, Plane plane)
        {
            try
            {
                if (curve is Arc)
                {
                    var p0 = ProjectionUtils.PointProjectionOnPlane(plane, GetEndPoint(curve, 0));
                    var p1 = ProjectionUtils.PointProjectionOnPlane(plane, GetEndPoint(curve, 1));
                    var m = ProjectionUtils.PointProjectionOnPlane(plane, GetMiddlePointOfCurve(curve));
                    return Arc.Create(p0, p1, m);
                }
                else if (curve is Autodesk.Revit.DB.HermiteSpline)
                {
                    var controlPoints = (curve as Autodesk.Revit.DB.HermiteSpline).ControlPoints;
                    var projectedControlPoints = new List<XYZ>();
                    foreach (var cp in controlPoints)
                    {
                        var projectedCp = PointUtils.GetXYZWithZ(cp, 0);
                        projectedControlPoints.Add(projectedCp);
                    }
                    return Autodesk.Revit.DB.HermiteSpline.Create(projectedControlPoints, (curve as Autodesk.Revit.DB.HermiteSpline).IsPeriodic);
                }
                else
                {
                    return ProjectionUtils.LineProjectationOnPlane(plane, curve as Line);
                }
            }
            catch
            {
            }

            return curve;
        }

        /// <summary>
        /// Extends c so that its end nearer plane reaches it. For an arc, the full circle is
        /// intersected with the plane and the crossing nearest that end is used. Other curves are
        /// lengthened by 1000 at both ends and intersected with the plane. PushCurveEndToPoint then
        /// moves that end. Null when there is no crossing or anything throws.
        /// </summary>
        public static Curve ExtendCurveToPlane(Curve c, Plane plane)
        {
            Curve result = null;

            try
            {
                var sp = c.EndPoint(0);
                var ep = c.EndPoint(1);
                var end = 0;
                // The end index and sp switch to the end only when it is strictly closer, so on a
                // tie the start is moved.
                if (ep.DistanceTo(plane) < sp.DistanceTo(plane))
                {
                    end = 1;
                    sp = ep;
                }

                XYZ intersectionPoint = null;
                if (c is Arc)
                {
                    var arc = c.Clone() as Arc;
                    arc.MakeUnbound();
                    var intp = IntersectionUtils.ArcPlaneIntersection(arc, plane);
                    if (!CollectionUtils.IsNullOrEmptyIList(intp))
                    {
                        intersectionPoint = intp.OrderBy(p => p.DistanceTo(sp)).FirstOrDefault();
                    }
                }
                else
                {
                    // For a line this is a straight extension of 1000 each way, so a crossing is
                    // found only within that reach.
                    var extended = c.LenthenCurve(1000, 1000);
                    intersectionPoint = plane.Intersect(extended);
                }

                if (intersectionPoint != null)
                {
                    result = PushCurveEndToPoint(c, end, intersectionPoint);
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Builds a line of length curveLength centred on midPoint. It first runs from midPoint to
        /// the point L/2 along curveDirection, then is lengthened backward by L/2. With L = 4 and a
        /// unit-length direction d, the ends are midPoint − 2·d and midPoint + 2·d.
        /// </summary>
        public static Curve GetCurveFromMidPointByDirection(XYZ midPoint, double curveLength, XYZ curveDirection)
        {
            var scndPnt = PointUtils.OffsetPoint(midPoint, curveLength / 2, curveDirection);
            var insertCurve = LineUtils.NewLine(midPoint, scndPnt, true);
            return LenthenCurve(insertCurve, curveLength / 2, 0);
        }

        /// <summary>
        /// Line from startPoint to the point curveLength along curveDirection, built by
        /// LineUtils.NewLine.
        /// </summary>
        public static Curve GetCurveFromPointByDirection(XYZ startPoint, double curveLength, XYZ curveDirection)
        {
            var scndPnt = PointUtils.OffsetPoint(startPoint, curveLength, curveDirection);
            return LineUtils.NewLine(startPoint, scndPnt, true);
        }

        /// <summary>
        /// Offsets the loop with CurveLoop.CreateViaOffset. Only Revit's InternalException falls
        /// back to the original loop; other exceptions reach the caller.
        /// </summary>
        public static CurveLoop GetCurveLoopOffset(CurveLoop originLoop, double distance, XYZ normal)
        {
            CurveLoop returnLoop;
            try
            {
                returnLoop = CurveLoop.CreateViaOffset(originLoop, distance, normal);
            }
            catch (Autodesk.Revit.Exceptions.InternalException)
            {
                returnLoop = originLoop;
            }

            return returnLoop;
        }
    }
}
