/*
 * Cuts nogging segments into pieces at split planes and keeps each plate's list of split beams in
 * step with those pieces. CalculateSplits with a NoggingsManager first refreshes the manager's
 * split list against the document, hands each split to the nogging in Noggings or Noggings2 it
 * belongs to, then runs Calculate per segment. Calculate asks GetNeededSplits for new pieces per
 * plate; that method groups splits by plate number and calls SplitSegment to cut the segment's
 * line. The pieces are copied onto each plate's SplittedBeams, adding or removing beams to match
 * the count. Exceptions are swallowed at each public entry, so a failure quietly stops the
 * remaining work.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit
{
    public static class SplitNoggingUtils
    {
        #region Calculate Splits With Noggings and Framing beams

        public static void CalculateSplits(Document doc, FramingHost frameHost, NoggingsManager nm, XYZ frameStartToEndDirection)
        {
            try
            {
                if (nm != null)
                {
                    if(nm.Splits != null && nm.Splits.Splits.Count > 0)
                    {
                        // Walks backwards so RemoveAt does not shift the indices of splits not yet
                        // visited.
                        for(int i=nm.Splits.Splits.Count - 1; i >= 0; i--)
                        {
                            SegmentSplitInfo spl = nm.Splits.Splits[i];
                            // Only splits tied to a splitting stud are checked here; others keep
                            // their existing SplitPlane.
                            if(spl.Settings != null && spl.Settings.ContainsKey(SettingsConstants.SplitingStudUID))
                            {
                                Element el = CollectorUtils.GetElement(doc, spl.Settings[SettingsConstants.SplitingStudUID].ToString());
                                if(el == null)
                                {
                                    // The stud no longer resolves to an element in the document,
                                    // so its split is dropped from the manager.
                                    nm.Splits.Splits.RemoveAt(i);
                                }
                                else
                                {
                                    // The plane is rebuilt from the frame direction and the start
                                    // point of the stud's location curve, so it follows the stud's
                                    // current position.
                                    spl.SplitPlane = new FrameDatumPlane(frameHost, PlaneUtils.NewPlane(frameStartToEndDirection, CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(el), 0)));
                                }
                            }
                        }
                    }

                    if (nm.Noggings != null && nm.Noggings.Count > 0)
                    {
                        // Splits marked with index 1 belong to Noggings and index 2 to Noggings2;
                        // within that set each nogging takes the splits whose NoggingNumber equals
                        // its Number, replacing what it held before. A split whose number matches
                        // no nogging ends up on none.
                        List<SegmentSplitInfo> applicableSplits = nm.Splits?.Splits?.FindAll(x => x != null && x.GetSettingInt(SettingsConstants.IndexOfNoggingsInNoggingManager) == 1) ?? new List<SegmentSplitInfo>();
                        nm.Noggings.ForEach(x => x.Splits = new SegmentSplits());
                        nm.Noggings.ForEach(y => y.Splits.Splits = applicableSplits.FindAll(x => y.Number == x.GetSettingInt(SettingsConstants.NoggingNumber)));
                    }

                    if (nm.Noggings2 != null && nm.Noggings2.Count > 0)
                    {
                        List<SegmentSplitInfo> applicableSplits = nm.Splits?.Splits?.FindAll(x => x != null && x.GetSettingInt(SettingsConstants.IndexOfNoggingsInNoggingManager) == 2) ?? new List<SegmentSplitInfo>();
                        nm.Noggings2.ForEach(x => x.Splits = new SegmentSplits());
                        nm.Noggings2.ForEach(y => y.Splits.Splits = applicableSplits.FindAll(x => y.Number == x.GetSettingInt(SettingsConstants.NoggingNumber)));
                    }

                    // Runs after both assignments so each nogging is cut with its current splits.
                    CalculateSplits(doc, nm.Noggings);
                    CalculateSplits(doc, nm.Noggings2);
                }
            }
            catch { }
        }

        public static void CalculateSplits(Document doc, List<HorizontalFrameSegment> segments)
        {
            try
            {
                if (segments != null)
                {
                    foreach (HorizontalFrameSegment seg in segments)
                    {
                        // An exception from one segment ends the loop, leaving later segments
                        // unprocessed.
                        Calculate(doc, seg);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Calculates noggings or Framing beams splits 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="seg"></param>
        private static void Calculate(Document doc, HorizontalFrameSegment seg)
        {
            if (seg != null)
            {
                // Segments without split info of their own still go through when any plate already
                // has split beams, so those leftover beams can be cleared.
                bool hasFraimigBeamSplits = seg.ProfileCurve?.FramingBeamsMngr?.FramingBeams != null && seg.ProfileCurve.FramingBeamsMngr.FramingBeams.Any(x => x.SplittedBeams != null && x.SplittedBeams.Count > 0);

                if (seg.Splits != null || hasFraimigBeamSplits)
                {
                    List<Tuple<int, List<FramingBeam>>> neededSplits = GetNeededSplits(doc, seg);

                    // Every plate is visited: plates with a needed split are synced, and all
                    // others lose their split beams through DeleteSplits.
                    for(int i=0; i < seg.ProfileCurve.FramingBeamsMngr.FramingBeams.Count; i++)
                    {
                        if (neededSplits.Any(x => x.Item1 == i))
                        {
                            FramingBeam currentPlate = seg.ProfileCurve.FramingBeamsMngr.FramingBeams[i];
                            Tuple<int, List<FramingBeam>> tp = neededSplits.Find(x => x.Item1 == i);
                            // Existing split beams are reused by position. For example, with 5
                            // existing and 3 needed, entries 3 and 4 are removed from the document
                            // and the list; with 2 existing and 4 needed, two empty FramingBeams
                            // are appended before all are refreshed.
                            int count = tp.Item2.Count;
                            if (currentPlate.SplittedBeams == null) { currentPlate.SplittedBeams = new List<FramingBeam>(); }
                            if (currentPlate.SplittedBeams.Count > count)
                            {
                                for(int k = count; k < currentPlate.SplittedBeams.Count; k++)
                                {
                                    currentPlate.SplittedBeams[k].RemoveAll(doc);
                                }
                                currentPlate.SplittedBeams.RemoveRange(count, currentPlate.SplittedBeams.Count - count);
                            } 
                            else if(currentPlate.SplittedBeams.Count < count)
                            {
                                for(int k = currentPlate.SplittedBeams.Count; k < count; k++)
                                {
                                    currentPlate.SplittedBeams.Add(new FramingBeam());
                                }
                            }
                            // Each kept or added beam takes its data from the freshly cut piece at
                            // the same index, so list order follows cut order along the segment.
                            for(int j=0; j < count; j++)
                            {
                                currentPlate.SplittedBeams[j].UpdateFrom(tp.Item2[j]);
                            }
                        }
                        else
                        {
                            DeleteSplits(doc, seg.ProfileCurve.FramingBeamsMngr.FramingBeams[i]);
                        }
                    }
                }
            }
        }

        public static void DeleteSplits(Document doc, FramingBeam framingBeam)
        {
            try
            {
                if (framingBeam != null && framingBeam.SplittedBeams != null)
                {
                    // Each split beam is removed from the document before the list is dropped, so
                    // the plate ends with SplittedBeams null rather than empty.
                    framingBeam.SplittedBeams.ForEach(x => x.RemoveBeam(doc));
                    framingBeam.SplittedBeams = null;
                }
            }
            catch { }
        }

        public static List<Tuple<int, List<FramingBeam>>> GetNeededSplits(Document doc, HorizontalFrameSegment segment)
        {
            /// Tuple.Item1 - is a plate number (in FramingBeamsManager) to which the FramingBeams belong from Tuple.Item2
            List<Tuple<int, List<FramingBeam>>> neededSplits = new List<Tuple<int, List<FramingBeam>>>();

            try
            {
                ///If this segment - is not a nogging then - segment.Splits == null
                if (segment?.Splits?.Splits != null && segment.Splits.Splits.Count > 0)
                {
                    // Null entries are dropped first; if only nulls were present, nothing is
                    // grouped and the result stays empty.
                    List<SegmentSplitInfo> neededSpl = segment.Splits.Splits.FindAll(x => x != null);
                    if (neededSpl.Any())
                    {
                        // Splits without a PlateNumber setting are left out of this grouping.
                        List<PlateSplitGroup<int, List<SegmentSplitInfo>>> groupedSplits = neededSpl.Where(x => x.Settings.ContainsKey(SettingsConstants.PlateNumber)).GroupBy(x => (int)x.Settings[SettingsConstants.PlateNumber]).Select(x => new PlateSplitGroup<int, List<SegmentSplitInfo>>(x.Key, x.ToList())).ToList();

                        // The group keyed -99 holds splits shared by all plates; it is taken out
                        // of the list and its splits are merged into every other group.
                        PlateSplitGroup<int, List<SegmentSplitInfo>> lastInGroupedSplits = groupedSplits.Find(x => x.PlateNumer == -99);

                        ///If some splits do not have a value of plate number, then they apply to all plates, 
                        ///so we copy them to all the other plates.
                        if (lastInGroupedSplits != null)
                        {
                            groupedSplits.RemoveAll(x => x.PlateNumer == -99);

                            foreach (PlateSplitGroup<int, List<SegmentSplitInfo>> gs in groupedSplits)
                            {
                                gs.Splits.AddRange(lastInGroupedSplits.Splits);
                            }

                            ///Plates that have no group of their own get a new group with the shared splits. 
                            if (groupedSplits.Count < segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count)
                            {
                                // One group is created per plate lacking one, each with its own copy of the
                                // shared list, so the groups do not share a single list.
                                for (int pCount = 0; pCount < segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count; pCount++)
                                {
                                    if (!groupedSplits.Any(x => x.PlateNumer == pCount))
                                    {
                                        groupedSplits.Add(new PlateSplitGroup<int, List<SegmentSplitInfo>>(pCount, lastInGroupedSplits.Splits.ToList()));
                                    }
                                }
                            }
                        }

                        try
                        {
                            // A plate number outside the manager's range throws here; the catch
                            // keeps the tuples gathered so far and skips the remaining groups.
                            foreach (PlateSplitGroup<int, List<SegmentSplitInfo>> spliGrp in groupedSplits)
                            {
                                FramingBeam currentPlatInSegment = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[spliGrp.PlateNumer];
                                List<FramingBeam> splitBeams = SplitSegment(doc, segment, spliGrp.Splits, currentPlatInSegment);
                                    
                                neededSplits.Add(new Tuple<int, List<FramingBeam>>(spliGrp.PlateNumer, splitBeams));
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }

            // Empty when the segment has no splits or a step before the inner loop failed;
            // Calculate then deletes the split beams of every plate.
            return neededSplits;
        }

        #endregion

        #region Helper methods

        private static List<FramingBeam> SplitSegment(Document doc, HorizontalFrameSegment segment, List<SegmentSplitInfo> splitData, FramingBeam segmentPlate)
        {
            List<FramingBeam> res = new List<FramingBeam>();
            try
            {
                if (segment != null && splitData != null)
                {
                    // Every piece lies on the segment's profile line, cut at the points where the
                    // split planes cross it.
                    Line segmentLine = segment.ProfileCurve.GetLine();

                    List<Tuple<XYZ, SegmentSplitInfo>> intersections = new List<Tuple<XYZ, SegmentSplitInfo>>();
                    foreach (SegmentSplitInfo spl in splitData)
                    {
                        if (spl.SplitPlane != null)
                        {
                            // Planes that give no intersection point are skipped; when none
                            // remain, the method returns an empty list.
                            var pr = spl.SplitPlane.LinePlaneIntersectionRealNotProjection(segmentLine);
                            if (pr != null)
                            {
                                intersections.Add(new Tuple<XYZ, SegmentSplitInfo>(pr, spl));
                            }
                        }
                    }

                    if (intersections.Count > 0)
                    {
                        TupleXYZComparer comparerNeg = new TupleXYZComparer(segmentLine.Direction, doc);
                        // Splits meeting the line at the same point collapse to one entry, and the
                        // rest are ordered with a comparer built from the line direction; the walk
                        // below cuts from the line's start through each point in that order.
                        intersections = intersections.DistinctByExt(x => x.Item1, new XYZEqualityComparer()).ToList();
                        intersections.Sort(comparerNeg);

                        XYZ prevPoint = CurveUtils.GetEndPoint(segmentLine , 0);

                        bool isStart = true;
                        StudsSplitsPlateInfo additionalNoggingInfo = null;

                        foreach (Tuple<XYZ, SegmentSplitInfo> pnt in intersections)
                        {
                            Line lineBound = null;
                            // Offset 0 cuts at the point itself, while a nonzero offset leaves a
                            // gap of that width centred on it. For a line from 0 to 10 with splits
                            // at 4 (offset 0) and 7 (offset 1), the pieces are 0–4 and 4–6.5, then
                            // 7.5–10 after the loop.
                            if (pnt.Item2.SplitOffset == 0)
                            {
                                lineBound = LineUtils.NewLineBound(prevPoint, pnt.Item1);
                                prevPoint = pnt.Item1;
                            }
                            else
                            {
                                double halfSplitOffset = pnt.Item2.SplitOffset / 2;
                                XYZ startPnt = pnt.Item1 + (segmentLine.Direction.Negate() * halfSplitOffset);
                                lineBound = LineUtils.NewLineBound(prevPoint, startPnt);
                                prevPoint = pnt.Item1 + (segmentLine.Direction * halfSplitOffset);
                            }

                            FramingBeam fb = new FramingBeam();
                            fb.LocationCurve = new SerializableCurve(lineBound);
                            // A piece ending at a nogging split is flagged at its end, and the
                            // next piece is flagged at its start through additionalNoggingInfo, so
                            // both sides of a nogging cut carry the information.
                            if(pnt.Item2.SplitReason == SplitReasons.NoggingSplit)
                            {
                                fb.SetEndSplitInfo(new StudsSplitsPlateInfo() { SplitReason = SplitReasons.NoggingSplit, SplitsAtStart = false });
                            }
                            if(additionalNoggingInfo != null && !isStart)
                            {
                                fb.SetStartSplitInfo(additionalNoggingInfo);
                            }
                            res.Add(fb);
                            isStart = false;

                            if (pnt.Item2.SplitReason == SplitReasons.NoggingSplit)
                            {
                                additionalNoggingInfo = new StudsSplitsPlateInfo();
                                additionalNoggingInfo.SplitReason = SplitReasons.NoggingSplit;
                                additionalNoggingInfo.SplitsAtStart = true;
                            }
                            else
                            {
                                // Any other split reason clears the pending flag so it is not
                                // carried past a non-nogging cut.
                                additionalNoggingInfo = null;
                            }
                        }

                        // The final piece runs from the last cut, or the far side of its gap, to
                        // the line's end, so n intersections give n+1 pieces.
                        var ln = LineUtils.NewLineBound(prevPoint, CurveUtils.GetEndPoint(segmentLine, 1));
                        FramingBeam last = new FramingBeam();
                        last.LocationCurve = new SerializableCurve(ln);
                        // The last piece gets its start info here because the loop's pending flag
                        // is never applied to it.
                        if (intersections.Last().Item2.SplitReason == SplitReasons.NoggingSplit)
                        {
                            last.SetStartSplitInfo(new StudsSplitsPlateInfo() { SplitReason = SplitReasons.NoggingSplit, SplitsAtStart = true });
                        }
                        res.Add(last);
                    }
                }
            }
            catch { }

            return res;
        }

        #endregion
    }
}
