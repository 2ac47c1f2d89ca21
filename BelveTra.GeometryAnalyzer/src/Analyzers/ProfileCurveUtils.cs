/*
 * Builds ProfileCurveModel objects that split a contour into left, right, top and bottom curve
 * groups, and scans ordered curve lists against an unbounded cut line to pull out closed loops for
 * door, side and corner cut-outs. The face-based overloads hand the work to BaseProfileManager,
 * while the bounding-plane methods sort curves by which plane they lie on and remove each
 * classified curve from the caller's list as they go. Each loop scanner walks the curves in order
 * with a found flag that a curve on or crossing the cut line turns on and off, and it passes the
 * curves gathered in between to a loop-closing helper. CalculateSideCutOutLoops with planes runs
 * CalculateCornerCutOutLoopsV2 forward and reversed, then merges the side loops without
 * duplicates. Most methods swallow exceptions and return null or whatever loops were collected up
 * to that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public static class ProfileCurveUtils
    {

        /// <summary>
        /// Extension form that discards the face profile and never uses the outer-edge fallback.
        /// </summary>
        public static ProfileCurveModel GetFaceProfileModel(this PlanarFace face, XYZ leftDir, XYZ topDir, bool inverseProfileCurves = true)
        {
            return GetFaceProfileModel(face, leftDir, topDir, out _, inverseProfileCurves);
        }

        /// <summary>
        /// Returns null, with a null out profile, when face is null. inverseProfileCurves (the
        /// profile manager's fixTopBottomDirections: top and bottom curves turned to run along
        /// leftDir) is passed through unchanged. With forceCalculateOffEdgesIfNoShapes an empty
        /// profile is taken from the face's outer edge loop instead.
        /// </summary>
        public static ProfileCurveModel GetFaceProfileModel(PlanarFace face, XYZ leftDir, XYZ topDir, out CurveArray faceProfile, bool inverseProfileCurves = true, bool forceCalculateOffEdgesIfNoShapes = false)
        {
            // faceProfile is assigned before the null check so the out parameter is set even when
            // face is null.
            ProfileCurveModel result = null;
            faceProfile = null;

            if (face != null)
            {
                faceProfile = BaseProfileManager.CalculateProfileFromFace(face);
                // The outer-loop fallback is used only when the flag is set and the computed
                // profile has no curves; in that case the out parameter returns those outer-loop
                // curves.
                if (forceCalculateOffEdgesIfNoShapes && faceProfile.Size == 0)
                    faceProfile = BaseProfileManager.GetOuterLoopsFromFace(face).GetCurveArray();
                result = BaseProfileManager.GetProfileCurveModel(faceProfile, leftDir, topDir, inverseProfileCurves);
            }

            return result;

        }

        /// <summary>
        /// A null or empty profile gives null, and the profile curves are always inverted here.
        /// </summary>
        public static ProfileCurveModel GetFaceProfileModel(CurveArray profile, XYZ leftDir, XYZ topDir)
        {
            ProfileCurveModel result = null;

            if (profile != null && profile.Size > 0)
            {
                result = BaseProfileManager.GetProfileCurveModel(profile, leftDir, topDir, true);
            }


            return result;
        }

        // Returns list of loops that represents holes that could be filled with cut outs
        // For Door will be used curves of Bottom side and some user picked direction
        // With inverseProfileCurves each loop is handed back reversed (curves and their order).
        public static List<List<Curve>> CalculateDoorVirtualClosedLoops(ProfileCurveModel partProfileModel, XYZ bottomToTopDirection = null, bool tryToCutWithMostBottom = true, bool inverseProfileCurves = false)
        {
            // A null model gives a new empty list, not null, so callers can iterate without
            // checking.
            if (partProfileModel != null)
            {
                // Only the model's BottomCurves are scanned, and they are cut with the first of
                // them or, as a fallback, the bottom-most one.
                var loops = CalculateDoorVirtualClosedLoops(partProfileModel.BottomCurves, bottomToTopDirection, tryToCutWithMostBottom);
                // Example: a loop [a, b, c] becomes [c', b', a'], where ' marks a reversed curve,
                // so the loop runs the other way and stays connected end to end.
                return inverseProfileCurves ? loops.Select(loop => loop.Select(c => c.ReverseCurve()).Reverse().ToList()).ToList() : loops;
            }
            return new List<List<Curve>>();
        }

        public static List<List<Curve>> CalculateDoorVirtualClosedLoops(List<Curve> sideCurves, XYZ cutsInsideDirection = null, bool tryToCutWithMostBottom = false)
        {
            try
            {
                // The first side curve, made unbounded, is the first cut line tried.
                Line firstSideCurve = sideCurves.First() as Line;
                Curve cutBy = LineUtils.MakeLineUnbound(firstSideCurve);
                List<List<Curve>> result = CalculateDoorVirtualClosedLoops(sideCurves, cutBy, cutsInsideDirection);

                // The second attempt runs only when the first cut line gave no loop and the caller
                // asked for it.
                if (result.Count == 0 && tryToCutWithMostBottom)
                {
                    //Sort curves by element origin up direction - so first curve will be most bottom and use it for detection
                    Line bottomSide = sideCurves.OrderBy(x => x, new CurveByDirectionComparer(cutsInsideDirection, false)).First() as Line;
                    // The curve chosen by CurveByDirectionComparer is extended without bounds and
                    // used to run the scan again.
                    cutBy = LineUtils.MakeLineUnbound(bottomSide);
                    result = CalculateDoorVirtualClosedLoops(sideCurves, cutBy, cutsInsideDirection);
                }
                return result;
            }
            catch
            {
            }
            // Reached when any step throws, including First() on an empty sideCurves list, so the
            // caller gets an empty list.
            return new List<List<Curve>>();
        }

        // Returns list of loops that represents holes that could be filled with cut outs
        public static List<List<Curve>> CalculateDoorVirtualClosedLoops(List<Curve> sideCurves, Curve cutWith, XYZ cutsInsideDirection = null)
        {
            // Each curve that crosses cutWith (Overlap) opens or closes a loop, and the crossing
            // curves themselves become the first and last members. A loop is kept only when it has
            // at least three curves, which means two crossing curves and at least one curve
            // between them.
            List<List<Curve>> result = new List<List<Curve>>();
            try
            {
                // Three or fewer curves cannot hold a loop, so the result stays empty.
                if (sideCurves.Count > 3)
                {
                    List<Curve> loop = new List<Curve>();
                    bool found = false;

                    foreach (Curve c in sideCurves)
                    {
                        SetComparisonResult res = c.Intersect(cutWith);
                        if (res == SetComparisonResult.Overlap)
                        {
                            loop.Add(c);
                            // The first crossing opens a loop and the next one closes it, and the
                            // pattern repeats.
                            found = !found;
                            // After the Add, Count is always at least 1, so this branch runs
                            // exactly when a crossing has just closed a loop.
                            if (loop.Count > 0 && !found)
                            {
                                if (loop.Count > 2)
                                {
                                    // A copy of the collected curves is passed, so clearing the
                                    // loop list later does not affect the result.
                                    List<Curve> closedLoop = CurveUtils.TryToCloseLoopByOneMissing(loop.ToList());
                                    bool directionIsOk = true;
                                    if (cutsInsideDirection != null)
                                    {
                                        XYZ cutWithMid = cutWith.Evaluate(0.5, false);

                                        // This is a majority vote. With 5 curves, 5 / 2 is 2 in
                                        // integer division, so at least 3 curve midpoints must lie
                                        // toward cutsInsideDirection when seen from the cut line's
                                        // point at raw parameter 0.5.
                                        directionIsOk = closedLoop.Count(x => VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(cutWithMid, CurveUtils.GetMiddlePointOfCurve(x)), cutsInsideDirection)) > closedLoop.Count / 2;
                                    }
                                    if (directionIsOk)
                                    {
                                        result.Add(CurveUtils.GetContiguosCurves(closedLoop));
                                    }
                                }
                                // The list is reset whether or not the loop was kept. The closing
                                // crossing curve is not carried over, so the next loop needs two
                                // new crossings.
                                loop = new List<Curve>();
                            }
                        }
                        else
                        {
                            if (res == SetComparisonResult.Subset)
                            {
                                // A curve lying along the cut line (Subset) throws away any
                                // partial loop and starts fresh in the closed state.
                                loop = new List<Curve>();
                                found = false;
                            }
                            if (found)
                            {
                                // Curves are gathered only between an opening crossing and a
                                // closing one.
                                loop.Add(c);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // Because result is created outside the try, loops found before an exception are still
            // returned.
            return result;
        }


        public static List<List<Curve>> CalculateSideCutOutLoops(List<Curve> allCurves, List<Curve> allCurvesReversed, Curve cutWithCurve, Plane topPlane, Plane bottomPlane)
        {
            // Both passes keep only side loops, and the corner loops from each pass are thrown
            // away.
            CalculateCornerCutOutLoopsV2(allCurves, cutWithCurve, topPlane, bottomPlane, out List<List<Curve>> sideLoops, out _, false);
            CalculateCornerCutOutLoopsV2(allCurves, cutWithCurve, topPlane, bottomPlane, out List<List<Curve>> reversedSideLoops, out _, true);

            // Reversed-pass loops are added only when no loop from the forward pass has the same
            // curves, matched in any order and either direction.
            if (reversedSideLoops.Any())
            {
                reversedSideLoops.Where(x => !sideLoops.Any(existingLoop => IsTwoLoopsEqual(x, existingLoop))).ForEachExt(x => sideLoops.Add(x));
            }

            return sideLoops;
        }

        // Returns list of loops that represents holes that could be filled with cut outs
        public static List<List<Curve>> CalculateSideCutOutLoops(List<Curve> allCurves, Curve cutWithCurve, XYZ cutsInsideDirection = null, Curve oppositeSideCurve = null)
        {
            // Here the cut curve closes one loop and opens the next, unlike the door scan, which
            // needs a fresh opening curve.
            List<List<Curve>> result = new List<List<Curve>>();
            try
            {
                // Lists of three or fewer curves return an empty result.
                if (allCurves.Count > 3)
                {
                    // The cut curve is cloned before it is made unbounded, so the caller's curve
                    // stays bounded.
                    Curve cutWith = cutWithCurve.Clone();
                    cutWith.MakeUnbound();

                    try
                    {
                        if (oppositeSideCurve != null)
                        {
                            int oppositeSideIndex = allCurves.FindIndex(c => IntersectionUtils.IsCurvesSubsetOrEqual(c, oppositeSideCurve));
                            // FindIndex gives -1 when nothing matches, and index 0 already starts
                            // at the opposite side, so the list is rotated only for a positive
                            // index.
                            if (oppositeSideIndex > 0)
                            {

                                List<Curve> startsFromOppositeSide = new List<Curve>();

                                // Example: 6 curves with the opposite side at index 2 become [c2,
                                // c3, c4, c5, c0, c1], which keeps the cyclic order.
                                startsFromOppositeSide.AddRange(allCurves.GetRange(oppositeSideIndex, allCurves.Count - oppositeSideIndex));
                                List<Curve> addToEndOfListList = allCurves.GetRange(0, oppositeSideIndex);
                                startsFromOppositeSide.AddRange(addToEndOfListList);

                                // If the rotation throws, the inner catch keeps the original order
                                // and the scan goes on.
                                allCurves = startsFromOppositeSide;
                            }
                        }
                    }
                    catch
                    {
                    }

                    List<Curve> loop = new List<Curve>();
                    bool found = false;

                    foreach (Curve c in allCurves)
                    {

                        // A curve is treated as a cut-line hit only when it lies on the unbounded
                        // cut line, not when it just crosses it.
                        if (IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith))
                        {
                            found = !found;
                            // If two cut-line curves come one after the other with nothing between
                            // them, found turns off and no loop is made.
                            if (loop.Count > 0 && !found)
                            {
                                //Got end line 

                                List<Curve> closedLoop = SideCutOutAnalyzer.CloseLoop(loop.ToList());
                                // This is the same majority vote of curve midpoints against
                                // cutsInsideDirection as in the door scan.
                                bool directionIsOk = true;
                                if (cutsInsideDirection != null)
                                {
                                    XYZ cutWithMid = cutWith.Evaluate(0.5, false);

                                    directionIsOk = closedLoop.Count(x => VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(cutWithMid, CurveUtils.GetMiddlePointOfCurve(x)), cutsInsideDirection)) > closedLoop.Count / 2;
                                }
                                if (directionIsOk)
                                {
                                    result.Add(closedLoop);
                                }

                                // Example: with cut-line curves at positions 0, 3 and 6, loops are
                                // built from curves 1–2 and 4–5, because found is set back to true
                                // so the closing curve also opens the next loop.
                                loop = new List<Curve>();
                                found = true;
                            }
                        }
                        else
                        {

                            if (found)
                            {
                                // The cut-line curves themselves are never added, so each loop
                                // holds only the curves between two hits before it is closed.
                                loop.Add(c);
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
        /// Order is ignored: the loops match when they have the same count and each curve matches
        /// some curve of the other loop within 0.0001 in either direction. A null on either side
        /// gives false.
        /// </summary>
        private static bool IsTwoLoopsEqual(List<Curve> curves, List<Curve> existingLoop)
        {

            if (curves != null && existingLoop != null)
            {

                if (curves.Count == existingLoop.Count)
                {
                    return curves.All(c => existingLoop.Any(cc => CurveUtils.IsCurvesEqualAnyDirection(c, cc, 0.0001)));
                }
            }

            return false;
        }

        // Returns list of loops that represents holes that could be filled with cut outs
        public static List<List<Curve>> CalculateCornerCutOutLoops(List<Curve> allCurves, Curve cutWithCurve, Plane topPlane, Plane bottomPlane, XYZ cutsInsideDirection = null)
        {
            // At most one loop is returned, namely the first one that starts on the cut line and
            // ends at a curve lying on the top plane.
            List<List<Curve>> result = new List<List<Curve>>();
            try
            {
                // This needs at least five curves, one more than the side scan requires.
                if (allCurves.Count > 4)
                {
                    Curve cutWith = cutWithCurve.Clone();
                    cutWith.MakeUnbound();

                    // The list is rotated so scanning starts at the first curve on the cut line.
                    // If none is found, the index is -1 and the order is left as it is.
                    int fromInd = allCurves.FindIndex(c => IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith));

                    if (fromInd > 0)
                    {   
                        List<Curve> startsFrom = new List<Curve>();
                        startsFrom.AddRange(allCurves.GetRange(fromInd, allCurves.Count - fromInd));
                        List<Curve> addToEndOfListList = allCurves.GetRange(0, fromInd);
                        startsFrom.AddRange(addToEndOfListList);

                        allCurves = startsFrom;
                    }

                    List<Curve> loop = new List<Curve>();
                    bool found = false;

                    foreach (Curve c in allCurves)
                    {

                        bool foundStart = !found && IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith);
                        bool foundEndByTop = PlaneUtils.IsCurveOnPlane(topPlane, c, 0.017);
                        // Because && binds tighter than ||, this reads as (found and on the cut
                        // line) or (on the top plane and not starting here).
                        bool foundEndByCut = found && IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith) || foundEndByTop && !foundStart;

                        bool foundSideLoopEnd = PlaneUtils.IsCurveOnPlane(bottomPlane, c, 0.017);


                        // A curve on the bottom plane stops the whole scan at once and returns
                        // what has been found so far.
                        if (foundSideLoopEnd)
                        {
                            return result;
                        }

                        bool foundNextStart = found && IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith);
                        // A second cut-line curve while collecting does not close a loop. It drops
                        // the partial loop and restarts from this curve, so only loops that end at
                        // the top plane are kept.
                        if (foundNextStart)
                        {
                            found = false;
                            loop.Clear();
                            foundStart = true;
                            foundEndByCut = false;
                        }

                        if (foundStart || foundEndByCut)
                        {
                            found = foundStart;
                            if (foundEndByCut)
                            {
                                found = false;
                            }


                            if (foundEndByCut)
                            {
                                // A loop needs at least two curves between its start and its end.
                                if (loop.Count > 1)
                                {
                                    if (foundEndByTop)
                                    {
                                        //Got end line 
                                        List<Curve> closedLoop = SideCutOutAnalyzer.CloseLoop(loop.ToList());
                                        result.Add(closedLoop);
                                        loop = new List<Curve>();
                                        if (foundEndByTop)
                                        {
                                            // The scan returns after the first loop ends at the
                                            // top, so the result never holds more than one loop.
                                            return result;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {

                            if (found)
                            {
                                // Only curves after a start are collected, and the ending
                                // top-plane curve is not included.
                                loop.Add(c);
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

        public static void CalculateCornerCutOutLoopsV2(List<Curve> allCurves, Curve cutWithCurve, Plane topPlane, Plane bottomPlane, out List<List<Curve>> sideLoops, out List<List<Curve>> cornerLoops, bool reverse = false)
        {
            // Both out lists are created first so they are non-empty references even if an
            // exception is caught.
            cornerLoops = new List<List<Curve>>();
            sideLoops = new List<List<Curve>>();
            try
            {
                // Lists of three or fewer curves leave both outputs empty.
                if (allCurves.Count > 3)
                {
                    Curve cutWith = cutWithCurve.Clone();
                    cutWith.MakeUnbound();

                    int fromInd = allCurves.FindIndex(c => IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith));

                    // In reverse mode, if no curve is on the cut line, fromInd is -1 and indexing
                    // throws. The catch then leaves both lists empty, whereas forward mode just
                    // scans in the original order.
                    if (reverse)
                    {
                        List<Curve> startsFrom = new List<Curve>();
                        startsFrom.Add(allCurves[fromInd]);

                        if (fromInd > 0)
                        {
                            List<Curve> startsFromReverse = allCurves.GetRange(0, fromInd);
                            startsFromReverse.Reverse();
                            startsFrom.AddRange(startsFromReverse);
                        }

                        List<Curve> endReverse = allCurves.GetRange(fromInd, allCurves.Count - fromInd);
                        endReverse.Reverse();
                        // Example: curves c0–c5 with the cut at c2 become [c2, c1, c0, c5, c4, c3,
                        // c2]. c2 appears at both ends so a loop running back to the start can
                        // still close on it.
                        startsFrom.AddRange(endReverse);

                        allCurves = startsFrom;
                    }
                    else
                    {
                        if (fromInd > 0)
                        {
                            List<Curve> startsFrom = new List<Curve>();
                            startsFrom.AddRange(allCurves.GetRange(fromInd, allCurves.Count - fromInd));
                            List<Curve> addToEndOfListList = allCurves.GetRange(0, fromInd);
                            startsFrom.AddRange(addToEndOfListList);

                            allCurves = startsFrom;
                        }
                    }

                    List<Curve> loop = new List<Curve>();
                    bool found = false;

                    foreach (Curve c in allCurves)
                    {

                        bool foundStart = IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith);
                        bool thisStart = !found && foundStart;

                        bool foundEndByTop = PlaneUtils.IsCurveOnPlane(topPlane, c, 0.017);
                        // As in the first corner scan, this reads as (collecting and on the cut
                        // line) or (on the top plane and not starting here).
                        bool foundEndByCut = found && foundStart || foundEndByTop && !thisStart;

                        bool foundSideLoopEnd = PlaneUtils.IsCurveOnPlane(bottomPlane, c, 0.017);


                        // A curve on the bottom plane ends the scan. Any side loops already
                        // collected stay in place, and any partial loop is dropped.
                        if (foundSideLoopEnd)
                        {
                            return;
                        }


                        // A cut-line curve reached while collecting closes a side loop of two or
                        // more curves and then starts the next loop from itself.
                        if (found && foundStart)
                        {
                            found = false;
                            if (loop.Count > 1)
                            {
                                List<Curve> closedLoop = SideCutOutAnalyzer.CloseLoop(loop.ToList());
                                sideLoops.Add(closedLoop);
                            }
                            loop.Clear();
                            thisStart = true;
                            // Turning off the end-by-cut flag stops the branch below from treating
                            // this restart as an end.
                            foundEndByCut = false;
                        }

                        if (thisStart || foundEndByCut)
                        {
                            found = thisStart;
                            if (foundEndByCut)
                            {
                                found = false;
                            }


                            if (foundEndByCut)
                            {
                                if (loop.Count > 1)
                                {
                                    // Loops that end at a top-plane curve go to cornerLoops
                                    // instead of sideLoops.
                                    if (foundEndByTop)
                                    {
                                        //Got end line 
                                        List<Curve> closedLoop = SideCutOutAnalyzer.CloseLoop(loop.ToList());
                                        cornerLoops.Add(closedLoop);
                                        loop = new List<Curve>();
                                        if (foundEndByTop)
                                        {
                                            // Only one corner loop is ever produced, and the
                                            // method returns right after adding it.
                                            return;
                                        }
                                    }
                                }
                            }

                        }
                        else
                        {

                            if (found)
                            {
                                // Curves are gathered only while found is set, between a start and
                                // an end.
                                loop.Add(c);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public static Line CalculateLeftToRightLineByFaceOriginAndCurves(List<Curve> contour, PositionVectors pv)
        {
            // The result is null when the contour, or the endpoints taken from it, is empty.
            Line result = null;
            if (!CollectionUtils.IsNullOrEmptyIList(contour))
            {
                List<XYZ> allPoints = CurveUtils.GetPointsOfCurves(contour, false, false, false, false);
                if (!CollectionUtils.IsNullOrEmptyIList(allPoints))
                {

                    // The first and last points in the order set by XYZ_ByDirectionComparer along
                    // pv.Right are taken as the two ends of the line.
                    allPoints.Sort(new XYZ_ByDirectionComparer(pv.Right));

                    XYZ leftPoint = allPoints.First();
                    XYZ rightPoint = allPoints.Last();

                    allPoints.Sort(new XYZ_ByDirectionComparer(pv.Top));

                    XYZ topPoint = allPoints.First();

                    // The reference line passes through the first point in the pv.Top order and
                    // runs along pv.Right.
                    Line topLine = LineUtils.NewLine(topPoint, pv.Right, false);

                    // Both ends are projected at right angles onto that line, so the result is
                    // parallel to pv.Right at the height of that point.
                    leftPoint = ProjectionUtils.GetPointProjectedWith90Deg(topLine, leftPoint);
                    rightPoint = ProjectionUtils.GetPointProjectedWith90Deg(topLine, rightPoint);

                    result = LineUtils.NewLine(leftPoint, rightPoint, true);
                }
            }
            return result;
        }

        public static Line CalculateBottomToTopLineByFaceOriginAndCurves(List<Curve> contour, PositionVectors pv)
        {
            // This mirrors the left-to-right method with the axes swapped, and it returns null for
            // an empty contour or empty point list.
            Line result = null;
            if (!CollectionUtils.IsNullOrEmptyIList(contour))
            {
                List<XYZ> allPoints = CurveUtils.GetPointsOfCurves(contour, false, false, false, false);
                if (!CollectionUtils.IsNullOrEmptyIList(allPoints))
                {

                    // The ends are the first and last points in the pv.Top order.
                    allPoints.Sort(new XYZ_ByDirectionComparer(pv.Top));
                    XYZ topPoint = allPoints.First();
                    XYZ bottomPoint = allPoints.Last();

                    allPoints.Sort(new XYZ_ByDirectionComparer(pv.Right));
                    XYZ rightPoint = allPoints.First();

                    // The reference line runs along pv.Top through the first point in the pv.Right
                    // order, and both ends are projected onto it at right angles.
                    Line rightLine = LineUtils.NewLine(rightPoint, pv.Top, false);

                    topPoint = ProjectionUtils.GetPointProjectedWith90Deg(rightLine, topPoint);
                    bottomPoint = ProjectionUtils.GetPointProjectedWith90Deg(rightLine, bottomPoint);

                    result = LineUtils.NewLine(topPoint, bottomPoint, true);
                }
            }
            return result;
        }

        /// <summary>
        /// A three-curve loop takes the triangle path, and any other size takes the general path.
        /// Both remove classified curves from contourLoop, so the caller's list is changed. An
        /// exception returns null.
        /// </summary>
        public static ProfileCurveModel GetProfileCurveModelByBoundingPlanes(List<Curve> contourLoop, BoundingPlanes BP, double curvesTolerance = 0.0001, Document doc = null)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(contourLoop))
                {
                    if (contourLoop.Count == 3)
                    {
                        return FillProfileSidesByBoundingPlanesFor3SidesLoop(BP, contourLoop, curvesTolerance);
                    }
                    else
                    {
                        return FillProfileSides(BP, contourLoop, curvesTolerance, doc);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The left side is first looked for among curves lying on BP.Left. If there are none, it
        /// takes curves that touch Left with one endpoint, touch Bottom or Top with an endpoint,
        /// and lie on neither Bottom nor Top, which describes a slanted edge.
        /// </summary>
        private static ProfileCurveModel FillProfileSidesByBoundingPlanesFor3SidesLoop(BoundingPlanes BP, List<Curve> curves, double curvesTolerance = 0.0001)
        {

            if (!CollectionUtils.IsNullOrEmptyIList(curves) && curves.Count == 3)
            {

                ProfileCurveModel pcm = new ProfileCurveModel();
                pcm.LeftSideCurves = curves.FindAll(x => PlaneUtils.IsCurveOnPlane(BP.Left, x, 0.017));
                if (CollectionUtils.IsNullOrEmptyIList(pcm.LeftSideCurves))
                {
                    pcm.LeftSideCurves = curves.FindAll(x => PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(BP.Left, x, 0.017) 
                    && (PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(BP.Bottom, x, 0.017) || PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(BP.Top, x, 0.017))
                    && (!PlaneUtils.IsCurveOnPlane(BP.Bottom, x, 0.017) && !PlaneUtils.IsCurveOnPlane(BP.Top, x, 0.017)));
                }
                // Matched curves are removed before the right side is searched, so no curve ends
                // up in two groups.
                curves.RemoveAll(x => pcm.LeftSideCurves.Any(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, curvesTolerance)));

                pcm.RightSideCurves = curves.FindAll(x => PlaneUtils.IsCurveOnPlane(BP.Right, x, 0.017));
                if (CollectionUtils.IsNullOrEmptyIList(pcm.RightSideCurves))
                {
                    pcm.RightSideCurves = curves.FindAll(x => PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(BP.Right, x, 0.017) 
                    && (PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(BP.Bottom, x, 0.017) || PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(BP.Top, x, 0.017))
                    && (!PlaneUtils.IsCurveOnPlane(BP.Bottom, x, 0.017) && !PlaneUtils.IsCurveOnPlane(BP.Top, x, 0.017)));
                }
                curves.RemoveAll(x => pcm.RightSideCurves.Any(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, curvesTolerance)));


                // Whatever is left after the left and right sides is put entirely into Bottom if
                // any of it touches the bottom plane with an endpoint, and into Top otherwise.
                if (curves.Any(x => PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(BP.Bottom, x, 0.017)))
                {
                    pcm.BottomCurves = curves.Select(x => x).ToList();
                }
                else
                {
                    pcm.TopCurves = curves.Select(x => x).ToList();
                }

                return pcm;
            }

            return null;
        }

        /// <summary>
        /// The working list is consumed in order: left, right, top, and then what remains becomes
        /// the bottom.
        /// </summary>
        private static ProfileCurveModel FillProfileSides(BoundingPlanes BP, List<Curve> curves, double curvesTolerance = 0.0001, Document doc = null)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(curves))
            {
                ProfileCurveModel pcm = new ProfileCurveModel();
                // List.FindAll returns an empty list, never null, so the Add below always has a
                // list to add to.
                pcm.LeftSideCurves = curves.FindAll(x => BP.Left.IsOnPlane(x, 0.0001));
                if (CollectionUtils.IsNullOrEmptyIList(pcm.LeftSideCurves))
                {
                    // With no curve on BP.Left, CurvesAnalyzer picks a single left curve using the
                    // Right and Top normals.
                    pcm.LeftSideCurves.Add(CurvesAnalyzer.FindCurveByTwoDirectionsNotParallelToPrimaryDirection(null, curves, BP.Right.Normal, BP.Top.Normal));
                }
                curves.RemoveAll(x => pcm.LeftSideCurves.Any(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, curvesTolerance)));
                //Find and take wall bounding lines if presented

                if (pcm.LeftSideCurves.Count > 1)
                {
                    // When the left side has more than one curve, curves found between them by
                    // FindCurvesBetween also join the left side and are removed from the working
                    // list.
                    List<Curve> foundLined = CurvesAnalyzer.FindCurvesBetween(pcm.LeftSideCurves, curves, curvesTolerance);
                    if (!CollectionUtils.IsNullOrEmptyIList(foundLined))
                    {
                        pcm.LeftSideCurves.AddRange(foundLined);
                        curves.RemoveAll(x => pcm.LeftSideCurves.Any(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, curvesTolerance)));
                    }
                }

                pcm.RightSideCurves = curves.FindAll(x => BP.Right.IsOnPlane(x, 0.0001));
                if (CollectionUtils.IsNullOrEmptyIList(pcm.RightSideCurves))
                {
                    // The right side is found the same way, using the Left and Top normals in the
                    // fallback.
                    pcm.RightSideCurves.Add(CurvesAnalyzer.FindCurveByTwoDirectionsNotParallelToPrimaryDirection(null, curves, BP.Left.Normal, BP.Top.Normal));
                }
                curves.RemoveAll(x => pcm.RightSideCurves.Any(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, curvesTolerance)));

                if (pcm.RightSideCurves.Count > 1)
                {
                    List<Curve> foundLines = CurvesAnalyzer.FindCurvesBetween(pcm.RightSideCurves, curves, curvesTolerance);
                    if (!CollectionUtils.IsNullOrEmptyIList(foundLines))
                    {
                        pcm.RightSideCurves.AddRange(foundLines);
                        curves.RemoveAll(x => pcm.RightSideCurves.Any(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, curvesTolerance)));
                    }
                }

                // The left curves' endpoints are ordered along BP.Top.Normal, and the last one is
                // used as the seed point.
                var ptsList = CurveUtils.GetPointsOfCurves(pcm.LeftSideCurves, false, false, false, false);
                XYZ_ByDirectionComparer compTop = new XYZ_ByDirectionComparer(BP.Top.Normal);
                ptsList.Sort(compTop);
                XYZ topPt = ptsList.First();
                XYZ endPt = ptsList.Last();

                // The remaining curve with an endpoint at that seed point is used to trace the top
                // contour loop through the leftover curves.
                Curve curve = CurveUtils.GetCurveByEndPointEqualToPoint(curves, endPt, curvesTolerance);

                pcm.TopCurves = CurvesAnalyzer.FindContourLoop(curve, curves, curvesTolerance, doc);

                if (!CollectionUtils.IsNullOrEmptyIList(pcm.TopCurves))
                {
                    // Every top curve is removed, matching in either direction, so that the bottom
                    // gets only what is left.
                    pcm.TopCurves.ForEach(x => curves.RemoveAll(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, curvesTolerance)));
                }
                // Unbounded curves are left out of the bottom side.
                pcm.BottomCurves = curves.Where(x => x.IsBound).Select(x => x).ToList();

                return pcm;
            }
            else
            {
                return null;
            }
        }

        public static List<Curve> OrderedAndReversedCurves(List<Curve> sideToReorder, List<Curve> primarySideFrom, List<Curve> secondarySideFrom)
        {
            // A shallow copy in the original order is returned whenever reordering cannot be done.
            List<Curve> result = sideToReorder.Select(x => x).ToList();

            Curve curve1 = null;
            Curve curve2 = null;
            CurveUtils.FindConnectedCurves(sideToReorder, primarySideFrom, ref curve1, ref curve2);
            // The secondary side is tried only when the primary search found neither curve, not
            // when it found just one.
            if(curve1 == null && curve2 == null)
            {
                CurveUtils.FindConnectedCurves(sideToReorder, secondarySideFrom, ref curve1, ref curve2);
            }            

            if (curve1 != null && curve2 != null)
            {
                XYZ connPoint = curve1.GetConnectionPoint(curve2);
                XYZ endPoint1 = curve1.GetEndPoint(0);

                // curve1 is reversed when needed so that it starts at the point where it connects
                // to curve2, which gives the traced loop its starting direction.
                if (!PointUtils.IsTwoPointsEqualByDoubleComparison(endPoint1, connPoint))
                {
                    curve1 = curve1.ReverseCurve();
                }

                List<Curve> orderedAndReverted = CurvesAnalyzer.FindContourLoopAndReverse(curve1, sideToReorder);
                // The reordered list is accepted only if it has as many curves as the input, so a
                // partial trace never drops curves.
                if (orderedAndReverted != null && orderedAndReverted.Count == result.Count)
                {
                    result = orderedAndReverted;
                }

            }
            return result;
        }
    }
}
