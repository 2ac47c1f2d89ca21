/*
 * Rebuilds a host's list of split curves so that each insert's widened span falls inside one
 * output curve instead of straddling a split. Provide walks the inserts in list order. For each
 * insert it finds the curves the span touches and moves every curve before them to the output. It
 * then emits the piece holding the span and either keeps or rejoins and re-splits the remaining
 * curves, writing them back to args.Curves so the next insert searches only what is left. Leftover
 * curves are appended, the result is reordered when a span was cut out, and neighbours shorter
 * than MinElementLength are merged where they join.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Utilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
    public class InsertsFitInFullSegmentProvider :
        IInsertsFitInFullSegmentProvider,
        IValueProvider<InsertsFitInFullSegmentProviderArgs, List<Curve>>
    {
        private ISplitSegmentsByMinimalLengthFixer _minimalLengthFixer;

        public InsertsFitInFullSegmentProvider(ISplitSegmentsByMinimalLengthFixer minimalLengthFixer)
        {
            _minimalLengthFixer = minimalLengthFixer;
        }

        /// <summary>
        /// With no inserts args.Curves comes back as is; otherwise a new list is returned, and
        /// args.Curves is reassigned or emptied along the way, so the caller's list in args does
        /// not survive intact.
        /// </summary>
        public List<Curve> Provide(InsertsFitInFullSegmentProviderArgs args)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(args.ElementInfo.Inserts))
            {
                // For End spacing the walk starts at the far end of the location-line curve and
                // runs against the profile direction, so "first" and "nearest" below always mean
                // closest to this start.
                XYZ start = args.SplitType == Enums.SpacingType.End
                    ? CurveUtils.GetEndPoint(args.ElementInfo.ProfileCurveByLocationLineParam, 1)
                    : CurveUtils.GetEndPoint(args.ElementInfo.ProfileCurveByLocationLineParam, 0);

                var direction = args.SplitType == Enums.SpacingType.End ?
                    args.ElementInfo.ProfileCurve.Direction().Negate() :
                    args.ElementInfo.ProfileCurve.Direction();

                var hasChanges = false;

                var adjustedSplitCurves = new List<Curve>();

                foreach (var insert in args.ElementInfo.Inserts)
                {
                    // The clone is widened with SplitDistance passed for both ends, then projected
                    // onto the arc or the front and bottom planes before it is tested against the
                    // split curves.
                    var insertLC = insert.LocationCurveOnHostLC.Clone();

                    if (insertLC != null)
                    {
                        var insertLCSplit = insertLC.LenthenCurve(insert.SplitDistance, insert.SplitDistance);

                        if (args.ElementInfo.ProfileCurveByLocationLineParam is Arc arc)
                        {
                            insertLCSplit = ProjectionUtils.ProjectLineToArcByArcCenter(insertLCSplit, args.ElementInfo.ProfileCurveByLocationLineParam as Arc, true);
                        }

                        if (args.ElementInfo.FrontPlane != null && args.ElementInfo.BottomPlane != null)
                        {
                            insertLCSplit = MoveCurveToPlane(args.ElementInfo.FrontPlane, args.ElementInfo.BottomPlane, insertLCSplit);
                        }

                        var insertSp = insertLCSplit.GetEndPoint(0);
                        var insertEp = insertLCSplit.GetEndPoint(1);

                        // A curve matches if it holds either span end or the span itself; once
                        // ordered from start, a span crossing one joint gives two matches.
                        var segments = args.Curves.FindAll(c =>
                                c.IsOnCurve(insertSp) ||
                                c.IsOnCurve(insertEp) ||
                                c.IsOnCurve(insertLCSplit));

                        if (!CollectionUtils.IsNullOrEmptyIList(segments))
                        {
                            if (segments.Count > 1)
                            {
                                segments = segments
                                        .OrderCurves(
                                        args.ElementInfo.ProfileCurveByLocationLineParam,
                                        start)
                                        .ToList();
                            }

                            // The ends are reordered so insertSp is the one nearer start. Arcs are
                            // ordered by distance along the arc, and a failure in that call leaves
                            // the original order; lines are sorted along direction.
                            var points = new List<XYZ>()
                            {
                                insertLCSplit.GetEndPoint(0),
                                insertLCSplit.GetEndPoint(1)
                            };

                            if (args.ElementInfo.ProfileCurve is Arc)
                            {
                                try
                                {
                                    points = points
                                        .OrderBy(x => CurveUtils.GetDistanceOnArcWithCoincidentError(
                                            args.ElementInfo.ProfileCurveByLocationLineParam as Arc,
                                            start,
                                            x))
                                        .ToList();
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                points = points.SortPointsInDirection(direction);
                            }
                            
                            insertSp = points[0];
                            insertEp = points[1];

                            // A span end lying exactly on a joint makes the neighbouring curve
                            // match without holding any of the span. Example: A from 0 to 2 and B
                            // from 2 to 4 with insertSp at 2 drops A, leaving B alone, so the span
                            // is treated as fitting in B.
                            if (segments.Count > 1)
                            {
                                var curveGap = segments[0].GetConnectionPoint(segments[1]);

                                if (curveGap.AreEqual(insertSp))
                                {
                                    segments.RemoveAt(0);
                                }
                                else if (curveGap.AreEqual(insertEp))
                                {
                                    segments.RemoveAt(1);
                                }

                                if (segments.Count > 1)
                                {
                                    curveGap = segments[segments.Count - 1].GetConnectionPoint(segments[segments.Count - 2]);

                                    if (curveGap.AreEqual(insertEp))
                                    {
                                        segments.RemoveAt(segments.Count - 1);
                                    }
                                }
                            }

                            // The span fits in one curve: it and every curve before it go to the
                            // output unchanged, and args.Curves keeps only the curves after it;
                            // hasChanges stays false because nothing was cut.
                            if (segments.Count == 1)
                            {
                                int index = args.Curves.FindIndex(x => x.AreEqual(segments.FirstOrDefault()));

                                for (int i = 0; i < index; i++)
                                {
                                    adjustedSplitCurves.Add(args.Curves[i]);
                                }

                                adjustedSplitCurves.AddRange(segments);

                                if (index != args.Curves.Count - 1)
                                {
                                    args.Curves = args.Curves.GetRange(index + 1, args.Curves.Count - 1 - index);
                                }
                                else
                                {
                                    args.Curves.Clear();
                                }
                            }
                            else
                            {
                                // The span crosses joints: curves before the first match go out
                                // unchanged, the first match is cut at insertSp, and its tail
                                // starts the run that will hold the span.
                                int index = args.Curves.FindIndex(x => x.AreEqual(segments.FirstOrDefault()));

                                for (int i = 0; i < index; i++)
                                {
                                    adjustedSplitCurves.Add(args.Curves[i]);
                                }

                                List<Curve> insertLenToLC = new List<Curve>();

                                var partsAtInsertStart = segments.FirstOrDefault()
                                    .SplitCurve(insertSp);

                                if (partsAtInsertStart != null)
                                {
                                    adjustedSplitCurves.Add(partsAtInsertStart.FirstOrDefault());
                                    insertLenToLC.Add(partsAtInsertStart.Last());
                                }
                                else
                                {
                                    // insertSp lies on the segment's start, so all of it holds the insert.
                                    insertLenToLC.Add(segments.FirstOrDefault());
                                }

                                // Curves after the first match join the run until its summed
                                // length reaches the span's length. Example: tail 0.5, then 0.4
                                // and 0.6 give sums 0.9 and 1.5, so a 1.2 span stops at 1.5; index
                                // is left on the last curve taken.
                                index++;

                                for (; index < args.Curves.Count; index++)
                                {
                                    insertLenToLC.Add(args.Curves[index]);

                                    if (insertLenToLC.Sum(c => c.ApproximateLength).IsMoreOrEqual(insertLCSplit.ApproximateLength))
                                    {
                                        break;
                                    }
                                }

                                // Joining may return the merged curve reversed; flipping it back
                                // keeps insertSp's side first, so the split at insertEp yields the
                                // part holding the span first.
                                var startPoint = insertLenToLC[0].GetEndPoint(0);

                                insertLenToLC = CurveArrayUtils.ConnectecConnectedParallelCurves(insertLenToLC, null, null);

                                if (!insertLenToLC[0].GetEndPoint(0).AreEqual(startPoint))
                                {
                                    insertLenToLC[0] = insertLenToLC[0].CreateReversed();
                                }

                                // The part up to insertEp is emitted as the curve holding the
                                // span, and any remainder is put back after the last consumed
                                // curve so it is handled with the rest.
                                var partsAtInsertEnd = insertLenToLC[0].SplitCurve(insertEp);

                                if (partsAtInsertEnd != null)
                                {
                                    adjustedSplitCurves.Add(partsAtInsertEnd.FirstOrDefault());

                                    if (partsAtInsertEnd.Count > 1)
                                    {
                                        args.Curves.Insert(index + 1, partsAtInsertEnd.LastOrDefault());
                                    }
                                }

                                // Whatever follows the consumed run is joined, turned back to its
                                // former start and re-split by Spacing and SplitGap, replacing
                                // args.Curves; with nothing left the list is emptied.
                                if (index != args.Curves.Count - 1 && args.Curves.Count - 1 - index > 0)
                                {
                                    args.Curves = args.Curves.GetRange(index + 1, args.Curves.Count - 1 - index);

                                    var startPoint2 = args.Curves[0].GetEndPoint(0);

                                    args.Curves = CurveArrayUtils.ConnectecConnectedParallelCurves(args.Curves, null, null);

                                    if (!args.Curves[0].GetEndPoint(0).AreEqual(startPoint2))
                                    {
                                        args.Curves[0] = args.Curves[0].CreateReversed();
                                    }

                                    args.Curves = args.Curves[0]
                                        .SplitBySpacing(args.ElementInfo.Spacing, args.ElementInfo.SplitGap, true);
                                }
                                else
                                {
                                    args.Curves.Clear();
                                }

                                hasChanges = true;
                            }
                        }
                    }
                }

                // Curves not claimed by any insert are appended after the pieces built in the
                // loop.
                if (!CollectionUtils.IsNullOrEmptyIList(args.Curves))
                {
                    args.Curves.ForEach(c => adjustedSplitCurves.Add(c));
                }

                // Cutting out a span creates new pieces, so the whole output is sorted again from
                // start along the location-line curve.
                if (hasChanges)
                {
                    adjustedSplitCurves = adjustedSplitCurves
                           .OrderCurves(
                           args.ElementInfo.ProfileCurveByLocationLineParam,
                           start)
                           .ToList();
                }

                // Merges adjacent pairs where either curve is shorter than MinElementLength, but
                // only when the two join into a single curve. After each merge i is set to -1, so
                // the scan restarts at 0. Example: lengths 3, 0.2, 3 with minimum 0.5 become 3.2
                // and 3, and the next pass merges nothing. A short curve whose neighbours cannot
                // be joined stays as it is.
                if (adjustedSplitCurves.Count > 1 && adjustedSplitCurves.Any(c => c.ApproximateLength < args.ElementInfo.MinElementLength))
                {
                    for (int i = 0; i < adjustedSplitCurves.Count; i++)
                    {
                        if (i + 1 < adjustedSplitCurves.Count)
                        {
                            if (adjustedSplitCurves[i].ApproximateLength < args.ElementInfo.MinElementLength ||
                                adjustedSplitCurves[i + 1].ApproximateLength < args.ElementInfo.MinElementLength)
                            {
                                var startPt = adjustedSplitCurves[i].GetEndPoint(0);

                                var connectedCurves = CurveArrayUtils.ConnectecConnectedParallelCurves(
                                    new List<Curve>()
                                    {
                                        adjustedSplitCurves[i],
                                        adjustedSplitCurves[i + 1]
                                    },
                                    null,
                                    null);

                                if (connectedCurves != null && connectedCurves.Count == 1)
                                {
                                    // The joined curve is flipped if needed so it starts where the
                                    // left curve of the pair started, keeping the list's
                                    // direction.
                                    if (!connectedCurves[0].GetEndPoint(0).AreEqual(startPt))
                                    {
                                        connectedCurves[0] = connectedCurves[0].CreateReversed();
                                    }

                                    adjustedSplitCurves[i] = connectedCurves[0];
                                    adjustedSplitCurves.RemoveAt(i + 1);
                                    i = -1;
                                }
                            }
                        }
                    }
                }

                return adjustedSplitCurves;
            }

            return args.Curves;
        }

        /// <summary>
        /// Projects each endpoint onto planeOne and then planeTwo and joins the results with
        /// LineUtils.NewLineBound. Exceptions are swallowed; if either endpoint is still null
        /// afterwards, the input curve is returned unchanged.
        /// </summary>
        private Curve MoveCurveToPlane(Plane planeOne, Plane planeTwo, Curve curve)
        {
            XYZ curveSp = null;
            XYZ curveEp = null;

            try
            {
                curveSp = curve.GetEndPoint(0);

                curveSp = ProjectionUtils.PointProjectionOnPlane(planeOne, curveSp);

                curveSp = ProjectionUtils.PointProjectionOnPlane(planeTwo, curveSp);

                curveEp = curve.GetEndPoint(1);

                curveEp = ProjectionUtils.PointProjectionOnPlane(planeOne, curveEp);

                curveEp = ProjectionUtils.PointProjectionOnPlane(planeTwo, curveEp);
            }
            catch
            {
            }

            if (curveSp != null && curveEp != null)
            {
                return LineUtils.NewLineBound(curveSp, curveEp);
            }

            return curve;
        }
    }
}
