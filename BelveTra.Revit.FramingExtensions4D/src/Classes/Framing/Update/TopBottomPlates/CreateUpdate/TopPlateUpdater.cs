/*
 * Creates, moves or removes the top-plate framing beams of one profile segment, one beam per row
 * of the segment's custom connection block. Update sizes the segment's beam list to the block's
 * total beam count and checks that the segment is a valid top profile. It then has a
 * CustomJoinAnalyzer lay out the block's items from an offset base point and from axes chosen by
 * roof slope and face rotation. Each item shifts the segment curve into an insert curve, which
 * goes to the split or the unsplit path depending on the beam already at that index.
 * _customConnection is set at the start of each Update and read by the layout step, so the layout
 * must follow it.
 */
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    /// <summary>
    /// Instances are made only through GetUpdater. Each updater is bound to one frame manager and
    /// one stud type.
    /// </summary>
    public class TopPlateUpdater
    {
        /// <summary>
        /// Holds the block of the segment currently being updated. It is reassigned on every Update
        /// call and read again by GetItemsToPlaceV2WithRotateBySlope within the same call.
        /// </summary>
        private CustomConnectionBase _customConnection;

        private readonly Document _doc;
        private readonly FrameVectorBase _fv;
        private readonly TotalFrame _frame;
        private readonly WallFramingManager _frameManager;

        /// <summary>
        /// Whole-segment check. When it fails, Update removes every beam of the segment instead of
        /// laying out rows.
        /// </summary>
        private readonly Predicate<ProfileSegment> _isSegmentValidToCreate;
        /// <summary>
        /// Per-beam check of the final insert curve. A beam or split piece that fails it is removed
        /// rather than placed.
        /// </summary>
        private readonly Func<FramingBeam, Curve, bool> _isSegmentAllowedToCreate;

        /// <summary>
        /// Set from outside. When true, both update paths also write the left/right parameter.
        /// </summary>
        internal bool _isFinalRoundOfUpdate;

        /// <summary>
        /// Selects the plate setting and the limits. TopCover also reverses the layout x axis.
        /// </summary>
        private readonly StudType _studType;

        private TopPlateUpdater(WallFramingManager frameManager, StudType studType)
        {
            _studType = studType;
            _frameManager = frameManager;
            _frame = _frameManager.Frame;
            _doc = _frameManager.FrameHost.Document;

            _fv = _frameManager.Frame.CommonWallFrameInfo.FrameV;

            // The lambda reads _fv and _frame through this when it runs, so validity uses this
            // frame's bottom-to-top vector and its top-corner ridge setting.
            _isSegmentValidToCreate = seg => FullTopBottomProfileUpdaterBase.TopProfileIsValid(seg, _fv.BottomToTop, _frame.DefaultFrameInfo.RidgeSettings.IsTopCornerRidges());
            _isSegmentAllowedToCreate = HorizontalVerticalPlateLimits.Create(_frame, studType).IsSegmentAllowed;
        }

        public static TopPlateUpdater GetUpdater(WallFramingManager frameManager, StudType studType)
        {
            return new TopPlateUpdater(frameManager, studType);
        }

        public void Update(ProfileSegment segment)
        {
            try
            {
                if (segment == null)
                    return;

                // Stored in the field so that the layout step below uses the same block.
                _customConnection = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, _frame, _studType)?.Block;

                // The callback adds an empty FramingBeam to the segment's manager, so the later
                // indexing by item number finds an entry for each row of the block.
                ProfileSegmentUtils.InitializeSegment(segment, _customConnection.Definition.GetTotalBeamCount(), _doc, (seg, index) => seg.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(_doc));

                if (_isSegmentValidToCreate.Invoke(segment))
                {
                    // offsetTranslation is the shift already given to the layout base point. It is
                    // added again to each item's translations because the segment's own curve
                    // carries no offset.
                    var items = GetItemsToPlaceV2WithRotateBySlope(segment, out var offsetTranslation);

                    int i = 0;
                    var zeroXAxisCurve = segment.ProfileCurve.GetCurve();

                    // Called once per segment, before any row curve is derived, with the header
                    // and sill flags off for top plates.
                    FullTopBottomProfileUpdaterBase.AddWallSideOffsetsIfNeeded(segment, zeroXAxisCurve, _fv.LeftToRight, isHeader: false, isSill: false);

                    foreach (var item in items)
                    {
                        // Example: an offset of (0,0,-0.5) plus item translations of (0,0,-0.125)
                        // and (0,0,0) moves that row's curve by (0,0,-0.625).
                        var totalXOffSet = offsetTranslation + item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis;

                        var insertCurve = zeroXAxisCurve.CreateTransformed(Transform.CreateTranslation(totalXOffSet));
                        // The ends of the shifted copy are adjusted against the segment before the
                        // beam is placed.
                        insertCurve = ProfileInsertLineCalculator.LengthenToPlanes(insertCurve, segment);

                        // The same zero-based value is passed as beamIndex and rowNumber, so for
                        // the first item both are 0, which the tag code then writes as "Row1".
                        UpdateCustomInner(segment, insertCurve, i, i, item);
                        i++;
                    }
                }
                else
                {
                    // A segment that fails the check loses every beam it holds, including beams
                    // from earlier updates.
                    segment.ProfileCurve.RemoveAllBeams(_doc);
                }
            }
            catch{}
        }

        /// <summary>
        /// Builds the layout frame for the block. The base point is the segment start, shifted by
        /// the plate offset. The x axis lies in the wall plane, perpendicular to the segment, or
        /// follows the face normal. The cut plane follows the roof slope. Returns the analyzed
        /// items together with the shift that was applied.
        /// </summary>
        private List<CustomJoinItemAnalyzed> GetItemsToPlaceV2WithRotateBySlope(ProfileSegment segment, out XYZ offsetTranslation)
        {
            var basePoint = segment.ProfileCurve.GetStartPoint();

            // The segment direction crossed with the wall normal gives the in-plane perpendicular
            // to the segment.
            var xAxis = segment.ProfileCurve.GetVector().CrossProduct(_fv.Normal);
            // Copied before xAxis can be replaced or negated, so the parallel-segment offset below
            // uses the unrotated direction.
            var yAxis = xAxis;

            var planeOffset = GetOffset(segment);
            // The default start recalculation applies when the plate is not rotated by slope. It
            // is replaced by the identity when the plate follows the host face.
            Func<double, double> recalculateBegining = distance => BeamCreator.RecalculateBIfNotRotateBySlopeTopPlate(_frame.IsTopRotateBySlope(segment), _fv, segment, distance);
            var appliedOffset = WallFramingManager.GetTopPlateAppliedOffset(segment, planeOffset, _frame.IsTopRotateBySlope(segment));

            if (PlateShouldRotateBySegmentsFace(segment, _frame))
            {
                xAxis = segment.CurveFacePlane.Plane.Normal;
                recalculateBegining = d => d;
            }

            // Reversing x lays TopCover items out in the opposite direction from TopStud items.
            if (_studType == StudType.TopCover)
                xAxis = xAxis.Negate();

            // A segment parallel to bottom-to-top is offset sideways along yAxis by the raw plate
            // offset. Any other segment moves downward by the applied offset, which depends on
            // whether the plate rotates by slope.
            bool isParallel = segment.IsParallel(_fv.BottomToTop);
            if (isParallel)
                offsetTranslation = yAxis * planeOffset;
            else offsetTranslation = _fv.BottomToTop.Negate() * appliedOffset;

            basePoint += offsetTranslation;

            Func<double, double> recalculationOfyAxisSymbolSize = null;
            Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> recalculateYSlope = null;

            var slopeBottomCutPlace = _fv.Normal;

            // A nonzero roof slope tilts the cut-plane normal about left-to-right by that angle
            // and converts y sizes from the wall normal into it. With a zero slope and no slope
            // rotation, the cut is horizontal instead. With a zero slope and slope rotation on,
            // both recalculators stay null.
            if (!DoubleUtilities.IsZero(segment.RoofSlope))
            {
                slopeBottomCutPlace = Transform.CreateRotation(_fv.LeftToRight, segment.RoofSlope).OfVector(slopeBottomCutPlace);
                recalculationOfyAxisSymbolSize = distance => BelveTra.Geometry.PointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(distance, _fv.Normal, slopeBottomCutPlace);
            }
            else if (!_frameManager.Frame.IsTopRotateBySlope(segment))
            {
                slopeBottomCutPlace = XYZ.BasisZ;
                recalculationOfyAxisSymbolSize = distanceInYAxis => BelveTra.Geometry.PointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(distanceInYAxis, _frame.CommonWallFrameInfo.FrameV.Normal, slopeBottomCutPlace);
                // Only this branch sets a y placement recalculator, derived from the layout x axis
                // and the horizontal cut.
                recalculateYSlope = CustomBlockRotateBySlope.YPlaceByZ(xAxis, slopeBottomCutPlace);
            }

            var loadedBlock = new CustomJoinAnalyzer(_customConnection, _frameManager, recalculateBegining, recalculationOfyAxisSymbolSize);

            loadedBlock.SetYAxisSymbolSizeRecalculator(recalculateYSlope);

            // -1: a plate is not at a wall end (as BottomPlateUpdater).
            var items = loadedBlock.AnalyzeEnd(basePoint, xAxis, slopeBottomCutPlace, -1);
            return items;
        }

        public static bool PlateShouldRotateBySegmentsFace(ProfileSegment segment, TotalFrame frame)
        {
            var plateIsRotatedToFace = frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile &&
                                       (segment?.CurveFacePlane?.Plane?.Normal != null &&
                                        frame.CommonWallFrameInfo.ToolsSettings.RotatePlateByHostFace.AllowTopPlate() &&
                                        GLOBAL_STATE.IsFloorRoof());
            return plateIsRotatedToFace;
        }

        #region Update

        /// <summary>
        /// A beam at beamIndex that has splits goes to the split path. An index past the end of the
        /// list, or a null entry, goes to the unsplit path.
        /// </summary>
        private void UpdateCustomInner(ProfileSegment segment,
                                       Curve insertCurve,
                                       int beamIndex, int rowNumber,
                                       CustomJoinItemAnalyzed item)
        {
            if (segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams.Count > beamIndex &&
                segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex]?.HasSplits() == true)
                UpdateSplitCustomInner(segment, insertCurve, beamIndex, rowNumber, item);

            else UpdateUnSplitCustomInner(segment, insertCurve, beamIndex, rowNumber, item);
        }

        /// <summary>
        /// Leaves a locked beam untouched and removes the beam when its curve is not allowed.
        /// Otherwise it moves the existing instance or creates one, tags it with its one-based row
        /// and writes its parameters.
        /// </summary>
        private void UpdateUnSplitCustomInner(ProfileSegment segment,
                                              Curve insertCurve,
                                              int beamIndex, int rowNumber,
                                              CustomJoinItemAnalyzed item)
        {
            try
            {
                var framingBeam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex];

                var existingBeam = framingBeam.GetBeam(_doc) as FamilyInstance;

                // The lock check runs before the allow check, so a locked beam survives even when
                // its curve would be rejected.
                if (BeamCreator.IsBeamLocked(existingBeam))
                    return;

                if (!_isSegmentAllowedToCreate(framingBeam, insertCurve))
                {
                    framingBeam.RemoveAll(_doc);
                    return;
                }

                if (existingBeam != null)
                {
                    UtilsWallPlus.AssignLocationCurve(existingBeam, insertCurve, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr, _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);

                    framingBeam.Tag = "Row" + (rowNumber + 1).ToString();
                }
                else
                {
                    // CreateBeam returns null when creation throws, and UpdateParameters does
                    // nothing for a null beam.
                    existingBeam = CreateBeam(insertCurve, item.Symbol.Symbol);

                    var newBeam = new FramingBeam(existingBeam, "") {Tag = "Row" + (rowNumber + 1).ToString()};

                    // Replaces the slot's entry so the manager tracks the new instance at this
                    // index.
                    segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex] = newBeam;
                }

                UpdateParameters(segment, insertCurve, item, existingBeam);
            }
            catch { }
        }

        /// <summary>
        /// Split path. The whole-length element is deleted, and each split piece gets its own
        /// curve, lock check, placement and parameters. The document is regenerated after each
        /// piece, before its gap and split parameters are set.
        /// </summary>
        private void UpdateSplitCustomInner(ProfileSegment unSplitSegment, Curve unSplitInsertCurve, int beamIndex, int rowNumber, CustomJoinItemAnalyzed item)
        {
            try
            {
                var segment = unSplitSegment;

                if (segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex].GetBeam(_doc) is Element oldBeam)
                    DocumentUtils.DeleteElement(oldBeam);

                foreach (var split in segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex].SplittedBeams)
                {
                    var existingBeam = split.GetBeam(_doc) as FamilyInstance;

                    var hasStartSplitInfo = split.HasStartSplitInfo();
                    var hasEndSplitInfo = split.HasEndSplitInfo();

                    // Each piece's curve is taken from the full insert curve using that piece's
                    // split information.
                    var insertCurve = PlateSplitUpdater.GetSplitInsertCurve(unSplitInsertCurve, split, _fv);

                    // Here it is called without a segment to read the lock state. It is called
                    // again after creation and once more with the split segment.
                    var isLocked = FullTopBottomProfileUpdaterBase.InitSplitBeamGetIsLockedPosition(split, existingBeam, null, false, out _);

                    if (!isLocked)
                    {
                        if (!_isSegmentAllowedToCreate(split, insertCurve))
                        {
                            split.RemoveAll(_doc);
                            continue;
                        }
                        if (existingBeam != null)
                        {
                            UtilsWallPlus.AssignLocationCurve(existingBeam, insertCurve, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr, _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex].Tag = "Row" + (rowNumber + 1).ToString();
                        }
                        else
                        {
                            existingBeam = CreateBeam(insertCurve, item.Symbol.Symbol);
                            split.Tag = "Row" + (rowNumber + 1).ToString();
                            // Binds the new element to the split entry, then reads the lock
                            // position again for it.
                            split.Initalize(existingBeam, "");
                            FullTopBottomProfileUpdaterBase.InitSplitBeamGetIsLockedPosition(split, existingBeam, null, false, out _);
                        }

                        // The slope of the piece's own direction, used both for the split segment
                        // and for the split parameters below.
                        var slope = BeamCreator.GetSlope(insertCurve.GetVectorOfCurve(), _fv, _frame.IsTopRotateBySlope(unSplitSegment));

                        var splitSegment = FullTopBottomProfileUpdaterBase.GetSplitSegmentParameters(unSplitInsertCurve, insertCurve, split, unSplitSegment, slope);

                        // The derived split segment takes the full segment's roof slope, so
                        // UpdateParameters sees the same slope.
                        splitSegment.RoofSlope = segment.RoofSlope;

                        // The returned flag is passed as buildInPlaceParameterAlreadyIsSet. When
                        // it is true, UpdateParameters skips writing the join item's
                        // build-in-place settings.
                        FullTopBottomProfileUpdaterBase.InitSplitBeamGetIsLockedPosition(split, existingBeam, splitSegment, true, out var splitIsLocked);
                        UpdateParameters(splitSegment, insertCurve, item, existingBeam, splitIsLocked);

                        if (_isFinalRoundOfUpdate)
                        {
                            PlateUpdateMiscUtils.SetLeftRightParameter(existingBeam, segment, unSplitInsertCurve, split);
                        }

                        // Regenerates so that the gap and split parameter calls below work on the
                        // updated model.
                        DocumentRefreshUtils.RegenerateDocument(_doc);

                        FullTopBottomProfileUpdaterBase.ApplyGapInLayerSettings(existingBeam, split);
                        FullTopBottomProfileUpdaterBase.SetSplitParameters(existingBeam, slope, hasStartSplitInfo, hasEndSplitInfo);
                    }
                }
            }
            catch { }
        }

        #region Update beam

        /// <summary>
        /// Writes the plate parameters in a fixed order: plate kind, row, the 180 special case and
        /// common parameters, then rotation, angle, roof slope and miter, optional analytical
        /// lengthening, left/right on the final round, build-in-place, the row again, and both
        /// brace-insert flags cleared. isTopPlates is passed negated to SetTopBottomPlate and
        /// SetAngle.
        /// </summary>
        private void UpdateParameters(ProfileSegment segment, Curve insertCurve, CustomJoinItemAnalyzed item, FamilyInstance beam, bool buildInPlaceParameterAlreadyIsSet = false)
        {
            const bool isTopPlates = true;

            if (beam != null)
            {
                try
                {
                    var frameInfo = _frame.GetDefaultFrameInfo();

                    BeamCreator.SetTopBottomPlate(beam, !isTopPlates, _frame, segment);
                    CustomJoinUpdaterUtils.SetRowParameter(beam, item);
                    BeamCreator.SetRotatedParametersSpecialCase180(beam, item);
                    BeamCreator.SetCenterAndOtherCommonParameters(beam, _frame.GetCreateBeamData());

                    BeamRotator.RotateTopBottomPlate(_frameManager, item.Item.JoinItemDefinition, beam, _frame.GetCreateBeamData(), _fv, isTopPlates);

                    BeamCreator.SetAngle(beam, BeamCreator.GetSlope(insertCurve.GetVectorOfCurve(), _fv, _frame.IsTopRotateBySlope(segment)), !isTopPlates);
                    BeamCreator.SetAttachedRoofSlope(beam, segment, _frame, false);

                    BeamCreator.MitterByParameter(beam, item, segment, _frame, frameInfo.RidgeSettings.IsTopCornerRidges());

                    // The lengthening values come from the segment and are written only while the
                    // global switch is on.
                    if (GLOBAL_SETTINGS.LENGTHEN_ANALYTICAL_LINES)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ANALYTICAL_START, segment.LengthenAnalyticalLines0);
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ANALYTICAL_END, segment.LengthenAnalyticalLines1);
                    }

                    if (_isFinalRoundOfUpdate)
                    {
                        PlateUpdateMiscUtils.SetLeftRightParameter(beam, segment);
                    }
                    if (!buildInPlaceParameterAlreadyIsSet)
                    {
                        item.Item.JoinItemDefinition.BuildInPlaceSettings.SetTo(beam);
                    }

                    CustomJoinUpdaterUtils.SetRowParameter(beam, item);

                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, false);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, false);
                }
                catch { }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Places the beam on the host's level, keyed by the host's unique id, using the tools'
        /// join setting. Any exception yields null.
        /// </summary>
        private FamilyInstance CreateBeam(Curve insertCurve, FamilySymbol symbol)
        {
            try
            {
                return BeamCreator.CreateBeam(_frameManager.Frame.GetCreateBeamData(),
                    _frameManager.FrameHost.UniqueId,
                    _frameManager.FrameHost.Document,
                    symbol,
                    _frameManager.FrameHostLevel,
                    insertCurve,
                    _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
            }
            catch
            {
                return null;
            }
        }

        #region Offset

        /// <summary>
        /// The plate offset used for layout. It is the frame's top offset for every segment,
        /// ignoring the argument.
        /// </summary>
        protected virtual double GetOffset(ProfileSegment segment)
        {
            return _frame.GetTopOffset(true);
        }

        #endregion
    }
}
