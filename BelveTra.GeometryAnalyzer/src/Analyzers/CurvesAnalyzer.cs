/*
 * Orders, traces and groups Revit curves. It walks from a chosen start point through connected
 * curves, links touching curves into contour loops, and orients the curves so that the chain runs
 * one way. Each chain walk keeps an open end point. It scans the candidate list for a curve that
 * touches that point, appends the curve, and restarts the scan from index 0 with `i = -1`. A walk
 * ends when a full pass adds nothing. Several methods change the list passed in: they remove
 * curves from it or write reoriented curves back into it.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;

namespace BelveTra.GeometryAnalyzer.Analyzers
{

    /// <summary>
    /// Stateless: every member is static and works only on the lists and vectors passed in.
    /// </summary>
    public class CurvesAnalyzer
    {
        /// <summary>
        /// Follows a chain from `startPoint` and returns the curves in walk order. It stops after
        /// the first curve that touches any `endSide` curve, and that curve is included in the
        /// result. It also stops when no curve has an end point at the current point. The walk
        /// removes every curve it takes from `profileCurves`, so the caller's list shrinks.
        /// </summary>
        public static List<Curve> SearchForCurvesFromPointTillSideCurves(List<Curve> profileCurves, XYZ startPoint, List<Curve> endSide)
        {
            List<Curve> result = new List<Curve>();
            bool doNext = true;
            while (doNext)
            {
                // Looks up a curve having an end point at the current point, within a fixed
                // tolerance of 0.0001.
                Curve connectedC = profileCurves.GetCurveByEndPointEqualToPoint(startPoint, 0.0001);
                if (connectedC != null)
                {
                    // Removing the curve, and any duplicate of it, means the next lookup cannot
                    // return the same curve again, so the walk moves forward and ends.
                    profileCurves.RemoveAll(x => x.IsCurvesEqual(connectedC, 0.0001));
                    result.Add(connectedC);
                    if (endSide.Any(x => connectedC.AreConnected(x, 0.0001)))
                    {
                        doNext = false;
                        break;
                    }
                    // The next search point is whichever end of the found curve is not the current
                    // point. For example, a line from (0,0,0) to (1,0,0) reached at (1,0,0) moves
                    // the search to (0,0,0).
                    startPoint = connectedC.GetEndPoint(0).IsTwoPointsEqualByDoubleComparison(startPoint, 0.0001) ? connectedC.GetEndPoint(1) : connectedC.GetEndPoint(0);
                }
                else
                {
                    doNext = false;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Making counter clockwise curves clockwise
        /// </summary>
        public static List<Curve> MakeCurvesGoClockwiseByLowestLeftPoint(Document doc, List<Curve> curves, XYZ leftToRight, XYZ bottomToTop, double curvesTolerance = 0.0001, bool loopIsNotClosed = false)
        {
            //Making counter clockwise curves clockwise

            List<Curve> orderedCurves = new List<Curve>();
            // Any exception stops the work silently, and the curves ordered so far are returned.
            try
            {
                List<XYZ> allCurvesPoints = curves.GetAllPoints();
                // The first point after sorting by `bottomToTop` and then `leftToRight` becomes
                // the start point of the chain.
                List<XYZ> pointsSortedFromLeftToRight = allCurvesPoints.SortPointsByMultipleDirections(bottomToTop, leftToRight);
                XYZ leftLP = pointsSortedFromLeftToRight.FirstOrDefault();
                // The cross product gives the normal of the plane spanned by the two directions,
                // and arcs are tested for clockwise turning about this normal.
                XYZ crossP = leftToRight.GetCrossProduct(bottomToTop);
                List<Curve> curvesWithSameLeftSidePoint = curves.GetCurvesWithEndPoint(leftLP, curvesTolerance);
                //TO SOLVE CURVES NOT CLOSED LOOP
                try
                {
                    // For an open chain, a start point shared by two curves lies in the middle of
                    // the chain. The sorted points are searched for the first one used by exactly
                    // one curve, which is a free end. If this search throws, the first sorted
                    // point is kept.
                    if (loopIsNotClosed && curvesWithSameLeftSidePoint.Count > 1)
                    {
                        foreach (XYZ p in pointsSortedFromLeftToRight)
                        {
                            List<Curve> curvesUsingPoint = curves.GetCurvesWithEndPoint(p, curvesTolerance);
                            if (curvesUsingPoint.Count == 1)
                            {
                                leftLP = p;
                                curvesWithSameLeftSidePoint = curvesUsingPoint;
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    //assuming loop is closed
                }

                if (!curvesWithSameLeftSidePoint.IsNullOrEmptyIList())
                {
                    Curve tempLeftSideCurve = null;
                    // When several curves meet at the start point, the one whose direction leaving
                    // `leftLP` makes the smallest angle with `bottomToTop` is taken first.
                    if (curvesWithSameLeftSidePoint.Count > 1)
                        tempLeftSideCurve = curvesWithSameLeftSidePoint.OrderBy(x => AngleUtils.GetMinAngle(x.GetVectorFromPoint(leftLP), bottomToTop)).FirstOrDefault();
                    else
                        tempLeftSideCurve = curvesWithSameLeftSidePoint[0];
                    Curve leftLowStartCurve = null;
                    // An arc is reversed only when it does not turn clockwise about `crossP`. Any
                    // other curve is turned to run away from `leftLP`.
                    if (tempLeftSideCurve is Arc)
                    {
                        if (!((tempLeftSideCurve as Arc).IsArcClocwise(crossP, doc)))
                            leftLowStartCurve = tempLeftSideCurve.CreateReversed();
                        else
                            leftLowStartCurve = (tempLeftSideCurve as Arc);
                    }
                    else
                        leftLowStartCurve = tempLeftSideCurve.MakeCurveGoDirection(tempLeftSideCurve.GetVectorFromPoint(leftLP));
                    orderedCurves.Add(leftLowStartCurve);

                    // The chain grows from end 1 of the oriented start curve.
                    XYZ curveP = leftLowStartCurve.GetEndPoint(1);
                    for (int i = 0; i < curves.Count; i++)
                    {
                        // Skips curves that are already placed in either direction.
                        if (!orderedCurves.Any(x => curves[i].IsCurvesEqualAnyDirection(x, curvesTolerance)))
                        {
                            // The connection point is tested against the last curve that was
                            // placed, not against the open end alone. A curve counts only when
                            // that shared point equals `curveP`.
                            XYZ connectionPoint = tempLeftSideCurve.GetConnectionPoint(curves[i], curvesTolerance);
                            if (connectionPoint != null)
                            {
                                if (curveP.IsTwoPointsEqualByDoubleComparison(connectionPoint, curvesTolerance))
                                {
                                    Curve nextCurve = curves[i].StartCurvePromPoint(curveP, curvesTolerance);
                                    curveP = nextCurve.GetEndPoint(1);
                                    orderedCurves.Add(nextCurve);
                                    tempLeftSideCurve = nextCurve;
                                    // Resetting to -1 restarts the scan at index 0 after each
                                    // curve is added, so the input order of the curves does not
                                    // matter.
                                    i = -1;
                                }
                                else if (curves.Count == 2 && curves.All(x => x is Arc))
                                {
                                    // Two arcs that form a full circle share both of their ends,
                                    // and the connection point returned may be the end that is
                                    // already used. The other end point of the arc is then tried
                                    // against `curveP` instead.
                                    connectionPoint = curves[i].GetPointsOfCurves().Find(x => !x.IsTwoPointsEqualByDoubleComparison(connectionPoint, curvesTolerance));
                                    if (connectionPoint != null)
                                    {
                                        if (curveP.IsTwoPointsEqualByDoubleComparison(connectionPoint, curvesTolerance))
                                        {
                                            Curve nextCurve = curves[i].StartCurvePromPoint(curveP, curvesTolerance);
                                            curveP = nextCurve.GetEndPoint(1);
                                            orderedCurves.Add(nextCurve);
                                            tempLeftSideCurve = nextCurve;
                                            i = -1;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (System.Exception e)
            {
            }


            // May hold fewer curves than `curves` when the chain breaks or an exception is
            // swallowed.
            return orderedCurves;
        }
        /// <summary>
        /// Returns the first curve after sorting with the comparer built from both directions.
        /// Curves parallel to `primaryDir` within 0.01 are dropped first. If every curve is
        /// parallel, all of them are kept. An empty `curves` list makes `First` throw.
        /// </summary>
        public static Curve FindCurveByTwoDirectionsNotParallelToPrimaryDirection(Document doc, List<Curve> curves, XYZ primaryDir, XYZ secondaryDir)
        {
            List<Curve> curvesNotParallelToThePrimaryDir = curves.FindAll(x => !x.AreParallel(primaryDir, 0.01));
            // The list is copied here so that the `Sort` below does not reorder the caller's list.
            if (curvesNotParallelToThePrimaryDir.IsNullOrEmptyIList())
                curvesNotParallelToThePrimaryDir = curves.Select(x => x).ToList();
            CurveByMultipleDirectionComparerByNearestEndPoint comp = new CurveByMultipleDirectionComparerByNearestEndPoint(primaryDir, secondaryDir, doc);
            curvesNotParallelToThePrimaryDir.Sort(comp);

            return curvesNotParallelToThePrimaryDir.First();
        }
        /// <summary>
        /// Search for curves on one curves
        /// </summary>
        public static List<Curve> FindCurvesOnCurves(List<Curve> contourLoop, List<List<Curve>> list)
        {
            List<Curve> result = new List<Curve>();
            try
            {
                foreach (List<Curve> curves in list)
                {
                    // Runs the single-group overload on each group and joins the results. A curve
                    // that matches in more than one group appears more than once.
                    List<Curve> resultSingle = FindCurvesOnCurves(contourLoop, curves);
                    if (!resultSingle.IsNullOrEmptyIList())
                    {
                        result.AddRange(resultSingle);
                    }
                }
            }
            catch (System.Exception e)
            {
            }
            return result;
        }
        /// <summary>
        /// Search for curves on one curves
        /// </summary>
        public static List<Curve> FindCurvesOnCurves(List<Curve> contourLoop, List<Curve> curves)
        {
            List<Curve> result = null;
            try
            {
                // Keeps each curve that lies on any curve of the contour within 0.001. If an
                // exception occurs, `null` is returned instead of a list.
                result = curves.FindAll(c => contourLoop.Any(x => c.IsOnCurve(x, 0.001)));
            }
            catch (System.Exception e)
            {

            }
            return result;
        }
        /// <summary>
        /// Finding contour loops between side curves
        /// </summary>
        public static List<Curve> FindCurvesBetween(List<Curve> sideCurves, List<Curve> curves, double curvesTolerance = 0.0001)
        {
            List<Curve> curvesBetween = new List<Curve>();
            try
            {
                // A shallow copy: removals below change only this working pool, not the caller's
                // list.
                List<Curve> curvesCopy = curves.Select(x => x).ToList();
                // The first side curve sets the direction, and all side curves are ordered along
                // it.
                XYZ curvesVector = sideCurves[0].GetVectorOfCurve();
                List<Curve> orderedSideCurves = sideCurves.OrderCurvesByDirection(curvesVector);
                if (!orderedSideCurves.IsNullOrEmptyIList())
                {
                    for (int i = 0; i < orderedSideCurves.Count - 1; i++)
                    {
                        // Only a pair of consecutive side curves that do not touch marks a gap,
                        // and only gaps are searched.
                        if (!orderedSideCurves[i].AreConnected(orderedSideCurves[i + 1], curvesTolerance))
                        {
                            // The end points of the two side curves are sorted along the
                            // direction, and the second point decides where the contour lookup
                            // starts.
                            List<XYZ> ps = new List<Curve>() { orderedSideCurves[i], orderedSideCurves[i + 1] }.GetEndPoints(true).SortPointsInDirection(curvesVector);
                            Curve curveA = curvesCopy.GetCurveByEndPointEqualToPoint(ps[1], curvesTolerance);
                            if (curveA != null)
                            {
                                // Traces a loop from the curve found at that point, using only
                                // curves still in the pool.
                                List<Curve> contourLoopC = FindContourLoop(curveA, curvesCopy, curvesTolerance);
                                if (!contourLoopC.IsNullOrEmptyIList())
                                {
                                    curvesBetween.AddRange(contourLoopC);
                                    // Curves already collected are removed from the pool so that a
                                    // later gap cannot claim them again.
                                    curvesCopy.RemoveAll(x => curvesBetween.Any(c => c.IsCurvesEqualAnyDirection(x, curvesTolerance)));
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {

            }
            return curvesBetween;
        }
        /// <summary>
        /// Searching for a contour loop in a set of curves from first curve
        /// </summary>
        public static List<Curve> FindContourLoop(Curve firstCurve, List<Curve> curves, double tolerance = 0.001, Document doc = null)
        {
            List<Curve> loop = new List<Curve>();
            // The loop always holds at least `firstCurve`, even when nothing connects to it.
            loop.Add(firstCurve);
            Curve e = firstCurve;
            XYZ cP = e.GetEndPoint(1);
            // Tracing starts at end 1 of the first curve. If no other curve touches that end,
            // tracing switches to end 0.
            List<Curve> s = curves.GetCurvesWithEndPoint(cP, tolerance);
            if (!s.IsNullOrEmptyIList())
            {
                s.RemoveAll(x => x.IsCurvesEqual(firstCurve, tolerance));
            }
            if (s.IsNullOrEmptyIList())
            {
                cP = e.GetEndPoint(0);
            }

            for (int i = 0; i < curves.Count; i++)
            {
                // Membership is checked with a fixed 0.0001 tolerance and in the stored direction,
                // whatever `tolerance` is passed in.
                if (!loop.Any(x => curves[i].IsCurvesEqual(x, 0.0001)))
                {
                    XYZ connectionPoint = e.GetConnectionPoint(curves[i], tolerance);
                    if (connectionPoint != null)
                    {
                        // Two arcs that together close a loop, such as two halves of a circle,
                        // finish the search at once.
                        if (e is Arc && curves[i] is Arc && CurveUtils.CheckIfLoopIsClosed(new List<Curve>() { e, curves[i] }, null, tolerance))
                        {
                            loop.Add(curves[i]);
                            break;
                        }
                        else if (cP.IsTwoPointsEqualByDoubleComparison(connectionPoint, tolerance))
                        {
                            List<XYZ> curvePoints = CurveUtils.GetPointsOfCurves(new List<Curve>() { curves[i] });

                            // `cP` moves to the far end of the newly added curve. Curves are added
                            // in their stored direction, not reoriented.
                            cP = curvePoints.Find(x => !x.IsTwoPointsEqualByDoubleComparison(cP, tolerance));

                            loop.Add(curves[i]);
                            e = curves[i];
                            // Restarts the scan so that earlier curves can connect to the new open
                            // end.
                            i = -1;
                        }
                    }

                }
            }
            return loop;
        }
        /// <summary>
        /// Searching for a contour loop in a set of curves from first curve, if needed reversing curve from the opposite direction
        /// </summary>
        public static List<Curve> FindContourLoopAndReverse(Curve firstCurve, List<Curve> curves)
        {

            List<Curve> loop = new List<Curve>();
            loop.Add(firstCurve);
            try
            {
                Curve e = firstCurve;
                // Takes an end of the first curve through `CurveUtils.GetEndPoint`. If no other
                // curve shares that end, the first curve is reversed and the result takes its
                // place in the loop.
                XYZ cP = CurveUtils.GetEndPoint(e, false);
                List<Curve> s = CurveUtils.GetCurvesWithEndPoint(curves, cP, 0.0001);
                if (!s.IsNullOrEmptyIList())
                {
                    s.RemoveAll(x => x.IsCurvesEqual(firstCurve, 0.0001));
                }
                if (s.IsNullOrEmptyIList())
                {
                    e = e.CreateReversed();
                    loop[0] = e;
                    cP = CurveUtils.GetEndPoint(e, false);
                }

                for (int i = 0; i < curves.Count; i++)
                {
                    // Direction is ignored here because curves in the loop may have been reversed.
                    if (!loop.Any(x => curves[i].IsCurvesEqualAnyDirection(x, 0.0001)))
                    {
                        XYZ connectionPoint = CurveUtils.GetConnectionPoint(e, curves[i], 0.0001);
                        if (connectionPoint != null)
                        {
                            if (cP.IsTwoPointsEqualByDoubleComparison(connectionPoint, 0.0001))
                            {
                                List<XYZ> curvePoints = CurveUtils.GetPointsOfCurves(new List<Curve>() { curves[i] });

                                cP = curvePoints.Find(x => !x.IsTwoPointsEqualByDoubleComparison(cP, 0.0001));
                                bool isClosestEndStart = false;
                                // Each connected curve is turned to run from the connection point
                                // to its far end. The turned curve is written back into the
                                // caller's `curves` list as well as added to the loop.
                                curves[i] = CurveUtils.MakeCurveGoDirection(curves[i], VectorUtils.GetVector(connectionPoint, cP), out isClosestEndStart);
                                loop.Add(curves[i]);
                                e = curves[i];
                                i = -1;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {

            }
            return loop;
        }
        /// <summary>
        /// Finds contour loops in set of curves, List of List of curves
        /// </summary>
        public static void FindAllPossibleLoops(List<Curve> curves, ref List<List<Curve>> loops)
        {
            List<Curve> newLoop = null;
            try
            {
                // The first remaining curve always seeds the next loop.
                if (!curves.IsNullOrEmptyIList())
                {

                    newLoop = FindContourLoop(curves[0], curves);
                }
                if (!newLoop.IsNullOrEmptyIList())
                {

                    loops.Add(newLoop);
                    // The curves left over are those not equal to any curve in the new loop. The
                    // method then recurses on them until no curve is left or an exception ends it.
                    List<Curve> _curves = curves.FindAll(c => !newLoop.Any(l => l.AreEqual(c)));
                    FindAllPossibleLoops(_curves, ref loops);
                }

                return;
            }
            catch (System.Exception e)
            {
            }

        }
        /// <summary>
        /// Finds contour loops in set of curves, List of List of curves
        /// </summary>
        public static List<List<Curve>> FindAllPossibleContourLoops(List<Curve> curves)
        {
            bool doNext = true;

            List<List<Curve>> loops = new List<List<Curve>>();

            while (doNext)
            {
                // `curves` must be non-empty, because the first element is read on every pass.
                List<Curve> newLoop = FindContourLoop(curves[0], curves);
                if (!newLoop.IsNullOrEmptyIList())
                {
                    loops.Add(newLoop);
                    // When the loop used every remaining curve, the work is done. Otherwise the
                    // loop's curves are removed from the caller's list, which this method changes,
                    // and the next loop is started.
                    if (curves.Count != newLoop.Count)
                    {
                        curves.RemoveAll(x => newLoop.Any(y => x.IsCurvesEqualAnyDirection(y, 0.0001)));
                        continue;
                    }
                    else
                    {
                        doNext = false; break;
                    }
                }
                else
                {
                    doNext = false; break;
                }
            }
            return loops;
        }
        /// <summary>
        /// Making counter clockwise curves clockwise - including broken curves
        /// </summary>
        public static List<Curve> MakeCurvesGoClockwiseByLowestLeftPointIncludingGap(Document doc, List<Curve> curves, XYZ leftToRight, XYZ bottomToTop, double curvesTolerance = 0.0001, bool loopIsNotClosed = false)
        {
            //Making counter clockwise curves clockwise

            List<Curve> orderedCurves = new List<Curve>();
            try
            {
                List<XYZ> allCurvesPoints = curves.GetAllPoints();
                XYZ crossP = leftToRight.GetCrossProduct(bottomToTop);

                // The start point is chosen exactly as in
                // `MakeCurvesGoClockwiseByLowestLeftPoint`, including the free-end search for open
                // chains and the orientation of the start curve.
                List<XYZ> pointsSortedFromLeftToRight = allCurvesPoints.SortPointsByMultipleDirections(bottomToTop, leftToRight);
                XYZ leftLP = pointsSortedFromLeftToRight.FirstOrDefault();
                List<Curve> curvesWithSameLeftSidePoint = curves.GetCurvesWithEndPoint(leftLP, curvesTolerance);
                //TO SOLVE CURVES NOT CLOSED LOOP
                try
                {
                    if (loopIsNotClosed && curvesWithSameLeftSidePoint.Count > 1)
                    {
                        foreach (XYZ p in pointsSortedFromLeftToRight)
                        {
                            List<Curve> curvesUsingPoint = curves.GetCurvesWithEndPoint(p, curvesTolerance);
                            if (curvesUsingPoint.Count == 1)
                            {
                                leftLP = p;
                                curvesWithSameLeftSidePoint = curvesUsingPoint;
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    //assuming loop is closed
                }

                if (!curvesWithSameLeftSidePoint.IsNullOrEmptyIList())
                {
                    Curve tempLeftSideCurve = null;
                    if (curvesWithSameLeftSidePoint.Count > 1)
                        tempLeftSideCurve = curvesWithSameLeftSidePoint.OrderBy(x => AngleUtils.GetMinAngle(x.GetVectorFromPoint(leftLP), bottomToTop)).FirstOrDefault();
                    else
                        tempLeftSideCurve = curvesWithSameLeftSidePoint[0];
                    Curve leftLowStartCurve = null;
                    if (tempLeftSideCurve is Arc)
                    {
                        if (!((tempLeftSideCurve as Arc).IsArcClocwise(crossP, doc)))
                            leftLowStartCurve = tempLeftSideCurve.CreateReversed();
                        else
                            leftLowStartCurve = (tempLeftSideCurve as Arc);
                    }
                    else
                        leftLowStartCurve = tempLeftSideCurve.MakeCurveGoDirection(tempLeftSideCurve.GetVectorFromPoint(leftLP));
                    orderedCurves.Add(leftLowStartCurve);


                    // The walk continues from the end of the start curve as placed, so the chain
                    // stays continuous when an arc has been reversed.
                    XYZ curveP = leftLowStartCurve.GetEndPoint(1);

                    for (int i = 0; i < curves.Count; i++)
                    {

                        // Picks the first unplaced curve that has an end point at `curveP`. Placed
                        // curves are matched with a fixed 0.0001 tolerance, in either direction.
                        Curve curveN = curves.FindAll(x => !orderedCurves.Any(c => x.IsCurvesEqualAnyDirection(c, 0.0001))).GetCurvesWithEndPoint(curveP, curvesTolerance)?.FirstOrDefault();
                        if (curveN != null)
                        {
                            Curve nextCurve = curveN.StartCurvePromPoint(curveP, curvesTolerance);
                            curveP = nextCurve.GetEndPoint(1);
                            orderedCurves.Add(nextCurve);
                            i = -1;
                        }
                        else
                        {
                            // When nothing touches the open end, the walk jumps the gap to the
                            // unplaced curve nearest to `curveP`, so broken chains still end up
                            // with every curve in one list.
                            Curve nearestEndCurve = CurveUtils.GetNearestCurveToPoint(curveP, curves.FindAll(x => !orderedCurves.Any(c => x.IsCurvesEqualAnyDirection(c, curvesTolerance))));
                            if (nearestEndCurve != null)
                            {
                                // The nearest curve is started from its end closer to `curveP`, so
                                // the chain keeps running forward across the gap.
                                XYZ newP = nearestEndCurve.EndPoint(nearestEndCurve.CloserEndToPoint(curveP));
                                Curve nextCurve = nearestEndCurve.StartCurvePromPoint(newP, curvesTolerance);
                                curveP = nextCurve.GetEndPoint(1);
                                orderedCurves.Add(nextCurve);
                                i = -1;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
            }
            // The scan ends when a full pass finds neither a touching curve nor a nearest one. An
            // exception returns the curves placed so far.
            return orderedCurves;
        }
    }
}
