/*
 * Turns split definitions into cut pieces of top and bottom plates and keeps the pieces stored on
 * each plate's framing beam in step with them. The public CalculateSplits entries filter T-join
 * and top/bottom plate splits by their SplitTop or SplitBottom flag, attach them to every segment
 * of the left and right groups, and then run Calculate per segment. Calculate asks GetNeededSplits
 * for the pieces of each plate. That method maps each split's plate number, the -99 all-plates
 * number or its plate row to an index in the segment's plate list, then calls SplitSegment, which
 * cuts the segment line at the split planes and tags each piece end with the reason for the cut.
 * Calculate then reuses, adds or removes stored pieces, and DeleteSplits clears plates left
 * without pieces. GetBoxesFomSplits and GetGapBox build gap boxes around split planes, apart from
 * this flow, and most methods swallow exceptions and return partial or empty results.
 */
using Autodesk.Revit.DB;

using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// No static fields are kept. Every method works on its arguments and on the objects reachable
    /// from them, and results are written back onto those segment and framing beam objects.
    /// </summary>
    public static class SplitPlateUtilities
    {
        /// <summary>
        /// Entry for top plates. Split lists are attached to both groups first, and pieces are
        /// calculated only afterwards, left group before right. plateCountOffset and plateRowOffset
        /// go unchanged to every segment of both groups. A null group or null Segments is skipped,
        /// but a null neededTJoinSplits makes FindAll throw, and the outer catch then ends the call
        /// with nothing calculated for either group.
        /// </summary>
        public static void CalculateSplits(Document doc, LeftProfileSegmentGroup<TopProfileSegment> neededtopLeftSegmentGroup,
        RightProfileSegmentGroup<TopProfileSegment> neededtopRightSegmentGroup,
         List<SegmentSplitInfo> neededTJoinSplits, List<SegmentSplitInfo> neededTopBottomPlateSplits, int plateCountOffset, int plateRowOffset, TotalFrame frame, StudType plateType)
        {
            try
            {
                if (neededtopLeftSegmentGroup?.Segments != null)
                {
                    // Each segment gets a fresh SegmentSplits, so splits attached by an earlier
                    // run are dropped before the new ones go on.
                    neededtopLeftSegmentGroup.Segments.ForEach(x => x.Splits = new SegmentSplits());
                    // Every segment is given the same filtered list of T-join splits. Only splits
                    // whose settings flag SplitTop as true apply to top plates.
                    neededtopLeftSegmentGroup.Segments.ForEach(y =>
                       y.Splits.Splits = neededTJoinSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitTop) && (bool)x.Settings[SettingsConstants.SplitTop]));

                    // This inner catch keeps a failure with the plate splits from stopping the
                    // method, which then goes on with the right group and the calculation below.
                    try
                    {
                        // A null plate split list is accepted here, unlike neededTJoinSplits, and
                        // simply adds nothing.
                        if (neededTopBottomPlateSplits != null)
                        {
                            // Plate splits are appended after the T-join splits. A failure here
                            // leaves the T-join splits in place.
                            neededtopLeftSegmentGroup.Segments.ForEach(y =>
                                y.Splits.Splits.AddRange(neededTopBottomPlateSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitTop) && (bool)x.Settings[SettingsConstants.SplitTop])));
                        }
                    }
                    catch { }
                }

                // The right group repeats the left group's steps with the same filter. FindAll
                // runs again for each lambda call, so every segment owns a separate list and a
                // later AddRange on one segment never reaches another.
                if (neededtopRightSegmentGroup?.Segments != null)
                {
                    neededtopRightSegmentGroup.Segments.ForEach(x => x.Splits = new SegmentSplits());
                    neededtopRightSegmentGroup.Segments.ForEach(y =>
                       y.Splits.Splits = neededTJoinSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitTop) && (bool)x.Settings[SettingsConstants.SplitTop]));

                    try
                    {
                        if (neededTopBottomPlateSplits != null)
                        {
                            neededtopRightSegmentGroup.Segments.ForEach(y =>
                                y.Splits.Splits.AddRange(neededTopBottomPlateSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitTop) && (bool)x.Settings[SettingsConstants.SplitTop])));
                        }
                    }
                    catch { }
                }

                // Calculation starts only after both groups have their splits. An exception while
                // attaching to the right group therefore also skips the left group's calculation.
                if (neededtopLeftSegmentGroup?.Segments != null)
                {
                    CalculateSplits(doc, neededtopLeftSegmentGroup.Segments, plateCountOffset, plateRowOffset, frame, plateType);
                }
                if (neededtopRightSegmentGroup?.Segments != null)
                {
                    CalculateSplits(doc, neededtopRightSegmentGroup.Segments, plateCountOffset, plateRowOffset, frame, plateType);
                }

            }
            catch { }
        }

        /// <summary>
        /// Bottom counterpart of the top entry. Both groups are read from bottomProfileModel,
        /// splits are filtered by SplitBottom, and uncut segments are calculated as well. A null
        /// bottomProfileModel throws at once and the outer catch ends the call with nothing done.
        /// </summary>
        public static void CalculateSplits(Document doc, BottomProfileModel bottomProfileModel, List<SegmentSplitInfo> neededTJoinSplits,
         List<SegmentSplitInfo> neededTopBottomPlateSplits, int plateCountOffset, int plateRowOffset, TotalFrame frame, StudType plateType)
        {
            try
            {
                LeftProfileSegmentGroup<BottomProfileSegment> neededBottomLeftSegmentGroup = bottomProfileModel.LeftSegmentGroup;
                RightProfileSegmentGroup<BottomProfileSegment> neededBottomRightSegmentGroup = bottomProfileModel.RightSegmentGroup;
                // Unlike the top method, each group's uncut segments are calculated right after
                // its splits are attached. Uncut pieces are therefore built before any regular
                // segment of either group.
                if (neededBottomLeftSegmentGroup?.Segments != null)
                {
                    neededBottomLeftSegmentGroup.Segments.ForEach(x => x.Splits = new SegmentSplits());
                    // Same as the top case, but filtered by the SplitBottom flag.
                    neededBottomLeftSegmentGroup.Segments.ForEach(y =>
                       y.Splits.Splits = neededTJoinSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitBottom) && (bool)x.Settings[SettingsConstants.SplitBottom]));

                    try
                    {
                        if (neededTopBottomPlateSplits != null)
                        {
                            neededBottomLeftSegmentGroup.Segments.ForEach(y =>
                                y.Splits.Splits.AddRange(neededTopBottomPlateSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitBottom) && (bool)x.Settings[SettingsConstants.SplitBottom])));
                        }
                    }
                    catch { }

                    // An uncut bottom segment gets the same split list as its owner, and it is
                    // calculated with zero offsets because its plate indices start at 0.
                    List<BottomProfileSegment> bottomLesftSegmentsWithUncutSegment =
                        neededBottomLeftSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment);
                    if (bottomLesftSegmentsWithUncutSegment.Any())
                    {
                        foreach (BottomProfileSegment btmSegWithUncut in bottomLesftSegmentsWithUncutSegment)
                        {
                            // The same SegmentSplits object is assigned, not a copy, so any later
                            // change to the owner's splits also shows in the uncut segment.
                            btmSegWithUncut.UnCutSegment.Splits = btmSegWithUncut.Splits;
                            // Calculate has no catch of its own. An exception here goes to the
                            // outer catch, which skips the remaining uncut segments and both group
                            // calculations.
                            Calculate(doc, btmSegWithUncut.UnCutSegment, 0, 0, frame, plateType);
                        }
                    }
                }
                if (neededBottomRightSegmentGroup?.Segments != null)
                {
                    neededBottomRightSegmentGroup.Segments.ForEach(x => x.Splits = new SegmentSplits());
                    neededBottomRightSegmentGroup.Segments.ForEach(y =>
                       y.Splits.Splits = neededTJoinSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitBottom) && (bool)x.Settings[SettingsConstants.SplitBottom]));

                    try
                    {
                        if (neededTopBottomPlateSplits != null)
                        {
                            neededBottomRightSegmentGroup.Segments.ForEach(y =>
                                y.Splits.Splits.AddRange(neededTopBottomPlateSplits.FindAll(x => x?.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitBottom) && (bool)x.Settings[SettingsConstants.SplitBottom])));
                        }
                    }
                    catch { }

                    // Same steps as the left side. The right group's uncut segments share the
                    // right group's filtered splits.
                    var bottomRightSegmentsWithUncutSegment =
                        neededBottomRightSegmentGroup.Segments.FindAll(x => x.UnCutSegment != null && x.PlaceUncutSegment);
                    if (bottomRightSegmentsWithUncutSegment.Any())
                    {
                        foreach (var btmSegWithUncut in bottomRightSegmentsWithUncutSegment)
                        {
                            btmSegWithUncut.UnCutSegment.Splits = btmSegWithUncut.Splits;
                            Calculate(doc, btmSegWithUncut.UnCutSegment, 0, 0, frame, plateType);
                        }
                    }
                }

                // Regular segments of each group are calculated with the caller's offsets, left
                // group first.
                if (neededBottomLeftSegmentGroup?.Segments != null)
                {
                    CalculateSplits(doc, neededBottomLeftSegmentGroup.Segments, plateCountOffset, plateRowOffset, frame, plateType);
                }
                if (neededBottomRightSegmentGroup?.Segments != null)
                {
                    CalculateSplits(doc, neededBottomRightSegmentGroup.Segments, plateCountOffset, plateRowOffset, frame, plateType);
                }
            }
            catch { }
        }

        /// <summary>
        /// Calculates each top segment in list order with the same offsets. An exception in one
        /// segment stops the rest of this list, but the catch lets the caller go on to the next
        /// group.
        /// </summary>
        public static void CalculateSplits(Document doc, List<TopProfileSegment> segments, int plateCountOffset, int plateRowOffset, TotalFrame frame, StudType plateType)
        {
            try
            {
                if (segments != null)
                {
                    foreach (TopProfileSegment segment in segments)
                    {
                        Calculate(doc, segment, plateCountOffset, plateRowOffset, frame, plateType);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Private bottom counterpart of the list method above, with the same behaviour on
        /// exceptions.
        /// </summary>
        private static void CalculateSplits(Document doc, List<BottomProfileSegment> segments, int plateCountOffset, int plateRowOffset, TotalFrame frame, StudType plateType)
        {
            try
            {
                if (segments != null)
                {
                    foreach (BottomProfileSegment segment in segments)
                    {
                        Calculate(doc, segment, plateCountOffset, plateRowOffset, frame, plateType);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Brings the stored split pieces of every plate in the segment in line with the newly
        /// computed splits. A plate with no computed splits has its old pieces deleted. Plates that
        /// already carry split pieces are reprocessed even without split data, so that stale pieces
        /// get removed.
        /// </summary>
        private static void Calculate(Document doc, ProfileSegment seg, int plateCountOffset, int plateRowOffset, TotalFrame frame, StudType plateType)
        {
            // A null segment is ignored. This method has no catch, so any exception goes up to the
            // caller's catch.
            if (seg != null)
            {
                // True when any plate of the segment still holds at least one piece. Example:
                // Splits is null and plate 2 has three pieces. GetNeededSplits then returns an
                // empty list, the loop below calls DeleteSplits on every plate, and plate 2's list
                // ends up null.
                bool alreadyHaveCreatedPlateBecauseOfCustomTJoins =
                    seg.ProfileCurve?.FramingBeamsMngr?.FramingBeams != null &&
                        seg.ProfileCurve.FramingBeamsMngr.FramingBeams.Any(x => x.SplittedBeams != null && x.SplittedBeams.Count > 0);
                // With null Splits and no existing pieces, the segment is left untouched, and
                // nothing is created or deleted.
                if (seg.Splits != null || alreadyHaveCreatedPlateBecauseOfCustomTJoins)
                {
                    // The plate numbers GetNeededSplits returns are already local to this
                    // segment's plate list.
                    List<Tuple<int, List<DataClasses.FramingBeam>>> plateNumberAndFramingBeams =
                        GetNeededSplits(doc, seg, plateCountOffset, plateRowOffset, frame, plateType);
                    // Each plate of the segment is visited. It either has its pieces reconciled
                    // or, when no entry carries its index, has them deleted.
                    for (int i = 0; i < seg.ProfileCurve.FramingBeamsMngr.FramingBeams.Count; i++)
                    {
                        // Returned plate numbers are local. Plate index 0 of this segment is found
                        // under number 0 whatever the offset.
                        if (plateNumberAndFramingBeams.Any(x => x.Item1 == i))
                        {
                            DataClasses.FramingBeam framingBeam = seg.ProfileCurve.FramingBeamsMngr.FramingBeams[i];
                            // If more than one entry carries index i, Find takes the first one and
                            // ignores the others.
                            Tuple<int, List<DataClasses.FramingBeam>> plateNumerAndFramingBeam =
                                plateNumberAndFramingBeams.Find(x => x.Item1 == i);
                            // plateCount is 0 when SplitSegment found no intersections. The
                            // surplus branch below then removes every existing piece and leaves an
                            // empty list that is not null.
                            int plateCount = plateNumerAndFramingBeam.Item2.Count;
                            if (framingBeam.SplittedBeams == null)
                            {
                                framingBeam.SplittedBeams = new List<FramingBeam>();
                            }
                            // Pieces are reused in place rather than recreated, so existing model
                            // elements keep their identity. Surplus pieces are removed from the
                            // document first, and only then dropped from the list.
                            if (framingBeam.SplittedBeams.Count > plateCount)
                            {
                                // Example: 5 stored pieces and plateCount 3. Pieces 3 and 4 are
                                // removed from the document, then RemoveRange(3, 2) drops them
                                // from the list, leaving 3.
                                for (int k = plateCount; k < framingBeam.SplittedBeams.Count; k++)
                                {
                                    framingBeam.SplittedBeams[k].RemoveAll(doc);
                                }
                                // Must run after the RemoveAll loop. Removing the range first
                                // would lose the elements without deleting them from the document.
                                framingBeam.SplittedBeams.RemoveRange(plateCount, framingBeam.SplittedBeams.Count - plateCount);
                            }
                            else if (framingBeam.SplittedBeams.Count < plateCount)
                            {
                                // Missing pieces are added empty and filled by UpdateFrom below.
                                // Afterwards SplittedBeams.Count equals plateCount.
                                for (int k = framingBeam.SplittedBeams.Count; k < plateCount; k++)
                                {
                                    framingBeam.SplittedBeams.Add(new DataClasses.FramingBeam());
                                }
                            }
                            // Piece j takes its data from the j-th computed piece, so stored
                            // pieces follow the order SplitSegment produced, from the line's start
                            // to its end.
                            for (int j = 0; j < plateCount; j++)
                            {
                                framingBeam.SplittedBeams[j].UpdateFrom(plateNumerAndFramingBeam.Item2[j]);
                            }
                        }
                        else
                        {
                            // A plate with no computed entry loses all its pieces, and its
                            // SplittedBeams becomes null rather than empty.
                            DeleteSplits(doc, seg.ProfileCurve.FramingBeamsMngr.FramingBeams[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every piece of the plate from the document and sets SplittedBeams to null. A
        /// null plate or null list does nothing. If RemoveAll throws for one piece, the later
        /// pieces are not removed, the list stays set, and the exception is swallowed.
        /// </summary>
        public static void DeleteSplits(Document doc, FramingBeam framingBeam)
        {
            try
            {
                if (framingBeam?.SplittedBeams != null)
                {
                    framingBeam.SplittedBeams.ForEach(x => x.RemoveAll(doc));
                    framingBeam.SplittedBeams = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds the split pieces for each plate of the segment, as pairs of plate index and
        /// pieces. Plate numbers in the split settings count across all plates of the frame, so
        /// they are shifted by plateCountOffset to index this segment's plate list. When only
        /// all-plates splits (-99) exist, the entries are built per plate of the segment and no
        /// offset is applied. Either way the returned plate numbers are local to the segment.
        /// </summary>
        public static List<Tuple<int, List<DataClasses.FramingBeam>>>
            GetNeededSplits(Document doc, ProfileSegment segment, int plateCountOffset, int plateRowOffset, TotalFrame frame, StudType plateType)
        {
            // retVal is returned even after a failure, holding the entries added before it, so an
            // empty result can mean either no splits or an error.
            var retVal = new List<Tuple<int, List<DataClasses.FramingBeam>>>();

            try
            {
                if (segment?.Splits?.Splits != null && segment.Splits.Splits.Count > 0)
                {
                    // FindAll gives a new list, so the RemoveAll in step 1 changes only this copy
                    // and never the segment's own split list.
                    List<SegmentSplitInfo> segmentLayerSplitInfos = segment.Splits.Splits.FindAll(x => x != null);
                    if (segmentLayerSplitInfos.Any())
                    {
                        // block is null when the plate setting is missing or carries no Block. Row
                        // splits then go through their PlateNumber, if they have one, and step 3
                        // is skipped.
                        CustomConnectionBase block = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, frame, plateType)?.Block;

                        //step 1 - group the row splits by plate row number
                        List<RowNumberAndSplits<int, List<SegmentSplitInfo>>> rowSplitInfos = segmentLayerSplitInfos
                                                                .Where(x => x.Settings.ContainsKey(SettingsConstants.PlateRowNumber))
                                                                .GroupBy(x => (int)x.Settings[SettingsConstants.PlateRowNumber])
                                                                .Select(x => new RowNumberAndSplits<int, List<SegmentSplitInfo>>(x.Key, x.ToList()))
                                                                .ToList();
                        // Row splits are removed from the per-plate grouping only when a block
                        // exists to map rows to plates. Without a block they stay and are grouped
                        // by PlateNumber like any other split.
                        if (block != null)
                        {
                            // Example: a split with PlateRowNumber 1 and PlateNumber 4 is dropped
                            // here from the plate grouping, so it reaches plates only through row
                            // 1 in step 3.
                            segmentLayerSplitInfos.RemoveAll(x => x.Settings.ContainsKey(SettingsConstants.PlateRowNumber));
                        }

                        // Splits without a PlateNumber setting are left out of this grouping.
                        List<PlateNumberAndSplits> plateNumberAndSplits = segmentLayerSplitInfos
                                                                .Where(x => x.Settings.ContainsKey(SettingsConstants.PlateNumber))
                                                                .GroupBy(x => (int)x.Settings[SettingsConstants.PlateNumber])
                                                                .Select(x => new PlateNumberAndSplits()
                                                                {
                                                                    PlateNumer = x.Key,
                                                                    Splits = x.ToList()
                                                                })
                                                                .ToList();

                        //step 2 - splits with plate number -99 belong to every plate
                        PlateNumberAndSplits allPlatesSplits = plateNumberAndSplits.Find(x => x.PlateNumer == -99);
                        // useOffset stays true unless the -99-only case below builds local plate
                        // indices directly.
                        bool useOffset = true;
                        // Example with plate numbers 4, 5 and -99: the -99 group is removed and
                        // its splits are appended to the groups of 4 and 5. A plate with no
                        // numbered split of its own gets none of the -99 splits in this case.
                        if (allPlatesSplits != null)
                        {
                            // When -99 is the only plate number, one entry per plate of the
                            // segment is created. Those indices are already local, so offsets are
                            // switched off.
                            plateNumberAndSplits.RemoveAll(x => x.PlateNumer == -99);
                            foreach (PlateNumberAndSplits pns in plateNumberAndSplits)
                            {
                                pns.Splits.AddRange(allPlatesSplits.Splits);
                            }
                            if (plateNumberAndSplits.Count == 0)
                            {
                                // One entry per plate of the segment, each with its own copy of
                                // the -99 list, so a later AddRange on one entry does not reach
                                // the others.
                                for (int p = 0; p < segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count; p++)
                                {
                                    plateNumberAndSplits.Add(new PlateNumberAndSplits()
                                    {
                                        PlateNumer = p,
                                        Splits = allPlatesSplits.Splits.ToList()
                                    });
                                }
                                // Zeroing plateCountOffset also makes step 3 use offset 0, because
                                // its plateOffset starts from this value and useOffset blocks the
                                // cover and pad replacement there.
                                plateCountOffset = 0;
                                useOffset = false;
                            }
                        }

                        try
                        {
                            // This loop runs before step 3, so the entries added there are already
                            // local and are not shifted again.
                            foreach (PlateNumberAndSplits pns in plateNumberAndSplits)
                            {
                                // Example: plateCountOffset 3 and PlateNumer 5. The entry becomes
                                // local plate 2.
                                int plateOffset = plateCountOffset;
                                // For top covers and bottom pads, the offset is the plate count of
                                // the associated top or bottom plate segment, rather than
                                // plateCountOffset.
                                if (useOffset && StudTypeUtilities.IsTopCoverOrBottomPad(plateType))
                                {
                                    // The associated segment and its plate count are looked up
                                    // again for every entry, with the same arguments each time.
                                    plateOffset = PlateFrameExtensionUtils.GetPlateCount(frame,
                                                        ProfileSegmentUtils.GetAssociatedTopBottomPlateSegmentFromPadOrCover(frame, segment, plateType),
                                                        StudTypeUtilities.GetTopBottomPlateFromPadCover(plateType));
                                }

                                // A number below the offset is left unchanged. It then fails the
                                // range check in step 4 only if it lies outside the plate list.
                                if (pns.PlateNumer >= plateOffset)
                                {
                                    pns.PlateNumer = pns.PlateNumer - plateOffset;//in this splitting plate number is related to all plates not the current segments , so if we want to split by index in plate list , we need to extract count from offset
                                }
                            }
                        }
                        catch
                        {

                        }
                        //step 3 - add the row splits to the plates of each row
                        try
                        {
                            // Row splits are used only when step 1 found some and a block exists.
                            // Without a block, row splits stayed in the plate grouping and this
                            // step adds nothing.
                            if (rowSplitInfos.Any() && block != null)
                            {
                                // The result is keyed by row number, and each key holds plates
                                // with a PlateNumber. Both are matched below against the splits'
                                // row numbers and the local plate numbers.
                                Dictionary<int, List<PlateNumberAndItem<DataClasses.FramingBeam>>> plateRowNumberAndFramingBeams =
                                               CustomJoinToBeamsBinder.BindRowNumbersToFramingBeams(segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams, block, doc);
                                // plateOffset follows the same rule as in step 2, so the shift
                                // added below and the one subtracted in the lookup are equal.
                                int plateOffset = plateCountOffset;
                                if (useOffset && StudTypeUtilities.IsTopCoverOrBottomPad(plateType))
                                {
                                    plateOffset = PlateFrameExtensionUtils.GetPlateCount(frame,
                                                        ProfileSegmentUtils.GetAssociatedTopBottomPlateSegmentFromPadOrCover(frame, segment, plateType),
                                                        StudTypeUtilities.GetTopBottomPlateFromPadCover(plateType));
                                }
                                // plateRowOffset is replaced for any top cover or bottom pad, even
                                // when useOffset is false, by the row count of the associated top
                                // or bottom plate segment.
                                if (StudTypeUtilities.IsTopCoverOrBottomPad(plateType))
                                {
                                    plateRowOffset = PlateFrameExtensionUtils.GetPlateRowCount(frame,
                                                        ProfileSegmentUtils.GetAssociatedTopBottomPlateSegmentFromPadOrCover(frame, segment, plateType),
                                                        StudTypeUtilities.GetTopBottomPlateFromPadCover(plateType));
                                }

                                // Bound plate numbers are made global here, then made local again
                                // in the lookup below by subtracting plateOffset.
                                plateRowNumberAndFramingBeams.Values.ForEachExt(kvp => kvp.ForEach(x => x.PlateNumber += plateOffset));
                                // Example: plateRowOffset 2, binder key 0, and a bound plate with
                                // PlateNumber 1 and plateOffset 3. The row matches splits with
                                // PlateRowNumber 2, and the plate number becomes 4, which is
                                // looked up as 1.
                                foreach (KeyValuePair<int, List<PlateNumberAndItem<DataClasses.FramingBeam>>> rowWithFramingBeams in plateRowNumberAndFramingBeams)
                                {
                                    // Row keys from the binder are local, and they are shifted by
                                    // plateRowOffset to match the split's PlateRowNumber.
                                    RowNumberAndSplits<int, List<SegmentSplitInfo>> rowSplitInfo = rowSplitInfos.Find(x => x.PlateRowNumer == plateRowOffset + rowWithFramingBeams.Key);
                                    // A row with no matching row splits adds nothing for its
                                    // plates.
                                    if (rowSplitInfo != null)
                                    {
                                        foreach (PlateNumberAndItem<DataClasses.FramingBeam> plateNumberAndFramingBeam in rowWithFramingBeams.Value)
                                        {
                                            //caculate Splits for current row
                                            PlateNumberAndSplits plateNumAndSplits = plateNumberAndSplits.FirstOrDefault(x => x.PlateNumer == plateNumberAndFramingBeam.PlateNumber - plateOffset);
                                            // When the plate already has an entry, for example
                                            // from a PlateNumber split, the row's splits are
                                            // appended to that entry's list.
                                            if (plateNumAndSplits != null)
                                            {
                                                plateNumAndSplits.Splits.AddRange(rowSplitInfo.Splits);
                                            }
                                            else
                                            {
                                                // This new entry shares the row's split list, so
                                                // later AddRange calls on it also change
                                                // rowSplitInfo.Splits.
                                                plateNumberAndSplits.Add(new PlateNumberAndSplits()
                                                {
                                                    PlateNumer = plateNumberAndFramingBeam.PlateNumber - plateOffset,
                                                    Splits = rowSplitInfo.Splits
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                        //step 4 - do actual splitting
                        try
                        {
                            // Entries are processed in list order, numbered plates first and then
                            // entries added for rows, so retVal keeps that order rather than plate
                            // order.
                            foreach (PlateNumberAndSplits pns in plateNumberAndSplits)
                            {
                                int plateNumer = pns.PlateNumer;
                                // Out-of-range plate numbers are skipped silently and produce no
                                // pieces.
                                if (plateNumer >= 0 && plateNumer < segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count)
                                {
                                    DataClasses.FramingBeam segmentPlate = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[plateNumer];
                                    // An empty result still produces an entry, and Calculate then
                                    // removes all pieces of that plate.
                                    List<DataClasses.FramingBeam> splitPlates = SplitSegment(doc, segment, pns.Splits, segmentPlate);
                                    retVal.Add(new Tuple<int, List<DataClasses.FramingBeam>>(pns.PlateNumer, splitPlates));
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch { }
            return retVal;
        }
        /// <summary>
        /// Mutable holder for one plate's splits. PlateNumer starts as the number from the settings
        /// and is rewritten in place to a local index, and Splits may be the same list as a row's
        /// split list.
        /// </summary>
        class PlateNumberAndSplits
        {
            public int PlateNumer;
            public List<SegmentSplitInfo> Splits;
        }

        /// <summary>
        /// Cuts the segment line at each split plane, in order along the line, and tags every piece
        /// end with the reason for the split there. Returns an empty list when there are no
        /// intersections, so the plate then loses its pieces.
        /// </summary>
        private static List<DataClasses.FramingBeam> SplitSegment(Document doc, ProfileSegment segment,
                                                      List<SegmentSplitInfo> splitData,
                                                      DataClasses.FramingBeam segmentPlate)
        {
            // retVal is returned even after an exception, holding the pieces made so far, which
            // Calculate then stores.
            List<DataClasses.FramingBeam> retVal = new List<DataClasses.FramingBeam>();
            try
            {
                if (segment != null && splitData != null)
                {
                    // The segment's profile curve is used as a straight line, and pieces are cut
                    // from its start point (end 0) towards its end point (end 1).
                    Line line = segment.ProfileCurve.GetLine();

                    // Save the split data with each intersection point so we can retrieve it in the order of the points.
                    List<Tuple<XYZ, SegmentSplitInfo>> segmentSplits = new List<Tuple<XYZ, SegmentSplitInfo>>();
                    foreach (SegmentSplitInfo split in splitData)
                    {
                        // A split without a plane, or one whose intersection call returns null, is
                        // dropped and produces no cut.
                        if (split.SplitPlane != null)
                        {
                            XYZ intersection = split.SplitPlane.LinePlaneIntersectionRealNotProjection(line);
                            if (intersection != null)
                            {
                                segmentSplits.Add(new Tuple<XYZ, SegmentSplitInfo>(intersection, split));
                            }
                        }
                    }

                    if (segmentSplits.Count > 0)
                    {
                        // The points are sorted along the line direction so that pieces are
                        // produced from start to end.
                        segmentSplits = segmentSplits
                          .OrderBy(x => x, new TupleXYZComparer(line.Direction, doc))
                          .ToList();

                        // runningPoint is where the next piece starts. It moves to each cut, or
                        // past it by half the split offset when there is a gap.
                        XYZ runningPoint = CurveUtils.GetEndPoint(line, 0);
                        // isFirstProfile stays true until the first piece is actually added, so
                        // skipped pieces do not count.
                        bool isFirstProfile = true;
                        // prevSplit is set only when a piece is skipped and is never cleared, so
                        // after one skip it keeps pointing to that split for every later piece.
                        SegmentSplitInfo prevSplit = null;
                        // splitData1 holds the start info built at the split of the previous added
                        // piece, or null after a split of neither reason. Skipped pieces do not
                        // change it.
                        StudsSplitsPlateInfo splitData1 = null;
                        foreach (Tuple<XYZ, SegmentSplitInfo> foundSegmentSplit in segmentSplits)
                        {
                            // Example: a line from 0 to 10 along X, with a zero-offset split at 3
                            // and a split of offset 0.2 at 7, gives pieces 0 to 3 and 3 to 6.9,
                            // then the tail 7.1 to 10 after the loop.
                            Line newLine = null;
                            // A split with zero offset cuts at a point. A split with offset leaves
                            // a gap of SplitOffset centred on the point. For example, offset 0.2
                            // ends this piece 0.1 before the point and starts the next one 0.1
                            // after it.
                            if (foundSegmentSplit.Item2.SplitOffset == 0)
                            {
                                newLine =
                                    BelveTra.Geometry.LineUtils.NewLineBound(runningPoint, foundSegmentSplit.Item1);


                                // A degenerate piece (null line) is skipped, but it is remembered
                                // as prevSplit so that its lengthening data still reaches the next
                                // piece's start.
                                if (newLine is null)
                                {
                                    prevSplit = foundSegmentSplit.Item2;
                                    continue;
                                }

                                // The next piece starts exactly at the cut, so neighbouring pieces
                                // share this point.
                                runningPoint = foundSegmentSplit.Item1;
                            }
                            else
                            {
                                double offsetHalf = foundSegmentSplit.Item2.SplitOffset / 2;
                                XYZ halfOff = foundSegmentSplit.Item1 + line.Direction.Negate() * offsetHalf;
                                newLine =
                                    BelveTra.Geometry.LineUtils.NewLineBound(runningPoint, halfOff);
                                // When this piece is skipped, runningPoint does not move past the
                                // gap, so the next piece starts at the old point and spans this
                                // gap.
                                if (newLine is null)
                                {
                                    prevSplit = foundSegmentSplit.Item2;
                                    continue;
                                }
                                // Half the gap lies on each side of the cut, so no piece covers
                                // the SplitOffset around it.
                                runningPoint = foundSegmentSplit.Item1 + line.Direction * offsetHalf;
                            }

                            // Start info for this piece, built from this split's reason.
                            // studsSplitsPlateInfo is used for a plate split, or after a skipped
                            // plate split, and tJoinGapSplitInfo for a gap split.
                            StudsSplitsPlateInfo studsSplitsPlateInfo = null;
                            TJoinGapSplitInfo tJoinGapSplitInfo = null;

                            // AutoPlateSplitData comes from prevSplit, so it is null unless some
                            // earlier piece was skipped.
                            if (foundSegmentSplit.Item2.SplitReason == SplitReasons.TopBottomPlateSplit)
                            {
                                studsSplitsPlateInfo = new StudsSplitsPlateInfo()
                                {
                                    SplitReason = SplitReasons.TopBottomPlateSplit,
                                    SplitsAtStart = true,
                                    AutoPlateSplitData =
                                        prevSplit?.GetSplitLengtheningData()
                                };
                            }
                            else if (foundSegmentSplit.Item2.SplitReason == SplitReasons.GapInLayer)
                            {
                                tJoinGapSplitInfo = new TJoinGapSplitInfo()
                                {
                                    SplitReason = SplitReasons.GapInLayer,
                                    SplitsAtStart = true
                                };
                                // Frame-end data is copied only when the split holds settings from
                                // a T-join instance. Otherwise it stays unset.
                                if (foundSegmentSplit.Item2.HasSetting(SettingsConstants.SettingsFromTJoinInstance))
                                {
                                    tJoinGapSplitInfo.FrameEndSplitData = foundSegmentSplit.Item2.GetSerializedSetting<FrameJoinSplitData>
                                                                                                (SettingsConstants.SettingsFromTJoinInstance);
                                        
                                }
                            }
                            else
                            {
                                // For a split of any other reason, plate-split start info is still
                                // built when the last skipped split was a plate split.
                                if (prevSplit?.SplitReason == SplitReasons.TopBottomPlateSplit)
                                {
                                    studsSplitsPlateInfo = new StudsSplitsPlateInfo()
                                    {
                                        SplitReason = SplitReasons.TopBottomPlateSplit,
                                        SplitsAtStart = true,
                                        AutoPlateSplitData = prevSplit.GetSplitLengtheningData()
                                    };
                                }
                            }

                            // Each piece is a new FramingBeam holding only its curve and its end
                            // info. Calculate copies it into the stored piece with UpdateFrom.
                            DataClasses.FramingBeam newFramingBeam = new DataClasses.FramingBeam();
                            newFramingBeam.LocationCurve = new SerializableCurve(newLine);
                            // The piece's end info records the reason of the split that ends it.
                            if (foundSegmentSplit.Item2.SplitReason == SplitReasons.TopBottomPlateSplit)
                            {
                                StudsSplitsPlateInfo splitdata = new StudsSplitsPlateInfo()
                                {
                                    SplitReason = SplitReasons.TopBottomPlateSplit,
                                    SplitsAtStart = false
                                };
                                // Frame-end data from the left wall end goes only on the end of
                                // the first added piece, the one that starts at the segment's
                                // start point.
                                if(isFirstProfile)
                                {
                                    if(foundSegmentSplit.Item2.HasSetting(SettingsConstants.SplitIsFromLeftWallEnd))
                                    {
                                        if(foundSegmentSplit.Item2.GetSettingBool(SettingsConstants.SplitIsFromLeftWallEnd))
                                        {
                                            splitdata.FrameEndSplitData = foundSegmentSplit.Item2.GetSerializedSetting<FrameJoinSplitData>
                                                                                                    (SettingsConstants.SplitFromFrameEndSettings);
                                        }
                                    }
                                }
                                // Unlike the start info, the end takes the lengthening data of its
                                // own split.
                                splitdata.AutoPlateSplitData = foundSegmentSplit.Item2.GetSplitLengtheningData();
                                newFramingBeam.SetEndSplitInfo(splitdata);
                            }
                            else if (foundSegmentSplit.Item2.SplitReason == SplitReasons.GapInLayer)
                            {
                                TJoinGapSplitInfo splitInfo = new TJoinGapSplitInfo()
                                {
                                    SplitReason = SplitReasons.GapInLayer,
                                    SplitsAtStart = false
                                };
                                if (foundSegmentSplit.Item2.HasSetting(SettingsConstants.SettingsFromTJoinInstance))
                                {
                                    splitInfo.FrameEndSplitData = foundSegmentSplit.Item2.GetSerializedSetting<FrameJoinSplitData>
                                                                                                (SettingsConstants.SettingsFromTJoinInstance);

                                }
                                newFramingBeam.SetEndGapInLayerSplitInfo(splitInfo);
                            }
                            else
                            {
                                // A split of any other reason gives a plain T-join end.
                                newFramingBeam.SetTJoinSimpleEndSplitInfo();
                            }

                            // The start info of a piece comes from splitData1, the reason recorded
                            // at the previous split. The first piece never gets start info,
                            // because it starts at the segment end.
                            if (studsSplitsPlateInfo != null && !isFirstProfile)
                            {
                                // After a gap split, the start keeps that gap info. In every other
                                // case, including a null splitData1, the new plate-split info is
                                // used.
                                if (!(splitData1 is TJoinGapSplitInfo))
                                {
                                    newFramingBeam.SetStartSplitInfo(studsSplitsPlateInfo);
                                }
                                else if(splitData1 is TJoinGapSplitInfo)
                                {
                                    newFramingBeam.SetStarGapInLayertSplitInfo(splitData1 as TJoinGapSplitInfo);
                                }
                            }

                            // For a gap split that follows a gap split, the start takes the
                            // current split's gap info. After a plate split, it takes the info
                            // stored at that split.
                            if (tJoinGapSplitInfo != null && !isFirstProfile)
                            {
                                if (splitData1 is TJoinGapSplitInfo)
                                {
                                    newFramingBeam.SetStarGapInLayertSplitInfo(tJoinGapSplitInfo);
                                }
                                else if (splitData1 != null)
                                {
                                    newFramingBeam.SetStartSplitInfo(splitData1);
                                }
                            }

                            // After a split of neither reason, the start is set to a plain T-join
                            // start. This also runs when a plate-split start was set just above,
                            // since both checks can pass for the same piece.
                            if (splitData1 == null && !isFirstProfile)
                            {
                                newFramingBeam.SetTJoinSimpleStartSplitInfo();
                            }

                            retVal.Add(newFramingBeam);
                            // Every piece added after this one is treated as a later piece for
                            // start info.
                            isFirstProfile = false;

                            // The reason at this split is remembered as the start reason of the
                            // following piece.
                            if (foundSegmentSplit.Item2.SplitReason == SplitReasons.TopBottomPlateSplit)
                            {
                                splitData1 = studsSplitsPlateInfo;
                            }
                            else if(foundSegmentSplit.Item2.SplitReason == SplitReasons.GapInLayer)
                            {
                                splitData1 = tJoinGapSplitInfo;
                            }
                            else
                            {
                                // A split of another reason clears the remembered info, even when
                                // studsSplitsPlateInfo was built from prevSplit.
                                splitData1 = null;
                            }
                        }

                        // The tail runs from the last cut, or from past the last gap, to the
                        // line's end point.
                        Line lastLine = BelveTra.Geometry.LineUtils.NewLineBound(runningPoint, CurveUtils.GetEndPoint(line, 1));
                        // The tail piece is added only if it differs from the whole line, which
                        // means at least one cut actually fell inside the line.
                        if (lastLine != null && !CurveUtils.IsCurvesEqual(line, lastLine, 0.0001))
                        {
                            // Example: if every piece in the loop was skipped, runningPoint is
                            // still the start point, the tail equals the whole line and nothing is
                            // added, so the plate ends with no pieces.
                            DataClasses.FramingBeam lastFramingBeam = new DataClasses.FramingBeam();
                            lastFramingBeam.LocationCurve = new SerializableCurve(lastLine);
                            // The tail's start info comes from the last split in sorted order,
                            // even when that split's own piece was skipped.
                            if (segmentSplits.Last().Item2.SplitReason == SplitReasons.TopBottomPlateSplit)
                            {
                                StudsSplitsPlateInfo splitdata = new StudsSplitsPlateInfo()
                                {
                                    SplitReason = SplitReasons.TopBottomPlateSplit,
                                    SplitsAtStart = true
                                };
                                // Frame-end data is attached here only for a split that is not
                                // from the left wall end. Left-end data goes on the first piece's
                                // end instead.
                                if(segmentSplits.Last().Item2.HasSetting(SettingsConstants.SplitIsFromLeftWallEnd))
                                {
                                    if(!segmentSplits.Last().Item2.GetSettingBool(SettingsConstants.SplitIsFromLeftWallEnd))
                                    {
                                        splitdata.FrameEndSplitData = segmentSplits.Last().Item2.GetSerializedSetting<FrameJoinSplitData>
                                                                                                    (SettingsConstants.SplitFromFrameEndSettings);
                                    }
                                }
                                // The tail takes the lengthening data of the last split, the same
                                // data the piece before it got on its end if that piece was added.
                                splitdata.AutoPlateSplitData = segmentSplits.Last().Item2.GetSplitLengtheningData();
                                lastFramingBeam.SetStartSplitInfo(splitdata);
                            }
                            else if (segmentSplits.Last().Item2.SplitReason == SplitReasons.GapInLayer)
                            {
                                TJoinGapSplitInfo gapSplitData = new TJoinGapSplitInfo()
                                {
                                    SplitReason = SplitReasons.GapInLayer,
                                    SplitsAtStart = true
                                };
                                if (segmentSplits.Last().Item2.HasSetting(SettingsConstants.SettingsFromTJoinInstance))
                                {
                                    gapSplitData.FrameEndSplitData = segmentSplits.Last().Item2.GetSerializedSetting<FrameJoinSplitData>
                                                                                        (SettingsConstants.SettingsFromTJoinInstance);
                                }
                                lastFramingBeam.SetStarGapInLayertSplitInfo(gapSplitData);
                            }
                            else
                            {
                                // A last split of any other reason gives a plain T-join start.
                                lastFramingBeam.SetTJoinSimpleStartSplitInfo();
                            }
                            retVal.Add(lastFramingBeam);
                        }
                    }
                }
            }
            catch
            {

            }
            return retVal;
        }


        /// <summary>
        /// Builds one box per split with GetGapBox, in list order. A null list, or a split whose
        /// box cannot be built, such as one without SplitPlane, ends the loop, and the boxes made
        /// so far are returned.
        /// </summary>
        public static List<OrientedXYZBox> GetBoxesFomSplits(List<SegmentSplitInfo> layerSplits, XYZ normalOfBox, XYZ widthVecOfBox)
        {
            List<OrientedXYZBox> retVal = new List<OrientedXYZBox>();
            try
            {
                foreach (SegmentSplitInfo split in layerSplits)
                {
                    OrientedXYZBox gapBox = GetGapBox(normalOfBox, widthVecOfBox, split);
                    retVal.Add(gapBox);
                }
            }
            catch { }
            return retVal;
        }

        /// <summary>
        /// Builds a box around the split plane origin with width SplitOffset along widthVecOfBox,
        /// extending 100 both ways along the normal and along their cross product, so that it
        /// reaches well beyond any plate. The box is marked as a gap.
        /// </summary>
        public static OrientedXYZBox GetGapBox(XYZ normalOfBox, XYZ widthVecOfBox, SegmentSplitInfo split)
        {
            // 100 is half the box's extent along normalOfBox and along the cross product.
            const double gapExtructNonSense = 100;
            // Both corners start at the split plane origin. GetGapBox has no catch, so a null
            // SplitPlane throws to the caller.
            XYZ intersection1 = split.SplitPlane.FramePlane.Origin;
            XYZ intersection2 = split.SplitPlane.FramePlane.Origin;

            // The two corners sit half the SplitOffset on either side of the origin along
            // widthVecOfBox, so an offset of 0 gives a box of zero width.
            intersection1 = intersection1 + widthVecOfBox.Negate() * split.SplitOffset / 2;
            intersection2 = intersection2 + widthVecOfBox * split.SplitOffset / 2;

            intersection1 = intersection1 + normalOfBox * gapExtructNonSense;
            intersection2 = intersection2 + normalOfBox.Negate() * gapExtructNonSense;

            // yAxis is normal × width. For perpendicular unit vectors, it is a unit vector at
            // right angles to both.
            XYZ yAxis = normalOfBox.CrossProduct(widthVecOfBox);

            intersection1 = intersection1 + yAxis.Negate() * gapExtructNonSense;
            intersection2 = intersection2 + yAxis.Negate() * gapExtructNonSense;

            // Example: origin 0, offset 0.2, width along X, normal along Z, so yAxis is Y. The
            // corners are (-0.1, -100, 100) and (0.1, -100, -100), and p1 and p2 are (-0.1, 100,
            // 100) and (0.1, 100, -100).
            XYZ p1 = intersection1 + yAxis * gapExtructNonSense * 2;
            XYZ p2 = intersection2 + yAxis * gapExtructNonSense * 2;

            OrientedXYZBox orientedXYZBox = new OrientedXYZBox(intersection1, intersection2, p1, p2,
                                    normalOfBox, widthVecOfBox, false);
            orientedXYZBox.IsGap = true;
            return orientedXYZBox;
        }
    }
}
