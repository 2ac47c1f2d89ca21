/*
 * Writes parameter values onto a nogging beam instance after it has been placed in a frame.
 * UpdateSetParametersValues is the entry point. It sets the placement direction and the siding
 * start offset first, and may delete the original stud of a split stud. It then checks the beam
 * against the frame-host side boxes. When they intersect, it removes the segment's beams. When
 * they do not, it sets the common parameters, joined-element copies, nogging and rotation
 * parameters, end data, flanges and slope cuts, row data, and deletions under the protection
 * boxes. LeftRightCureAndBoundsJoiner separately merges lists of LeftRightCureAndBounds into
 * fewer, wider intervals.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Repository;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingRules;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging
{

    public class NoggingParametersUpdater
    {
        private readonly Autodesk.Revit.DB.Document _doc;
        private readonly TotalFrame _frame;
        private readonly NoggingInfo _noggingInfo;
        private readonly bool _isCutOpenings;
        private readonly Autodesk.Revit.DB.FamilySymbol _verticalSymbol;
        private readonly WallFramingManager _frameManager;
        /// <summary>
        /// Filled only when the frame splits studs for this nogging info. When it stays null,
        /// DeleteOriginalStudIfSplitInstanceIsUpdated does nothing.
        /// </summary>
        private readonly List<VerticalFrameSegment> _segmentsHackToFixSplitedStudProblemWhenBothInstancesAreMovedToSide;
        /// <summary>
        /// DeleteOtherElementsIntersectedWithThisBeam reads these boxes. The same list is exposed
        /// through the property below.
        /// </summary>
        private readonly List<OrientedBoundingBoxFromElements> _protectionBoxesCantSecondartyVerticalStud;
        /// <summary>
        /// A cache that goes into NoggingUpdaterUtils.CopyParameters and is replaced by its result
        /// on each call, so one updater instance carries it from one beam to the next.
        /// </summary>
        private List<System.Tuple<string, string>> _parametersToCopyFromVertical;
        private readonly StudType _studType;

        public List<OrientedBoundingBoxFromElements> ProtectionBoxesCantSecondartyVerticalStud => _protectionBoxesCantSecondartyVerticalStud;

        public NoggingParametersUpdater(WallFramingManager frameManager, NoggingInfo noggingInfo,
            Autodesk.Revit.DB.FamilySymbol verticalSymbol, bool isCutOpenings, List<OrientedBoundingBoxFromElements> protectionBoxesCantSecondartyVerticalStud)
        {
            this._frameManager = frameManager;
            this._doc = _frameManager.FrameHost.Document;
            this._frame = _frameManager.Frame;
            this._noggingInfo = noggingInfo;

            this._verticalSymbol = verticalSymbol;


            this._isCutOpenings = isCutOpenings;

            this._protectionBoxesCantSecondartyVerticalStud = protectionBoxesCantSecondartyVerticalStud;
            // The segments are gathered once here rather than per beam. Every later call to
            // DeleteOriginalStudIfSplitInstanceIsUpdated searches this snapshot.
            if (NoggingsUpdater.IsSplitingStuds(_frame, noggingInfo))
            {
                _segmentsHackToFixSplitedStudProblemWhenBothInstancesAreMovedToSide =
                    SearchInFrameUtils.GetSegments(_frame, _doc, true, true, true);
            }

            _studType = _noggingInfo.StudsType;
        }

        /// <summary>
        /// A null beam returns at once with nothing changed. Otherwise insertCurve must be non-null
        /// on the non-intersecting path, because its vector drives the slope cuts.
        /// </summary>
        public void UpdateSetParametersValues(CustomJoinItemAnalyzed item, ArrayNoggings currentArray,
            Autodesk.Revit.DB.FamilyInstance beam,
            FramingBeam framingBeam,
            List<OrientedBoundingBoxFromElements> frameHostSideBoxes,
            HorizontalFrameSegment segment, bool copySlope, bool setLeftRightParameters,
            bool isLeft, bool isRight, Curve insertCurve, int currentArrayMaxPlacedRowNumber, FramingBeam splitFramingBeam = null)
        {
            if (beam == null)
            {
                return;
            }

            // The direction is applied only when the setting exists and holds a value. The two
            // direction flags passed in are always opposite.
            if (segment.GetSetting("NoggingIsFromStartToEnd", out bool? isFromStartToEnd))
            {
                if (isFromStartToEnd != null)
                {
                    SetElementPlacementDirection.SetPlacementDirection(Enumerable.Repeat(beam, 1), isFromStartToEnd.Value, !isFromStartToEnd.Value);
                }
            }

            bool useOffsetAsStartOffset = true;

            // For siding noggings, row 1 takes the array offset as its start offset only when that
            // offset is negative. Every other case uses 0. With offset -0.05 in row 1, both values
            // become -0.05. With offset 0.05, or in any other row, both become 0. This branch also
            // stops SetStartData from using the offset as the start offset.
            if (_noggingInfo.GetConfigurationType(_frame).IsSidingNoggings(_studType))
            {
                useOffsetAsStartOffset = false;
                if (segment.RowNumber == 1)
                {
                    if (currentArray.Offset < 0)
                    {
                        FramingParameterUtils.SetParameterValue(beam, "Start_End Offset", currentArray.Offset);
                        BeamCreator.SetStartOffset(beam, currentArray.Offset);
                    }
                    else
                    {
                        FramingParameterUtils.SetParameterValue(beam, "Start_End Offset", 0);
                        BeamCreator.SetStartOffset(beam, 0);
                    }
                }
                else
                {
                    FramingParameterUtils.SetParameterValue(beam, "Start_End Offset", 0);
                    BeamCreator.SetStartOffset(beam, 0);
                }
            }

            // This runs before the intersection check, so the original stud may be deleted even
            // when this beam's segment is cleared afterwards.
            DeleteOriginalStudIfSplitInstanceIsUpdated(beam);

            bool isIntersectingFrameEnds = IsIntersectingFrameEnds(beam, frameHostSideBoxes);

            // Segments produced from a split stud are never treated as intersecting the frame
            // ends.
            if (segment.HasSerializedSetting("SplitedStudOriginalUnsplitedSegmentUID"))
            {
                isIntersectingFrameEnds = false;
            }
            if (!isIntersectingFrameEnds)
            {
                bool? useOffsetAsStartOffsetUse = default;

                // Remains null unless openings are being cut, in which case false is passed
                // explicitly.
                if (_isCutOpenings)
                {
                    useOffsetAsStartOffsetUse = false;
                }
                BeamCreator.SetCenterAndOtherCommonParameters(beam, _frame.GetCreateBeamData(), false, useOffsetAsStartOffsetUse);
                // The joined element at the start is preferred and the end is the fallback.
                // Copying from it happens before UpdateNoggingParameters, so later setters can
                // overwrite the copied values.
                CopyParametersFromJoinedElementsAndAnyStud(beam, segment);
                UpdateNoggingParameters(item, currentArray, setLeftRightParameters, isLeft, isRight, segment, beam, insertCurve, framingBeam, splitFramingBeam);

                // The start and end copies are suppressed only at an end where splitFramingBeam
                // carries split info. When there is no split beam, both are true.
                NoggingUpdaterUtils.CopyParametersFromJoinedElements(_frame, beam, segment, _frameManager.DatumPlane, _studType,
                    copySlope,
                    splitFramingBeam?.HasStartSplitInfo() != true,
                    splitFramingBeam?.HasEndSplitInfo() != true);

                // A flange is written only when it is non-zero and nothing is joined at that end.
                // The same rule holds for the end flange below.
                if (!DoubleUtilities.IsDoublesEqual(segment.StartFlange, 0) && segment.JoinsToOnStart == null)
                {
                    BeamCreator.SetStartFlange(beam, segment.StartFlange, false);
                }

                BeamCreator.SetStartData(beam, segment.JoinsToOnStart, true, true, false, false, false, useOffsetAsStartOffset);

                if (!DoubleUtilities.IsDoublesEqual(segment.endFlange, 0) && segment.JoinsToOnEnd == null)
                {
                    BeamCreator.SetEndFlange(beam, segment.endFlange, false);
                }

                BeamCreator.SetEndData(beam, segment.JoinsToOnEnd, true, true, false, false, false);
                var beamVector = insertCurve.GetVectorOfCurve();

                bool isSplitedBySlopeStart = false;
                bool isSplitedBySlopeEnd = false;

                // On roofs, the beam's vertical free nogging segment is found by the beam's
                // UniqueId. Any end marked as split on a sloped frame gets the frame host slope.
                // Its flag then keeps the cutting slope below from overwriting that end.
                if (GLOBAL_STATE.IsRoof())
                {
                    var doSegFoundted = _frame.VerticalFreeNoggingManager?.Noggings2?.Find(x => x.ProfileCurve?.FramingBeamsMngr != null && x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(beam.UniqueId));
                    if (doSegFoundted != null && GLOBAL_STATE.IsRoof())
                    {
                        if (doSegFoundted.HasSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyStart))
                        {
                            BeamCreator.SetSlopeAngleStart(beam, _frame.CommonWallFrameInfo.FrameHostSlope);
                            isSplitedBySlopeStart = true;
                        }
                        if (doSegFoundted.HasSerializedSetting(GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVerticallyEnd))
                        {
                            BeamCreator.SetSlopeAngleEnd(beam, _frame.CommonWallFrameInfo.FrameHostSlope);
                            isSplitedBySlopeEnd = true;
                        }
                    }
                }

                // This is perpendicular to both the beam direction and the frame normal. It is the
                // reference for the slope to each lengthen plane.
                var vector = beamVector.CrossProduct(_frame.CommonWallFrameInfo.FrameV.Normal).Normalize();

                // With RotateBySlope, the reference vector is used as is. Otherwise its Z is
                // zeroed and it is renormalized, so the cut is measured against a horizontal
                // direction. The computed slope is always negated before it is set.
                if (_noggingInfo.RotateBySlope)
                {
                    if (!isSplitedBySlopeStart)
                    {
                        BeamCreator.SetStartSlopeCuttingElementInBPlane(beam, -BeamCreator.GetSlopeToFaceOnHPlane(beamVector, segment.LeftLengthen?.Plane?.Normal, vector));
                    }
                    if (!isSplitedBySlopeEnd)
                    {
                        BeamCreator.SetEndSlopeCuttingElementInBPlane(beam, -BeamCreator.GetSlopeToFaceOnHPlane(beamVector, segment.RightLengthen?.Plane?.Normal, vector));
                    }
                }
                else
                {
                    if (!isSplitedBySlopeStart)
                    {
                        BeamCreator.SetStartSlopeCuttingElementInBPlane(beam, -BeamCreator.GetSlopeToFaceOnHPlane(beamVector, segment.LeftLengthen?.Plane?.Normal, vector.GetXYZWithZ(0).Normalize()));
                    }
                    if (!isSplitedBySlopeEnd)
                    {
                        BeamCreator.SetEndSlopeCuttingElementInBPlane(beam, -BeamCreator.GetSlopeToFaceOnHPlane(beamVector, segment.RightLengthen?.Plane?.Normal, vector.GetXYZWithZ(0).Normalize()));
                    }
                }

                NoggingUpdaterUtils.SetAdditionalParameters(_frame, segment, beam, item.Item.JoinItemDefinition.Rotate180);
                NoggingUpdaterUtils.SetBuildInPlace(item, beam, segment, currentArray, currentArrayMaxPlacedRowNumber);
                // An explicit row number is stored only for arrays with zero spacing. Spaced
                // arrays store 0.
                if (currentArray.Spacing.IsZero())
                {
                    BeamCreator.SetRowNumber(beam, segment.RowNumber);
                }
                else
                {
                    BeamCreator.SetRowNumber(beam, 0);
                }

                // This runs after all parameters are set. It deletes elements only when the
                // resolve type is Delete.
                DeleteOtherElementsIntersectedWithThisBeam(beam);

                SetFmStartEnd(beam, segment);
            }
            else
            {
                // When the beam hits a frame-host side box, none of the parameters above are set.
                // Every beam of the segment's profile curve is removed instead.
                segment.ProfileCurve.RemoveAllBeams(_doc);
            }
        }

        /// <summary>
        /// Applies only to single vertical noggings and free vertical nogging studs. Each flag is
        /// written only when its lengthen settings hold it. Any exception is swallowed, so a
        /// failure leaves the remaining flag unwritten.
        /// </summary>
        private void SetFmStartEnd(Autodesk.Revit.DB.FamilyInstance beam, HorizontalFrameSegment segment)
        {
            try
            {
                if (_studType.IsVerticalNoggingSingle() || _studType == StudType.VerticalFreeNoggingStud)
                {
                    bool value = false;
                    if (segment?.LeftLengthen?.Settings?.GetSerializedSetting(GLOBAL_PARAMETERS.FM_START, out value) == true)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.FM_START, value);
                    }

                    value = false;
                    if (segment?.RightLengthen?.Settings?.GetSerializedSetting(GLOBAL_PARAMETERS.FM_END, out value) == true)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.FM_END, value);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Called from UpdateSetParametersValues before its joined-element copy, end data and slope
        /// cuts. It can change item's Rotate180 flag, which SetAdditionalParameters reads later in
        /// that method.
        /// </summary>
        private void UpdateNoggingParameters(CustomJoinItemAnalyzed item,
            ArrayNoggings currentArray, bool setLeftRightParameters, bool isLeft, bool isRight,
            HorizontalFrameSegment segment, Autodesk.Revit.DB.FamilyInstance beam,
            Curve insertLine, FramingBeam framingBeam, FramingBeam splitFramingBeam)
        {
            _parametersToCopyFromVertical =
                NoggingUpdaterUtils.CopyParameters(_verticalSymbol, _parametersToCopyFromVertical, beam);
            FrameDatumPlane datumPlane = _frameManager.DatumPlane;
            if (_noggingInfo != null)
            {
                ConfigurationType config = _noggingInfo.GetConfigurationType(_frame);

                // Writes the siding flag under the literal parameter name used in
                // SetIsHorizontalSiding.
                SetIsHorizontalSiding(beam, config);

                CustomJoinUpdaterUtils.SetRowParameter(beam, item);

                BeamCreator.SetRotatedParametersSpecialCase180(beam, item);

                FramingParameterUtils.SetParameterValue(beam, "Base Offset", currentArray.Offset);

                SetElementPlacementDirection.SetPlacementDirection(Enumerable.Repeat(beam, 1),
                   currentArray.ArrayDirection.IsFromBottomWithCenter(),
                   currentArray.ArrayDirection.IsFromTop());


                if (_studType.IsVerticalNogging())
                {
                    // This changes the shared join item definition itself, not just this beam.
                    // Every later reader of Rotate180 for this item sees true.
                    if (GLOBAL_STATE.IsFloorRoof() && GLOBAL_STATE.IsWoodTool() && config.IsSidingConfiguration() && _studType.IsVerticalNoggingSingle())
                    {
                        item.Item.JoinItemDefinition.Rotate180 = true;
                    }

                    BeamRotator.RotateVerticalNogging(_frameManager, beam, framingBeam, item, insertLine);
                    // The second roof slope is copied from the element joined at the end.
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROOF_SLOPE2, FramingParameterUtils.GetParameterValueAsDoubleNotNullable(segment.JoinsToOnEnd, GLOBAL_PARAMETERS.ROOF_SLOPE2));
                }
                else
                {
                    BeamRotator.Rotate(beam, item, _frameManager.Frame);
                }

                SetExtendedEnds(beam, item.Item.JoinItemDefinition.ExtendEnds);
                if (_studType.IsVerticalNogging())
                {
                    // True only for the FromTop and FromHigherElementInPairFromTop directions.
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SIDING_FROM_END, currentArray.ArrayDirection == ArrayFromTopBottom.FromTop || currentArray.ArrayDirection == ArrayFromTopBottom.FromHigherElementInPairFromTop);
                }

                // When diagonal placement is active, each side flag is true only when the element
                // joined at that end is found as a wall end stud of the frame. A missing joined
                // element gives false.
                if (_noggingInfo.DiagonalSettings.PlacementType != DiagonalNoggingPlacementType.None)
                {
                    bool isLeftDiag = segment.JoinsToOnStart != null
                        && SegmentsInFameExtensions.SearchWallEndStudByBeamUid(_frame, segment.JoinsToOnStart.UniqueId) != null;
                    bool isRightDiag = segment.JoinsToOnEnd != null
                        && SegmentsInFameExtensions.SearchWallEndStudByBeamUid(_frame, segment.JoinsToOnEnd.UniqueId) != null;
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.LEFT_SIDE, isLeftDiag);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.RIGHT_SIDE, isRightDiag);
                }

            }

            BeamCreator.SetAngleParametersNoggngs(beam, segment, splitFramingBeam);
            VJoinUpdaterUtils.SetVJoinAngleForNoggingsJoiningSide(_frame, segment, beam);

            if (_isCutOpenings)
            {
                BeamCreator.SetAnalyticalModelParameter(beam, false);
            }

            if (!GLOBAL_STATE.IsFloorConcrete())
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SIDING_NUMBER, segment.RowNumber);
            }

            // Insert left and right values are written only when requested. Otherwise they are
            // cleared on the beam.
            if (setLeftRightParameters)
            {
                NoggingUpdaterUtils.SetLeftRightParameters(setLeftRightParameters, isLeft, isRight, beam, currentArray.AddToSide);
            }
            else
            {
                beam.NullifyInsertLeftRightParameters();
            }

            NoggingUpdaterUtils.SetExternalInternal(beam, item);
            BeamCreator.SetSlope(beam, datumPlane);
        }

        /// <summary>
        /// The value depends on both the configuration type and this updater's stud type.
        /// </summary>
        private void SetIsHorizontalSiding(Autodesk.Revit.DB.FamilyInstance beam, ConfigurationType ct)
        {
            string IS_HORIZONTAL_SIDING = "Horizontal Siding";
            FramingParameterUtils.SetParameterValue(beam, IS_HORIZONTAL_SIDING,
                NoggingUpdaterUtils.IsHorizontalSiding(ct, _studType));
        }

        /// <summary>
        /// The start joined element wins when both exist. If neither exists, null is passed on.
        /// </summary>
        protected void CopyParametersFromJoinedElementsAndAnyStud(Autodesk.Revit.DB.FamilyInstance beam, HorizontalFrameSegment segment)
        {
            NoggingUpdaterUtils.CopyParameterFromJoinedElement(beam, segment.JoinsToOnStart ?? segment.JoinsToOnEnd);
        }

        /// <summary>
        /// Looks up the original vertical segment of a split stud by this beam's UniqueId. Its
        /// beams are deleted only when the returned start/end setting is blank or "0"; any other
        /// value returns with nothing deleted. Exceptions are swallowed.
        /// </summary>
        protected void DeleteOriginalStudIfSplitInstanceIsUpdated(Autodesk.Revit.DB.FamilyInstance beam)
        {
            try
            {
                if (_segmentsHackToFixSplitedStudProblemWhenBothInstancesAreMovedToSide != null)
                {
                    VerticalFrameSegment vs = VerticalFreeNoggingsFromHorSplitter
                        .GetVerticalOriginalSegmentFromSplitedStudInstaceUid(_frame, _doc, beam.UniqueId, out string serializedStartEndSetting,
                            _segmentsHackToFixSplitedStudProblemWhenBothInstancesAreMovedToSide);
                    if (vs != null)
                    {
                        if (!string.IsNullOrWhiteSpace(serializedStartEndSetting) && serializedStartEndSetting != "0")
                        {
                            return;
                        }
                        DocumentUtils.DeleteElements(vs.GetAllBeams(_doc), _doc);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Every member element of every protection box that the beam intersects is deleted by its
        /// UniqueId. Nothing happens for resolve types other than Delete.
        /// </summary>
        private void DeleteOtherElementsIntersectedWithThisBeam(Autodesk.Revit.DB.FamilyInstance beam)
        {
            if (_noggingInfo.DeleteOtherIntersectedElementsOptions.DeleteOtherElementsThenNoggingIntersectsThemResolveType == ElementIntersectsBoundingBoxResolveType.Delete)
            {
                var protectionBoxesCantSecondartyVerticalStud = _protectionBoxesCantSecondartyVerticalStud.FindAll(protectionBox => protectionBox.IsIntersecting(beam, false));

                if (protectionBoxesCantSecondartyVerticalStud.Any())
                {

                    foreach (OrientedBoundingBoxFromElements protectionBoxCantSecondartyVerticalStud in protectionBoxesCantSecondartyVerticalStud)
                    {
                        foreach (Extentions.Calculate.Intersections.OrientedXYZBox member in protectionBoxCantSecondartyVerticalStud.members)
                        {
                            DocumentUtils.DeleteElement(_doc, member.ElemenUid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This result decides between updating the beam and removing the segment's beams. It is
        /// false when frame-end elements are to be deleted or the resolve type is not Delete. It is
        /// true only when some side box intersects the beam.
        /// </summary>
        private bool IsIntersectingFrameEnds(Autodesk.Revit.DB.FamilyInstance beam,
            List<OrientedBoundingBoxFromElements> frameHostSideBoxes)
        {
            if (NoggingUpdaterBase.ShouldDeleteFrameEndElements(_noggingInfo))
            {
                return false;
            }

            if (_noggingInfo.DeleteOtherIntersectedElementsOptions.DeleteOtherElementsThenNoggingIntersectsThemResolveType == ElementIntersectsBoundingBoxResolveType.Delete)
            {
                return frameHostSideBoxes.Any(sideBox => sideBox.IsIntersecting(beam, false));
            }

            return false;
        }

        /// <summary>
        /// Each end is extended unless its option is DontExtend. Null settings leave the element
        /// unchanged.
        /// </summary>
        public static void SetExtendedEnds(Autodesk.Revit.DB.Element element, Joins.CustomFramingJoins.ViewModel.ExtendEndsData settings)
        {

            if (settings == null)
            {
                return;
            }

            BeamEndExtendService.SetStartExtended(element, settings.ExtendStart != Joins.CustomFramingJoins.ViewModel.ExtendEndType.DontExtend);
            BeamEndExtendService.SetEndExtended(element, settings.ExtendEnd != Joins.CustomFramingJoins.ViewModel.ExtendEndType.DontExtend);
        }

    }


    /// <summary>
    /// Merges intervals in two passes. The first combines neighbours that overlap or contain one
    /// another. The second sorts the intervals and joins neighbours separated by a small positive
    /// gap.
    /// </summary>
    public class LeftRightCureAndBoundsJoiner<T>
    {
        public static List<LeftRightCureAndBounds<T>> Join(List<LeftRightCureAndBounds<T>> bounds, XYZ leftToRight, double joinDistance)
        {
            // Overlap merging runs before sorting, so it compares only neighbours in the list's
            // incoming order. It changes the passed list in place.
            JoinOverlapping(bounds);

            bounds = SortByDirection(bounds, leftToRight);

            // The loop walks backward so that RemoveAt(i) never shifts an index still to be
            // visited. A merged interval is compared again with its left neighbour, so chains
            // collapse. For example, gaps of 0.1 between A, B and C with joinDistance 0.2 end as
            // one interval.
            for (int i = bounds.Count - 1; i > 0; i--)
            {
                if (bounds[i - 1].Join(bounds[i], joinDistance))
                {
                    bounds.RemoveAt(i);
                }
            }

            return bounds;
        }

        private static List<LeftRightCureAndBounds<T>> SortByDirection(List<LeftRightCureAndBounds<T>> bounds, XYZ leftToRight)
        {
            // Orders intervals by their left-plane origins along leftToRight, so each index i-1 is
            // the left neighbour of i.
            return bounds.OrderBy(x => x.Plane1.Origin, 
                new Geometry.Comparers.XYZ_ByDirectionComparer(leftToRight)).ToList();
        }

        /// <summary>
        /// Same backward scheme as the join loop. When an item is swallowed by its predecessor it
        /// is removed, and the widened predecessor is then tested against its own predecessor.
        /// </summary>
        private static void JoinOverlapping(List<LeftRightCureAndBounds<T>> bounds)
        {
            for (int i = bounds.Count - 1; i > 0; i--)
            {
                if (bounds[i - 1].JoinOverlappingAndContained(bounds[i]))
                {
                    bounds.RemoveAt(i);
                }
            }
        }
    }
}
