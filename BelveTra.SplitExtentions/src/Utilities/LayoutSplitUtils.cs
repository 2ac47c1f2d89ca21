/*
 * Works out where a layout curve is split for framing: at evenly spaced stud positions, at the
 * joints between frame edges, and at the outer limits of openings. The stud methods first settle
 * the spacing and the start and end distances (DGL/DGR) with RecalculateStudSpacing and
 * RecalculateDGLandDGR. For most spacing types the cutting is then handed to SplitUtilities and
 * the end points of the pieces are read back. The remaining types fill each half of the curve from
 * its end toward a center point, and the left half's leftover is passed to the right half so the
 * two chains line up. The edge and opening methods project joint points and opening outlines onto
 * the layout line, and several methods swallow exceptions and return what they had gathered.
 */
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;

namespace BelveTra.SplitExtentions.Utilities
{
    /// <summary>
    /// Stateless holder of static helpers with no fields, so calls share nothing except their
    /// arguments and their ref and out parameters.
    /// </summary>
    public class LayoutSplitUtils
    {
        /// <summary>
        /// Returns stud layout points and reports the start and end distances through calculatedDGL
        /// and calculatedDGR. studSpacing and leftRightSpacing are passed by ref because
        /// MaximalSpacing rewrites both of them to the evened spacing, and the caller sees that
        /// value. dgl and dgr are used as given unless both are about zero, in which case they are
        /// derived from the spacings and offsets. In the center-filling branch the same values
        /// become the distance from each end to its first stud.
        /// </summary>
        public static List<LayoutSplitPoint> CalculateLayoutPointsForLeftAndRightSidesOfLayoutCurve(Curve layoutC, SpacingType spacingType, ref double studSpacing, ref double leftRightSpacing, XYZ leftDir, XYZ rightDir, out double calculatedDGL, out double calculatedDGR, LayoutSplitOptions splitOptions = null, double dgl = 0.0, double dgr = 0.0, double LeftOffset = 0, double RightOffset = 0, XYZ centerPoint = null)
        {
            // A null options object is replaced by defaults, so the later reads of
            // AllowDglrBiggerThenStudSpacing and AllowCenterForFreeBoth do not throw.
            if (splitOptions == null)
            {
                splitOptions = new LayoutSplitOptions();
            }
            var layoutPoints = new List<LayoutSplitPoint>();
            double newDGL = 0;
            double newDGR = 0;
            // MaximalSpacing evens out the bays: a length of 10 with a maximum of 3 gives 4 bays
            // of 2.5, and leftRightSpacing also becomes 2.5. newDGL and newDGR stay zero on this
            // path, so this type reports zero DGL and DGR.
            if (spacingType == SpacingType.MaximalSpacing)
            {
                studSpacing = RecalculateStudSpacing(layoutC.Length, studSpacing);
                leftRightSpacing = studSpacing;
            }
            else
            {
                // Both given distances being near zero means they must be computed here; any
                // nonzero value means the caller supplies both.
                if (DoubleUtilities.IsDoublesEqual(dgl, 0) && DoubleUtilities.IsDoublesEqual(dgr, 0))
                {
                    RecalculateDGLandDGR(spacingType, layoutC.Length, studSpacing, leftRightSpacing, out newDGL, out newDGR, splitOptions.AllowDglrBiggerThenStudSpacing, LeftOffset, RightOffset);
                }
                else
                {
                    newDGL = dgl;
                    newDGR = dgr;
                }
            }
            // The outputs are assigned here so that every path leaves them set; the Start and End
            // branches below overwrite them with the lengths of the actual pieces.
            calculatedDGL = newDGL;
            calculatedDGR = newDGR;
            if (spacingType == SpacingType.MaximalSpacing)
            {
                // Each SplitUtilities branch follows the same pattern: cut the curve into pieces,
                // drop any null pieces, order the rest along rightDir, then collect their end
                // points as split points tagged with a FrameSide for that branch.
                List<Curve> splitedCurves = SplitUtilities.GetSplitedCurveByMaximalSpacing(layoutC, studSpacing);
                if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                {
                    splitedCurves.RemoveAll(x => x == null);
                    if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                    {
                        // The pieces are ordered before their points are collected, so the points
                        // are gathered piece by piece in rightDir order rather than in the order
                        // SplitUtilities returned them.
                        splitedCurves = splitedCurves.OrderCurvesByDirection(rightDir, false);
                        List<XYZ> lp = splitedCurves.GetAllPoints(true, false);
                        if (!CollectionUtils.IsNullOrEmptyIList(lp))
                        {
                            lp.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.Distance, x)));
                        }
                    }
                }
            }
            else if (spacingType == SpacingType.Both)
            {
                // Both keeps the DGL and DGR computed above instead of reading them back from the
                // pieces.
                List<Curve> splitedCurves = SplitUtilities.GetSplitedCurveBySpacingFromBoth(layoutC, studSpacing, leftRightSpacing);
                if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                {
                    splitedCurves.RemoveAll(x => x == null);
                    if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                    {
                        splitedCurves = splitedCurves.OrderCurvesByDirection(rightDir, false);
                        List<XYZ> lp = splitedCurves.GetAllPoints(true, false);
                        if (!CollectionUtils.IsNullOrEmptyIList(lp))
                        {
                            lp.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.LeftAndRight, x)));
                        }
                    }
                }
            }
            else if (spacingType == SpacingType.Start)
            {
                List<Curve> splitedCurves = SplitUtilities.GetSplitedCurveBySpacingFromStart(layoutC, studSpacing, leftRightSpacing);
                if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                {
                    splitedCurves.RemoveAll(x => x == null);
                    if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                    {
                        splitedCurves = splitedCurves.OrderCurvesByDirection(rightDir, false);
                        List<XYZ> lp = splitedCurves.GetAllPoints(true, false);
                        if (!CollectionUtils.IsNullOrEmptyIList(lp))
                        {
                            lp.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.Left, x)));
                        }
                        // With a single piece, its whole length counts as the start distance and
                        // the end distance is zero. With several pieces, the last and first pieces
                        // of the ordered list give DGL and DGR respectively.
                        if (splitedCurves.Count == 1)
                        {
                            calculatedDGL = splitedCurves.First().ApproximateLength;
                            calculatedDGR = 0;
                        }
                        else
                        {
                            calculatedDGL = splitedCurves.Last().ApproximateLength;
                            calculatedDGR = splitedCurves.First().ApproximateLength;
                        }
                    }
                }
            }
            else if (spacingType == SpacingType.End)
            {
                List<Curve> splitedCurves = SplitUtilities.GetSplitedCurveBySpacingFromEnd(layoutC, studSpacing, leftRightSpacing);
                if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                {
                    splitedCurves.RemoveAll(x => x == null);
                    if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                    {
                        splitedCurves = splitedCurves.OrderCurvesByDirection(rightDir, false);
                        List<XYZ> lp = splitedCurves.GetAllPoints(true, false);
                        if (!CollectionUtils.IsNullOrEmptyIList(lp))
                        {
                            lp.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.Left, x)));
                        }
                        // Reverse of the single-piece Start case: one piece counts entirely as end
                        // distance. With several pieces, the same last and first assignment as
                        // Start applies.
                        if (splitedCurves.Count == 1)
                        {
                            calculatedDGL = 0;
                            calculatedDGR = splitedCurves.First().ApproximateLength;
                        }
                        else
                        {
                            calculatedDGL = splitedCurves.Last().ApproximateLength;
                            calculatedDGR = splitedCurves.First().ApproximateLength;
                        }
                    }
                }
            }
            else
            {
                // All other spacing types, FreeBoth among them, fill the curve from both ends
                // toward centerPoint. leftLeftover is the gap left after the last left stud.
                // Handing it to the right side lets that chain align with the left chain instead
                // of counting from the center on its own.
                double leftLeftover = 0;
                // newDGL and newDGR act as the distance from each end to its first stud.
                // ifSingleStudPlaceFromRight is passed as false, so a forced single left stud
                // keeps the leftover that CalculateNumberOfStudsLeft computed.
                List<XYZ> leftPoints = GetLeftInsertPoints(layoutC, leftDir, spacingType, studSpacing, newDGL, newDGR, out leftLeftover, splitOptions.AllowCenterForFreeBoth, false, centerPoint);
                if (!CollectionUtils.IsNullOrEmptyIList(leftPoints))
                {
                    leftPoints.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.Left, x)));
                }
                // A null result from GetRightInsertPoints means no right-side studs; the check
                // below simply skips adding them.
                List<XYZ> rightPoints = GetRightInsertPoints(layoutC, rightDir, spacingType, studSpacing, newDGR, leftLeftover, centerPoint);
                if (!CollectionUtils.IsNullOrEmptyIList(rightPoints))
                {
                    rightPoints.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.Right, x)));
                }
            }

            return layoutPoints;
        }

        /// <summary>
        /// Splits the line symmetrically from its middle with GetSplitedCurveBySpacingFromMiddle
        /// and tags every end point Center. DGL and DGR are the lengths of the outermost pieces,
        /// but only when there are more than two pieces; with one or two pieces both stay zero.
        /// </summary>
        internal static List<LayoutSplitPoint> CalculateLayoutPointsByArrayFromMidleOfLayoutCurve(Curve leftToRightLine, ref double studSpacing, ref double leftRightSpacing, XYZ leftToRight, XYZ rightDir, out double calculatedDGL, out double calculatedDGR)
        {
            var layoutPoints = new List<LayoutSplitPoint>();

            calculatedDGL = 0;
            calculatedDGR = 0;

            // Any exception is swallowed, so a failed split returns an empty list, or the points
            // added so far, and DGL and DGR may still be zero.
            try
            {
                var splitedCurves = SplitUtilities.GetSplitedCurveBySpacingFromMiddle(leftToRightLine, studSpacing);
                if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                {
                    splitedCurves.RemoveAll(x => x == null);
                    if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                    {
                        splitedCurves = splitedCurves.OrderCurvesByDirection(rightDir, false);
                        if (splitedCurves.Count > 2)
                        {
                            calculatedDGL = splitedCurves.First().ApproximateLength;
                            calculatedDGR = splitedCurves.Last().ApproximateLength;
                        }
                        List<XYZ> lp = splitedCurves.GetAllPoints(true, false);
                        if (!CollectionUtils.IsNullOrEmptyIList(lp))
                        {
                            lp.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.Center, x)));
                        }
                    }
                }
            }
            catch { }
            return layoutPoints;
        }

        /// <summary>
        /// Same flow as the middle-array version, but the cut comes from
        /// GetSplitedCurveBySpacingInMiddle. DGL and DGR are taken from the first and last pieces
        /// whenever any piece survives, so with a single piece both equal its length.
        /// </summary>
        internal static List<LayoutSplitPoint> CalculateLayoutPointsByMidleAndArrayOfLayoutCurve(Curve leftToRightLine, ref double studSpacing, ref double leftRightSpacing, XYZ leftToRight, XYZ rightDir, out double calculatedDGL, out double calculatedDGR)
        {
            var layoutPoints = new List<LayoutSplitPoint>();

            calculatedDGL = 0;
            calculatedDGR = 0;

            try
            {
                var splitedCurves = SplitUtilities.GetSplitedCurveBySpacingInMiddle(leftToRightLine, studSpacing);
                if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                {
                    splitedCurves.RemoveAll(x => x == null);
                    if (!CollectionUtils.IsNullOrEmptyIList(splitedCurves))
                    {
                        splitedCurves = splitedCurves.OrderCurvesByDirection(rightDir, false);
                        calculatedDGL = splitedCurves.First().ApproximateLength;
                        calculatedDGR = splitedCurves.Last().ApproximateLength;
                        List<XYZ> lp = splitedCurves.GetAllPoints(true, false);
                        if (!CollectionUtils.IsNullOrEmptyIList(lp))
                        {
                            lp.ForEach(x => layoutPoints.Add(new LayoutSplitPoint(FrameSide.Center, x)));
                        }
                    }
                }
            }
            catch { }
            return layoutPoints;
        }

        /// <summary>
        /// Evens out the spacing so that a whole number of bays fills the length and no bay exceeds
        /// maxSpacing. A layout shorter than the maximum becomes one bay of its own length.
        /// Otherwise the bay count is the ceiling of length / maxSpacing after
        /// DoubleUtilities.RoundTruncate, so 10 / 3 ≈ 3.33 gives 4 bays of 2.5.
        /// </summary>
        public static double RecalculateStudSpacing(double layoutLenght, double maxSpacing)
        {
            if (layoutLenght < maxSpacing)
            {
                return layoutLenght;
            }
            double reminder = layoutLenght / maxSpacing;
            reminder = DoubleUtilities.RoundTruncate(reminder);
            return layoutLenght / Math.Ceiling(reminder);
        }

        /// <summary>
        /// Derives the start distance (DGL) and end distance (DGR) from leftRightSpacing and from
        /// the length left after LeftOffset and RightOffset. Each value passes through
        /// SplitUtilities.RecalculateDglrFromSpacing with the stud spacing. Both outputs start at
        /// zero and any exception is swallowed, so a failure leaves zero or partly computed values.
        /// </summary>
        public static void RecalculateDGLandDGR(SpacingType studSpacingType, double layoutLength, double studSpacing, double leftRightSpacing, out double newDGL1, out double newDGR1, bool allowDglrBiggerThenStudSpacing, double LeftOffset = 0, double RightOffset = 0)
        {
            newDGL1 = 0;
            newDGR1 = 0;
            try
            {
                // This general case is what remains for spacing types the switch does not list,
                // such as FreeBoth. DGL comes from leftRightSpacing and DGR from what is left
                // after the offsets and DGL. A DGR of zero is replaced by a full studSpacing.
                newDGL1 = SplitUtilities.RecalculateDglrFromSpacing(leftRightSpacing, studSpacing, allowDglrBiggerThenStudSpacing);
                double newDglr2 = SplitUtilities.RecalculateDglrFromSpacing(layoutLength - LeftOffset - RightOffset - newDGL1, studSpacing, allowDglrBiggerThenStudSpacing);
                if (DoubleUtilities.IsDoublesEqual(newDglr2, 0))
                {
                    newDGR1 = studSpacing;
                }
                else
                {
                    newDGR1 = newDglr2;
                }
                double recalculateStudSpacing = studSpacing;
                switch (studSpacingType)
                {
                    // Start measures leftRightSpacing from the start. DGR comes from the remainder
                    // after leftRightSpacing itself, not after the recalculated DGL.
                    case (SpacingType.Start):
                        newDGR1 = SplitUtilities.RecalculateDglrFromSpacing(layoutLength - LeftOffset - RightOffset - leftRightSpacing, recalculateStudSpacing, allowDglrBiggerThenStudSpacing);
                        newDGL1 = SplitUtilities.RecalculateDglrFromSpacing(leftRightSpacing, recalculateStudSpacing, allowDglrBiggerThenStudSpacing);
                        break;
                    // Both gives the same recalculated distance to each end.
                    case (SpacingType.Both):
                        newDGR1 = SplitUtilities.RecalculateDglrFromSpacing(leftRightSpacing, recalculateStudSpacing, allowDglrBiggerThenStudSpacing);
                        newDGL1 = newDGR1;
                        break;
                    // End is the reverse of Start: DGR comes from leftRightSpacing, and DGL from
                    // the remainder after that DGR.
                    case (SpacingType.End):
                        newDGR1 = SplitUtilities.RecalculateDglrFromSpacing(leftRightSpacing, recalculateStudSpacing, allowDglrBiggerThenStudSpacing);
                        newDGL1 = SplitUtilities.RecalculateDglrFromSpacing(layoutLength - LeftOffset - RightOffset - newDGR1, recalculateStudSpacing, allowDglrBiggerThenStudSpacing);
                        break;
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Computes stud points on the half of the curve from its start point to centerPoint, which
        /// defaults to the curve midpoint, stepping along leftDir. leftOver reports the gap past
        /// the last stud for use by GetRightInsertPoints. Returns null only when layoutC is null.
        /// </summary>
        private static List<XYZ> GetLeftInsertPoints(Curve layoutC, XYZ leftDir, SpacingType spacingType, double distanceBetween, double offsetLeft, double offsetRight,
            out double leftOver, bool allowCenterForFreeBoth, bool ifSingleStudPlaceFromRight = false, XYZ centerPoint = null)
        {
            leftOver = 0;

            if (layoutC != null)
            {
                if (centerPoint == null)
                {
                    centerPoint = layoutC.GetMiddlePointOfCurve();
                }

                var linDistBetween = distanceBetween;
                // For an arc, the spacing and offsets are first turned into arc distances so they
                // match the GetDistanceOnSurface measures. The step used to place points is then
                // derived back as the linear equivalent of the converted spacing.
                if (layoutC is Arc)
                {
                    distanceBetween = (layoutC as Arc).GetDistanceOnArc(distanceBetween);
                    offsetLeft = (layoutC as Arc).GetDistanceOnArc(offsetLeft);
                    offsetRight = (layoutC as Arc).GetDistanceOnArc(offsetRight);
                    linDistBetween = (layoutC as Arc).GetLinearDistanceFromArDistance(distanceBetween);
                }
                var startPoint = layoutC.GetEndPoint(0);
                var endPoint = layoutC.GetEndPoint(1);

                // dist is the whole curve and distL is the half from the start to the center. The
                // center-stud decision uses the whole length, while the stud count uses only the
                // half.
                var dist = layoutC.GetDistanceOnSurface(startPoint, endPoint);
                var distL = layoutC.GetDistanceOnSurface(startPoint, centerPoint);

                var isStudInCenterNeeded = IsStudInCenterNeeded(distanceBetween, spacingType, dist, offsetLeft, offsetRight, allowCenterForFreeBoth);

                int numberOfStuds = CalculateNumberOfStudsLeft(distanceBetween, offsetLeft, spacingType, out leftOver, isStudInCenterNeeded, distL);

                // Fallback for a short half: if no stud fits before the center, no center stud is
                // planned, and the curve is still longer than one spacing, one stud is forced at
                // offsetLeft.
                if (numberOfStuds == 0 && distL < distanceBetween && !isStudInCenterNeeded)
                {
                    if (dist > distanceBetween)
                    {
                        if (numberOfStuds == 0 & ifSingleStudPlaceFromRight)
                        {
                            leftOver = distL;
                        }
                        numberOfStuds = 1;
                    }
                }
                // The center point is appended after the left chain, so when present it is the
                // last point in the list.
                var returnList = LayoutPoints(layoutC, numberOfStuds, offsetLeft, linDistBetween, startPoint, leftDir);
                if (isStudInCenterNeeded)
                {
                    returnList.Add(centerPoint);
                }
                return returnList;
            }
            return null;
        }

        /// <summary>
        /// Counts studs from the start offset up to the center as floor((leftToCenter -
        /// offsetFromStart) / distanceBetween + 1). For a half of 5, an offset of 0.5 and a spacing
        /// of 1.2, that is 4.5 / 1.2 + 1 = 4.75, so 4 studs at 0.5, 1.7, 2.9 and 4.1. leftOver =
        /// 4.5 % 1.2 = 0.9, the gap from the last stud to the center.
        /// </summary>
        private static int CalculateNumberOfStudsLeft(double distanceBetween, double offsetFromStart, SpacingType spacingType, out double leftOver, bool addOnCenter, double leftToCenter)
        {
            int numberOfStudsLeft = (int)Math.Floor((leftToCenter - offsetFromStart) / distanceBetween + 1);

            leftOver = ((leftToCenter - offsetFromStart) % distanceBetween);

            // If the last counted stud lands exactly on the center while a center stud is added
            // separately, it is dropped here so the point is not duplicated.
            var isStudOnCenter = DoubleUtilities.IsDoublesEqual(offsetFromStart + (numberOfStudsLeft - 1) * distanceBetween, leftToCenter) & addOnCenter;
            if (isStudOnCenter)
            {
                numberOfStudsLeft--;
            }

            // A remainder near zero or near a full spacing means an exact fit blurred by
            // floating-point error, so it is treated as no leftover.
            if (DoubleUtilities.IsDoublesEqual(leftOver - distanceBetween, 0) || DoubleUtilities.IsDoublesEqual(leftOver, 0))
            {
                leftOver = 0;
            }

            // For Both and FreeBoth without a center stud, a leftover over half a spacing adds one
            // stud past the center and makes leftOver negative. With the numbers above, 0.9 > 0.6
            // gives 5 studs and a leftOver of -0.3, placing the fifth stud 0.3 beyond the center.
            if (spacingType == SpacingType.Both || spacingType == SpacingType.FreeBoth)
            {
                leftOver = ((leftToCenter - offsetFromStart) % distanceBetween);

                if (DoubleUtilities.IsDoublesEqual(leftOver - distanceBetween, 0) || DoubleUtilities.IsDoublesEqual(leftOver, 0))
                {
                    leftOver = 0;
                }

                if (!addOnCenter)
                {
                    if (leftOver > distanceBetween / 2)
                    {
                        numberOfStudsLeft++;
                        leftOver -= distanceBetween;
                    }
                }
            }
            else
            {
                // For other types, a ratio just below a whole number, such as 3.9999999 + 1,
                // floors one short. When it is within tolerance of its ceiling and the floored
                // count differs, the count is raised to the ceiling.
                if (DoubleUtilities.IsDoublesEqual((int)Math.Ceiling((leftToCenter - offsetFromStart) / distanceBetween + 1), (leftToCenter - offsetFromStart) / distanceBetween + 1))
                {
                    if (numberOfStudsLeft != (int)Math.Ceiling((leftToCenter - offsetFromStart) / distanceBetween + 1))
                    {
                        numberOfStudsLeft++;
                    }
                }
            }

            // A spacing within 100 of Int32.MaxValue yields zero studs.
            if (Int32.MaxValue - distanceBetween < 100)
            {
                numberOfStudsLeft = 0;
            }
            return numberOfStudsLeft;
        }

        /// <summary>
        /// Decides whether a stud goes exactly at the center. Both always runs the test, FreeBoth
        /// runs it only when allowCenterForFreeBoth is set, and every other spacing type returns
        /// false.
        /// </summary>
        private static bool IsStudInCenterNeeded(double distanceBetween, SpacingType spacingType, double distance, double offsetLeft, double offsetRight, bool allowCenterForFreeBoth)
        {
            if (spacingType == SpacingType.FreeBoth)
            {
                if (allowCenterForFreeBoth)
                {
                    return IsAddStudOnCenter(distanceBetween, distance, offsetLeft, offsetRight);
                }
            }
            else if (spacingType == SpacingType.Both)
            {
                return IsAddStudOnCenter(distanceBetween, distance, offsetLeft, offsetRight);
            }
            return false;
        }

        /// <summary>
        /// A center stud is needed when the span between the offsets takes an odd number of studs,
        /// counted as one per spacing plus one. The bay count is rounded to three decimals before
        /// the ceiling, so 3.0004 bays count as 3. A span of 4.8 at 1.2 gives 4 + 1 = 5 studs (odd,
        /// true), 3.6 gives 4 (false), exactly zero gives 1 (true), and any negative span gives
        /// false.
        /// </summary>
        private static bool IsAddStudOnCenter(double distanceBetween, double distance, double offsetLeft, double offsetRight)
        {
            bool retVal = false;
            int numberOfStuds = 0;
            var lenghToFill = distance - offsetLeft - offsetRight;
            if (lenghToFill < 0)
            {
                numberOfStuds = 0;
            }
            else
            {
                numberOfStuds = (int)Math.Ceiling(Math.Round(lenghToFill / distanceBetween, 3)) + 1;
            }
            if (numberOfStuds == 0 || numberOfStuds % 2 == 1)
            {
                retVal = true;
            }
            if (lenghToFill < 0)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Right-hand counterpart of GetLeftInsertPoints: it measures from the end point to
        /// centerPoint, counts studs using the left chain's leftover, and steps along rightDir from
        /// the end. It places no center stud and has no single-stud fallback. It returns null when
        /// no stud is counted or when layoutC is null.
        /// </summary>
        private static List<XYZ> GetRightInsertPoints(Curve layoutC, XYZ rightDir, SpacingType spacingType, double distanceBetween, double offsetRight, double leftLeftover, XYZ centerPoint = null)
        {
            if (layoutC != null)
            {
                if (centerPoint == null)
                {
                    centerPoint = layoutC.GetMiddlePointOfCurve();
                }

                var linDistBetween = distanceBetween;
                if (layoutC is Arc)
                {
                    distanceBetween = (layoutC as Arc).GetDistanceOnArc(distanceBetween);
                    offsetRight = (layoutC as Arc).GetDistanceOnArc(offsetRight);
                    linDistBetween = (layoutC as Arc).GetLinearDistanceFromArDistance(distanceBetween);
                }
                var startPoint = layoutC.GetEndPoint(0);
                var endPoint = layoutC.GetEndPoint(1);

                var dist = layoutC.GetDistanceOnSurface(startPoint, endPoint);
                var distL = layoutC.GetDistanceOnSurface(endPoint, centerPoint);

                int numberOfStuds = CalculateNumberOfStudsRight(distanceBetween, offsetRight, spacingType, leftLeftover, ref distL);

                if (numberOfStuds > 0)
                {
                    return LayoutPoints(layoutC, numberOfStuds, offsetRight, linDistBetween, endPoint, rightDir);
                }
            }
            return null;
        }

        /// <summary>
        /// The count is taken from the plain end-to-center distance before leftLeftover extends
        /// rightToCenter, so the later equality tests compare the right chain's last stud with a
        /// target shifted by the left leftover. For a distance of 5, an offset of 0.5 and a spacing
        /// of 1.2, the count is 4 with the last stud at 4.1; with a leftover of 0.9 the target
        /// becomes 5.9.
        /// </summary>
        private static int CalculateNumberOfStudsRight(double distanceBetween, double offsetFromStart, SpacingType spacingType, double leftLeftover, ref double rightToCenter)
        {
            int numberOfStudsRight = (int)Math.Floor((rightToCenter - offsetFromStart) / distanceBetween + 1);

            rightToCenter += leftLeftover;

            if (distanceBetween == Int32.MaxValue)
            {
                numberOfStudsRight = 0;
            }

            // A last stud landing exactly on the shifted target is removed. For Both and FreeBoth
            // with a positive leftover (rounded to three decimals), it is added back.
            if (DoubleUtilities.IsDoublesEqual((numberOfStudsRight - 1) * distanceBetween + offsetFromStart, rightToCenter))
            {
                numberOfStudsRight--;
                if ((spacingType == SpacingType.Both || spacingType == SpacingType.FreeBoth) && Math.Round(leftLeftover, 3) > 0)
                {
                    numberOfStudsRight++;
                }
            }

            // When the left leftover exceeds half a spacing, a right stud sitting at the target
            // minus (spacing - leftover) is dropped as well.
            if (leftLeftover > distanceBetween / 2)
            {
                if (DoubleUtilities.IsDoublesEqual((numberOfStudsRight - 1) * distanceBetween + offsetFromStart, rightToCenter - (distanceBetween - leftLeftover)))
                {
                    numberOfStudsRight--;
                }
            }
            if (Int32.MaxValue - distanceBetween < 100)
            {
                numberOfStudsRight = 0;
            }
            // If offsetFromStart exceeds rightToCenter plus the leftover again, the count is
            // zeroed.
            if (rightToCenter + leftLeftover - offsetFromStart < 0)
            {
                numberOfStudsRight = 0;
            }
            return numberOfStudsRight;
        }

        /// <summary>
        /// Places points on the curve with OffsetPointOnCurve: the first at offsetFromStart from
        /// startPoint along pushDir, and each next one j * offset further on from that first point.
        /// The first point is added before the count is checked, so any call that does not throw
        /// returns at least one point. An exception stops placement and returns the points made so
        /// far.
        /// </summary>
        private static List<XYZ> LayoutPoints(Curve layoutC, int numberOfPoints, double offsetFromStart, double offset, XYZ startPoint, XYZ pushDir)
        {
            var listOfPoints = new List<XYZ>();
            try
            {
                XYZ pointOnC = layoutC.OffsetPointOnCurve(startPoint, pushDir, offsetFromStart);
                listOfPoints.Add(pointOnC);
                if (numberOfPoints > 1)
                {
                    for (int j = 1; j < numberOfPoints; j++)
                    {
                        listOfPoints.Add(layoutC.OffsetPointOnCurve(pointOnC, pushDir, j * offset));
                    }
                }

            }
            catch
            {
            }
            return listOfPoints;
        }


        /// <summary>
        /// Finds split points where the bottom edge of a frame meets other edges, cutting along
        /// frameVectors.BottomToTop. Several bottom curves with both side lists present go to
        /// SplitByConnectionsBetweenRidges. A single bottom curve with sides and a top is cut
        /// upward from each side-to-bottom joint. No bottom curves but touching left and right
        /// sides is treated as a triangle. Any other combination returns an empty list, and P on
        /// each result is projected onto layoutC as a Line.
        /// </summary>
        public static List<LayoutSplitPoint> SplitByBottomSegmentConnectionPoints(
            Document doc,
            Curve layoutC,
            FrameVectorBase frameVectors,
            List<Curve> LeftSideCurves,
            List<Curve> RightSideCurves,
            List<Curve> BottomCurves,
            List<Curve> TopCurves
            )
        {
            var splitPoints = new List<LayoutSplitPoint>();

            // Cut lines are intersected only with these curves, so the bottom edge a cut starts on
            // never counts as its end.
            var allFrameCurvesExceptBottom = new List<Curve>();

            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
            {
                allFrameCurvesExceptBottom.AddRange(LeftSideCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
            {
                allFrameCurvesExceptBottom.AddRange(RightSideCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(TopCurves))
            {
                allFrameCurvesExceptBottom.AddRange(TopCurves);
            }

            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(RightSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(BottomCurves) &&
                BottomCurves.Count > 1)
            {
                // The bottom curves form the ridge chain, and all the other edges are the opposite
                // side that each cut must reach.
                splitPoints = SplitByConnectionsBetweenRidges(
                    doc, layoutC, BottomCurves, frameVectors.BottomToTop,
                    allFrameCurvesExceptBottom, SplitBy.BottomIntersection
                    );
            }
            else if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(RightSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(BottomCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(TopCurves) &&
                BottomCurves.Count == 1)
            {
                var bottomCurve = BottomCurves[0];
                if (bottomCurve != null)
                {
                    // On each side, only the first curve touching the bottom curve is used.
                    var leftCurve = LeftSideCurves.Find(lC => lC.AreConnected(bottomCurve));
                    var rightCurve = RightSideCurves.Find(rC => rC.AreConnected(bottomCurve));

                    if (leftCurve != null)
                    {
                        var connPoint = leftCurve.GetConnectionPoint(bottomCurve);

                        //line fromConnecionPointToTop
                        var cuttingLine = connPoint.NewLine(frameVectors.BottomToTop, false);
                        var pIntersection = cuttingLine.FindIntersectionReal(allFrameCurvesExceptBottom, connPoint);
                        if (pIntersection != null)
                        {
                            //create line from intersection point to connecting point
                            var splitLine = pIntersection.NewLine(connPoint, true);

                            // A cut that coincides with an existing frame edge, such as a vertical
                            // side curve, would split nothing, so it is skipped.
                            if (!allFrameCurvesExceptBottom.Any(x => splitLine.IsCurvesEqualAnyDirection(x)))
                            {
                                var splitPoint = new LayoutSplitPoint
                                {
                                    L = splitLine,
                                    P = (layoutC as Line).GetPointProjectedPerpendicular(connPoint),
                                    SplitBy = SplitBy.BottomIntersection,
                                    Side = FrameSide.Left
                                };
                                // Both curves meeting at the joint are recorded on the split
                                // point.
                                splitPoint.SplitPointIntersectingCurves.Add(leftCurve);
                                splitPoint.SplitPointIntersectingCurves.Add(bottomCurve);
                                splitPoints.Add(splitPoint);
                            }
                        }
                    }
                    // Same steps as the left joint, producing a point tagged Right.
                    if (rightCurve != null)
                    {
                        var connPoint = rightCurve.GetConnectionPoint(bottomCurve);

                        var cuttingLine = connPoint.NewLine(frameVectors.BottomToTop, false);

                        var pIntersection = cuttingLine.FindIntersectionReal(allFrameCurvesExceptBottom, connPoint);

                        if (pIntersection != null)
                        {
                            var splitLine = pIntersection.NewLine(connPoint, true);

                            if (!allFrameCurvesExceptBottom.Any(x => splitLine.IsCurvesEqualAnyDirection(x)))
                            {
                                var splitPoint = new LayoutSplitPoint
                                {
                                    L = splitLine,
                                    P = (layoutC as Line).GetPointProjectedPerpendicular(connPoint),
                                    SplitBy = SplitBy.BottomIntersection,
                                    Side = FrameSide.Right
                                };
                                splitPoint.SplitPointIntersectingCurves.Add(rightCurve);
                                splitPoint.SplitPointIntersectingCurves.Add(bottomCurve);
                                splitPoints.Add(splitPoint);
                            }
                        }
                    }
                }
            }
            else if (
                CollectionUtils.IsNullOrEmptyIList(BottomCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(LeftSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(RightSideCurves) &&
                LeftSideCurves.Any(lC => RightSideCurves.Any(rC => lC.AreConnected(rC)))
                )
            {
                // With no bottom edge, the joint of a left and a right curve is the low apex, and
                // the cut runs up to the top curves.
                splitPoints = SplitTriangleByLeftRightSidesConnectionPoint(doc, layoutC, LeftSideCurves, RightSideCurves, TopCurves,
                    frameVectors.BottomToTop, SplitBy.BottomIntersection);
            }

            return splitPoints;
        }

        /// <summary>
        /// Mirror of SplitByBottomSegmentConnectionPoints for the top edge. Cuts run along the
        /// negated BottomToTop, and allFrameCurvesExceptBottom here holds the left, right and
        /// bottom curves. In the single-top case, the duplicate check compares the cut only with
        /// the side curve at the joint, and no intersecting curves are recorded.
        /// </summary>
        public static List<LayoutSplitPoint> SplitByTopSegmentConnectionPoints(
            Document doc,
            Curve layoutC,
            FrameVectorBase frameVectors,
            List<Curve> LeftSideCurves,
            List<Curve> RightSideCurves,
            List<Curve> BottomCurves,
            List<Curve> TopCurves
            )
        {
            var splitPoints = new List<LayoutSplitPoint>();
            var allFrameCurvesExceptBottom = new List<Curve>();

            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves))
            {
                allFrameCurvesExceptBottom.AddRange(LeftSideCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(RightSideCurves))
            {
                allFrameCurvesExceptBottom.AddRange(RightSideCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BottomCurves))
            {
                allFrameCurvesExceptBottom.AddRange(BottomCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(RightSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(TopCurves) &&
                TopCurves.Count > 1)
            {
                splitPoints = SplitByConnectionsBetweenRidges(doc, layoutC, TopCurves, frameVectors.BottomToTop.Negate(), allFrameCurvesExceptBottom, SplitBy.TopIntersection);
            }
            else if (!CollectionUtils.IsNullOrEmptyIList(LeftSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(RightSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(TopCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(BottomCurves) &&
                TopCurves.Count == 1)
            {

                var topCurve = TopCurves[0];
                if (topCurve != null)
                {
                    var leftCurve = LeftSideCurves.Find(lC => lC.AreConnected(topCurve));
                    var rightCurve = RightSideCurves.Find(rC => rC.AreConnected(topCurve));

                    if (leftCurve != null)
                    {
                        var connPoint = leftCurve.GetConnectionPoint(topCurve);
                        var cuttingLine = connPoint.NewLine(frameVectors.BottomToTop.Negate(), false);
                        var pIntersection = cuttingLine.FindIntersectionReal(allFrameCurvesExceptBottom, connPoint);
                        if (pIntersection != null)
                        {
                            var splitLine = pIntersection.NewLine(connPoint, true);
                            if (!splitLine.IsCurvesEqualAnyDirection(leftCurve))
                            {
                                var splitPoint = new LayoutSplitPoint
                                {
                                    L = splitLine,
                                    P = (layoutC as Line).GetPointProjectedPerpendicular(connPoint),
                                    SplitBy = SplitBy.TopIntersection,
                                    Side = FrameSide.Left
                                };

                                splitPoints.Add(splitPoint);
                            }
                        }
                    }

                    if (rightCurve != null)
                    {
                        var connPoint = rightCurve.GetConnectionPoint(topCurve);
                        var cuttingLine = connPoint.NewLine(frameVectors.BottomToTop.Negate(), false);
                        var pIntersection = cuttingLine.FindIntersectionReal(allFrameCurvesExceptBottom, connPoint);

                        if (pIntersection != null)
                        {
                            var splitLine = pIntersection.NewLine(connPoint, true);
                            if (!splitLine.IsCurvesEqualAnyDirection(rightCurve))
                            {
                                var splitPoint = new LayoutSplitPoint
                                {
                                    L = splitLine,
                                    P = (layoutC as Line).GetPointProjectedPerpendicular(connPoint),
                                    SplitBy = SplitBy.TopIntersection,
                                    Side = FrameSide.Right
                                };

                                splitPoints.Add(splitPoint);
                            }
                        }
                    }
                }
            }
            else if (
                CollectionUtils.IsNullOrEmptyIList(TopCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(LeftSideCurves) &&
                !CollectionUtils.IsNullOrEmptyIList(RightSideCurves) &&
                LeftSideCurves.Any(lC => RightSideCurves.Any(rC => lC.AreConnected(rC)))
                )
            {
                splitPoints = SplitTriangleByLeftRightSidesConnectionPoint(doc, layoutC, LeftSideCurves, RightSideCurves, BottomCurves,
                    frameVectors.BottomToTop.Negate(), SplitBy.TopIntersection);
            }

            return splitPoints;
        }

        /// <summary>
        /// Emits split points first at joints inside the chain of ridge curves, then at joints
        /// between ridge curves and opposite curves. The first pass marks each ridge curve as
        /// analysed before searching its neighbours, so each connected pair is handled once, from
        /// whichever curve comes first, and curves equal by IsCurvesEqual are skipped. Joints
        /// between curves parallel within 0.01 produce no split.
        /// </summary>
        private static List<LayoutSplitPoint> SplitByConnectionsBetweenRidges(Document doc, Curve layoutC, List<Curve> ridgeCurves, XYZ splitLineDir, List<Curve> opositeCurves, SplitBy splitBy)
        {
            var splitPoints = new List<LayoutSplitPoint>();
            var analisedCurves = new List<Curve>();
            foreach (var rC in ridgeCurves)
            {
                if (!analisedCurves.Any(c => c.IsCurvesEqual(rC)))
                {
                    analisedCurves.Add(rC);

                    var allBottomCurves = ridgeCurves.FindAll(
                        bC => !analisedCurves.Any(c => c.IsCurvesEqual(bC)) && bC.AreConnected(rC)
                        );

                    if (!CollectionUtils.IsNullOrEmptyIList(allBottomCurves))
                    {
                        foreach (var cC in allBottomCurves)
                        {
                            if (!analisedCurves.Any(c => c.IsCurvesEqual(cC)))
                            {
                                if (!rC.AreParallel(cC, 0.01))
                                {
                                    var connPoint = cC.GetConnectionPoint(rC);
                                    var splitPoint = CalculatSplitPoint(connPoint, layoutC, splitLineDir, opositeCurves, splitBy);
                                    if (splitPoint != null)
                                    {
                                        splitPoint.SplitPointIntersectingCurves.Add(rC);
                                        splitPoint.SplitPointIntersectingCurves.Add(cC);
                                        splitPoints.Add(splitPoint);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Second pass: for each ridge curve, the first connected, non-parallel opposite curve
            // not used yet is cut from its joint. Adding that curve to analisedCurves keeps it
            // from being used twice, and these points carry no intersecting curves.
            foreach (var rC in ridgeCurves)
            {
                var cC = opositeCurves.Find(
                    bC => !analisedCurves.Any(c => c.IsCurvesEqual(bC)) && bC.AreConnected(rC)
                    );
                if (cC != null && !rC.AreParallel(cC, 0.01))
                {
                    analisedCurves.Add(cC);

                    var connPoint = cC.GetConnectionPoint(rC);
                    var cutingLine = connPoint.NewLine(splitLineDir, false);
                    var pIntersection = cutingLine.FindIntersectionReal(opositeCurves, connPoint);
                    if (pIntersection != null)
                    {
                        var splitLine = pIntersection.NewLine(connPoint, true);
                        if (!opositeCurves.Any(x => splitLine.IsCurvesEqualAnyDirection(x)))
                        {
                            var splitPoint = new LayoutSplitPoint
                            {
                                L = splitLine,
                                P = (layoutC as Line).GetPointProjectedPerpendicular(connPoint),
                                SplitBy = splitBy,
                                Side = FrameSide.Undefined
                            };
                            splitPoints.Add(splitPoint);
                        }
                    }
                }
            }
            return splitPoints;
        }

        /// <summary>
        /// Cuts from point along splitLineDir to the first real intersection with opositeCurves and
        /// wraps the cut as a LayoutSplitPoint with Side set to Undefined. Returns null when there
        /// is no intersection or when the cut coincides with one of the opposite curves.
        /// </summary>
        public static LayoutSplitPoint CalculatSplitPoint(XYZ point, Curve layoutC, XYZ splitLineDir, List<Curve> opositeCurves, SplitBy splitBy)
        {
            var cutingLine = point.NewLine(splitLineDir, false);
            var pIntersection = cutingLine.FindIntersectionReal(opositeCurves, point);
            if (pIntersection != null)
            {
                var splitLine = pIntersection.NewLine(point, true);
                if (!opositeCurves.Any(x => splitLine.IsCurvesEqualAnyDirection(x)))
                {
                    var splitPoint = new LayoutSplitPoint
                    {
                        L = splitLine,
                        P = (layoutC as Line).GetPointProjectedPerpendicular(point),
                        SplitBy = splitBy,
                        Side = FrameSide.Undefined
                    };
                    return splitPoint;
                }
            }
            return null;
        }
        /// <summary>
        /// Handles a frame with no edge on one side. It finds one left curve and one right curve
        /// that connect (FindConnectedCurves fills them via ref) and cuts from their joint along
        /// splitLineDir to the opposite side curves. It returns at most one split point, tagged
        /// Center. Unlike the other cuts, it passes null as the second argument of
        /// FindIntersectionReal and has no duplicate-edge check.
        /// </summary>
        private static List<LayoutSplitPoint> SplitTriangleByLeftRightSidesConnectionPoint(Document doc, Curve layoutC, List<Curve> leftSideCurves, List<Curve> rightSideCurves, List<Curve> oposideSideCurves, XYZ splitLineDir, SplitBy splitBy)
        {
            var splitPoints = new List<LayoutSplitPoint>();
            Curve leftCurve = null;
            Curve rightCurve = null;


            if (leftSideCurves.FindConnectedCurves(rightSideCurves, ref leftCurve, ref rightCurve))
            {
                var connPoint = leftCurve.GetConnectionPoint(rightCurve);
                var cuttingLine = connPoint.NewLine(splitLineDir, false);
                var pIntersection = cuttingLine.FindIntersectionReal(oposideSideCurves, null);
                if (pIntersection != null)
                {
                    var splitLine = pIntersection.NewLine(connPoint, true);

                    var splitPoint = new LayoutSplitPoint
                    {
                        L = splitLine,
                        P = (layoutC as Line).GetPointProjectedPerpendicular(connPoint),
                        SplitBy = splitBy,
                        Side = FrameSide.Center
                    };
                    splitPoints.Add(splitPoint);
                }
            }

            return splitPoints;
        }

        /// <summary>
        /// Turns each opening into a Left/Right pair of split points that bound its extent along
        /// the layout curve. Profile points are projected perpendicular onto layoutC, nulls and
        /// duplicates are dropped, and the first and last points after sorting are pushed outward
        /// by the opening's Offset. Openings whose projection collapses to one point add nothing.
        /// An exception, such as a null Opening, ends the loop and returns the pairs built so far.
        /// </summary>
        internal static List<LayoutSplitPoint> SplitByOpenings(Document document, Curve layoutC, FrameVectorBase frameVectors, List<HostOpeningWithOffset> openings)
        {
            List<LayoutSplitPoint> retVal = new List<LayoutSplitPoint>();

            try
            {
                // Sorting with this comparer orders the projected points along LeftToRight, so the
                // first is the leftmost and the last the rightmost.
                var xyzComparer = new XYZ_ByDirectionComparer(frameVectors.LeftToRight);

                foreach (var item in openings)
                {
                    if (item != null && !CollectionUtils.IsNullOrEmptyIList(item.Opening.ProfileCurves))
                    {
                        var openingCPoints = item.Opening.ProfileCurves.GetPointsOfCurves(true, false, false, false);

                        if (!CollectionUtils.IsNullOrEmptyIList(openingCPoints))
                        {
                            List<XYZ> projPoints = layoutC.GetPointsProjectedPerpendicular(openingCPoints);

                            if (!CollectionUtils.IsNullOrEmptyIList(projPoints))
                            {
                                projPoints.RemoveAll(p => p == null);

                                if (!CollectionUtils.IsNullOrEmptyIList(projPoints))
                                {
                                    // GetDistinctPoints removes coincident projections, such as
                                    // two profile vertices lying one above the other.
                                    projPoints = projPoints.GetDistinctPoints();
                                    if (!CollectionUtils.IsNullOrEmptyIList(projPoints))
                                    {
                                        projPoints.Sort(xyzComparer);

                                        var leftMostPoint = projPoints.FirstOrDefault();
                                        var rightMostPoint = projPoints.LastOrDefault();

                                        if (leftMostPoint != null && rightMostPoint != null && !leftMostPoint.IsAlmostEqualTo(rightMostPoint))
                                        {
                                            leftMostPoint = leftMostPoint + item.Offset * frameVectors.LeftToRight.Negate();
                                            // The same new GUID on both points ties the left and
                                            // right split of one opening together through
                                            // SplitGuid.
                                            var guid = Guid.NewGuid().ToString();

                                            var lsp1 = new LayoutSplitPoint();
                                            lsp1.P = leftMostPoint;
                                            lsp1.SplitBy = SplitBy.Opening;
                                            lsp1.Side = FrameSide.Left;
                                            lsp1.SplitGuid = guid;

                                            rightMostPoint = rightMostPoint + item.Offset * frameVectors.LeftToRight;

                                            var lsp2 = new LayoutSplitPoint();
                                            lsp2.P = rightMostPoint;
                                            lsp2.SplitBy = SplitBy.Opening;
                                            lsp2.Side = FrameSide.Right;
                                            lsp2.SplitGuid = guid;

                                            retVal.Add(lsp1);
                                            retVal.Add(lsp2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// Same flow as the other SplitByOpenings overload, but it reads the curves from
        /// SimpleProfileModel.Profile and applies the single offset to every opening.
        /// </summary>
        internal static List<LayoutSplitPoint> SplitByOpenings(Document document, Curve layoutC, FrameVectorBase frameVectors, List<SimpleProfileModel> openingProfiles, double offset)
        {
            List<LayoutSplitPoint> retVal = new List<LayoutSplitPoint>();

            try
            {
                var xyzComparer = new XYZ_ByDirectionComparer(frameVectors.LeftToRight);

                foreach (var item in openingProfiles)
                {
                    if (item != null && !CollectionUtils.IsNullOrEmptyIList(item.Profile))
                    {
                        var openingCPoints = item.Profile.GetPointsOfCurves(true, false, false, false);

                        if (!CollectionUtils.IsNullOrEmptyIList(openingCPoints))
                        {
                            List<XYZ> projPoints = layoutC.GetPointsProjectedPerpendicular(openingCPoints);

                            if (!CollectionUtils.IsNullOrEmptyIList(projPoints))
                            {
                                projPoints.RemoveAll(p => p == null);

                                if (!CollectionUtils.IsNullOrEmptyIList(projPoints))
                                {
                                    projPoints = projPoints.GetDistinctPoints();
                                    if (!CollectionUtils.IsNullOrEmptyIList(projPoints))
                                    {
                                        projPoints.Sort(xyzComparer);

                                        var leftMostPoint = projPoints.FirstOrDefault();
                                        var rightMostPoint = projPoints.LastOrDefault();

                                        if (leftMostPoint != null && rightMostPoint != null && !leftMostPoint.IsAlmostEqualTo(rightMostPoint))
                                        {
                                            leftMostPoint = leftMostPoint + offset * frameVectors.LeftToRight.Negate();
                                            var guid = Guid.NewGuid().ToString();

                                            var lsp1 = new LayoutSplitPoint();
                                            lsp1.P = leftMostPoint;
                                            lsp1.SplitBy = SplitBy.Opening;
                                            lsp1.Side = FrameSide.Left;
                                            lsp1.SplitGuid = guid;

                                            rightMostPoint = rightMostPoint + offset * frameVectors.LeftToRight;

                                            var lsp2 = new LayoutSplitPoint();
                                            lsp2.P = rightMostPoint;
                                            lsp2.SplitBy = SplitBy.Opening;
                                            lsp2.Side = FrameSide.Right;
                                            lsp2.SplitGuid = guid;

                                            retVal.Add(lsp1);
                                            retVal.Add(lsp2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// Computes start and end distances (DLRs) for a stud layout anchored at studStartPOnPlane.
        /// isCloserToStart is only reported and does not affect the distances computed here.
        /// </summary>
        public static void GetDLRs(Curve layoutCurve,
            XYZ leftToRightV,
            double frameWidth,
            double studSpacing,
            XYZ studStartPOnPlane,
            out bool isCloserToStart, out double newStartDLR,
            out double newEndDLR,
            bool allowDglrBiggerThenStudSpacing,
            double startOffset = 0, double endOffset = 0)
        {
            var startPoint = layoutCurve.GetEndPoint(0);
            var endPoint = layoutCurve.GetEndPoint(1);

            isCloserToStart = true;

            // Each end's distance is the straight distance to the anchor, scaled by the absolute
            // dot product of the end vector with leftToRightV, minus that end's offset. With unit
            // vectors, this is the distance measured along leftToRightV.
            var vStartToOpening = VectorUtils.GetVector(studStartPOnPlane, startPoint);

            var angleStart = Math.Abs(vStartToOpening.DotProduct(leftToRightV));

            var vEndToOpening = VectorUtils.GetVector(studStartPOnPlane, endPoint);

            var angleEnd = Math.Abs(vEndToOpening.DotProduct(leftToRightV));

            var distS = studStartPOnPlane.DistanceTo(startPoint) * angleStart - startOffset;
            var distE = studStartPOnPlane.DistanceTo(endPoint) * angleEnd - endOffset;

            // A tie, where distS equals distE, leaves isCloserToStart true.
            if (distS > distE)
            {
                isCloserToStart = false;
            }

            var lengthToEndPoint = studStartPOnPlane.DistanceTo(endPoint) - endOffset;

            newStartDLR = SplitUtilities.RecalculateDglrFromSpacing(distS, studSpacing, allowDglrBiggerThenStudSpacing);
            newEndDLR = SplitUtilities.RecalculateDglrFromSpacing(lengthToEndPoint, studSpacing, allowDglrBiggerThenStudSpacing);

            // The sign of this dot product tells which side of the start point the anchor lies on.
            // When it is positive, the start distance becomes its complement within one stud
            // spacing, so a spacing of 1.2 with a recalculated start of 0.5 gives 0.7. In both
            // branches, the end distance is then recomputed from the frame width left after both
            // offsets and the start distance.
            if (vStartToOpening.DotProduct(leftToRightV) > 0)
            {
                newStartDLR = studSpacing - newStartDLR;
                newEndDLR = SplitUtilities.RecalculateDglrFromSpacing(frameWidth - startOffset - endOffset - newStartDLR, studSpacing, allowDglrBiggerThenStudSpacing);
            }
            else
            {
                newEndDLR = SplitUtilities.RecalculateDglrFromSpacing(frameWidth - startOffset - endOffset - newStartDLR, studSpacing, allowDglrBiggerThenStudSpacing);
            }
        }
    }
}
