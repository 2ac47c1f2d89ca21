/*
 * Rebuilds a host element's split curves so that each insert's span (its location curve extended
 * by its SplitDistance) ends up inside a single segment. For each insert that crosses a split, the
 * segments before it are kept. The run from the insert start is merged and respaced with the
 * element's Spacing and SplitGap, the stretch up to the insert end becomes one segment, and the
 * rest is respaced again. args.Curves carries the unfinished curves from one insert to the next,
 * while adjustedSplitCurves collects the finished ones. A last pass merges or rebalances
 * neighbours shorter than MinElementLength.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
	public class InsertsFitInFullSpacingSegmentProvider : IInsertsFitInFullSegmentProvider
    {
        private Document _doc;
        private ISplitSegmentsByMinimalLengthFixer _minimalLengthFixer;
        

        public InsertsFitInFullSpacingSegmentProvider(
            Document doc,
            ISplitSegmentsByMinimalLengthFixer minimalLengthFixer)
		{
            _doc = doc;            
            _minimalLengthFixer = minimalLengthFixer;            
        }

        /// <summary>
        /// Returns args.Curves as given when the element has no inserts, otherwise a new list.
        /// Along the way args.Curves is reassigned and items of the original list are replaced, so
        /// the caller's args is left altered.
        /// </summary>
        public List<Curve> Provide(InsertsFitInFullSegmentProviderArgs args)
        {
            List<Curve> result = args.Curves;

            if (!args.ElementInfo.Inserts.IsNullOrEmptyIList())
            {
                // otherEp is the end of the location-line profile that spacing starts from: its
                // end point for SpacingType.End, otherwise its start point. Every ordering below
                // measures from it.
                XYZ otherEp = args.SplitType == SpacingType.End ? args.ElementInfo.ProfileCurveByLocationLineParam.GetEndPoint(1) : args.ElementInfo.ProfileCurveByLocationLineParam.GetEndPoint(0);

                // For End spacing the direction is reversed, so on straight profiles the insert
                // ends sort outward from otherEp.
                XYZ splitDir = args.SplitType == SpacingType.End ? args.ElementInfo.ProfileCurve.Direction().Negate() : args.ElementInfo.ProfileCurve.Direction();

                bool somethingChanged = false;
                List<Curve> adjustedSplitCurves = new List<Curve>();

                // Collects the extended insert curves so the minimum-length pass can tell which
                // merged segments hold an insert.
                List<Curve> lcSegments = new List<Curve>();

                for (int n = 0; n < args.ElementInfo.Inserts.Count; n++)
                {
                    HostInsert insert = args.ElementInfo.Inserts[n];
                    Curve insertLc = insert.LocationCurveOnHostLC.Clone();

                    if (insertLc != null)
                    {
                        // Extends the insert curve at both ends by its SplitDistance, giving the
                        // span the code keeps within one segment.
                        Curve insertLcSplit = insertLc.LenthenCurve(insert.SplitDistance, insert.SplitDistance);

                        if (args.ElementInfo.ProfileCurveByLocationLineParam is Arc)
                        {
                            // On arc profiles the straight insert line is projected onto the arc
                            // through its centre, so the IsOnCurve tests below can match arc
                            // segments.
                            insertLcSplit = insertLcSplit.ProjectLineToArcByArcCenter(args.ElementInfo.ProfileCurveByLocationLineParam as Arc);
                        }

                        lcSegments.Add(insertLcSplit);

                        XYZ insertSp = insertLcSplit.GetEndPoint(0);
                        XYZ insertEp = insertLcSplit.GetEndPoint(1);

                        // After earlier inserts, args.Curves holds only the respaced remainder, so
                        // only those curves are searched: those touching either end of the span or
                        // containing it whole.
                        List<Curve> segments = args.Curves.FindAll(c => c.IsOnCurve(insertSp) || c.IsOnCurve(insertEp) || c.IsOnCurve(insertLcSplit));

                        if (!segments.IsNullOrEmptyIList())
                        {
                            if (segments.Count > 1)
                            {
                                // Orders the segments along the profile from otherEp, so index 0
                                // is the one nearest the spacing origin.
                                segments = segments.OrderCurves(args.ElementInfo.ProfileCurveByLocationLineParam, otherEp).ToList();
                            }

                            List<XYZ> insertPoints = new List<XYZ>()
                            {
                                insertLcSplit.GetEndPoint(0),
                                insertLcSplit.GetEndPoint(1)
                            };

                            if (args.ElementInfo.ProfileCurve is Arc)
                            {
                                try
                                {
                                    // On arcs the span ends are ordered by their arc distance from
                                    // otherEp. If that throws, the exception is swallowed and the
                                    // ends keep their curve order.
                                    insertPoints = insertPoints.OrderBy(x => (args.ElementInfo.ProfileCurveByLocationLineParam as Arc).GetDistanceOnArcWithCoincidentError(otherEp, x)).ToList();
                                }
                                catch 
                                {
                                }
                                
                            }
                            else
                            {
                                insertPoints = insertPoints.SortPointsInDirection(splitDir);
                            }

                            // After sorting, insertSp is the span end nearer otherEp and insertEp
                            // the farther one.
                            insertSp = insertPoints[0];
                            insertEp = insertPoints[1];

                            if (segments.Count > 1)
                            {
                                // A first segment that meets the second exactly at insertSp lies
                                // wholly before the span and is dropped, and one that starts
                                // exactly at insertEp lies after it. For example, with segments
                                // 0–4 and 4–8 and a span of 4–6, the joint at 4 equals insertSp,
                                // so 0–4 is removed.
                                XYZ connPt = segments[0].GetConnectionPoint(segments[1]);

                                if (connPt.AreEqual(insertSp))
                                {
                                    segments.RemoveAt(0);
                                }
                                else if (connPt.AreEqual(insertEp))
                                {
                                    segments.RemoveAt(1);
                                }

                                if (segments.Count > 1)
                                {
                                    // Makes the same check at the far end: a last segment that
                                    // starts at insertEp does not overlap the span.
                                    connPt = segments[segments.Count - 1].GetConnectionPoint(segments[segments.Count - 2]);

                                    if (connPt.AreEqual(insertEp))
                                    {
                                        segments.RemoveAt(segments.Count - 1);
                                    }
                                }
                            }

                            // From two or more segments the removals always leave at least one, so
                            // this branch runs only when the span still crosses two or more
                            // segments. A span inside one segment leaves the curves unchanged.
                            if (segments.Count != 1)
                            {
                                // This is the index of the first crossed segment in args.Curves;
                                // every curve before it is copied out as finished.
                                int ixSegment = args.Curves.FindIndex(x => x.AreEqual(segments.FirstOrDefault()));

                                for (int a = 0; a < ixSegment; a++)
                                {
                                    adjustedSplitCurves.Add(args.Curves[a]);
                                }

                                // Splitting at the insert start makes the piece before the insert
                                // a finished segment. The remainder replaces the hit segment in
                                // place so respacing starts from it. A segment the insert starts
                                // on comes back whole and is respaced as it is.
                                List<Curve> splitRes = segments.FirstOrDefault().SplitCurve(insertSp, Constants.DefaultShortCurveTolerance, true, true);

                                if (splitRes != null)
                                {
                                    if (splitRes.Count > 1)
                                    {
                                        adjustedSplitCurves.Add(splitRes.FirstOrDefault());
                                    }

                                    if (splitRes.Count > 0)
                                    {
                                        args.Curves[ixSegment] = splitRes.Last();
                                    }
                                }

                                // args.Curves is cut down to the replaced hit segment plus every
                                // curve after it.
                                List<Curve> remainingCurves = new List<Curve>();

                                for (int a = ixSegment; a < args.Curves.Count; a++)
                                {
                                    remainingCurves.Add(args.Curves[a]);
                                }

                                args.Curves = remainingCurves;
                                // Merging collinear neighbours can flip the first curve, so its
                                // start is recorded and restored. This lets SplitBySpacing measure
                                // from the insert start.
                                XYZ lastStartPoint = args.Curves[0].GetEndPoint(0);

                                args.Curves = args.Curves.ConnectecConnectedParallelCurves(null, null);

                                if (!args.Curves[0].GetEndPoint(0).AreEqual(lastStartPoint))
                                {
                                    args.Curves[0] = args.Curves[0].CreateReversed();
                                }

                                // Only the first merged curve is respaced, starting at insertSp,
                                // and the resulting pieces become the new args.Curves.
                                args.Curves = Utilities.SplitUtilities.SplitBySpacing(
                                    args.Curves[0],
                                    args.ElementInfo.Spacing,
                                    args.ElementInfo.SplitGap,                                    
                                    true,
                                    Constants.DefaultShortCurveTolerance);

                                if (args.Curves.Any(c => c.IsOnCurve(insertEp)))
                                {
                                    List<Curve> ixInsertEpCurve = args.Curves.FindAll(c => c.IsOnCurve(insertEp));

                                    if (ixInsertEpCurve.Count > 1)
                                    {
                                        // Of the respaced pieces that contain insertEp, the last
                                        // in profile order is picked, so a piece that merely ends
                                        // there is skipped.
                                        ixInsertEpCurve = ixInsertEpCurve.OrderCurves(args.ElementInfo.ProfileCurveByLocationLineParam, otherEp).ToList();
                                    }

                                    int ixInsertEpCurveIx = args.Curves.FindIndex(x => x.AreEqual(ixInsertEpCurve.LastOrDefault()));

                                    // Index 0 means insertEp lies in the first respaced piece, so
                                    // the span already sits in one segment and the pieces stay in
                                    // args.Curves.
                                    if (ixInsertEpCurveIx != 0)
                                    {
                                        List<Curve> lastSplitCurves = new List<Curve>();
                                        
                                        for (int a = 0; a <= ixInsertEpCurveIx; a++)
                                        {
                                            lastSplitCurves.Add(args.Curves[a]);
                                        }

                                        // The piece holding insertEp is cut there. Its first part
                                        // is joined with the pieces before it into one segment
                                        // running from insertSp to insertEp.
                                        List<Curve> lastSplit = lastSplitCurves.LastOrDefault().SplitCurve(insertEp, Constants.DefaultShortCurveTolerance, true, false);

                                        if (lastSplit != null)
                                        {
                                            List<Curve> lastSplitCurvesNew = new List<Curve>();
                                            
                                            for (int a = 0; a < lastSplitCurves.Count - 1; a++)
                                            {
                                                lastSplitCurvesNew.Add(lastSplitCurves[a]);
                                            }

                                            lastSplitCurvesNew.Add(lastSplit.FirstOrDefault());
                                            lastSplitCurvesNew = lastSplitCurvesNew.ConnectecConnectedParallelCurves(null, null);
                                            adjustedSplitCurves.Add(lastSplitCurvesNew[0]);

                                            // With at least two pieces after the cut one, the part
                                            // beyond insertEp is put in front of them, merged,
                                            // reoriented and respaced, so spacing restarts at the
                                            // insert end. Otherwise that part is taken as finished
                                            // and args.Curves is emptied.
                                            if (ixInsertEpCurveIx + 1 < args.Curves.Count - 1)
                                            {
                                                remainingCurves = new List<Curve>();

                                                for (int a = ixInsertEpCurveIx + 1; a < args.Curves.Count; a++)
                                                {
                                                    remainingCurves.Add(args.Curves[a]);
                                                }

                                                args.Curves = remainingCurves;
                                                args.Curves.Insert(0, lastSplit.LastOrDefault());

                                                lastStartPoint = args.Curves[0].GetEndPoint(0);

                                                args.Curves = args.Curves.ConnectecConnectedParallelCurves(null, null);

                                                if (!args.Curves[0].GetEndPoint(0).AreEqual(lastStartPoint))
                                                {
                                                    args.Curves[0] = args.Curves[0].CreateReversed();
                                                }

                                                args.Curves = Utilities.SplitUtilities.SplitBySpacing(
                                                    args.Curves[0],
                                                    args.ElementInfo.Spacing,
                                                    args.ElementInfo.SplitGap,                                                    
                                                    true,
                                                    Constants.DefaultShortCurveTolerance);

                                            }
                                            else
                                            {
                                                adjustedSplitCurves.Add(lastSplit.LastOrDefault());
                                                args.Curves.Clear();
                                            }
                                        }                                        
                                    }
                                }

                                somethingChanged = true;
                            }
                        }
                    }
                }

                // Whatever is left unfinished after the last insert is appended as is.
                if (!args.Curves.IsNullOrEmptyIList())
                {
                    args.Curves.ForEach(c => adjustedSplitCurves.Add(c));
                }

                if (somethingChanged)
                {
                    // Finished pieces were appended per insert, not in profile order, so they are
                    // re-sorted from otherEp.
                    adjustedSplitCurves = adjustedSplitCurves.OrderCurves(args.ElementInfo.ProfileCurveByLocationLineParam, otherEp).ToList();
                }

                // Each adjacent pair where either curve is shorter than MinElementLength is
                // merged, or rebalanced when an insert must stay clear of the new split.
                if (adjustedSplitCurves.Count > 1 &&
                    adjustedSplitCurves.Any(c => c.ApproximateLength < args.ElementInfo.MinElementLength))
                {
                    for (int n = 0; n < adjustedSplitCurves.Count; n++)
                    {
                        if (n + 1 < adjustedSplitCurves.Count)
                        {
                            if (adjustedSplitCurves[n].ApproximateLength < args.ElementInfo.MinElementLength || adjustedSplitCurves[n + 1].ApproximateLength < args.ElementInfo.MinElementLength)
                            {
                                XYZ insertSp = adjustedSplitCurves[n].GetEndPoint(0);

                                // Joins the pair. If they do not merge into exactly one curve, for
                                // example because they are not collinear, the pair is left as it
                                // is.
                                List<Curve> newSegments = new List<Curve>() { adjustedSplitCurves[n], adjustedSplitCurves[n + 1] }.ConnectecConnectedParallelCurves(null, null);

                                if (newSegments != null && newSegments.Count == 1)
                                {
                                    // The merged curve is turned to start where the pair started,
                                    // so the trims below act on the correct ends.
                                    if (!newSegments[0].GetEndPoint(0).AreEqual(insertSp))
                                    {
                                        newSegments[0] = newSegments[0].CreateReversed();
                                    }

                                    bool changeAndStart = true;

                                    // Merged curves longer than Spacing that hold an insert are
                                    // split again, with MinElementLength kept at the far end. For
                                    // example, with Spacing 4, MinElementLength 0.5 and pieces 4.0
                                    // and 0.3, the merged 4.3 becomes a 3.8 piece followed by a
                                    // 0.5 piece.
                                    if (newSegments[0].ApproximateLength > args.ElementInfo.Spacing)
                                    {
                                        Curve newSegment = newSegments[0].Clone();

                                        List<Curve> lcLines = lcSegments.FindAll(c => c.IsOnCurve(newSegment));

                                        if (lcLines?.Count > 0)
                                        {
                                            Curve newSegmentShortened = newSegment.LenthenCurve(0, -args.ElementInfo.MinElementLength);

                                            // The rebalance is used only if every insert span
                                            // found on the merged curve still lies on the
                                            // shortened first piece. Otherwise the pair is simply
                                            // merged.
                                            if (lcLines.All(c => c.IsOnCurve(newSegmentShortened)))
                                            {
                                                Curve newLastSegment = newSegment.Clone();
                                                // The start is moved by MinElementLength minus the
                                                // merged length (0.5 − 4.3 = −3.8 in the example),
                                                // leaving the last MinElementLength of the curve.
                                                newLastSegment = newLastSegment.LenthenCurve(args.ElementInfo.MinElementLength - newSegments[0].ApproximateLength, 0);

                                                adjustedSplitCurves[n] = newSegmentShortened;
                                                adjustedSplitCurves[n + 1] = newLastSegment;

                                                changeAndStart = false;
                                            }
                                        }
                                    }

                                    if (changeAndStart)
                                    {
                                        adjustedSplitCurves[n] = newSegments[0];
                                        adjustedSplitCurves.RemoveAt(n + 1);
                                        // After a merge the later indices shift by one, so n = -1
                                        // makes the loop increment restart the scan at 0.
                                        n = -1;
                                    }
                                }
                            }
                        }
                    }
                }

                result = adjustedSplitCurves;
            }

            return result;
        }
    }
}
