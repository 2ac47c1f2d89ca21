/*
 * Lays out insertion points along a host element's curve from a rule's X-axis settings, and offers
 * geometry helpers for placing details on framing, walls, parts and MEP curves. GetPointsOnLine
 * turns offsets into a raw parameter range. It then either places a fixed count of points through
 * the start, end and centre stepping helpers, or, in maximal-distance mode, probes from both ends
 * with MaxDistancePoints and calls itself again with a fixed count via SetPointsFromMaxDistance. A
 * caller-supplied list of labels ("start", "center", "end") is filled by reference alongside the
 * points, and CorrectEndPoints trims points that land on the offset ends. A line-based rule's
 * FixedMaximalDistance is written during layout and read later when centring odd counts. The
 * remaining helpers read the framing bend-direction angle, pick planar or side faces, and find
 * nearby elements whose curves give intersection points on the host.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static System.Math;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using Line = Autodesk.Revit.DB.Line;

namespace BelveTra.Revit.InsertExtensions
{
    /// <summary>
    /// Holds only static helpers and static layout logic; no instance state is kept.
    /// </summary>
    public class Points
    {
        public Points() { }



        /// <summary>
        /// Get Points on line.
        /// </summary>
        /// <param name="elementHost">Element as host.</param>
        /// <param name="config">Rule whose X axis settings lay out the points.</param>
        /// <param name="isFixNumber">Number of points is fixed.</param>
        /// <param name="total">Total number.</param>
        /// <param name="distance">Type distance.</param>
        /// <param name="rest">Passed on when recalculating.</param>
        /// <param name="segmentLength">Distance between points.</param>
        /// <param name="layoutDirection">Direction.</param>
        /// <param name="gravityPoint">Gravity point.</param>

        public static List<XYZ> GetPointsOnLine(
            ElementHost elementHost,
            SDRule config,
            bool isFixNumber,
            int total,
            double distance,
            double rest,
            double segmentLength,
            FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection layoutDirection,
            XYZ gravityPoint,
            ref List<string> pointLocations)
        {
            // Any exception thrown during layout, including one from the recursive call through
            // SetPointsFromMaxDistance, is swallowed and turned into a null result, so callers
            // must handle null as well as an empty list.
            try
            {
                // Justification comes from the rule's own layout direction, while the branches
                // further down also test the layoutDirection argument, so the two values are read
                // independently and need not match.
                var justification = InsertElementByFace.SetJustification(config.XAxis.LayoutDirection);
                // Despite their names, currentParameters holds the raw start parameter of the host
                // curve and centerParameter its raw end parameter; every offset added below is
                // therefore in raw curve parameter units.
                var currentParameters = elementHost.LengthCurve.GetEndParameter(0);
                var centerParameter = elementHost.LengthCurve.GetEndParameter(1);

                //grav 
                if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.FromGravityToBoth)
                {
                    // Laying out from the gravity point needs that point, so without one the
                    // method returns null rather than an empty list.
                    if (gravityPoint == null)
                    {
                        return null;
                    }
                    else
                    {
                        // The end of the range becomes twice the gravity parameter, which puts the
                        // gravity point midway when the curve starts at parameter 0; for example,
                        // a gravity parameter of 3 gives an end of 6.
                        centerParameter = GetGravityPointDistanceParameter(elementHost.LengthCurve, gravityPoint, 0) * 2;
                    }
                }

                // Both offsets are computed by the rule's X axis against the host curve, so they
                // can depend on the curve's length.
                double startOffsetDistance = config.XAxis.GetStartOffsetDistance(elementHost.LengthCurve);
                double endOffsetDistance = config.XAxis.GetEndOffsetDistance(elementHost.LengthCurve);

                // SideOffset is added to both ends, so it shifts the whole range rather than
                // shrinking it; start 0, end 10, start offset 1, end offset 2 and side offset 0.5
                // give a range of 1.5 to 8.5.
                double startParameter = currentParameters + startOffsetDistance + config.XAxis.SideOffset;
                double endParameter = centerParameter - endOffsetDistance + config.XAxis.SideOffset;

                // These two points are taken from the offset range before any single-point
                // widening below, and CorrectEndPoints later compares results against them.
                var startCalculatedPoint = elementHost.LengthCurve.Evaluate(startParameter, false);
                var endCalculatedPoint = elementHost.LengthCurve.Evaluate(endParameter, false);

                if (isFixNumber)
                {
                    // For a single point under any rule other than MinimalDistance, the offset is
                    // dropped at the justified end: Start restores the curve end, End restores the
                    // curve start, and Start_End restores both.
                    if (total == 1 && config.XAxis.LayoutRule != LayoutRule.MinimalDistance)
                    {
                        if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start)
                        {
                            endParameter = centerParameter;
                        }
                        else if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.End)
                        {
                            startParameter = currentParameters;
                        }
                        else if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start_End)
                        {
                            startParameter = currentParameters;
                            endParameter = centerParameter;
                        }
                    }
                }

                // The span is taken as an absolute value, so it stays positive even when the
                // offsets make the start parameter exceed the end.
                double length = Abs(endParameter - startParameter);

                var points = new List<XYZ>();

                if (isFixNumber)
                {
                    if (config != null)
                    {
                        // The enum's name is compared as a case-sensitive string; only a layout
                        // rule whose name is exactly this text uses the given distance as the
                        // spacing.
                        if (config.XAxis.LayoutRule.ToString() == "fixednumberAndfixeddistance")
                        {
                            segmentLength = distance;
                        }
                        else
                        {
                            // Spacing divides the span into total-1 gaps, so a span of 9 with 4
                            // points gives 3. With one point and a nonzero span the divisor is
                            // zero, which in double arithmetic yields infinity, so the stepping
                            // loop moves past the end after the first point.
                            segmentLength = length / (total - 1);
                        }
                    }
                    else
                    {
                        segmentLength = length / (total - 1);
                    }

                    // Cursor for the generic stepping loop; the single-point cases below move it
                    // to the justified position.
                    var currentParams = startParameter;

                    if (total == 1)
                    {
                        // One point sits at the middle of the range for Center and Start_End, at
                        // the start for Start, at the end for End, and at the gravity parameter
                        // for FromGravityToBoth.
                        if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Center ||
                            justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start_End)
                        {
                            currentParams = startParameter + length / 2;
                        }
                        else if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start)
                        {
                            currentParams = startParameter;
                            endParameter = centerParameter;
                        }
                        else if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.End)
                        {
                            currentParams = endParameter;
                        }
                        else if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.FromGravityToBoth)
                        {
                            // If gravityPoint is null, the helper returns currentParams unchanged,
                            // so the point stays at the start of the range.
                            currentParams = GetGravityPointDistanceParameter(elementHost.LengthCurve, gravityPoint, currentParams);
                        }
                    }
                    // Only a single point with zero distance under Center or gravity justification
                    // is emitted directly with a "center" label; every other fixed-number case
                    // goes through the layout-direction branches.
                    if (total == 1 && distance == 0 &&
                        (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Center ||
                         justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.FromGravityToBoth))
                    {
                        var pointXYZ = elementHost.LengthCurve.Evaluate(currentParams, false);
                        points.Add(pointXYZ);
                        pointLocations.Add("center");
                    }
                    else
                    {
                        // Under the fixed-number-and-distance rule, an End layout direction steps
                        // forward from the start parameter and a Start layout direction steps
                        // backward from the end parameter, each placing exactly total points.
                        if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.End &&
                            config.XAxis.LayoutRule.ToString() == "fixednumberAndfixeddistance")
                        {
                            points = GetPointsByStart(startParameter,
                                segmentLength,
                                total,
                                elementHost.LengthCurve,
                                config,
                                ref pointLocations);
                        }
                        else if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.Start &&
                                 config.XAxis.LayoutRule.ToString() == "fixednumberAndfixeddistance")
                        {
                            points = GetPointsByEnd(endParameter,
                                segmentLength,
                                total,
                                elementHost.LengthCurve,
                                config,
                                ref pointLocations);
                        }
                        else if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.StartEnd &&
                                 config.XAxis.LayoutRule.ToString() == "fixednumberAndfixeddistance")
                        {
                            // StartEnd runs both stepping helpers, so the result holds 2 × total
                            // points and labels: total labelled "start" followed by total labelled
                            // "end".
                            points.AddRange(GetPointsByStart(
                                startParameter,
                                segmentLength,
                                total,
                                elementHost.LengthCurve,
                                config,
                                ref pointLocations));

                            points.AddRange(
                                GetPointsByEnd(
                                    endParameter,
                                    segmentLength,
                                    total,
                                    elementHost.LengthCurve,
                                    config,
                                    ref pointLocations));
                        }
                        else if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.FromGravityToBoth &&
                                 config.XAxis.LayoutRule.ToString() == "fixednumberAndfixeddistance")
                        {
                            // The centre is the gravity parameter; with a null gravity point it
                            // falls back to currentParams.
                            double center = GetGravityPointDistanceParameter(elementHost.LengthCurve, gravityPoint, currentParams);

                            points = GetPointsByCenter(total, elementHost.LengthCurve, config, center, segmentLength, ref pointLocations);
                        }
                        else if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.Center &&
                                 config.XAxis.LayoutRule.ToString() == "fixednumberAndfixeddistance")
                        {
                            // The centre is the midpoint of the offset range, for example 5 for
                            // the range 0 to 10.
                            double center = startParameter + length / 2;

                            points = GetPointsByCenter(total, elementHost.LengthCurve, config, center, segmentLength, ref pointLocations);
                        }
                        else
                        {
                            // Line-based rules recompute the cursor and end from the offsets,
                            // which undoes any single-point widening, and store the span on the
                            // rule; GetPointsByCenter later reads that stored
                            // FixedMaximalDistance, so this write changes shared rule state.
                            if (IsLineBasedRule(config))
                            {
                                currentParams = currentParameters + startOffsetDistance + config.XAxis.SideOffset;
                                endParameter = centerParameter - endOffsetDistance + config.XAxis.SideOffset;

                                config.XAxis.FixedMaximalDistance = endParameter - currentParams;
                            }

                            // Steps by segmentLength until the cursor passes the end by more than
                            // 0.001, capped at 1000 points; the range 0 to 9 with spacing 3 gives
                            // points at 0, 3, 6 and 9.
                            for (int i = 0; i <= 999; i++)
                            {
                                if (currentParams > endParameter + 0.001)
                                {
                                    break;
                                }
                                var pXYZ = elementHost.LengthCurve.Evaluate(currentParams, false);
                                points.Add(pXYZ);
                                currentParams += segmentLength;
                            }

                            // Labels split the points into halves using integer division: 5 points
                            // give start, start, center, end, end; 4 points give start, start,
                            // end, end.
                            var count = points.Count;
                            var parts = count / 2;

                            if (parts >= 1)
                            {
                                for (int i = 0; i < parts; i++)
                                {
                                    pointLocations.Add("start");
                                }

                                bool isEven = CheckNumberIsEven(count);

                                if (isEven == false)
                                {
                                    pointLocations.Add("center");
                                }

                                for (int i = 0; i < parts; i++)
                                {
                                    pointLocations.Add("end");
                                }
                            }
                            else
                            {
                                // Zero or one point still gets a single "center" label.
                                pointLocations.Add("center");
                            }
                        }
                    }

                    //correct
                    CorrectEndPoints(ref points, startCalculatedPoint, endCalculatedPoint, layoutDirection);

                    return points;
                }

                // In maximal-distance mode the given distance is the spacing, and the two
                // startEndLast variables receive the last point placed from each end by
                // MaxDistancePoints.
                segmentLength = distance;
                XYZ startEndLast0 = null;
                XYZ startEndLast1 = null;
                double maxCurrentParams;

                //max distance

                switch (justification)
                {
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start:
                        MaxDistancePoints(elementHost.LengthCurve, segmentLength, startParameter, endParameter, length, points, ref startEndLast0, ref startEndLast1, out maxCurrentParams, out centerParameter);
                        break;
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.End:
                        MaxDistancePoints(elementHost.LengthCurve, segmentLength, startParameter, endParameter, length, points, ref startEndLast0, ref startEndLast1, out maxCurrentParams, out centerParameter);
                        break;
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start_End:
                        MaxDistancePoints(elementHost.LengthCurve, segmentLength, startParameter, endParameter, length, points, ref startEndLast0, ref startEndLast1, out maxCurrentParams, out centerParameter);
                        break;
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Center:
                        // The first loop runs from the centre up to the end and the second from
                        // one step below the centre down to the start, so the centre point is not
                        // placed twice; the range 0 to 10 with spacing 3 gives 5 and 8, then 2.
                        centerParameter = startParameter + length / 2;
                        maxCurrentParams = centerParameter;

                        for (int i = 0; i <= 999; i++)
                        {
                            if (maxCurrentParams > endParameter + 0.001)
                            {
                                break;
                            }
                            var pXYZ = elementHost.LengthCurve.Evaluate(maxCurrentParams, false);
                            points.Add(pXYZ);
                            maxCurrentParams += segmentLength;
                        }

                        maxCurrentParams = centerParameter - segmentLength;

                        for (int i = 0; i <= 999; i++)
                        {
                            if (maxCurrentParams < startParameter - 0.001)
                            {
                                break;
                            }
                            var pXYZ = elementHost.LengthCurve.Evaluate(maxCurrentParams, false);
                            points.Add(pXYZ);
                            maxCurrentParams -= segmentLength;
                        }
                        break;
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.FromGravityToBoth:
                        // The centre is the gravity parameter, or 0 when no gravity point is
                        // given, and points then spread both ways from it as in the Center case.
                        centerParameter = GetGravityPointDistanceParameter(elementHost.LengthCurve, gravityPoint, 0);
                        maxCurrentParams = centerParameter;

                        for (int i = 0; i <= 999; i++)
                        {
                            if (maxCurrentParams > endParameter + 0.001)
                            {
                                break;
                            }
                            var pXYZ = elementHost.LengthCurve.Evaluate(maxCurrentParams, false);
                            points.Add(pXYZ);
                            maxCurrentParams += segmentLength;
                        }

                        maxCurrentParams = centerParameter - segmentLength;

                        for (int i = 0; i <= 999; i++)
                        {
                            if (maxCurrentParams < startParameter - 0.001)
                            {
                                break;
                            }
                            var pXYZ = elementHost.LengthCurve.Evaluate(maxCurrentParams, false);
                            points.Add(pXYZ);
                            maxCurrentParams -= segmentLength;
                        }
                        break;
                }

                // For these three justifications the maximal-distance points only serve to count;
                // SetPointsFromMaxDistance turns that count into a new fixed-number layout that
                // replaces them.
                if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start_End && isFixNumber == false)
                {
                    return SetPointsFromMaxDistance(elementHost, config, distance, rest, segmentLength, layoutDirection, points, startEndLast0, startEndLast1, gravityPoint, ref pointLocations);
                }
                else if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.End && isFixNumber == false)
                {
                    return SetPointsFromMaxDistance(elementHost, config, distance, rest, segmentLength, layoutDirection, points, startEndLast0, startEndLast1, gravityPoint, ref pointLocations);
                }
                else if (justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start && isFixNumber == false)
                {
                    return SetPointsFromMaxDistance(elementHost, config, distance, rest, segmentLength, layoutDirection, points, startEndLast0, startEndLast1, gravityPoint, ref pointLocations);
                }

                // Center and gravity layouts return their maximal-distance points directly, in
                // upper-half-then-lower-half order, after the end correction.
                CorrectEndPoints(ref points, startCalculatedPoint, endCalculatedPoint, layoutDirection);

                return points;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Builds a bound line from the curve's start to the gravity point and returns that line's
        /// end parameter for use as a parameter on the host curve; a null gravity point returns the
        /// passed-in parameter unchanged.
        /// </summary>
        private static double GetGravityPointDistanceParameter(Curve oCurve, XYZ gravityPoint, double currentParameter)
        {
            if (gravityPoint != null)
            {
                var line = LineUtils.NewLineBound(oCurve.GetEndPoint(0), gravityPoint);
                Curve curve = line;
                var parameter1 = curve.GetEndParameter(1);
                currentParameter = parameter1;
            }

            return currentParameter;
        }


        /// <summary>
        /// Returns true only for these four exact, case-sensitive rule names; a null rule throws
        /// when RuleName is read.
        /// </summary>
        public static bool IsLineBasedRule(SDRule rule)
        {
            var retVal = false;

            if (rule.RuleName == "LineSideFaces" ||
                rule.RuleName == "LineEndFaces" ||
                rule.RuleName == "LineTopBottomBased" ||
                rule.RuleName == "LineVerticalSideFaces")
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Counts the probe points and adds one when the gap between the last points from each side
        /// exceeds the distance. For the range 0 to 10 with distance 3, the probe gives 0, 3, 10
        /// and 7; the gap from 3 to 7 is 4, so the total becomes 5 and the fixed-number rerun
        /// spaces them 2.5 apart.
        /// </summary>
        private static List<XYZ> SetPointsFromMaxDistance(ElementHost elementHost, SDRule config, double distance, double rest, double segmentLength, FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection layoutDirection,
            List<XYZ> points, XYZ startEndLast0, XYZ startEndLast1, XYZ gravityPoint, ref List<string> pointLocation)
        {
            var total = points.Count;

            // If either side placed no point, its last point is still null and this call throws;
            // the exception reaches GetPointsOnLine's catch, which returns null.
            if (startEndLast0.DistanceTo(startEndLast1) > distance)
            {
                total = points.Count + 1;
            }

            // The recursive call passes isFixNumber true, so it ends in the fixed-number branch
            // and cannot recurse again.
            return GetPointsOnLine(elementHost, config, true, total, distance, rest, segmentLength, layoutDirection, gravityPoint, ref pointLocation);
        }

        /// <summary>
        /// Fills the points list in place from both ends towards the centre and outputs the centre
        /// parameter and the final cursor; the caller's list is mutated, not replaced.
        /// </summary>
        private static void MaxDistancePoints(Curve oCurve, double segmentLength, double startParameter,
            double endParameter, double length, List<XYZ> points,
            ref XYZ startEndLast0, ref XYZ startEndLast1, out double currentParameters, out double centerParameter)
        {
            centerParameter = startParameter + length / 2;

            currentParameters = startParameter;

            for (int i = 0; i <= 999; i++)
            {
                // Points within 0.001 of the centre are excluded on both sides, so the range 0 to
                // 10 with spacing 5 places only 0 and 10.
                if (currentParameters > centerParameter - 0.001)
                {
                    break;
                }
                var pXYZ = oCurve.Evaluate(currentParameters, false);
                points.Add(pXYZ);
                startEndLast0 = pXYZ;
                currentParameters += segmentLength;
            }

            currentParameters = endParameter;

            for (int i = 0; i <= 999; i++)
            {
                if (currentParameters < centerParameter + 0.001)
                {
                    break;
                }
                var pXYZ = oCurve.Evaluate(currentParameters, false);
                points.Add(pXYZ);
                // startEndLast0 and startEndLast1 end up holding the innermost point from each
                // side, and SetPointsFromMaxDistance measures the gap between them.
                startEndLast1 = pXYZ;
                currentParameters -= segmentLength;
            }
        }

        /// <summary>
        /// Creates points around the center of the set line.
        /// </summary>
        public static List<XYZ> CenterPoints(Curve oCurve, int number,
            double segmentLength, double centerParameter, bool isEven, SDRule config, ref List<string> pointLocation)
        {
            // Every point placed here gets a "center" label, whatever side of the centre it falls
            // on.
            var points = new List<XYZ>();

            var count = 0;

            var currentParameters = centerParameter;

            // For an even count the cursor starts half a step below the centre, so the first point
            // added lies half a step above it.
            if (isEven)
            {
                currentParameters = centerParameter - segmentLength / 2;
            }

            // number / 2 uses integer division, so the upper side receives the smaller half. With
            // 4 points, centre 10 and spacing 2, the upper loop places 11 and 13, and the lower
            // loop places 9 and 7.
            while (number / 2 > count)
            {
                currentParameters += segmentLength;

                var pXYZ = oCurve.Evaluate(currentParameters, false);
                points.Add(pXYZ);
                pointLocation.Add("center");
                count++;
            }

            // For an odd layout the caller has already placed the centre and passes an even
            // remainder, so both sides start a full step from the centre; 4 remaining points
            // around 10 with spacing 2 give 12, 14, 8 and 6.
            if (isEven)
            {
                currentParameters = centerParameter + segmentLength / 2;
            }
            else
            {
                currentParameters = centerParameter;
            }

            while (number > count)
            {
                currentParameters -= segmentLength;

                var pXYZ = oCurve.Evaluate(currentParameters, false);
                points.Add(pXYZ);
                pointLocation.Add("center");
                count++;
            }

            return points;
        }

        /// <summary>
        /// Removes calculated points that coincide with the start or end point, depending on the layout direction.
        /// </summary>
        public static void CorrectEndPoints(ref List<XYZ> points,
            XYZ startCalculatedPoint, XYZ endCalculatedPoint, FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection layoutDirection)
        {
            // Any exception raised here is swallowed, leaving the list as far as it was trimmed.
            try
            {
                while (true)
                {
                    // Each pass removes one point within 0.001 of the offset start and repeats
                    // until none remain, but only when the layout direction is Start; other
                    // directions leave the start untouched.
                    var pointsAtStartCalculatedPoint = points.Where(item => item.DistanceTo(startCalculatedPoint) < 0.001).ToList();

                    if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.Start)
                    {
                        if (pointsAtStartCalculatedPoint.Count > 0)
                        {
                            foreach (var item in pointsAtStartCalculatedPoint)
                            {
                                points.Remove(item);
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                while (true)
                {
                    // Same rule at the offset end, applied only when the layout direction is End.
                    var pointsAtEndCalculatedPoint = points.Where(item => item.DistanceTo(endCalculatedPoint) < 0.001).ToList();

                    if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.End)
                    {
                        if (pointsAtEndCalculatedPoint.Count > 0)
                        {
                            foreach (var item in pointsAtEndCalculatedPoint)
                            {
                                points.Remove(item);
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch { }
        }

        public static void CorrectJustification(Curve oCurve, ref FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification _justification, ref FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection layoutDirection)
        {
            try
            {
                // Endpoints are read through CurveUtils and compared only in plan; Z is ignored.
                var startPoint = CurveUtils.GetEndPoint(oCurve, 0);
                var endPoint = CurveUtils.GetEndPoint(oCurve, 1);

                // A curve whose ends coincide in plan (vertical or a point) leaves both values
                // unchanged.
                if (Abs(startPoint.X - endPoint.X) < 0.001 && Abs(startPoint.Y - endPoint.Y) < 0.001)
                {
                    return;
                }

                // A curve whose X does not change (vertical) is judged by Y, otherwise by X.
                bool reversed = Abs(startPoint.X - endPoint.X) < 0.001 ? startPoint.Y > endPoint.Y : startPoint.X > endPoint.X;
                // For example, a curve from (5,0) to (1,0) counts as reversed, while one from
                // (1,0) to (5,0) leaves both values unchanged.
                if (!reversed)
                {
                    return;
                }

                // For a reversed curve Start and End justification are swapped, other
                // justifications are kept, and the layout direction is mirrored.
                if (_justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start)
                {
                    _justification = FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.End;
                }
                else if (_justification == FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.End)
                {
                    _justification = FramingExtensions4D.Forms.SmartDetails.WorkShop.Justification.Start;
                }
                ChangeSEExtensionOption(ref layoutDirection);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Swaps Start and End layout directions; every other direction, such as Center or
        /// StartEnd, is left as it is.
        /// </summary>
        public static void ChangeSEExtensionOption(ref FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection layoutDirection)
        {
            try
            {
                if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.End)
                {
                    layoutDirection = FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.Start;
                }
                else if (layoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.Start)
                {
                    layoutDirection = FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.End;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns width and height vectors only for MEP curves accepted by
        /// IfToGetWHFromConnectors; any other element, a null element or an exception gives null.
        /// </summary>
        public static MepCurveWHVectors GetWHFromConnectors(Element element)
        {
            try
            {
                if (element != null && element is MEPCurve)
                {
                    var mep = element as MEPCurve;

                    if (mep != null)
                    {
                        if (IfToGetWHFromConnectors(mep))
                        {
                            return MepCurveWidthHeightVectors.GetMepCurveWHVectorsByPositiveDirection(mep);
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Rectangular ducts and all cable trays qualify; ducts of other shapes and every other MEP
        /// curve type return false, as does any exception.
        /// </summary>
        public static bool IfToGetWHFromConnectors(MEPCurve mepCurve)
        {
            try
            {
                if (mepCurve != null)
                {
                    if (mepCurve is Duct)
                    {
                        var shape = mepCurve.GetShape();

                        if (shape == ConnectorProfileType.Rectangular)
                        {
                            return true;
                        }
                    }
                    else if (mepCurve is CableTray)
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }



        /// <summary>
        /// For a curve that is not horizontal, the double cross product with the Z axis yields a
        /// vector perpendicular to the curve lying in the vertical plane that contains it.
        /// Horizontal curves and exceptions return null.
        /// </summary>
        public static XYZ GetLineVector(Curve curve, XYZ point)
        {
            try
            {
                if (curve.IsHorizontal() == false)
                {
                    XYZ lineVector = curve.GetVectorOfCurve();
                    XYZ crossLineBasisZ = lineVector.GetCrossProduct(XYZ.BasisZ);

                    return lineVector.GetCrossProduct(crossLineBasisZ);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Chooses a vector from the bend-direction position. At -90 or 270 the facing orientation
        /// is negated when both flip flags agree and kept when exactly one is set; at 90 or -270
        /// the choice is the reverse. At ±180 the incoming vector is negated, and any other angle
        /// returns it unchanged.
        /// </summary>
        public static XYZ CalculateVectorProjectTop(XYZ lineVector, Element element, FamilyInstance faminst)
        {
            if (GetDegreesPosition(element) == CroosPosition.MinusNinety || GetDegreesPosition(element) == CroosPosition.TwoHungredSeventy)
            {
                if (faminst.FacingFlipped && faminst.HandFlipped)
                {
                    lineVector = faminst.FacingOrientation.Negate();
                }
                else if (faminst.HandFlipped == false && faminst.FacingFlipped == false)
                {
                    lineVector = faminst.FacingOrientation.Negate();
                }
                else
                {
                    lineVector = faminst.FacingOrientation;
                }
            }

            if (GetDegreesPosition(element) == CroosPosition.Ninety || GetDegreesPosition(element) == CroosPosition.MinusTwoHungredSeventy)
            {
                if (faminst.FacingFlipped && faminst.HandFlipped)
                {
                    lineVector = faminst.FacingOrientation;
                }
                else if (faminst.HandFlipped == false && faminst.FacingFlipped == false)
                {
                    lineVector = faminst.FacingOrientation;
                }
                else
                {
                    lineVector = faminst.FacingOrientation.Negate();
                }
            }

            if (GetDegreesPosition(element) == CroosPosition.HungedEighty || GetDegreesPosition(element) == CroosPosition.MinusHungedEighty)
            {
                lineVector = lineVector.Negate();
            }

            return lineVector;
        }

        /// <summary>
        /// Reads the bend-direction angle in radians, converts it to degrees and rounds to two
        /// decimals. It returns false strictly between 90 and 270 and true otherwise, so 180 gives
        /// false while 0, 45 and -90 give true; a missing parameter gives false.
        /// </summary>
        public static bool IsRotated90OR270Degrees(Element e)
        {
            var rotationParam = e.GetParameter_InstanceOrType(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);

            if (rotationParam != null)
            {
                var rotationRadians = rotationParam.GetParameterValueAsDoubleNotNullable();

                var rotationDegrees = rotationRadians * (360 / (2 * System.Math.PI));

                var dRotationDegrees = Round((decimal)rotationDegrees, 2);

                if (dRotationDegrees > 90 && dRotationDegrees < 270)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Moves the point against lineVector by three times the element height, for example 1.5
        /// for a height of 0.5; if the height lookup throws, a distance of 1 is used instead.
        /// </summary>
        public static XYZ MovePointBehindElement(XYZ point, Element element, XYZ lineVector)
        {
            double distance = 1;

            try
            {
                distance = element.GetH() * 3;
            }
            catch
            {
            }

            return point + lineVector.Negate() * distance;
        }



        /// <summary>
        /// Names the bend-direction angles that GetDegreesPosition recognises; Zero covers every
        /// other angle, not only 0.
        /// </summary>
        public enum CroosPosition
        {
            Ninety,
            MinusNinety,
            TwoHungredSeventy,
            MinusTwoHungredSeventy,
            HungedEighty,
            MinusHungedEighty,
            Zero,
        }

        /// <summary>
        /// The rounded angle must match exactly, so 89.996 rounds to 90.00 and gives Ninety while
        /// 89.99 gives Zero; decimal rounding here uses the default to-even rule at a midpoint.
        /// </summary>
        public static CroosPosition GetDegreesPosition(Element e)
        {
            var croosPosition = CroosPosition.Zero;

            try
            {
                // A missing parameter or any exception leaves the result at Zero.
                var rotationParam = e.GetParameter_InstanceOrType(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);

                if (rotationParam != null)
                {
                    var rotationRadians = rotationParam.GetParameterValueAsDoubleNotNullable();

                    var rotationDegrees = rotationRadians * (360 / (2 * System.Math.PI));

                    var dRotationDegrees = Round((decimal)rotationDegrees, 2);

                    if (dRotationDegrees == 90)
                    {
                        croosPosition = CroosPosition.Ninety;
                    }
                    if (dRotationDegrees == -90)
                    {
                        croosPosition = CroosPosition.MinusNinety;
                    }
                    if (dRotationDegrees == 180)
                    {
                        croosPosition = CroosPosition.HungedEighty;
                    }
                    if (dRotationDegrees == -180)
                    {
                        croosPosition = CroosPosition.MinusHungedEighty;
                    }
                    if (dRotationDegrees == 270)
                    {
                        croosPosition = CroosPosition.TwoHungredSeventy;
                    }
                    if (dRotationDegrees == -270)
                    {
                        croosPosition = CroosPosition.MinusTwoHungredSeventy;
                    }
                }

            }
            catch
            {
            }

            return croosPosition;
        }


        /// <summary>
        /// True only for rounded angles of ±90 or ±270; a missing parameter or any other angle
        /// gives false.
        /// </summary>
        public static bool IsFramingFlipped90Degrees(Element e)
        {
            var rotationParam = e.GetParameter_InstanceOrType(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);

            if (rotationParam != null)
            {
                var rotationRadians = rotationParam.GetParameterValueAsDoubleNotNullable();

                var rotationDegrees = rotationRadians * (360 / (2 * System.Math.PI));

                var dRotationDegrees = Round((decimal)rotationDegrees, 2);

                if (dRotationDegrees == 90 || dRotationDegrees == -90)
                {
                    return true;
                }
                else if (dRotationDegrees == 270 || dRotationDegrees == -270)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }




        public static XYZ GetLeftOrRightSideFace(Element element, FramingExtensions4D.Forms.SmartDetails.WorkShop.Location location, List<PointAndElement> pointAndElementList, ref Face oSelectedFace, Part part)
        {
            // The reference face is the first exterior side face of a wall or of a part's host;
            // for any other element the face stays null, and the face-centre call below would
            // throw when points exist.
            Face face = null;

            if (element is Wall)
            {
                var host = element as HostObject;
                face = host.GetGeometryObjectFromReference(HostObjectUtils.GetSideFaces(host, ShellLayerType.Exterior)[0]) as Face;
            }

            if (element is Part)
            {
                var partObj = element as Part;
                var partHost = partObj.GetPartsHost();
                var phostObject = partHost as HostObject;
                face = phostObject.GetGeometryObjectFromReference(HostObjectUtils.GetSideFaces(phostObject, ShellLayerType.Exterior)[0]) as Face;
            }

            var points = new List<XYZ>();

            foreach (var item in pointAndElementList)
            {
                points.Add(item.Point);
            }

            if (points.Count > 0)
            {
                // The centre of the reference face decides which candidate counts as the
                // right-hand one.
                XYZ centerEdge00 = face.GetFaceCenter();

                if (location == FramingExtensions4D.Forms.SmartDetails.WorkShop.Location.Right)
                {
                    // Right takes the entry whose point is nearest the face centre; the selected
                    // face is read from that entry's AdditionalData and is null when that data is
                    // not a Face.
                    var pointNearestRightFace = centerEdge00.GetNearestPoint(points);

                    PointAndElement pointElm = pointAndElementList.Find(x => x.Point == pointNearestRightFace);

                    if (pointElm != null)
                    {
                        var facePf = pointElm.AdditionalData as Face;

                        oSelectedFace = facePf;

                        return pointElm.Point;
                    }
                }
                else
                {
                    var pointNearestRightFace = centerEdge00.GetNearestPoint(points);

                    // Any other location takes the first entry whose point is not the nearest one,
                    // so with a single candidate nothing is found and null is returned.
                    PointAndElement pointElm = pointAndElementList.Find(x => x.Point != pointNearestRightFace);

                    if (pointElm != null)
                    {
                        var facePf = pointElm.AdditionalData as Face;

                        oSelectedFace = facePf;

                        return pointElm.Point;
                    }
                }
            }

            // An empty candidate list, or no matching entry, returns null and leaves oSelectedFace
            // unchanged.
            return null;
        }

        /// <summary>
        /// Collects planar faces that pass AddPlanarFacesByZ from the element's solids and from
        /// solids inside geometry instances, then picks one through GetLowerFace.
        /// </summary>
        public static PlanarFace GetLowestPlanarFace(Element oElement, bool top, XYZ direction)
        {
            PlanarFace planarFaceMax = null;

            try
            {
                // Geometry is read with detail-level options built for this element.
                Options opts = InsertElementByFace.GetDetailLevelOptions(oElement);

                GeometryElement geomElem = oElement.get_Geometry(opts);

                if (geomElem != null)
                {
                    var planarFaces = new List<PlanarFace>();

                    foreach (GeometryObject geomObjSld in geomElem)
                    {
                        if (geomObjSld != null && geomObjSld is Solid)
                        {
                            Solid geomSol = geomObjSld as Solid;

                            if (geomSol != null && geomSol.Faces != null)
                            {
                              
                                foreach (var item in geomSol.Faces)
                                {
                                    if (item is PlanarFace)
                                    {
                                        PlanarFace pf = item as PlanarFace;

                                        // Normal Z is rounded to three decimals, so faces whose
                                        // normal Z is below 0.0005 in size count as vertical and
                                        // are rejected.
                                        var zNormal = System.Math.Round(pf.FaceNormal.Z, 3, MidpointRounding.AwayFromZero);

                                        AddPlanarFacesByZ(oElement, top, ref planarFaces, pf, zNormal);
                                    }
                                }

                                // Faces accumulate across solids and the pick is redone after each
                                // solid, so the final choice is made over every face collected so
                                // far.
                                planarFaceMax = InsertElementByFace.GetLowerFace(planarFaces, top);
                            }
                        }

                        if (geomObjSld != null && geomObjSld is GeometryInstance)
                        {
                            var instanceTransfrom = (geomObjSld as GeometryInstance).Transform;

                            // A missing instance transform is replaced by the identity so that
                            // instance normals can still be transformed.
                            if (instanceTransfrom == null)
                            {
                                instanceTransfrom = Transform.Identity;
                            }

                            GeometryElement instanceGeomety = geomObjSld.GetInstanceGeometryElementFromGeometryInstance();

                            if (instanceGeomety != null)
                            {
                                foreach (GeometryObject instObj in instanceGeomety)
                                {
                                    if (instObj != null && instObj is Solid)
                                    {
                                        var instSolid = instObj as Solid;

                                        if (instSolid != null && instSolid.Faces != null)
                                        {
                                            foreach (var item in instSolid.Faces)
                                            {
                                                if (item is PlanarFace)
                                                {
                                                    var pf = item as PlanarFace;

                                                    // Instance faces are in the symbol's coordinates, so
                                                    // the normal is moved into model space before its Z
                                                    // is judged.
                                                    var zNormal = System.Math.Round(instanceTransfrom.OfVector(pf.FaceNormal).Z, 3, MidpointRounding.AwayFromZero);

                                                    AddPlanarFacesByZ(oElement, top, ref planarFaces, pf, zNormal);
                                                }
                                            }

                                            planarFaceMax = InsertElementByFace.GetLowerFace(planarFaces, top);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            // An exception keeps whichever face was picked before it, possibly null.
            return planarFaceMax;
        }


        private static void AddPlanarFacesByZ(Element oElement, bool top, ref List<PlanarFace> planarFaces, PlanarFace pf, double zNormal)
        {
            // Generic models accept any face that is not vertical; for example, normals with Z of
            // 1 and of -1 are both accepted.
            if (oElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)   //generic models
            {
                if (zNormal > 0 || zNormal < 0)
                {
                    planarFaces.Add(pf);
                }
            }
            else //columns
            {
                // Other categories accept only upward faces when top is set and only downward
                // faces otherwise.
                if (top)
                {
                    if (zNormal > 0)
                    {
                        planarFaces.Add(pf);
                    }
                }
                else
                {
                    if (zNormal < 0)
                    {
                        planarFaces.Add(pf);
                    }
                }
            }
        }



        /// <summary>
        /// Finds candidate elements and their location curves for a rule's connection type; it
        /// returns null when nothing is found or on any exception.
        /// </summary>
        public static List<Tuple<Element, Curve>> GetIntersectionCurvesAndElements(Document doc, Element relatedElement, Curve detailsHostElementCurve, SDRule config)
        {
            try
            {
                var intersectionsCurvesLst = new List<Tuple<Element, Curve>>();

                var symbolId = config.ConnTypeSettings.FamilySymbolId.IntegerValue;

                var elem = doc.GetElement(symbolId);

                // When the type id resolves to no element, only the five curve categories are
                // searched, and the host's bounding box is raised by the minimal and maximal
                // searching distances.
                if (elem == null)
                {
                    if (config.ConnTypeSettings.CategoryId.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming ||
                        config.ConnTypeSettings.CategoryId.IntegerValue == (int)BuiltInCategory.OST_PipeCurves ||
                        config.ConnTypeSettings.CategoryId.IntegerValue == (int)BuiltInCategory.OST_DuctCurves ||
                        config.ConnTypeSettings.CategoryId.IntegerValue == (int)BuiltInCategory.OST_CableTray ||
                        config.ConnTypeSettings.CategoryId.IntegerValue == (int)BuiltInCategory.OST_Conduit)
                    {
                        var boundigBox = relatedElement.get_BoundingBox(null);

                        if (boundigBox != null)
                        {
                            var maximalDistance = config.ConnTypeSettings.MaximalSearchingDistance;
                            var minimalSearchingDistance = config.ConnTypeSettings.MinimalSearchingDistance;

                            var minimalPoint = new XYZ(boundigBox.Min.X, boundigBox.Min.Y, boundigBox.Min.Z + minimalSearchingDistance);
                            var maximalPoint = new XYZ(boundigBox.Max.X, boundigBox.Max.Y, boundigBox.Max.Z + maximalDistance);

                            var elements = doc.GetFilteredElementCollectorByBoundingBoxXYZ(minimalPoint, maximalPoint, true);

                            // The collector is narrowed to the configured category and excludes
                            // the host itself.
                            elements.OfCategoryId(config.ConnTypeSettings.CategoryId).Excluding(new List<ElementId>() { relatedElement.Id });

                            var ml = detailsHostElementCurve as Line;

                            foreach (var item in elements)
                            {
                                try
                                {
                                    var locationCurve = item.GetLocationCurveCurve();

                                    var line = locationCurve as Line;

                                    if (line != null)
                                    {
                                        // A line is kept when its origin's Z lies between the host
                                        // origin Z plus the minimal distance and plus the maximal
                                        // distance; for example, with host Z 10, minimum 1 and
                                        // maximum 4, Z values from 11 to 14 pass.
                                        if (line.Origin.Z >= ml.Origin.Z + minimalSearchingDistance && line.Origin.Z <= ml.Origin.Z + maximalDistance)
                                        {
                                            intersectionsCurvesLst.Add(new Tuple<Element, Curve>(item, locationCurve));
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }

                    if (intersectionsCurvesLst.Count > 0)
                    {
                        return intersectionsCurvesLst;
                    }

                    return null;
                }

                // A graphics style as the type means the candidates are model lines drawn in that
                // line style.
                if (elem is GraphicsStyle)
                {
                    if (symbolId != ElementId.InvalidElementId.IntegerValue)
                    {
                        List<ModelLine> models = null;

                        try
                        {
                            Element ele = doc.GetElement(symbolId);

                            GraphicsStyle grs = ele as GraphicsStyle;

                            if (grs != null)
                            {
                                // If no model lines match, GetModelLines returns null, the loop
                                // throws, and the catch leaves the list empty.
                                models = GetModelLines(doc, grs);

                                foreach (var item in models)
                                {
                                    var locationCurve = item.GetLocationCurveCurve();

                                    if (locationCurve != null)
                                    {
                                        intersectionsCurvesLst.Add(new Tuple<Element, Curve>(item, locationCurve));
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
                else
                {
                    var boundigBox = relatedElement.get_BoundingBox(null);

                    if (boundigBox != null)
                    {
                        var maximalDistance = config.ConnTypeSettings.MaximalSearchingDistance;

                        // This point lies below the box's top corner, so dist is the box height.
                        XYZ point00 = new XYZ(boundigBox.Max.X, boundigBox.Max.Y, boundigBox.Min.Z);

                        var dist = point00.DistanceTo(boundigBox.Max);

                        var searchOffset = dist / 2;

                        // By default the search spans the box grown by the maximal distance
                        // downward and upward; with a box Z of 0 to 4 and a maximal distance of 2
                        // that is -2 to 6.
                        var minimalPoint = new XYZ(boundigBox.Min.X, boundigBox.Min.Y, boundigBox.Min.Z - maximalDistance);
                        var maximalPoint = new XYZ(boundigBox.Max.X, boundigBox.Max.Y, boundigBox.Max.Z + maximalDistance);

                        // Bottom cuts the top to half the height below the box top, giving -2 to 2
                        // in that example, while top directions raise the bottom to half the
                        // height above the box base, giving 2 to 6.
                        if (config.ConnTypeSettings.ConnectionDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.ConnectionDirection.Bottom)
                        {
                            maximalPoint = new XYZ(boundigBox.Max.X, boundigBox.Max.Y, boundigBox.Max.Z - searchOffset);
                        }
                        else if (config.ConnTypeSettings.ConnectionDirection.IsTopSimple())
                        {
                            minimalPoint = new XYZ(boundigBox.Min.X, boundigBox.Min.Y, boundigBox.Min.Z + searchOffset);
                        }

                        var elements = doc.GetFilteredElementCollectorByBoundingBoxXYZ(minimalPoint, maximalPoint, true);

                        elements.OfCategoryId(elem.Category.Id);

                        // The predicate built from the connection settings decides which elements
                        // in the box count as valid neighbours.
                        var intersectionPredicate = IntersectionsFinder.GetValidAroundElementPredicate(config.ConnTypeSettings, doc);

                        foreach (var item in elements)
                        {
                            try
                            {
                                if (intersectionPredicate(item))
                                {
                                    var locationCurve = item.GetLocationCurveCurve();

                                    if (locationCurve != null)
                                    {
                                        intersectionsCurvesLst.Add(new Tuple<Element, Curve>(item, locationCurve));
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                if (intersectionsCurvesLst.Count > 0)
                {
                    return intersectionsCurvesLst;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Scans all curve elements and keeps the model lines whose line style id matches; it
        /// returns null when none match or on an exception.
        /// </summary>
        public static List<ModelLine> GetModelLines(Document doc, GraphicsStyle lineGraphicsStyle)
        {
            try
            {
                var Id = lineGraphicsStyle.Id.IntegerValue;

                var models = new List<ModelLine>();

                var elements = doc.GetFilteredElementCollectorByClass(typeof(CurveElement));

                foreach (var item in elements)
                {
                    if (item is ModelLine)
                    {
                        var ml = item as ModelLine;

                        if (ml.LineStyle != null)
                        {
                            if (ml.LineStyle.Id.IntegerValue == Id)
                            {
                                models.Add(ml);
                            }
                        }
                    }
                }

                if (models.Count > 0)
                {
                    return models;
                }
            }
            catch  { }

            return null;
        }

        /// <summary>
        /// Only a Line host is handled. Host and candidate lines are flattened to the host's lower
        /// Z and intersected in that plane, then a vertical line through the result is intersected
        /// with the real host to recover the 3D point.
        /// </summary>
        public static List<PointElementAndCurve> GetPoints(Curve oCurve, List<Tuple<Element, Curve>> linesAndElements)
        {
            try
            {
                if (oCurve is Line)
                {
                    var list = new List<PointElementAndCurve>();

                    XYZ startPointCurve00 = CurveUtils.GetEndPoint(oCurve, 0);
                    XYZ endPointCurve00 = CurveUtils.GetEndPoint(oCurve, 1);

                    XYZ vector00 = oCurve.GetVectorOfCurve();

                    double lowesDistancePoint;

                    // The lower endpoint's Z becomes the common plane height, so sloped host lines
                    // are compared in plan.
                    if (endPointCurve00.Z < startPointCurve00.Z)
                    {
                        lowesDistancePoint = endPointCurve00.Z;
                    }
                    else
                    {
                        lowesDistancePoint = startPointCurve00.Z;
                    }

                    var startFixedPointElmCurve = new XYZ(startPointCurve00.X, startPointCurve00.Y, lowesDistancePoint);
                    var endFixedPointElmCurve = new XYZ(endPointCurve00.X, endPointCurve00.Y, lowesDistancePoint);

                    Line line0 = LineUtils.NewLineBound(startFixedPointElmCurve, endFixedPointElmCurve);

                    foreach (var item in linesAndElements)
                    {
                        if (item != null)
                        {
                            if (item.Item2 is Line)
                            {
                                XYZ startPointElmCurve = CurveUtils.GetEndPoint(item.Item2, 0);
                                XYZ endPointElmCurve = CurveUtils.GetEndPoint(item.Item2, 1);

                                XYZ startFixedPointElmCurve01 = new XYZ(startPointElmCurve.X, startPointElmCurve.Y, lowesDistancePoint);
                                XYZ endFixedPointElmCurve01 = new XYZ(endPointElmCurve.X, endPointElmCurve.Y, lowesDistancePoint);

                                Line line = LineUtils.NewLineBound(startFixedPointElmCurve01, endFixedPointElmCurve01);

                                XYZ pointIntersect = null;

                                if (line != null)
                                {
                                    pointIntersect = IntersectionUtils.GetCurvesIntersectionPoint(line0, line);
                                }

                                if (pointIntersect != null)
                                {
                                    // The unbound vertical line lifts the plan intersection back
                                    // onto the possibly sloped host curve.
                                    Line lineIntersect1 =
                                        LineUtils.NewLineUnbound(pointIntersect, XYZ.BasisZ);

                                    var point = oCurve.GetCurvesIntersectionPoint(lineIntersect1);

                                    if (point != null)
                                    {
                                        // Points within 0.001 of one already found are skipped, so
                                        // each location appears once, paired with the first
                                        // candidate that produced it.
                                        var pnt = list.Select(a => new { item = a, dist = point.DistanceTo(a.Point) })
                                            .Where(a => a.dist < 0.001)
                                            .Select(a => a.item);

                                        if (pnt.Count() == 0)
                                        {
                                            list.Add(new PointElementAndCurve(point, item.Item2, item.Item1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    

                    // Hosts that are not lines, no intersections, or any exception give null
                    // rather than an empty list.
                    if (list.Count > 0)
                    {
                        return list;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Even means the remainder by two is zero, so 0 counts as even and a negative odd number,
        /// with remainder -1, counts as odd.
        /// </summary>
        public static bool CheckNumberIsEven(int number)
        {
            int result = -1;

            result = number % 2;

            if (result == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Finds intersection points of elements along the curve of
        /// another element which are perpendicular to the host element.
        /// </summary>
        /// <param name="relatedElement">The host element</param>
        /// <param name="elementCurve">Curve of the host element</param>
        /// <param name="config">Configuration settings containing filter element and rotation direction.</param>
        static List<PointElementAndCurve> GetHorizontalIntersectionPoints
        (Document doc, Element relatedElement, Curve elementCurve, SDRule config)
        {
            // The host curve must be a Line; its Origin and side tests are read below.
            List<PointElementAndCurve> result = new List<PointElementAndCurve>();
            Line elementLine = elementCurve as Line;
            var isLineVertical = elementLine.IsVertical();
            // Right connection direction means +1, every other direction -1; this sign picks both
            // the plane side and which candidates are kept.
            var rotationDirection =
                config.ConnTypeSettings.ConnectionDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.ConnectionDirection.Right ?
                    1 : -1;

            var verticalPlaneDirection =
                GetVerticalPlaneDirection(relatedElement, elementLine, rotationDirection);

            var intersectingElements =
                GetIntersectingElements(doc, relatedElement, elementCurve, verticalPlaneDirection, config);

            // Both the host and each candidate are projected onto a vertical plane through the
            // host origin, so the intersection is found in that plane's view.
            var verticalPlane = PlaneUtils.NewPlane(verticalPlaneDirection, elementLine.Origin);

            //List of pairs of distances that are between points on vertical plane + the element
            List<Tuple<double, Element, Curve>> intersectionDistances =
                new List<Tuple<double, Element, Curve>>();

            //Get the host element curve
            Line projectedElement = ProjectionUtils.CurveProjectionOnPlane(elementCurve, verticalPlane) as Line;

            foreach (Tuple<Element, Curve> intersectingElement in intersectingElements)
            {
                //Get the intersecting element curve
                var projectedIntersectingElement = ProjectionUtils.CurveProjectionOnPlane(intersectingElement.Item2, verticalPlane) as Line;

                if (projectedIntersectingElement == null)
                    continue;
                //Get the intersecting point
                XYZ intersetionPoint = projectedIntersectingElement.GetCurvesIntersectionPoint(projectedElement);

                if (intersetionPoint != null)
                {
                    XYZ point = (intersectingElement.Item2 as Line).Origin;
                    double side = 0;

                    // For a vertical host, the side is measured for the host origin against the
                    // candidate line and negated; otherwise it is measured for the candidate
                    // origin against the host line.
                    if (isLineVertical == true)
                    {
                        Line l = intersectingElement.Item2 as Line;

                        side = -LineUtils.PointSide(l, elementLine.Origin);
                    }
                    else
                    {
                       side = elementLine.PointSide(point);
                    }

                    //Check if the current point is on the needed side of the host element.
                    if (Sign(side) == rotationDirection || DoubleUtilities.IsDoublesEqual(side, 0))
                    {
                        // The distance from the projected host start to the intersection is stored
                        // and later used as a raw parameter on the host curve.
                        var inDist = intersetionPoint.DistanceTo(projectedElement.GetEndPoint(0));
                        intersectionDistances.Add(new Tuple<double, Element, Curve>(inDist, intersectingElement.Item1, intersectingElement.Item2));
                    }
                }
            }

            // Each kept candidate becomes one result entry with the evaluated host point, the
            // candidate curve and the element.
            intersectionDistances.ForEach(t => result.Add
                (new PointElementAndCurve(elementCurve.Evaluate(t.Item1, false), t.Item3, t.Item2)));

            return result;
        }

        /// <summary>
        /// Rotates XYZ around specified origin.
        /// <para />Can be used on XY plane.
        /// </summary>
        /// <param name="point">The XYZ to rotate</param>
        /// <param name="angle">Angle of rotation in radians</param>
        static XYZ RotatePoint2D(XYZ point, double angle, XYZ origin)
        {
            // Rotates the offset from origin in the XY plane with the standard 2D rotation; Z is
            // dropped to 0, so (1,0,5) rotated by π/2 about the origin gives roughly (0,1,0).
            XYZ p1 = point - origin;

            var x1 = p1.X * Cos(angle) - p1.Y * Sin(angle);
            var y1 = p1.X * Sin(angle) + p1.Y * Cos(angle);
            var x2 = x1 + origin.X;
            var y2 = y1 + origin.Y;

            return new XYZ(x2, y2, 0);
        }



        /// <summary>
        /// Gets curve driven elements of the configured category near the host element
        /// whose curves lie within the minimal and maximal searching distance.
        /// </summary>
        /// <param name="relatedElement">Host element</param>
        /// <param name="elementCurve">Host element curve</param>
        /// <param name="direction">Boundingbox direction</param>
        static List<Tuple<Element, Curve>> GetIntersectingElements(Document doc, Element relatedElement,
         Curve elementCurve, XYZ direction, SDRule config)
        {
            var elementLine = elementCurve as Line;

            double maxDistance = config.ConnTypeSettings.MaximalSearchingDistance;
            double minDistance = config.ConnTypeSettings.MinimalSearchingDistance;

            // The search box runs from the host start to the host end pushed by the maximal
            // distance along the given direction.
            var offsetVector = direction * maxDistance;


            Outline outline = BoundingBoxUtils.GetOutline(doc, elementCurve.GetEndPoint(0), elementCurve.GetEndPoint(1) + offsetVector);

            // The outline is scaled by the host length over the maximal distance, but never below
            // 1; a length of 20 with a maximum of 5 scales by 4, while a length of 3 keeps scale
            // 1.
            outline.Scale(Max(1, elementLine.Length / maxDistance));

            FilteredElementCollector collector = new FilteredElementCollector(doc);

            // Candidates must intersect the outline within the maximal-distance tolerance, be
            // placed elements of the configured category other than the host, and be driven by a
            // curve.
            var elements = collector.
                WherePasses(new BoundingBoxIntersectsFilter(outline, maxDistance)).WhereElementIsNotElementType()
                .Excluding(new List<ElementId>() { relatedElement.Id })
                .OfCategoryId(config.ConnTypeSettings.CategoryId).WhereElementIsCurveDriven();

            var intersectionPredicate = IntersectionsFinder.GetValidAroundElementPredicate(config.ConnTypeSettings, doc);

            var filteredElements = elements.Where(intersectionPredicate);

            return filteredElements.
                Select(e => new Tuple<Element, Curve>(e, (e.Location as LocationCurve).Curve)).
                Where(t => (BelveTra.Geometry.LineUtils.Distance3D(elementLine, t.Item2 as Line)).IsBetween(minDistance, maxDistance)).ToList();
        }

        /// <summary>
        /// Gets a horizontal vector perpendicular to the element line on the side of the rotation direction.
        /// If the line is vertical, the facing orientation of the element rotated by 45 degrees is returned.
        /// </summary>
        /// <param name="element">The element that is on the required curve.</param>
        /// <param name="elementLine">Element line.</param>
        /// <param name="rotationDirection">Rotation direction.</param>
        static XYZ GetVerticalPlaneDirection(Element element, Line elementLine, int rotationDirection)
        {
            // Stays null for a vertical host that is not a family instance.
            XYZ result = null;

            if (elementLine.IsVertical())
            {
                if (element is FamilyInstance)
                {
                    // For a vertical host, the direction is the instance's facing orientation
                    // rotated 45 degrees in plan.
                    result = RotatePoint2D((element as FamilyInstance).FacingOrientation, (Math.PI / 4), new XYZ());
                }
            }
            else
            {
                // For other hosts, the line direction is turned a quarter turn in plan towards the
                // rotation side, so (1,0,0) gives (0,1,0) for +1 and (0,-1,0) for -1.
                result = RotatePoint2D(elementLine.Direction, rotationDirection * (Math.PI / 2), new XYZ());
            }

            return result;
        }


        private static List<XYZ> GetPointsByCenter(int total, Curve detailsHostElementCurve, SDRule rule, double centerParameter, double segmentLength, ref List<string> pointLocation)
        {
            var points = new List<XYZ>();

            // Even counts go straight to CenterPoints; odd counts first place one point at the
            // centre and pass the even remainder on.
            var isEven = CheckNumberIsEven(total);

            if (isEven)
            {
                points = Points.CenterPoints(detailsHostElementCurve, total, segmentLength, centerParameter, isEven, rule, ref pointLocation);
            }
            else
            {
                if (Points.IsLineBasedRule(rule))
                {
                    // For line-based rules the centre moves down by half the FixedMaximalDistance
                    // currently stored on the rule; GetPointsOnLine writes that value only in its
                    // generic stepping branch.
                    centerParameter = centerParameter - (rule.XAxis.FixedMaximalDistance / 2);
                }

                var pXYZ = detailsHostElementCurve.Evaluate(centerParameter, false);
                points.Add(pXYZ);
                pointLocation.Add("center");
                // With 3 points, centre 10 and spacing 2, this places 10 and then CenterPoints
                // adds 12 and 8.
                total = total - 1;

                points.AddRange(Points.CenterPoints(detailsHostElementCurve, total, segmentLength, centerParameter, isEven, rule, ref pointLocation));
            }

            return points;
        }

        private static List<XYZ> GetPointsByEnd(double endparameter, double segmentLength, int total, Curve oCurve, SDRule config, ref List<string> pointLocation)
        {
            // Under a Start layout direction, the end parameter is pulled back by the end offset
            // only when FixedNumber equals exactly this constant.
            if (config.XAxis.LayoutDirection == FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection.Start)
            {
                if (config.XAxis.FixedNumber == 0.0032808398950131233)
                {
                    endparameter = endparameter - config.XAxis.EndOffset;
                }
            }

            var points = new List<XYZ>();

            var count = 0;

            // Places total points stepping backward from the end parameter, each labelled "end"; a
            // total of zero or less gives an empty list.
            while (total > count)
            {
                var pXYZ = oCurve.Evaluate(endparameter, false);
                points.Add(pXYZ);
                pointLocation.Add("end");
                endparameter -= segmentLength;
                count++;
            }

            return points;
        }

        private static List<XYZ> GetPointsByStart(double startparameter, double segmentLength, int total, Curve oCurve, SDRule config,
            ref List<string> pointLocation)
        {
            var points = new List<XYZ>();

            var count = 0;

            // Places total points stepping forward from the start parameter, each labelled
            // "start"; nothing stops them at the curve end, so a large total can run past it.
            while (total > count)
            {
                var pXYZ = oCurve.Evaluate(startparameter, false);
                points.Add(pXYZ);
                pointLocation.Add("start");
                startparameter += segmentLength;
                count++;
            }

            return points;
        }



    }

}
