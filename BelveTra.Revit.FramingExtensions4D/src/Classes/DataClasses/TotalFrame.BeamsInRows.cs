/*
 * Collects Revit framing beams (FamilyInstance) from the frame's top, top-cover, bottom-pad and
 * bottom-plate segment groups, either as flat lists or grouped into rows. Row grouping goes
 * through GetProfileBeamsInRows and GetSegmentBeamsInRows, which look up each segment's plate
 * setting and pass its Block, if any, to CustomJoinToBeamsBinder.BindToInRows. Most methods catch
 * every exception and return whatever they gathered before the failure, so callers get a partial
 * or empty list rather than an error. The file also has UID lookups for profile nodes, a copy of
 * stud settings into a DefaultFrameInfo, and collection of opening king and trimmer segments.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public partial class TotalFrame
    {
        public void CopyCommonWallFrameInfoStudInfoToDefaultVerticalStudsInfo(DefaultFrameInfo defaultFrameInfo)
        {
            // Overwrites these five values on the target's DefaultVerticalStudsInfo with the
            // current CommonWallFrameInfo values; other fields there are left as they were.
            defaultFrameInfo.DefaultVerticalStudsInfo.DGL1 = CommonWallFrameInfo.DGL1;
            defaultFrameInfo.DefaultVerticalStudsInfo.DGR1 = CommonWallFrameInfo.DGR1;
            defaultFrameInfo.DefaultVerticalStudsInfo.SameStartEndOffset = CommonWallFrameInfo.SameStartEndOffset;
            defaultFrameInfo.DefaultVerticalStudsInfo.StudSpacingType = CommonWallFrameInfo.StudSpacingType;
            defaultFrameInfo.DefaultVerticalStudsInfo.Spacing = CommonWallFrameInfo.Spacing;
        }

        public ProfileNode SearchTopNode(string uid)
        {
            TopProfileNode topNode = null;

            try
            {
                // Find returns null when no node has this UID; if the list itself is null the
                // exception is swallowed and null is returned as well.
                topNode = TopProfileNodes.Find(x => x.UID == uid);
            }
            catch { }

            return topNode;
        }

        public ProfileNode SearchBottomNode(string uid)
        {
            BottomProfileNode topNode = null;

            try
            {
                // Same lookup as SearchTopNode but over BottomProfileNodes; a missing match or a
                // failure both give null.
                topNode = BottomProfileNodes.Find(x => x.UID == uid);
            }
            catch { }

            return topNode;
        }

        public List<FamilyInstance> GetTopProfileMostBottomBeams(Document doc, ProfileSegmentGroup<TopProfileSegment> topSegmentGroup)
        {
            var beams = new List<FamilyInstance>();

            try
            {
                if((topSegmentGroup != null) && (topSegmentGroup.Segments != null))
                {
                    // Segments are visited in list order; an exception on one segment ends the
                    // loop but keeps the beams already added from earlier segments.
                    foreach(var segment in topSegmentGroup.Segments)
                    {
                        beams.AddRange(TotalFrameUtils.GetTopSegmentMostBottomBeams(doc, segment));
                    }
                }
            }
            catch { }

            return beams;
        }

        public List<FamilyInstance> GetTopProfileMostTopBeams(Document doc, ProfileSegmentGroup<TopProfileSegment> topSegmentGroup)
        {
            var beams = new List<FamilyInstance>();

            try
            {
                if ((topSegmentGroup != null) && (topSegmentGroup.Segments != null))
                {
                    foreach (var segment in topSegmentGroup.Segments)
                    {
                        // Each segment's beams come from TotalFrameUtils.GetSegmentMostBottomBeam
                        // and are appended in segment order.
                        beams.AddRange(TotalFrameUtils.GetSegmentMostBottomBeam(doc, segment));
                    }
                }
            }
            catch { }

            return beams;
        }
          
        public List<Tuple<int, List<List<FamilyInstance>>>> GetTopProfileBeamsInRows(Document doc)
        {
            var frameBeamsGorups = new List<Tuple<int, List<List<FamilyInstance>>>>();
            // Left-group rows come first, then right-group rows; no try is needed here because
            // GetProfileBeamsInRows handles its own failures.
            frameBeamsGorups.AddRange(GetProfileBeamsInRows<TopProfileSegment>(doc, TopLeftProfileSegmentGroup, StudType.TopStud));
            frameBeamsGorups.AddRange(GetProfileBeamsInRows<TopProfileSegment>(doc, TopRightProfileSegmentGroup, StudType.TopStud));

            return frameBeamsGorups;
        }

        public List<Tuple<int, List<List<FamilyInstance>>>> GetTopCoverBeamsInRows(Document doc)
        {
            var frameBeamsGorups = new List<Tuple<int, List<List<FamilyInstance>>>>();

            // With no TopCover the result is an empty list.
            if (TopCover != null)
            {
                try
                {
                    frameBeamsGorups.AddRange(GetProfileBeamsInRows<TopProfileSegment>(doc, TopCover.LeftSegmentGroup, StudType.TopCover));
                    frameBeamsGorups.AddRange(GetProfileBeamsInRows<TopProfileSegment>(doc, TopCover.RightSegmentGroup, StudType.TopCover));
                }
                catch { }
            }

            return frameBeamsGorups;
        }

        public List<Tuple<int, List<List<FamilyInstance>>>> GetBottomPadBeamsInRows(Document doc)
        {
            var frameBeamsGorups = new List<Tuple<int, List<List<FamilyInstance>>>>();

            // With no BottomPad the result is an empty list.
            if (BottomPad != null)
            {
                try
                {
                    frameBeamsGorups.AddRange(GetProfileBeamsInRows<BottomProfileSegment>(doc, BottomPad.LeftSegmentGroup, StudType.BottomPad));
                    frameBeamsGorups.AddRange(GetProfileBeamsInRows<BottomProfileSegment>(doc, BottomPad.RightSegmentGroup, StudType.BottomPad));
                }
                catch { }
            }

            return frameBeamsGorups;
        }

        private List<Tuple<int, List<List<FamilyInstance>>>> GetProfileBeamsInRows<T>(Document doc, ProfileSegmentGroup<T> topSegmentGroup, StudType plateType)
            where T: ProfileSegment
        {
            var frameBeamsGorups = new List<Tuple<int, List<List<FamilyInstance>>>>();

            try
            {
                if (topSegmentGroup?.Segments != null)
                {
                    foreach (var segment in topSegmentGroup.Segments)
                    {
                        // The plate setting depends on both the segment and the stud type passed
                        // in, so the same segment can get a different join block for top studs,
                        // covers or pads.
                        var plateSetting = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, this, plateType);
                        CustomConnectionBase connection = null;

                        // A missing setting or a setting without a Block leaves the connection
                        // null, and the segment's beams are still grouped.
                        if(plateSetting?.Block != null)
                        {
                            connection = plateSetting.Block;
                        }

                        frameBeamsGorups.AddRange(GetSegmentBeamsInRows(segment, connection, doc));
                    }
                }
            }
            catch { }

            return frameBeamsGorups;
        }

        private List<Tuple<int, List<List<FamilyInstance>>>> GetSegmentBeamsInRows(ProfileSegment segment, CustomConnectionBase customConnection, Document doc)
        {
            // The null-conditional chain hands null to BindToInRows when the segment, its curve,
            // its manager or its beam list is missing.
            return CustomJoinToBeamsBinder.BindToInRows(segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams, customConnection, doc);
        }

        /// <summary>
        /// Groups bottom beams by panel and row; the outer key is the panel index and each inner
        /// tuple pairs a row key with the beams for that row.
        /// </summary>
        public List<Tuple<int, List<Tuple<int, List<FamilyInstance>>>>> GetBottomProfileBeamsInRows(Document doc, ProfileSegmentGroup<BottomProfileSegment> bottomSegmentGroup, int depthRowCount)
        {
            var frameBeamsGorups = new List<Tuple<int, List<Tuple<int, List<FamilyInstance>>>>>();

            try
            {
                if (bottomSegmentGroup?.Segments != null)
                {
                    foreach (var segment in bottomSegmentGroup.Segments)
                    {
                        // An index is used instead of foreach because the position of each beam in
                        // the manager list decides its panel.
                        for(int i = 0; i < segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Count; i++)
                        {
                            var beam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i];

                            if (beam != null)
                            {
                                // If depthRowCount is zero the division throws, the inner catch
                                // keeps panel equal to i.
                                int panel = i;

                                try
                                {
                                    // Integer division puts depthRowCount consecutive beams into
                                    // one panel: with depthRowCount 3, indexes 0 to 2 give panel 0
                                    // and indexes 3 to 5 give panel 1.
                                    panel = i / depthRowCount;
                                }
                                catch { }

                                // Panels are looked up across all segments, so beams at the same
                                // index in different segments are merged into the same panel.
                                var groupPanel = frameBeamsGorups.Find(x => x.Item1 == panel);

                                if (groupPanel == null)
                                {
                                    // Row key is panel % depthRowCount; for panel 1 with
                                    // depthRowCount 3 the key is 1. The beam is stored together
                                    // with its split pieces, foam beams included.
                                    frameBeamsGorups.Add(new Tuple<int, List<Tuple<int, List<FamilyInstance>>>>(panel, new List<Tuple<int, List<FamilyInstance>>>() {
                                        new Tuple<int, List<FamilyInstance>>(panel % depthRowCount, beam.GetBeamAndSplittedBeams(doc, includeFoamBeam: true)) }
                                    ));
                                }
                                else
                                {
                                    var groupRow = groupPanel.Item2.Find(x => x.Item1 == (panel % depthRowCount));

                                    if (groupRow != null)
                                    {
                                        // An existing row with this key receives the beam and its
                                        // split pieces appended after earlier ones.
                                        groupRow.Item2.AddRange(beam.GetBeamAndSplittedBeams(doc, includeFoamBeam: true));
                                    }
                                    else
                                    {
                                        groupPanel.Item2.Add(new Tuple<int, List<FamilyInstance>>(panel % depthRowCount, beam.GetBeamAndSplittedBeams(doc, includeFoamBeam: true)));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return frameBeamsGorups;
        }

        private List<FamilyInstance> GetBottomProfileMostTopBeams(Document doc, ProfileSegmentGroup<BottomProfileSegment> bottomSegmentGroup)
        {
            var beams = new List<FamilyInstance>();

            try
            {
                if ((bottomSegmentGroup != null) && (bottomSegmentGroup.Segments != null))
                {
                    foreach (var segment in bottomSegmentGroup.Segments)
                    {
                        // The count before this segment is recorded so the uncut-segment fallback
                        // below can tell whether the segment itself yielded any beams.
                        int count = beams.Count;

                        if (segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams != null)
                        {
                            beams.AddRange(TotalFrameUtils.GetBottomSegmentMostTopBeams(doc, segment));
                        }

                        if (segment?.UnCutSegment != null && segment.PlaceUncutSegment)
                        {
                            // The uncut segment is used only as a fallback: when PlaceUncutSegment
                            // is set and the cut segment added no beams, for example because its
                            // beam list is null.
                            if (beams.Count == count)
                            {
                                beams.AddRange(TotalFrameUtils.GetBottomSegmentMostTopBeams(doc, segment.UnCutSegment));
                            }
                        }
                    }
                }
            }
            catch { }

            return beams;
        }

        public List<FamilyInstance> GetBottomProfileMostBottomBeams(Document doc)
        {
            var beams = new List<FamilyInstance>();

            try
            {
                // Each bottom plate segment from GetBottomPlateSegments(true) contributes its
                // most-bottom beams in order; a failure keeps what was gathered so far.
                foreach (var segment in GetBottomPlateSegments(true))
                {
                    beams.AddRange(TotalFrameUtils.GetSegmentMostBottomBeam(doc, segment));
                }
            }
            catch { }

            return beams;
        }

        public List<Tuple<int, List<List<FamilyInstance>>>> GetBottomProfileBeamsInRows(Document doc)
        {
            var frameBeamsGorups = new List<Tuple<int, List<List<FamilyInstance>>>>();

            try
            {
                foreach (var segment in GetBottomPlateSegments(true))
                {
                    // The setting is looked up with the BottomStud type; its Block, if any, is the
                    // join passed on for row grouping.
                    var plateSetting = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, this, plateType: StudType.BottomStud);
                    CustomConnectionBase connection = null;

                    if (plateSetting?.Block != null)
                    {
                        connection = plateSetting.Block;
                    }

                    // The segment's rows are added once when its manager list holds a non-null
                    // beam. A segment whose list is empty or all null contributes nothing.
                    if (segment.ProfileCurve.FramingBeamsMngr.FramingBeams.Any(beam => beam != null))
                    {
                        // A segment whose curve or manager is null throws here and the catch ends
                        // the loop, keeping earlier segments' rows.
                        frameBeamsGorups.AddRange(GetSegmentBeamsInRows(segment, connection, doc));
                    }
                }
            }
            catch { }

            return frameBeamsGorups;
        }

        #region Data Access Utilities

        /// <summary>
        /// Gathers king and trimmer segments of all frame openings, kings of each opening before
        /// its trimmers, and returns an empty list when there are no openings.
        /// </summary>
        private List<VerticalFrameSegment> GetAllOpeningsKingAndTrimmerSegments()
        {
            var kingAndTrimmerSegments = new List<VerticalFrameSegment>();

            try
            {
                if (HasFrameOpenings())
                {
                    foreach (var frameOpening in FrameOpenings)
                    {
                        var kings = frameOpening.GetAllKingStudSegments();

                        if (kings != null && kings.Count > 0)
                        {
                            kingAndTrimmerSegments.AddRange(kings);
                        }

                        var trimmers = frameOpening.GetAllTrimmerStudSegments(true);

                        if (trimmers != null && trimmers.Count > 0)
                        {
                            // Trimmers are marked in TMP_TAG2 with the trimmer tag so they can
                            // still be told apart after the shared TMP_TAG below is set.
                            trimmers.ForEach(x => x.TMP_TAG2 = GLOBAL_PARAMETERS.TMP_TRIMMER_TAG);
                            kingAndTrimmerSegments.AddRange(trimmers);
                        }
                    }
                }
            }
            catch { }

            // Runs after the try, so every collected segment, trimmers included and even after a
            // partial failure, gets the king tag in TMP_TAG.
            kingAndTrimmerSegments.ForEach(x => x.TMP_TAG = GLOBAL_PARAMETERS.TMP_KING_TAG);
            return kingAndTrimmerSegments;
        }

        #endregion
    }
}
