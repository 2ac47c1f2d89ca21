/*
 * Brings a wall frame's current bottom plate or bottom pad profile in line with a needed profile
 * model, then rebuilds or clears the beams of each segment. BottomProfileUpdater drives the
 * sequence. It applies offsets and mitering to the needed model and updates profile and uncut
 * nodes. It then adds temporary split beams, calculates splits, and lets
 * PlateSegmentSyncWithNeeded copy segment data across by index before every segment is updated.
 * PlateSplitUpdater supplies the temporary beams and the trimming of insert curves at split beams.
 * TmpProfileSideDataUtils builds the side data whose offset feeds the run. Static FramingUpdater
 * flags are switched during a run, so they are shared state while it lasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{

    /// <summary>
    /// Holds one frame, its manager, opening boxes and split lists for updating that frame's bottom
    /// profile. The stud type fixed in the constructor (BottomPad or BottomStud) is used to look up
    /// plate settings and plate updaters. The per-call isBottomPlate flag drives the other choices.
    /// </summary>
    public class BottomProfileUpdater
    {
        private readonly TotalFrame _frame;
        private readonly WallFramingManager _frameManager;
        private readonly FramingHost _frameHost;
        /// <summary>
        /// The T-join list is filtered before splitting, dropping entries whose split reason is a
        /// T-join with gap; the plate split list is passed on as given.
        /// </summary>
        public List<SegmentSplitInfo> _neededTJoinSplits, _neededTopBottomPlateSplits;
        public ProfileSideData _profileSideData;
        /// <summary>
        /// The empty list is replaced by the constructor's openingBoxes argument.
        /// </summary>
        private readonly List<OrientedXYZBox> _openingBoxes = new List<OrientedXYZBox>();
        /// <summary>
        /// Handed to miter filling only when start and end offsets are applied.
        /// </summary>
        private readonly Func<bool, ProfileSegment, double> _setMostLeftandRightFlangeCallback;
        /// <summary>
        /// Set again on every UpdateBottomSegments call; false means a bottom pad is being updated.
        /// </summary>
        private bool _isBottomPlate = true;
        /// <summary>
        /// Passed on to each BottomPlateUpdater created for a segment.
        /// </summary>
        private bool _isFinalRoundOfUpdate = true;
        private readonly StudType _studType = StudType.BottomStud;
        private FrameVectors _frameVectors;

        public BottomProfileUpdater(TotalFrame frame, WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes,
            List<SegmentSplitInfo> neededTJoinSplits, List<SegmentSplitInfo> neededTopBottomPlateSplits,
            Func<bool, ProfileSegment, double> setMostLeftandRightFlangeCallback, bool isBottomPad)
        {
            _frame = frame;
            _frameManager = frameManager;
            _frameHost = _frameManager.FrameHost;
            _openingBoxes = openingBoxes;
            _neededTJoinSplits = neededTJoinSplits;
            _neededTopBottomPlateSplits = neededTopBottomPlateSplits;
            _setMostLeftandRightFlangeCallback = setMostLeftandRightFlangeCallback;
            _frameVectors = frameManager.FrameHost.Fv;
            
            // This side data is rebuilt at the start of each UpdateBottomSegments, which takes
            // isBottomPad from the inverse of its own isBottomPlate argument.
            _profileSideData = TmpProfileSideDataUtils.GetProfileSideData(frame, isBottomPad);
            if (isBottomPad) _studType = StudType.BottomPad;
        }

        /// <summary>
        /// Order matters: the needed model is offset first, then nodes are updated and the model is
        /// copied, split, synced, mitered, and only then are segment beams rebuilt. Any exception
        /// ends the remaining steps without being reported.
        /// </summary>
        public void UpdateBottomSegments(BottomProfileModel current, BottomProfileModel neededBottomProfileModel,
            bool addStartEndOffset = false, bool canChangeProfileNodes = false, bool calledFromCreateFrame = false, bool isBottomPlate = true, bool isFinalRoundOfUpdate = true)
        {
            try
            {
                _isBottomPlate = isBottomPlate;
                _isFinalRoundOfUpdate = isFinalRoundOfUpdate;
                _frameVectors = _frameHost.Fv;

                // For pads, the later copy and sync steps always allow profile-node changes, even
                // though the profile-node update in the branch below runs only for bottom plates.
                if (!isBottomPlate)
                    canChangeProfileNodes = true;
                // The refresh is given a null segment, so it returns the data unchanged and Offset
                // stays as GetProfileSideData set it.
                _profileSideData = TmpProfileSideDataUtils.GetProfileSideData(_frame, !_isBottomPlate).RefreshBottomPadOffsetForCurrentItemIfNotRotateBySlope(null, _frame);
                // With no segment group on either side there is nothing to sync or rebuild.
                if (current.LeftSegmentGroup == null && current.RightSegmentGroup == null) return;
                var recreateAllBottom = BottomProfileModelUtils.RecreateAllBottom(current, neededBottomProfileModel);
                if ((canChangeProfileNodes || recreateAllBottom) && _isBottomPlate)
                {
                    // Ridge beam updating is switched off while the profile nodes are rewritten
                    // and switched back on afterwards.
                    FramingUpdater.UPDATE_RIDGE_BEAMS = false;
                    var bottomUpdater = new BottomRidgeUpdater(_frameManager, _openingBoxes, null);
                    bottomUpdater.UpdateProfileNodes(_frame.BottomProfileNodes, neededBottomProfileModel.ProfileNodes);
                    FramingUpdater.UPDATE_RIDGE_BEAMS = true;
                }
                ApplyOffsets(neededBottomProfileModel, addStartEndOffset, _profileSideData.RotateBySlope);
                // The uncut updater is told whether any uncut plates through openings are
                // configured, i.e. whether the setting's count is above zero.
                var uncutPlateUpdater = new UncutPlateUpdater(_frameHost.Document, _frameHost.Fv, PlateSegmentSeparateBlock.GetTopPlateRotateBySlope(_frame, _studType).Settings.CountOfUncutPlatesThroughOpening > 0);

                uncutPlateUpdater.UpdateUnCutNodes(neededBottomProfileModel, current, _isBottomPlate);

                // Temporary split beams take each segment's first-beam-bottom insert line as their
                // location.
                var bottomCurveCalculator = new BottomProfileInsertLineCalculator(_frameManager, 0d);
                var plateSplitUpdater = new PlateSplitUpdater(_frame, _studType,
                    segment => bottomCurveCalculator.GetBottomSegmentInsertCurve2(segment, PlateInsertLineType.FirstBeamBottom));
                // Only adds beams when called from frame creation.
                plateSplitUpdater.AddTempFramingBeamsForSplit(neededBottomProfileModel, calledFromCreateFrame);

                BottomProfileModelUtils.UpdateBottomProfileFromNeeded(current, neededBottomProfileModel,
                    canChangeProfileNodes, recreateAllBottom);

                // The uncut-node update and the copy run a second time, now against a current
                // model that already holds the first copy's result.
                uncutPlateUpdater.UpdateUnCutNodes(neededBottomProfileModel, current, _isBottomPlate);
                BottomProfileModelUtils.UpdateBottomProfileFromNeeded(current, neededBottomProfileModel,
                    canChangeProfileNodes, recreateAllBottom);
                // Splits use the T-join list without gap entries plus all needed plate splits.
                SplitPlateUtilities.CalculateSplits(_frameHost.Document, current, GetTJoinSplitsForTopBottomPlateSplitting(), _neededTopBottomPlateSplits, 0, 0, _frame, _studType);
                var bottomProfileSegmentSyncer = new PlateSegmentSyncWithNeeded(_frameHost.Document, canChangeProfileNodes);
                // Each side is synced by index, so segment i of current takes the data of segment
                // i of needed.
                bottomProfileSegmentSyncer.Sync(current?.LeftSegmentGroup?.Segments,neededBottomProfileModel?.LeftSegmentGroup?.Segments);
                bottomProfileSegmentSyncer.Sync(current?.RightSegmentGroup?.Segments,neededBottomProfileModel?.RightSegmentGroup?.Segments);

                // Miter planes are filled after syncing so that they see the final segment lists
                // of both sides.
                new BottomPlateEndPointMiter(_frame, _frameHost.Document, null, false, false).FillPlanes(current?.LeftSegmentGroup, current?.RightSegmentGroup, GetPlateStudType());

                // UpdatingLeft is true only while the left group's segments are rebuilt.
                FramingUpdater.UpdatingLeft = true;
                UpdateSegments(current.LeftSegmentGroup.Segments);
                FramingUpdater.UpdatingLeft = false;
                UpdateSegments(current.RightSegmentGroup.Segments);
            }
            catch { }
        }

        /// <summary>
        /// Derived from the per-call flag rather than from _studType, which was fixed at
        /// construction.
        /// </summary>
        private StudType GetPlateStudType()
        {
            if (!_isBottomPlate) return StudType.BottomPad;
            return StudType.BottomStud;
        }

        /// <summary>
        /// Always recomputes inner offsets and shortens to the side. Mitering, slope triangles and
        /// frame-end offsets are added only when addStartEndOffset is true. Exceptions end the
        /// method silently.
        /// </summary>
        public void ApplyOffsets(BottomProfileModel neededBottomProfileModel, bool addStartEndOffset, bool rotateBySlope)
        {
            try
            {
                BottomProfileModelUtils.UpdateTopBottomInnerOffset(neededBottomProfileModel, _frameManager, _frameVectors.LeftToRight);

                if (addStartEndOffset)
                {
                    var vector = _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
                    // Tells the miter filling whether bottom corner ridges are in use.
                    var bottomCornerInterRidge = _frame.GetDefaultFrameInfo().RidgeSettings.IsBottomCornerRidges();

                    MitterByParameters.FillMiterByParameterValues(vector, bottomCornerInterRidge, 0, _setMostLeftandRightFlangeCallback, _frame, rotateBySlope,
                        neededBottomProfileModel?.LeftSegmentGroup?.Segments,
                        neededBottomProfileModel?.RightSegmentGroup?.Segments, true,
                        _frame.CommonWallFrameInfo.ToolsSettings.MitterTopBottomPlates.Value,
                        _frame.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates);

                    // The slope bottom triangle is set at both the first and the last side segment
                    // of the frame.
                    WallFramingManager.SetSlopeBottomTriangle(_frame.SideSegments.First(), _frameHost.Document, _frame, _frameManager.NeededTopProfileModel,
                        neededBottomProfileModel, _frameHost.Fv);
                    WallFramingManager.SetSlopeBottomTriangle(_frame.SideSegments.Last(), _frameHost.Document, _frame, _frameManager.NeededTopProfileModel,
                        neededBottomProfileModel, _frameHost.Fv);
                    if (addStartEndOffset)
                        ApplyFrameEndsOffset(_frame, neededBottomProfileModel.LeftSegmentGroup, neededBottomProfileModel.RightSegmentGroup);

                }

                // Runs whether or not start and end offsets were applied.
                ShorthenToSide(neededBottomProfileModel);
            }
            catch { }
        }

        public void ShorthenToSide(BottomProfileModel neededBottomProfileModel)
        {
            // Shortening happens only when the global setting to run top and bottom plates to the
            // middle of the side is on.
            if (GLOBAL_SETTINGS.TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE)
                WallFramingManager.ShortehnBottomToSide(_frameManager.FrameHost.Document, _frameManager.FrameHostProfile, neededBottomProfileModel,
                    _frameManager.NeededTopProfileModel, _frame, _frameManager);
        }

        /// <summary>
        /// Offsets the profile segment nearest each frame end, and its uncut companion if present.
        /// Left and right run in separate try blocks, so a failure on one end does not stop the
        /// other.
        /// </summary>
        public void ApplyFrameEndsOffset(TotalFrame frame, LeftProfileSegmentGroup<BottomProfileSegment> leftSegmentGroup,
            RightProfileSegmentGroup<BottomProfileSegment> rightSegmentGroup)
        {
            try
            {
                // True when exactly one segment exists across both groups, e.g. left 1 and right
                // 0; with left 1 and right 1 it is false.
                var offsetBottomProfileOnSide = leftSegmentGroup?.Segments?.Count == 1 && rightSegmentGroup?.Segments?.Count == 0 ||
                                                leftSegmentGroup?.Segments?.Count == 0 && rightSegmentGroup?.Segments?.Count == 1;

                // Start and end points are found along the frame's LeftToRight vector and anchor
                // the end planes.
                _frameManager.GetFrameStartEndPointSimple(frame, frame.CommonWallFrameInfo.FrameV.LeftToRight,
                    out var start, out var end);
                try
                {
                    // Plane through the frame start with LeftToRight as normal; the closest
                    // segment is searched in both groups, not just the left one.
                    var planeLeft = PlaneUtils.NewPlane(frame.CommonWallFrameInfo.FrameV.LeftToRight, start);
                    var leftSegment = ProfileSegmentUtils.GetSegmentClosestToPlane(planeLeft, leftSegmentGroup.Segments,
                            rightSegmentGroup.Segments);
                    // A leftmost segment cut by a corner opening keeps its geometry.
                    if (leftSegment != null && !CornerCutOutOpeningManager.IsMostLeftTopBottomProfileCutByCornerOpening(leftSegment))
                    {
                        CommonPlateUtils.ApplyFrameEndsOffset(leftSegment, leftSegment.ProfileCurve.GetCurve(), FrameSide.Left,
                            planeLeft, offsetBottomProfileOnSide, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                            _frameVectors.LeftToRight, _frame);
                        // The uncut segment gets the same left-end offset in its own try, so its
                        // failure does not undo the segment's offset.
                        if (leftSegment.UnCutSegment != null)
                        {
                            try
                            {
                                CommonPlateUtils.ApplyFrameEndsOffset(leftSegment.UnCutSegment,
                                    leftSegment.UnCutSegment.ProfileCurve.GetCurve(), FrameSide.Left, planeLeft,
                                    offsetBottomProfileOnSide, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                                        _frameVectors.LeftToRight, _frame);
                            }
                            catch { }
                        }
                    }
                }
                catch { }

                try
                {

                    // With a single segment the right end is not processed separately; only the
                    // left call runs, with the flag set to true.
                    if (!offsetBottomProfileOnSide)
                    {
                        var planeRight = PlaneUtils.NewPlane(frame.CommonWallFrameInfo.FrameV.LeftToRight, end);
                        var rightSegment =
                            ProfileSegmentUtils.GetSegmentClosestToPlane(planeRight, leftSegmentGroup.Segments,
                                rightSegmentGroup.Segments);
                        // As on the left, a rightmost segment cut by a corner opening is skipped.
                        if (rightSegment != null && !CornerCutOutOpeningManager.IsMostRightTopBottomProfileCutByCornerOpening(rightSegment))
                        {
                            CommonPlateUtils.ApplyFrameEndsOffset(rightSegment, rightSegment.ProfileCurve.GetCurve(), FrameSide.Right,
                                planeRight, offsetBottomProfileOnSide, frame.CommonWallFrameInfo.EndToStartDirection.GetXYZ(),
                            _frameVectors.LeftToRight, _frame);
                            if (rightSegment.UnCutSegment != null)
                            {
                                try
                                {
                                    CommonPlateUtils.ApplyFrameEndsOffset(rightSegment.UnCutSegment,
                                        rightSegment.UnCutSegment.ProfileCurve.GetCurve(), FrameSide.Right,
                                        planeRight, offsetBottomProfileOnSide, frame.CommonWallFrameInfo.EndToStartDirection.GetXYZ(),
                                        _frameVectors.LeftToRight, _frame);
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds segments in list order; each segment catches its own exceptions, so one failure
        /// does not stop the rest.
        /// </summary>
        private void UpdateSegments(List<BottomProfileSegment> toUpdateSegmentGroup)
        {
            foreach (var bottomSegment in toUpdateSegmentGroup)
            {
                UpdateBottom(bottomSegment);
            }
        }

        /// <summary>
        /// A segment whose top profile is valid gets its beams rebuilt; otherwise all beams on its
        /// profile curve are removed from the document.
        /// </summary>
        private void UpdateBottom(BottomProfileSegment bottomSegment)
        {
            try
            {
                if (bottomSegment == null)
                    return;

                bool TopProfileIsValid()
                {
                    // Validity is judged with the frame's bottom-to-top vector and whether bottom
                    // corner ridges are used.
                    return FullTopBottomProfileUpdaterBase.TopProfileIsValid(bottomSegment, _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop, _frame.DefaultFrameInfo.RidgeSettings.IsBottomCornerRidges());
                }

                void UpdateHeader()
                {
                    UpdateBottomCustom(bottomSegment);
                }

                void RemoveHeader()
                {
                    bottomSegment.ProfileCurve.RemoveAllBeams(_frameHost.Document);
                }

                if (TopProfileIsValid()) UpdateHeader();
                else RemoveHeader();
            }
            catch { }
        }

        private void UpdateBottomCustom(ProfileSegment bottomSegment)
        {
            try
            {
                // The updater is looked up by the stud type fixed at construction and receives the
                // final-round flag before Update runs.
                var bottomPlateUpdater = BottomPlateUpdater.GetUpdater(_frameManager, _studType);
                bottomPlateUpdater._isFinalRoundOfUpdate = _isFinalRoundOfUpdate;
                bottomPlateUpdater.Update(bottomSegment);

            }
            catch { }
        }

        /// <summary>
        /// Returns a new list; the stored list is not changed.
        /// </summary>
        private List<SegmentSplitInfo> GetTJoinSplitsForTopBottomPlateSplitting()
        {
            return _neededTJoinSplits.FindAll(tjoin => !tjoin.GetSettingBool(SettingsConstants.SplitReasonIsTJoinWithGap));
        }

        /// <summary>
        /// Reads SideWidth from whichever side data was built last.
        /// </summary>
        internal double GetBottomPadSideWidth()
        {
            return _profileSideData.SideWidth;
        }
    }
	
	
	
	/// <summary>
	/// Makes an existing segment list match a needed one by index, both in length and in data.
	/// </summary>
	public class PlateSegmentSyncWithNeeded
    {
        private readonly Document _doc;
        private readonly bool _canChangeProfileNodes;

        public PlateSegmentSyncWithNeeded(Document doc, bool canChangeProfileNodes)
        {
            _doc = doc;
            _canChangeProfileNodes = canChangeProfileNodes;
        }

        /// <summary>
        /// Example: 5 existing and 3 needed, so segments 3 and 4 lose their beams and are dropped,
        /// then 0 to 2 are updated. With 2 existing and 4 needed, needed[2] and needed[3] are
        /// appended as the same instances and then updated from themselves.
        /// </summary>
        public void Sync<T>(List<T> existing, List<T> needed) where T : ProfileSegment
        {
            // A null needed list counts as empty, which removes every existing segment and its
            // beams.
            if (needed == null) needed = new List<T>();
            if (existing.Count > needed.Count)
            {
                // Beams are removed from the document before the segments leave the list.
                existing.GetRange(needed.Count, existing.Count - needed.Count)
                    .ForEach(x => x.RemoveAllBeams(_doc));
                existing.RemoveRange(needed.Count, existing.Count - needed.Count);
            }
            else if (existing.Count < needed.Count)
            {
                existing.AddRange(needed.GetRange(existing.Count, needed.Count - existing.Count));
            }

            for (var i = 0; i < existing.Count; i++)
            {
                // The flag given to the constructor decides whether UpdateInfo may change profile
                // nodes.
                existing[i].UpdateInfo(needed[i], _canChangeProfileNodes);
            }
        }
    }
	
	
	
	/// <summary>
	/// Adds placeholder beams that splitting can act on, and trims insert curves against split
	/// beams.
	/// </summary>
	public class PlateSplitUpdater
    {
        private readonly TotalFrame _frame;
        private readonly StudType _plateType;
        private readonly Func<ProfileSegment, Curve> _getInsertCurve;

        public PlateSplitUpdater(TotalFrame frame, StudType plateType, Func<ProfileSegment, Curve> insertCurve)
        {
            _frame = frame;
            _plateType = plateType;
            _getInsertCurve = insertCurve;
        }

        public void AddTempFramingBeamsForSplit(BottomProfileModel neededBottomProfileModel, bool calledFromCreateFrame)
        {
            // Outside frame creation nothing is added.
            if (!calledFromCreateFrame) return;
            try
            {
                var i = 0;
                foreach (var bottomSegment in neededBottomProfileModel.LeftSegmentGroup.Segments)
                    AddTempFramingBeamsForSplit(bottomSegment, i);
                foreach (var bottomSegment in neededBottomProfileModel.RightSegmentGroup.Segments)
                    AddTempFramingBeamsForSplit(bottomSegment, i);
            }
            catch { }
        }

        public void AddTempFramingBeamsForSplit(TopProfileModel neededBottomProfileModel, bool calledFromCreateFrame)
        {
            if (!calledFromCreateFrame) return;
            try
            {
                var i = 0;
                foreach (var bottomSegment in neededBottomProfileModel.LeftSegmentGroup.Segments)
                    AddTempFramingBeamsForSplit(bottomSegment, i);
                foreach (var bottomSegment in neededBottomProfileModel.RightSegmentGroup.Segments)
                    AddTempFramingBeamsForSplit(bottomSegment, i);
            }
            catch { }
        }

        /// <summary>
        /// Adds one placeholder beam per beam in the segment's plate block definition. Every
        /// placeholder sits on the same insert curve.
        /// </summary>
        private void AddTempFramingBeamsForSplit(ProfileSegment bottomSegment, int i)
        {
            var insertCurve = _getInsertCurve(bottomSegment);

            int CountOfUncutPlatesThroughOpening()
            {
                var segmentPlateSetting = PlateSegmentSeparateBlock.GetSegmentPlateSetting(bottomSegment, _frame, _plateType);
                CustomConnectionBaseBase definition = segmentPlateSetting?.Block?.Definition;
                // Missing settings, block or definition give a count of zero, so no beams are
                // added.
                return definition != null ? definition.GetTotalBeamCount() : 0;
            }

            var numberOfUncutPlates = CountOfUncutPlatesThroughOpening();
            for (var j = 0; j < numberOfUncutPlates; j++)
            {
                var tmpBeam = new FramingBeam
                {
                    LocationCurve = new SerializableCurve(insertCurve)
                };
                bottomSegment.ProfileCurve.FramingBeamsMngr.AddFramingBeam(tmpBeam);
            }
        }

        /// <summary>
        /// Picks the insert curve's ends from the split beam's own ends according to its split
        /// info. Any exception returns the insert curve unchanged.
        /// </summary>
        public static Curve GetSplitInsertCurve(Curve insertCurve, FramingBeam splitFramingBeam, FrameVectorBase fv)
        {
            try
            {
                var splitLine = splitFramingBeam.LocationCurve.GetLine();
                // A start or end counts as split if it has either regular split info or simple
                // T-join split info.
                bool startProjection = splitFramingBeam.HasStartSplitInfo() || splitFramingBeam.HasTJoinSimpleStartSplitInfo();
                bool endProjection = splitFramingBeam.HasEndSplitInfo() || splitFramingBeam.HasTJoinSimpleEndSplitInfo();
                var unboundInsertCurve = CurveUtils.MakeUnbound(insertCurve);
                // Split info at both ends or at neither: both ends come from the split beam,
                // projected onto the unbound insert curve.
                if (startProjection && endProjection || !startProjection && !endProjection)
                {
                    splitLine = LineUtils.NewLineBound(
                        ProjectSplitPoint(unboundInsertCurve, splitLine, 0, fv),
                        ProjectSplitPoint(unboundInsertCurve, splitLine, 1, fv));
                    return splitLine;
                }
                // Only the start is split, so only the start is projected and the end stays at the
                // insert curve's end.
                if (startProjection)
                {
                    return LineUtils.NewLineBound(
                        ProjectSplitPoint(unboundInsertCurve, splitLine, 0, fv),
                        insertCurve.GetEndPoint(1)
                    );
                }
                // Only the end is split, so the insert curve's start is kept.
                return LineUtils.NewLineBound(
                    insertCurve.GetEndPoint(0),
                    ProjectSplitPoint(unboundInsertCurve, splitLine, 1, fv)
                );
            }
            catch { }
            return insertCurve;
        }

        /// <summary>
        /// splitLineEndPoint is 0 for the split line's start and 1 for its end.
        /// </summary>
        private static XYZ ProjectSplitPoint(Curve unboundInsertCurve, Line splitLine, int splitLineEndPoint, FrameVectorBase fv)
        {
            var insertVector = unboundInsertCurve.GetVectorOfCurve();
            // When the insert direction is not parallel to LeftToRight, the point is first
            // carried along BottomToTop into the frame plane before projection.
            var insertNotParallelToLeftToRight = !insertVector.IsVectorsEqualAnySide(fv.LeftToRight);
            // The plane passes through the split line's start with the frame normal. A line along
            // BottomToTop through the chosen end is intersected with the insert curve on it, and
            // that point is projected.
            if (insertNotParallelToLeftToRight)
                return unboundInsertCurve.GetPointProjected(
                    IntersectionUtils.GetCurvesIntersectionPointOnPlane(
                        Plane.CreateByNormalAndOrigin(fv.Normal, splitLine.GetEndPoint(0)),
                        LineUtils.NewLineUnbound(splitLine.GetEndPoint(splitLineEndPoint), fv.BottomToTop),
                        unboundInsertCurve));
            // Parallel case: the chosen end is projected straight onto the unbound insert curve.
            return unboundInsertCurve.GetPointProjected(splitLine.GetEndPoint(splitLineEndPoint));
        }
    }
	
	

    public static class TmpProfileSideDataUtils
    {
        /// <summary>
        /// Copies host type, slope and rotate-by-slope from the frame. Offset is set only for
        /// bottom plates; for pads it keeps its default.
        /// </summary>
        public static ProfileSideData GetProfileSideData(TotalFrame frame, bool isBottomPad)
        {
            ProfileSideData profileSideData = new ProfileSideData
            {
                FrameHostType = frame.CommonWallFrameInfo.FrameHostType,
                FrameHostSlope = frame.CommonWallFrameInfo.FrameHostSlope,
                RotateBySlope = frame.IsBottomRotateBySlope()
            };
            if (isBottomPad)
            {
            }
            else
            {
                #region Bottom Plate
                profileSideData.Offset = frame.GetBottomOffset(true);
                #endregion
            }

            return profileSideData;
        }

        /// <summary>
        /// Changes the given object in place and returns it. With a null segment or on any
        /// exception, Offset is left as it was.
        /// </summary>
        public static ProfileSideData RefreshBottomPadOffsetForCurrentItemIfNotRotateBySlope(this ProfileSideData profileSideData, ProfileSegment bottomSegment, TotalFrame frame)
        {
            try
            {
                if (bottomSegment != null)
                {
                    double B = BeamCreator.RecalculateBIfNotRotateBySlope(
                        profileSideData.RotateBySlope,
                        frame.CommonWallFrameInfo.FrameV, bottomSegment,
                        profileSideData.GetTotalHeight());
                    // Without rotation by slope, B is scaled by cos(PitchOnZPlane)/cos(Pitch).
                    // Example: offset 0.5, B 0.2, a pitch with cosine 0.5 and PitchOnZPlane with
                    // cosine 1 give 0.5 − 0.2/0.5·1 = 0.1. With rotation, 0.5 − 0.2 = 0.3.
                    if (!profileSideData.RotateBySlope)
                        profileSideData.Offset =
                            frame.GetBottomOffset(true) -
                            B / bottomSegment.Pitch.SafeCos() * bottomSegment.PitchOnZPlane.SafeCos();
                    else
                        profileSideData.Offset = frame.GetBottomOffset(true) - B;
                }
            }
            catch { }
            return profileSideData;
        }
    }
}
