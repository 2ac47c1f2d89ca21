/*
 * Brings a frame's top plates, or its top covers, from their current profile to the needed one.
 * Update runs its steps in a fixed order: profile nodes, offsets on the needed model, temporary
 * beams for the split calculation, syncing current segments to the needed ones, splits on the
 * synced segments, and finally the plate updater on every segment. ApplyOffsets, ShorthenToSide
 * and ApplyFrameEndsOffset can also be called on their own. Each public step catches its own
 * exceptions, so a failure stops that step without reporting anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    /// <summary>
    /// The top counterpart of BottomProfileUpdater: brings the top plates (or top covers) of a
    /// frame to the needed top profile, with mitres, frame end offsets and splits, and updates
    /// their members.
    /// </summary>
    public class TopProfileUpdater
    {
        private readonly TotalFrame _frame;
        private readonly WallFramingManager _frameManager;
        private readonly FramingHost _frameHost;
        /// <summary>
        /// Never null after construction. T-join splits whose SplitReasonIsTJoinWithGap setting is
        /// true are left out of the split calculation.
        /// </summary>
        public List<SegmentSplitInfo> _neededTJoinSplits, _neededTopBottomPlateSplits;
        private readonly List<OrientedXYZBox> _openingBoxes;
        /// <summary>
        /// Passed to the mitre step only when flange widths are not ignored.
        /// </summary>
        private readonly Func<bool, ProfileSegment, double> _setMostLeftandRightFlangeCallback;
        /// <summary>
        /// TopStud unless the constructor is told the plates are top covers; the split updater, the
        /// split calculation and the plate updater all get this value.
        /// </summary>
        private readonly StudType _studType = StudType.TopStud;
        private readonly FrameVectors _frameVectors;

        public TopProfileUpdater(TotalFrame frame, WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes,
            List<SegmentSplitInfo> neededTJoinSplits, List<SegmentSplitInfo> neededTopBottomPlateSplits,
            Func<bool, ProfileSegment, double> setMostLeftandRightFlangeCallback, bool isTopCover)
        {
            _frame = frame;
            _frameManager = frameManager;
            _frameHost = frameManager.FrameHost;
            _openingBoxes = openingBoxes ?? new List<OrientedXYZBox>();
            _neededTJoinSplits = neededTJoinSplits ?? new List<SegmentSplitInfo>();
            _neededTopBottomPlateSplits = neededTopBottomPlateSplits ?? new List<SegmentSplitInfo>();
            _setMostLeftandRightFlangeCallback = setMostLeftandRightFlangeCallback;
            _frameVectors = frameManager.FrameHost.Fv;
            if (isTopCover) _studType = StudType.TopCover;
        }

        public void Update(TopProfileModel current, TopProfileModel neededTopProfileModel, bool addStartEndOffset = false,
            bool canChangeProfileNodes = false, bool calledFromCreateFrame = false, bool isTopPlate = true, bool isFinalRoundOfUpdate = true,
            bool ignoreFlangeWidths = false)
        {
            try
            {
                // The update stops here only when both groups are missing. Any exception in the
                // steps below ends the whole update at the catch, leaving the later steps undone.
                if (current?.LeftSegmentGroup == null && current?.RightSegmentGroup == null) return;
                // Profile nodes change only on the top plate pass, only when asked, and before the
                // offsets are applied.
                if (canChangeProfileNodes && isTopPlate)
                {
                    // Ridge beams are switched off while the profile nodes change, as for the bottom.
                    FramingUpdater.UPDATE_RIDGE_BEAMS = false;
                    // UPDATE_RIDGE_BEAMS is a static shared flag; it is set back to true once
                    // UpdateProfileNodes returns.
                    new TopRidgeUpdater(_frameManager, _openingBoxes, null).UpdateProfileNodes(_frame.TopProfileNodes, neededTopProfileModel.ProfileNodes);
                    FramingUpdater.UPDATE_RIDGE_BEAMS = true;
                }
                // The offsets are applied to the needed model, not to the current one.
                ApplyOffsets(neededTopProfileModel, addStartEndOffset, _frame.IsTopRotateBySlope(), ignoreFlangeWidths);
                // As for the bottom: while the frame is being created the split calculation gets
                // temporary beams to split.
                var topCurveCalculator = new TopProfileInsertLineCalculator(_frameManager, 0d);
                // The temporary beams follow the top insert curve of the FirstBeamBottom line
                // type, from a calculator built with a zero offset.
                new PlateSplitUpdater(_frame, _studType, segment => topCurveCalculator.GetTopInsertCurve(segment, PlateInsertLineType.FirstBeamBottom))
                    .AddTempFramingBeamsForSplit(neededTopProfileModel, calledFromCreateFrame);

                // canChangeProfileNodes is passed to the syncer as well. The two groups are synced
                // separately, and a missing needed group passes null.
                var syncer = new PlateSegmentSyncWithNeeded(_frameHost.Document, canChangeProfileNodes);
                syncer.Sync(current.LeftSegmentGroup.Segments, neededTopProfileModel.LeftSegmentGroup?.Segments);
                syncer.Sync(current.RightSegmentGroup.Segments, neededTopProfileModel.RightSegmentGroup?.Segments);
                // As for the bottom, the splits are calculated on the synced current segments,
                // whose beams the plate updater rebuilds (the sync copies no splits).
                SplitPlateUtilities.CalculateSplits(_frameHost.Document, current.LeftSegmentGroup, current.RightSegmentGroup,
                    _neededTJoinSplits.FindAll(x => !x.GetSettingBool(SettingsConstants.SplitReasonIsTJoinWithGap)), _neededTopBottomPlateSplits, 0, 0, _frame, _studType);

                // The updater is chosen by stud type, and its final-round flag is set before any
                // segment is updated.
                var plateUpdater = TopPlateUpdater.GetUpdater(_frameManager, _studType);
                plateUpdater._isFinalRoundOfUpdate = isFinalRoundOfUpdate;
                // Left segments are updated before right ones, and null entries are skipped.
                current.LeftSegmentGroup.Segments.Concat(current.RightSegmentGroup.Segments).Where(x => x != null).ToList()
                    .ForEach(x => plateUpdater.Update(x));
            }
            catch { }
        }

        /// <summary>
        /// Mitres and the slopes of triangle frame ends, then the frame end offsets; plates are
        /// shortened to the middle of the sides when the global setting asks for it.
        /// </summary>
        /// <remarks>With ignoreFlangeWidths the end members' flanges are not asked for.</remarks>
        public void ApplyOffsets(TopProfileModel neededTopProfileModel, bool addStartEndOffset, bool rotateBySlope, bool ignoreFlangeWidths = false)
        {
            try
            {
                // Without addStartEndOffset, only the shortening to the side runs.
                if (addStartEndOffset)
                {
                    MitterByParameters.FillMiterByParameterValues(_frame.CommonWallFrameInfo.FrameV.BottomToTop,
                        _frame.GetDefaultFrameInfo().RidgeSettings.IsTopCornerRidges(), 0, ignoreFlangeWidths ? null : _setMostLeftandRightFlangeCallback, _frame, rotateBySlope,
                        neededTopProfileModel?.LeftSegmentGroup?.Segments, neededTopProfileModel?.RightSegmentGroup?.Segments, false,
                        _frame.CommonWallFrameInfo.ToolsSettings.MitterTopBottomPlates.Value,
                        _frame.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates);
                    // The first and the last side segment get the top triangle slope, which also
                    // reads the manager's needed bottom profile model. First and Last throw on an
                    // empty SideSegments, which ends ApplyOffsets before the end offsets and the
                    // shortening.
                    WallFramingManager.SetSlopeTopTriangle(_frame.SideSegments.First(), _frame, neededTopProfileModel, _frameManager.NeededBottomProfileModel, _frameVectors, _frameHost.Document);
                    WallFramingManager.SetSlopeTopTriangle(_frame.SideSegments.Last(), _frame, neededTopProfileModel, _frameManager.NeededBottomProfileModel, _frameVectors, _frameHost.Document);
                    // The frame end offsets come after the mitres and slopes.
                    ApplyFrameEndsOffset(_frame, neededTopProfileModel.LeftSegmentGroup, neededTopProfileModel.RightSegmentGroup);
                }
                ShorthenToSide(neededTopProfileModel);
            }
            catch { }
        }

        public void ShorthenToSide(TopProfileModel neededTopProfileModel)
        {
            // A global switch; with it off, the needed model is left as the earlier steps made it.
            if (GLOBAL_SETTINGS.TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE)
                WallFramingManager.ShortehnTopToSide(_frameHost.Document, _frameManager.FrameHostProfile, neededTopProfileModel,
                    _frameManager.NeededBottomProfileModel, _frame, _frameManager);
        }

        /// <summary>
        /// The plate nearest each frame end gets that end's offset; a top made of a single segment
        /// gets both from the left pass.
        /// </summary>
        public void ApplyFrameEndsOffset(TotalFrame frame, LeftProfileSegmentGroup<TopProfileSegment> leftSegmentGroup,
            RightProfileSegmentGroup<TopProfileSegment> rightSegmentGroup)
        {
            try
            {
                // Because && binds tighter than ||, single means one segment on one side and none
                // on the other. Left 1 and right 0 give true, so the left pass offsets both ends
                // and the right pass is skipped. Left 2 and right 1 give false, so both passes
                // run. A null group equals no count, so it never makes single true.
                var single = leftSegmentGroup?.Segments?.Count == 1 && rightSegmentGroup?.Segments?.Count == 0 ||
                             leftSegmentGroup?.Segments?.Count == 0 && rightSegmentGroup?.Segments?.Count == 1;
                // The frame's start and end points along left-to-right locate the planes each end
                // offset is measured from.
                _frameManager.GetFrameStartEndPointSimple(frame, frame.CommonWallFrameInfo.FrameV.LeftToRight, out var start, out var end);
                // The left end uses the start-to-end direction and the right end the end-to-start
                // direction.
                ApplyFrameEndOffset(frame, leftSegmentGroup, rightSegmentGroup, start, FrameSide.Left, single, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ());
                if (!single)
                    ApplyFrameEndOffset(frame, leftSegmentGroup, rightSegmentGroup, end, FrameSide.Right, false, frame.CommonWallFrameInfo.EndToStartDirection.GetXYZ());
            }
            catch { }
        }

        /// <summary>
        /// Side width of the top cover, as BottomProfileUpdater.GetBottomPadSideWidth gives it for
        /// the bottom pad.
        /// </summary>
        internal double GetTopCoverSideWidth()
        {
            // Reads SideWidth from the profile side data the utilities return for this frame with
            // false as the second argument.
            return TmpProfileSideDataUtils.GetProfileSideData(_frame, false).SideWidth;
        }

        private void ApplyFrameEndOffset(TotalFrame frame, LeftProfileSegmentGroup<TopProfileSegment> leftSegmentGroup,
            RightProfileSegmentGroup<TopProfileSegment> rightSegmentGroup, Autodesk.Revit.DB.XYZ point, FrameSide side, bool bothEnds, Autodesk.Revit.DB.XYZ direction)
        {
            try
            {
                // A plane through the end point with the left-to-right vector as its normal, so
                // the segment chosen is the one closest to that end of the frame.
                var plane = PlaneUtils.NewPlane(frame.CommonWallFrameInfo.FrameV.LeftToRight, point);
                var segment = ProfileSegmentUtils.GetSegmentClosestToPlane(plane, leftSegmentGroup.Segments, rightSegmentGroup.Segments);
                bool cutByCorner = side == FrameSide.Left
                    ? CornerCutOutOpeningManager.IsMostLeftTopBottomProfileCutByCornerOpening(segment)
                    : CornerCutOutOpeningManager.IsMostRightTopBottomProfileCutByCornerOpening(segment);
                // A segment cut by a corner opening at this end gets no end offset.
                if (segment == null || cutByCorner) return;
                CommonPlateUtils.ApplyFrameEndsOffset(segment, segment.ProfileCurve.GetCurve(), side, plane, bothEnds, direction, _frameVectors.LeftToRight, _frame);
                // The uncut copy of the segment gets the same offset, so both versions end at the
                // same place.
                if (segment.UnCutSegment != null)
                {
                    CommonPlateUtils.ApplyFrameEndsOffset(segment.UnCutSegment, segment.UnCutSegment.ProfileCurve.GetCurve(), side, plane, bothEnds, direction, _frameVectors.LeftToRight, _frame);
                }
            }
            catch { }
        }
    }
}
