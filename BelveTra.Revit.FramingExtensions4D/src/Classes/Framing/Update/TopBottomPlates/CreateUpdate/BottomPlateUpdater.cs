/*
 * Builds or refreshes the framing beams of one bottom-plate profile segment in the Revit document.
 * Update reads the segment's custom connection block and sizes the segment's beam list to match
 * it. GetItemToPlace then derives the placement axes, an offset translation and the analyzed join
 * items. Each item gets an insert curve and goes through UpdateCustomInner, which takes a split or
 * an unsplit path. Both paths reuse, create, remove or replace beams, and then set parameters,
 * rotation and facing flips through UpdateParameters. The sill flag, opening uid and final-round
 * flag are carried in fields and change only specific steps along that path.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    /// <summary>
    /// Subclasses can override the offset and the bottom-plate-only parameter step. Instances come
    /// from the protected constructor, which GetUpdater calls for the plain case.
    /// </summary>
    public class BottomPlateUpdater
    {
        /// <summary>
        /// Set again by each Update call from the segment's plate setting. The items that
        /// GetItemToPlace analyzes and the beam count used to size the segment both come from it.
        /// </summary>
        protected CustomConnectionBase _customConnection;
        protected readonly Document did;
        protected readonly FrameVectorBase _fv;
        protected readonly TotalFrame _frame;
        protected readonly WallFramingManager _frameManager;
        /// <summary>
        /// Decides in Update whether the segment gets beams at all. When it returns false, every
        /// beam of the segment is removed.
        /// </summary>
        protected readonly Predicate<ProfileSegment> _isSegmentValidToCreate;
        /// <summary>
        /// Checked per beam against its insert curve. A false result removes that framing beam's
        /// elements instead of placing it.
        /// </summary>
        protected Func<FramingBeam, Curve, bool> _isSegmentAllowedToCreate;
        protected UncutPlatesThroughOpeningSettings _uncutPlatesThroughOpeningSettings;
        /// <summary>
        /// Only when true is the left/right parameter written, both for unsplit plates and for each
        /// split piece.
        /// </summary>
        internal bool _isFinalRoundOfUpdate;
        private readonly StudType _studType;
        /// <summary>
        /// When true, UpdateParameters inverts the item's Rotate180 flag only around the plate
        /// rotation call.
        /// </summary>
        private bool _isSill;
        /// <summary>
        /// Passed on to BeamCreator.CreateBeam for every newly created beam; GetUpdater leaves it
        /// empty.
        /// </summary>
        private string _openingUid;


        protected BottomPlateUpdater(WallFramingManager frameManager, StudType studType, string openingUid = "", bool isSill = false)
        {
            _openingUid = openingUid;
            _isSill = isSill;
            _studType = studType;
            _frameManager = frameManager;
            _frame = _frameManager.Frame;
            did = _frameManager.FrameHost.Document;
            _fv = _frameManager.Frame.CommonWallFrameInfo.FrameV;
            // The validity test reuses the top-profile check, measured against the frame's
            // bottom-to-top vector and the bottom corner ridge setting.
            _isSegmentValidToCreate = seg => FullTopBottomProfileUpdaterBase.TopProfileIsValid(seg, _fv.BottomToTop, _frame.DefaultFrameInfo.RidgeSettings.IsBottomCornerRidges());
            _isSegmentAllowedToCreate = HorizontalVerticalPlateLimits.Create(_frame, studType).IsSegmentAllowed;
            _uncutPlatesThroughOpeningSettings = new UncutPlatesThroughOpeningSettings(_frame, studType);
        }

        /// <summary>
        /// Opening uid stays "" and the sill flag stays false, so this updater never inverts
        /// Rotate180.
        /// </summary>
        public static BottomPlateUpdater GetUpdater(WallFramingManager frameManager, StudType studType)
        {
            return new BottomPlateUpdater(frameManager, studType);
        }

        public void Update(ProfileSegment segment)
        {
            // Any exception during the update is caught and ignored, so the segment keeps whatever
            // beams were written before the failure.
            try
            {
                if (segment == null)
                {
                    return;
                }
                _customConnection = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, _frame, _studType)?.Block;

                // Adds one empty framing beam per beam in the connection definition, so that
                // FramingBeams[beamIndex] can be indexed and assigned later in the unsplit and
                // split paths.
                ProfileSegmentUtils.InitializeSegment(segment, _customConnection.Definition.GetTotalBeamCount(), did,
                    (seg, index) => seg.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(did));

                if (_isSegmentValidToCreate(segment))
                {
                    var itemToPlace = GetItemToPlace(segment, out var offsetTranslation);
                    int beamIndex = 0;
                    // Read once before the loop and shared by every item; each item only
                    // translates this same base curve.
                    Curve originalUnOffsetCurve = segment.ProfileCurve.GetCurve();
                    FullTopBottomProfileUpdaterBase.AddWallSideOffsetsIfNeeded(segment, originalUnOffsetCurve, _fv.LeftToRight, false, false);

                    foreach (var item in itemToPlace)
                    {
                        Curve insertCurve = GetInsertCurveFromUnOffsetProfile(segment, originalUnOffsetCurve, offsetTranslation, item);
                        // Both receive the pre-increment value, as in the top plates: for the
                        // first item index 0 and row 0, which the tag code writes as "Row1".
                        UpdateCustomInner(segment, insertCurve, beamIndex, beamIndex++, item, offsetTranslation);
                    }
                }
                else
                {
                    segment.ProfileCurve.RemoveAllBeams(did);
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// The returned items carry their own translations and symbols. offsetTranslation is
        /// returned separately so the uncut-segment path can rebuild curves with the same shift.
        /// </summary>
        private List<CustomJoinItemAnalyzed> GetItemToPlace(ProfileSegment segment, out XYZ offsetTranslation)
        {
            XYZ wpStartPoint = segment.ProfileCurve.GetStartPoint();
            // The default plate z axis is perpendicular to both the segment direction and the
            // frame normal, negated.
            XYZ zAxis = segment.ProfileCurve.GetVector().CrossProduct(_fv.Normal).Negate();

            // Captured before the face-plane override and the BottomPad negation. The offset
            // translation of a segment parallel to the frame vector therefore uses this unflipped
            // direction.
            XYZ offsetVector = zAxis;
            // By default, x distances are recalculated by BeamCreator when the plate does not
            // rotate by slope. With face rotation they pass through unchanged.
            Func<double, double> xValRecal = distance => BeamCreator.RecalculateBIfNotRotateBySlope(_frame.IsBottomRotateBySlope(segment), _fv, segment, distance);
            if (PlateShouldRotateBySegmentsFace(segment, _frame))
            {
                zAxis = segment.CurveFacePlane.Plane.Normal;
                xValRecal = distance => distance;
            }
            double offset = GetOffset(segment);
            // The raw offset is used only for segments parallel to BottomToTop. The applied
            // offset, which depends on rotate-by-slope, is used for all other segments.
            double appliedOffset = WallFramingManager.GetBottomPlateAppliedOffset(segment, offset, _frame.IsBottomRotateBySlope(segment));

            // Bottom pads are placed with the z axis reversed relative to bottom plates.
            if (_studType == StudType.BottomPad)
            {
                zAxis = zAxis.Negate();
            }
            bool segmentIsParallelToFrameVector = segment.IsParallel(_fv.BottomToTop);
            if (segmentIsParallelToFrameVector)
            {
                offsetTranslation = offsetVector * offset;
            }
            else
            {
                offsetTranslation = _fv.BottomToTop * appliedOffset;
            }

            // The analyzer works from the shifted start point, while the insert curves are shifted
            // separately by the same offsetTranslation.
            wpStartPoint += offsetTranslation;

            XYZ yAxis = _fv.Normal;
            Func<double, double> yValRecal = null;
            Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> yAxisSymbolSizeRecalculator = null;
            // Three cases for the y axis. A sloped segment rotates the frame normal about
            // LeftToRight by the slope. A flat segment that does not rotate by slope uses global Z
            // and a symbol size recalculator. Otherwise the y axis stays the frame normal and both
            // recalculators stay null.
            if (!segment.RoofSlope.IsZero())
            {
                yAxis = Transform.CreateRotation(_fv.LeftToRight, segment.RoofSlope).OfVector(yAxis);
                // Converts distances measured along the frame normal into distances along the
                // rotated y axis.
                yValRecal = distance => PointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(distance, _fv.Normal, yAxis);
            }
            else if (!_frameManager.Frame.IsBottomRotateBySlope(segment))
            {
                yAxis = XYZ.BasisZ;
                yValRecal = distanceInYAxis => PointUtils.ConvertDistanceInSrcVectorToDistanceInDestVector(distanceInYAxis, _frame.CommonWallFrameInfo.FrameV.Normal, yAxis);
                yAxisSymbolSizeRecalculator = CustomBlockRotateBySlope.YPlaceByZ(zAxis, yAxis);
            }
            var joinAnalyzer = new CustomJoinAnalyzer(_customConnection, _frameManager, xValRecal, yValRecal);
            joinAnalyzer.SetYAxisSymbolSizeRecalculator(yAxisSymbolSizeRecalculator);
            return joinAnalyzer.AnalyzeEnd(wpStartPoint, zAxis, yAxis, -1);
        }

        /// <summary>
        /// Requires all of the following together: layers framed by the current layer profile, a
        /// face-plane normal on the segment, bottom plates allowed by RotatePlateByHostFace, and a
        /// floor or roof global state.
        /// </summary>
        public static bool PlateShouldRotateBySegmentsFace(ProfileSegment segment, TotalFrame frame)
        {
            if (frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile &&
                segment?.CurveFacePlane?.Plane?.Normal != null && frame.CommonWallFrameInfo.ToolsSettings.RotatePlateByHostFace.AllowBottomPlate() && GLOBAL_STATE.IsFloorRoof())
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// When the framing beam at beamIndex exists and reports splits, each split piece is
        /// updated. Otherwise the single unsplit plate is handled.
        /// </summary>
        protected void UpdateCustomInner(ProfileSegment segment, Curve insertCurve,
                    int beamIndex, int rowNumber, CustomJoinItemAnalyzed item, XYZ offsetTranslation)
        {
            if (segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams.Count > beamIndex && segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex]?.HasSplits() == true)
            {
                UpdateSplitCustomInner(segment, insertCurve, beamIndex, rowNumber, item, offsetTranslation);
                return;
            }
            UpdateUnSplitCustomInner(segment, insertCurve, beamIndex, rowNumber, item, offsetTranslation);
        }

        private void UpdateUnSplitCustomInner(ProfileSegment segment, Curve insertCurve,
                    int beamIndex, int rowNumber, CustomJoinItemAnalyzed item, XYZ offsetTranslation)
        {
            try
            {
                var frame = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex];
                FamilyInstance beam = frame.GetBeam(did) as FamilyInstance;
                // A locked beam is left exactly as it is: no curve, tag or parameter changes.
                if (BeamCreator.IsBeamLocked(beam))
                {
                    return;
                }
                if (!_isSegmentAllowedToCreate(frame, insertCurve))
                {
                    frame.RemoveAll(did);
                    return;
                }

                // When this row is uncut through an opening, the regular plate is deleted. The row
                // may then be placed on the segment's UnCutSegment by recursing with the same beam
                // index, row number and offset.
                if (_uncutPlatesThroughOpeningSettings.IsUncutByOpeningPlate(beamIndex, segment))
                {
                    DocumentUtils.DeleteElement(beam);
                    if (segment.PlaceUncutSegment)
                    {
                        _uncutPlatesThroughOpeningSettings.InitializeBottomUncut(segment, did);
                        var uncutInsertCurve = GetInsertCurveFromUnOffsetProfile(segment.UnCutSegment, offsetTranslation, item);
                        UpdateCustomInner(segment.UnCutSegment, uncutInsertCurve, beamIndex, rowNumber, item, offsetTranslation);
                    }
                    return;
                }
                // Reached only when the row is not uncut, so any uncut sub-plate left over from an
                // earlier update is removed here.
                _uncutPlatesThroughOpeningSettings.IfExistsDeleteUncutSegmentSubPlate(segment, beamIndex, did);

                if (beam != null)
                {
                    // Existing beams are moved onto the new curve and symbol rather than
                    // recreated, so the element stays the same.
                    UtilsWallPlus.AssignLocationCurve(beam, insertCurve, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr,
                             _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
                    frame.Tag = "Row" + (rowNumber + 1).ToString();
                }
                else
                {
                    beam = CreateBeam(insertCurve, item.Symbol.Symbol);
                    // The new wrapper replaces the empty placeholder added during segment
                    // initialization at this index.
                    FramingBeam plate = new FramingBeam(beam, "")
                    {
                        Tag = "Row" + (rowNumber + 1).ToString()
                    };
                    segment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex] = plate;
                }
                // False means build-in-place settings from the join item are always applied to
                // unsplit plates.
                UpdateParameters(segment, insertCurve, item, beam, false);
            }
            catch
            {
            }
        }

        private void UpdateSplitCustomInner(ProfileSegment unSplitSegment, Curve unSplitInsertCurve,
                    int beamIndex, int rowNumber, CustomJoinItemAnalyzed item, XYZ offsetTranslation)
        {
            try
            {
                ProfileSegment originalSegment = unSplitSegment;

                // The unsplit beam element is deleted first, because only the split pieces carry
                // the geometry from here on.
                Element originalBeam = originalSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex].GetBeam(did);
                if (originalBeam != null)
                {
                    DocumentUtils.DeleteElement(originalBeam);
                }

                foreach (var frame in originalSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex].SplittedBeams)
                {
                    FamilyInstance beam = frame.GetBeam(did) as FamilyInstance;

                    bool hasStartSplit = frame.HasStartSplitInfo();
                    bool hasEndSplit = frame.HasEndSplitInfo();

                    // Each piece's curve is derived from the full unsplit insert curve and that
                    // piece's split data.
                    var insertCurve = PlateSplitUpdater.GetSplitInsertCurve(unSplitInsertCurve, frame, _fv);
                    bool ignoreSlopeFromUpdate1 = FullTopBottomProfileUpdaterBase.InitSplitBeamGetIsLockedPosition(frame, beam, null, false, out bool ignoreSlopeFromUpdate);
                    // When the first call returns true, the piece is skipped entirely and its beam
                    // stays as it is.
                    if (!ignoreSlopeFromUpdate1)
                    {
                        //if already existed and plate with these endpoints cannot be attached - remove whole frame
                        if (!_isSegmentAllowedToCreate(frame, insertCurve))
                        {
                            frame.RemoveAll(did);
                            continue;
                        }

                        // The uncut check covers the whole row, so when it holds the method
                        // returns and the remaining pieces are not processed.
                        if (_uncutPlatesThroughOpeningSettings.IsUncutByOpeningPlate(beamIndex, originalSegment))
                        {
                            DocumentUtils.DeleteElement(beam);
                            if (originalSegment.PlaceUncutSegment)
                            {
                                _uncutPlatesThroughOpeningSettings.InitializeBottomUncut(originalSegment, did);
                                var uncutInsertCurve = GetInsertCurveFromUnOffsetProfile(originalSegment.UnCutSegment, offsetTranslation, item);
                                UpdateCustomInner(originalSegment.UnCutSegment, uncutInsertCurve, beamIndex, rowNumber, item, offsetTranslation);
                            }
                            return;
                        }
                        _uncutPlatesThroughOpeningSettings.IfExistsDeleteUncutSegmentSubPlate(originalSegment, beamIndex, did);

                        if (beam != null)
                        {
                            UtilsWallPlus.AssignLocationCurve(beam, insertCurve, item.Symbol.Symbol, originalSegment.ProfileCurve.FramingBeamsMngr,
                            _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
                            // For an existing piece the row tag is written on the parent framing
                            // beam entry at beamIndex, not on the piece itself.
                            originalSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[beamIndex].Tag = "Row" + (rowNumber + 1).ToString();
                        }
                        else
                        {
                            beam = CreateBeam(insertCurve, item.Symbol.Symbol);
                            frame.Tag = "Row" + (rowNumber + 1).ToString();
                            // A newly created piece is bound to its beam, and its split state is
                            // initialized without a segment.
                            frame.Initalize(beam, "");
                            FullTopBottomProfileUpdaterBase.InitSplitBeamGetIsLockedPosition(frame, beam, null, false, out ignoreSlopeFromUpdate);
                        }

                        double angle = BeamCreator.GetSlope(insertCurve.GetVectorOfCurve(), _fv, _frame.IsBottomRotateBySlope(originalSegment));

                        // Builds a segment describing only this piece, using the full and piece
                        // curves and the piece's slope angle. The roof slope is then copied from
                        // the original segment.
                        ProfileSegment splitSegment = FullTopBottomProfileUpdaterBase.GetSplitSegmentParameters(unSplitInsertCurve, insertCurve, frame, unSplitSegment, angle, null);

                        splitSegment.RoofSlope = originalSegment.RoofSlope;

                        // Called again with the piece segment. Its out value decides whether
                        // UpdateParameters skips the build-in-place settings.
                        FullTopBottomProfileUpdaterBase.InitSplitBeamGetIsLockedPosition(frame, beam, splitSegment, true, out ignoreSlopeFromUpdate);
                        UpdateParameters(splitSegment, insertCurve, item, beam, ignoreSlopeFromUpdate);
                        if (_isFinalRoundOfUpdate)
                        {
                            PlateUpdateMiscUtils.SetLeftRightParameter(beam, originalSegment, unSplitInsertCurve, frame);
                        }
                        // The document is regenerated after the parameters are set, before the gap
                        // and split parameters are applied to the beam.
                        DocumentRefreshUtils.RegenerateDocument(did);
                        FullTopBottomProfileUpdaterBase.ApplyGapInLayerSettings(beam, frame);
                        FullTopBottomProfileUpdaterBase.SetSplitParameters(beam, angle, hasStartSplit, hasEndSplit);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The order matters: the rotation call needs the row, centre and common parameters already
        /// set. The slope angle, mitre and roof slope follow the rotation. The bottom-plate-only
        /// step comes last and receives whether the rotation flipped the beam.
        /// </summary>
        private void UpdateParameters(ProfileSegment segment, Curve insertCurve, CustomJoinItemAnalyzed item, FamilyInstance beam, bool buildInPlaceParameterIsAlreadySet)
        {
            if (beam != null)
            {
                try
                {
                    var defaultFrame = _frame.GetDefaultFrameInfo();

                    BeamCreator.SetTopBottomPlate(beam, true, _frame, segment);

                    CustomJoinUpdaterUtils.SetRowParameter(beam, item);
                    BeamCreator.SetRotatedParametersSpecialCase180(beam, item);
                    BeamCreator.SetCenterAndOtherCommonParameters(beam, _frame.GetCreateBeamData());

                    if (_isSill)
                    {
                        // The Rotate180 flag is shared with the join definition, so it is inverted
                        // only for this call and restored right after. For example, a definition
                        // with Rotate180 false rotates a sill as if it were true and is false
                        // again afterwards.
                        item.Item.JoinItemDefinition.Rotate180 = !item.Item.JoinItemDefinition.Rotate180;
                    }
                    bool beamRotated = BeamRotator.RotateTopBottomPlate(_frameManager, item.Item.JoinItemDefinition, beam, _frame.GetCreateBeamData(), _fv, false);
                    if (_isSill)
                    {
                        item.Item.JoinItemDefinition.Rotate180 = !item.Item.JoinItemDefinition.Rotate180;
                    }

                    double angle = BeamCreator.GetSlope(insertCurve.GetVectorOfCurve(), _fv, _frame.IsBottomRotateBySlope(segment));

                    BeamCreator.SetAngle(beam, angle, true);
                    BeamCreator.MitterByParameter(beam, item, segment, _frame, defaultFrame.RidgeSettings.IsBottomCornerRidges(), false);
                    BeamCreator.SetAttachedRoofSlope(beam, segment, _frame, false);
                    if (GLOBAL_SETTINGS.LENGTHEN_ANALYTICAL_LINES)
                    {
                        beam.SetParameterValue(GLOBAL_PARAMETERS.ANALYTICAL_START, segment.LengthenAnalyticalLines0);
                        beam.SetParameterValue(GLOBAL_PARAMETERS.ANALYTICAL_END, segment.LengthenAnalyticalLines1);
                    }

                    if (!buildInPlaceParameterIsAlreadySet)
                    {
                        item.Item.JoinItemDefinition.BuildInPlaceSettings.SetTo(beam);
                    }
                    CustomJoinUpdaterUtils.SetRowParameter(beam, item);

                    // Both brace insert flags are cleared on every plate this method updates.
                    beam.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, false);
                    beam.SetParameterValue(GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, false);

                    UpdateParametersSpecificToBottomPlateOnly(segment, beam, item, beamRotated);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs the left/right parameter step only in the final round. The facing flip runs on
        /// every round.
        /// </summary>
        protected virtual void UpdateParametersSpecificToBottomPlateOnly(ProfileSegment segment, FamilyInstance beam, CustomJoinItemAnalyzed item, bool otherIndependentFlipOccuredBeforeThisFlip)
        {
            if (_isFinalRoundOfUpdate)
            {
                PlateUpdateMiscUtils.SetLeftRightParameter(beam, segment, null, null);
            }
            FlipBottomPlateBeams(beam, otherIndependentFlipOccuredBeforeThisFlip);
        }


        public Curve GetInsertCurveFromUnOffsetProfile(ProfileSegment segment, Curve originalUnOffsetCurve, XYZ offsetTranslation, CustomJoinItemAnalyzed item)
        {
            // The curve is shifted by the offset plus the item's two translations, then extended
            // to the segment's planes. For example, an offset of (0,0,0.1) with item translations
            // (0,0.05,0) and (0,0,0.02) moves the curve by (0,0.05,0.12) before lengthening.
            Curve curve = originalUnOffsetCurve.CreateTransformed(Transform.CreateTranslation(offsetTranslation + item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis));
            curve = ProfileInsertLineCalculator.LengthenToPlanes(curve, segment);
            return curve;
        }

        /// <summary>
        /// Used for a different segment, such as UnCutSegment. It starts from that segment's own
        /// curve and wall-side offsets but keeps the caller's offset translation.
        /// </summary>
        private Curve GetInsertCurveFromUnOffsetProfile(ProfileSegment segment, XYZ offsetTranslation, CustomJoinItemAnalyzed item)
        {
            Curve originalUnOffsetCurve = segment.ProfileCurve.GetCurve();
            FullTopBottomProfileUpdaterBase.AddWallSideOffsetsIfNeeded(segment, originalUnOffsetCurve, _fv.LeftToRight, false, false);

            return GetInsertCurveFromUnOffsetProfile(segment, originalUnOffsetCurve, offsetTranslation, item);
        }

        private FamilyInstance CreateBeam(Curve insertCurve, FamilySymbol symbol)
        {
            // Returns null when creation throws. Callers then store or use a null beam, and
            // UpdateParameters does nothing for it.
            try
            {
                return BeamCreator.CreateBeam
                                (_frameManager.Frame.GetCreateBeamData(),
                                    _frameManager.FrameHost.UniqueId,
                                    _frameManager.FrameHost.Document,
                                    symbol,
                                    _frameManager.FrameHostLevel,
                                    insertCurve,
                                    _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value,
                                    false, _openingUid);
            }
            catch { return null; }
        }

        private void FlipBottomPlateBeams(FamilyInstance beam, bool otherIndependentFlipOccuredBeforeThisFlip)
        {
            // A true flag means the plate rotation already flipped the beam. In that case the Flip
            // setting toggles facing once more, without checking the current facing state. Other
            // settings leave the beam alone.
            if (otherIndependentFlipOccuredBeforeThisFlip)
            {
                if (_frame.CommonWallFrameInfo.ToolsSettings.BottomPlateRotateType == RightSideRotateType.Flip)
                {
                    beam.FlipFacing();
                }
            }
            else
            {
                // Otherwise the facing is driven to the setting. None unflips a flipped beam and
                // Flip flips an unflipped one, each only when flipping is allowed. Any other
                // rotate type changes nothing.
                switch (_frame.CommonWallFrameInfo.ToolsSettings.BottomPlateRotateType)
                {
                    case RightSideRotateType.None:
                        if (beam.FacingFlipped)
                        {
                            if (beam.CanFlipFacing)
                            {
                                beam.flipFacing();
                            }
                        }
                        break;
                    case RightSideRotateType.Flip:
                        if (!beam.FacingFlipped)
                        {
                            if (beam.CanFlipFacing)
                            {
                                beam.flipFacing();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The base updater takes the frame's bottom offset. GetItemToPlace uses the result either
        /// directly or through the applied-offset calculation.
        /// </summary>
        protected virtual double GetOffset(ProfileSegment segment)
        {
            return _frame.GetBottomOffset();
        }

    }

}
