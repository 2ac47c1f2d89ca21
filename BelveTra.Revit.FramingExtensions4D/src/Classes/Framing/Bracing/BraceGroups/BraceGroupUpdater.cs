/*
 * Keeps a frame's brace groups in step with their boundaries. For each group it works out the
 * brace lines the group should now have and matches the stored items to them. It then creates or
 * re-places one beam per item, sets that beam's parameters and cuts it against the studs it
 * crosses. UpdateBraceGroup runs the steps in this order: refresh the boundary,
 * GetNeededBraceGroup, UpdateCurrentGroupFromNeeded, CreateUpdate, CutBraceGroup. Each step
 * catches its own exceptions and drops them, so a failure ends that step quietly and the next step
 * still runs on whatever state was reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.FrameCutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.SortAndCope.ExternalCommands;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Geometry.Extensions;

namespace  BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups
{
    /// <summary>
    /// Works on a single frame and host; every instance method reads the frame's
    /// BracingGroupManager and the settings captured in the constructor.
    /// </summary>
    public class BraceGroupUpdater
    {

        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly FramingHost _frameHost;
        private readonly bool _disallowJoins;
        private readonly ConfigurationType _ct;
        private readonly FrameVectors _frameVectors;
        private readonly Level _level;
        private readonly FamilySymbol _verticalStudSymbol;
        /// <summary>
        /// Passed to BeamCreator.CreateBeam and StudInfo.PersistOn for every brace this updater
        /// creates or updates; set it before calling the update methods.
        /// </summary>
        public string OpeningUid = "";
        /// <summary>
        /// When true, and a group's MeasureFromBottomPlateAxis is off, boundary lines are
        /// lengthened to the plates connected at their ends. The negated value is also passed to
        /// BraceGroupWarren.
        /// </summary>
        private bool _placeBracesFromBottomOfConnectedElementAtEnd=true;
        /// <summary>
        /// Reads the join setting, configuration type, frame vectors and host level once, so the
        /// later calls use a fixed snapshot of them.
        /// </summary>
        public BraceGroupUpdater(TotalFrame frame, FramingHost frameHost, FamilySymbol verticalStudSymbol,
             bool placeBracesFromBottomOfConnectedElementAtEnd = true)
        {
            _frame = frame;
            _frameHost = frameHost;
            _doc = frameHost.Document;
            _disallowJoins = _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
            _ct = _frame.GetConfigurationType();
            _frameVectors = frame.CommonWallFrameInfo.FrameV;
            _level = LevelUtils.GetLevel(_frameHost.DirectFrameHost);
            _verticalStudSymbol = verticalStudSymbol;
            _placeBracesFromBottomOfConnectedElementAtEnd = placeBracesFromBottomOfConnectedElementAtEnd;
            // Makes sure a bracing manager exists before UpdateBraceGroups reads
            // BracingGroupManager.Groups.
            _frame.InitBracingManagerIfEmpty(frame.DefaultFrameInfo);
        }

        /// <summary>
        /// Drops invalid or deleted groups together with their beams and fully updates the rest.
        /// </summary>
        public void UpdateBraceGroups()
        {
            try
            {
                if (_frame != null && _frame.BracingGroupManager?.Groups != null)
                {
                    // Walks backwards so RemoveAt does not shift groups not yet visited; with
                    // groups 0..2, removing 2 leaves 0 and 1 at their indexes.
                    for (var iNoggingTemplateInfo = _frame.BracingGroupManager.Groups.Count - 1; iNoggingTemplateInfo >= 0; iNoggingTemplateInfo--)
                    {
                        var group = _frame.BracingGroupManager.Groups[iNoggingTemplateInfo];
                        // The group's beams are removed from the document before the group leaves
                        // the list, because after that nothing here refers to them.
                        if (!group.IsValid(_doc) || group.Settings.DeleteGroup)
                        {
                            group.RemoveAllBeams(_doc);
                            _frame.BracingGroupManager.Groups.RemoveAt(iNoggingTemplateInfo);
                        }
                        else UpdateBraceGroup(group);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The needed layout must be merged into the group before beams are placed, and beams must
        /// exist before they can be cut.
        /// </summary>
        public void UpdateBraceGroup(BraceGroup group)
        {
            UpdateBraceGroupInfoFromNeededGroup(group);
            // Both symbols are sized to the current layer width; the horizontal symbol stays null
            // unless bridging nogging is turned on.
            var diagonalSymbol = group.Settings.GetFramingSymbol(_doc, _frame.LayerInfo.GetCurrentLayerWidth());
            FamilySymbol horizontalSymbol = null;
            if (group.Settings.AddBridgingNogging)
                horizontalSymbol =
                    group.Settings.HorizontalType.GetFramingSymbol(_doc,
                        _frame.LayerInfo.GetCurrentLayerWidth());
            CreateUpdate(group, diagonalSymbol, horizontalSymbol);
            CutBraceGroup(group);
        }

        public void UpdateBraceGroupInfoFromNeededGroup(BraceGroup group)
        {
            // The boundary is refreshed first so the needed lines are computed from the studs'
            // present positions.
            group.Boundary.Refresh(_doc, _frameHost.Fv);
            var neededBraceGroup = GetNeededBraceGroup(group.Boundary, _frame, _frameHost, group.Settings, _placeBracesFromBottomOfConnectedElementAtEnd);
            UpdateCurrentGroupFromNeeded(group, neededBraceGroup);
        }

        /// <summary>
        /// Create / Update
        /// </summary>
        /// <param name="braceGroup">braceGroup</param>
        /// <param name="diagonalSymbol">diagonalSymbol</param>
        /// <param name="horizontalSymbol">horizontalSymbol</param>
        public void CreateUpdate(BraceGroup braceGroup, FamilySymbol diagonalSymbol, FamilySymbol horizontalSymbol)
        {
            try
            {
                // Each item owns at most one beam, taken as the first from GetAllBeams.
                foreach (var item in braceGroup.Items)
                {
                    var curve = item.ProfileCurve.GetCurve();
                    var bracing = item.GetAllBeams(_doc).FirstOrDefault();
                    var symbol = diagonalSymbol;
                    if (item.IsHorizontal)
                        symbol = horizontalSymbol;

                    // A locked beam is skipped entirely, so neither its curve nor any of its
                    // parameters are touched.
                    if (!BeamCreator.IsBeamLocked(bracing))
                    {
                        if (bracing != null)
                        {
                            // An existing beam keeps its identity and is only moved to the new
                            // curve with the chosen symbol.
                            bracing.AssignLocationCurve(curve, symbol, item.ProfileCurve.FramingBeamsMngr, _disallowJoins);
                        }
                        else
                        {
                            bracing = BeamCreator.CreateBeam(_frame.GetCreateBeamData(), _frameHost.UniqueId,
                                _doc, symbol, _level, curve, _disallowJoins, false, OpeningUid);
                            // Slot 0 was prepared by GetNeededItem through AddEmptyFramingBeam, so
                            // the new beam is recorded where GetAllBeams will find it next time.
                            item.ProfileCurve.FramingBeamsMngr.FramingBeams[0] = new FramingBeam(bracing);
                        }

                        if (bracing != null)
                        {
                            StudInfo.PersistOn(bracing, _frameHost.UniqueId, OpeningUid);
                            BeamCreator.SetReferenceLevel(bracing, _level);
                            BeamCreator.SetCenterAndOtherCommonParameters(bracing, _frame.GetCreateBeamData());
                            // The start and end joins come from the item, which PickJoinsTo set to
                            // one of the two boundary studs.
                            BeamCreator.SetStartData(bracing, item.JoinsToOnStart, true, false, false, false, false, true);
                            BeamCreator.SetEndData(bracing, item.JoinsToOnEnd, true, false, false, false, false);
                            // Horizontal items take their rotation flags from the horizontal type;
                            // diagonals take them from the group settings.
                            if (item.IsHorizontal)
                            {
                                BeamCreator.SetIsRotatedWhenByDefaultElementIsRotated90(bracing, braceGroup.Settings.HorizontalType.Rotate90);
                                BeamCreator.SetIsRotated180(bracing, braceGroup.Settings.HorizontalType.Rotate180);
                            }
                            else
                            {
                                BeamCreator.SetIsRotatedWhenByDefaultElementIsRotated90(bracing, braceGroup.Settings.Rotate90);
                                BeamCreator.SetIsRotated180(bracing, braceGroup.Settings.Rotate180);
                            }

                            // Rotation is wrapped separately so a failure here does not skip the
                            // slope, side and parameter steps that follow.
                            try
                            {
                                bool rotateBracesInFloorRoofSimmilarLogicAsWall = false;
                                
                                rotateBracesInFloorRoofSimmilarLogicAsWall = BraceUtils.RotateBracesInFloorRoofSimmilarLogicAsWall();
                                if (item.IsHorizontal)
                                {
                                    braceGroup.Settings.HorizontalType.RotateBeamByParameterBrace(bracing, rotateBracesInFloorRoofSimmilarLogicAsWall, _frame.CommonWallFrameInfo.FrameV, _frame.GetCreateBeamData());
                                }
                                else
                                {
                                    braceGroup.Settings.RotateBeamByParameterBrace(bracing, rotateBracesInFloorRoofSimmilarLogicAsWall, _frame.CommonWallFrameInfo.FrameV, _frame.GetCreateBeamData());
                                }

                                // On hosts other than wall frames, horizontal pieces are also
                                // rotated using the host slope.
                                if (item.IsHorizontal && GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                                {
                                    CommonTypeInfoBase.RotateBeamByCustomSectionRotationAngleHorizontalElementFloor(bracing,
                                        _frame.CommonWallFrameInfo.FrameHostSlope,
                                        _frame.CommonWallFrameInfo.FrameV, _frame.GetCreateBeamData());

                                }

                                if (!item.IsHorizontal && GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                                {
                                    // Without Rotate90, a diagonal on a floor or roof gets a
                                    // section rotation that keeps it perpendicular to the ground.
                                    // The angle is negated when the beam's curve points toward
                                    // LeftToRight, so braces running the opposite way get the
                                    // mirrored angle.
                                    if (braceGroup.Settings.Rotate90 == false)
                                    {
                                        var brSecRotAngle = BeamCreator.GetAnglePerpendicularyWithGround(_frame, bracing);
                                        if (VectorUtils.IsVectorPointingToSide(LocationUtils.GetVectorOfElementLocationCurve(bracing), _frame.CommonWallFrameInfo.FrameV.LeftToRight))
                                            brSecRotAngle = -brSecRotAngle;
                                        BeamCreator.SetSectionRotationParameter(bracing, brSecRotAngle, _frame.GetCreateBeamData());
                                    }
                                    else
                                    {
                                        CommonTypeInfoBase.RotateBeamByCustomSectionRotationAngleHorizontalElementFloorBrace(bracing,
                                            _frame.CommonWallFrameInfo.FrameHostSlope,
                                            _frame.CommonWallFrameInfo.FrameV, _frame.GetCreateBeamData());
                                    }
                                }


                            }
                            catch { }
                            // These steps run after rotation, so they apply whether or not the
                            // rotation block succeeded.
                            BeamCreator.SetExtended(bracing, false);
                            BraceUpdater.SetBracingBottomSlope(bracing, item.JoinsToOnStart, _frame);
                            BraceUpdater.SetBracingTopSlope(bracing, item.JoinsToOnEnd, _frame);
                            // The roof slope parameter is recomputed from the curve direction
                            // relative to the frame vectors.
                            FramingParameterUtils.SetParameterValue(bracing, GLOBAL_PARAMETERS.ROOF_SLOPE, BeamCreator.GetSlope(curve.GetVectorOfCurve(), _frameVectors, true));
                            BeamCreator.SetSide(bracing, item.GetBraceSettings(_frame).AddToSide);
                            NoggingUpdaterUtils.CopyParameters(_verticalStudSymbol, null, bracing);
                            // Parameters are copied from the start join, or from the end join when
                            // there is no start join.
                            NoggingUpdaterUtils.CopyParameterFromJoinedElement(bracing, item.JoinsToOnStart ?? item.JoinsToOnEnd);
                            BeamCreator.SetBuildInPlace(bracing, braceGroup.Settings.BuildInPlace);
                            if (item.IsHorizontal)
                            {
                                braceGroup.Settings.HorizontalType.SetExtendedEnds(bracing, false);
                            }
                            else
                            {
                                braceGroup.Settings.SetExtendedEnds(bracing, false);
                            }

                            // Marks the element as a brace; it is the last parameter set on each
                            // beam.
                            FramingParameterUtils.SetParameterValue(bracing, "Brace", true);
                            
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Matches items by index so existing beams are kept and re-placed rather than recreated.
        /// With 5 stored and 3 needed, items 3 and 4 lose their beams and are removed. With 2
        /// stored and 4 needed, needed items 2 and 3 are appended with empty beam slots.
        /// </summary>
        private void UpdateCurrentGroupFromNeeded(BraceGroup group, BraceGroup neededBraceGroup)
        {
            try
            {
                if (group.Items.Count > neededBraceGroup.Items.Count)
                {
                    for (var i = neededBraceGroup.Items.Count; i < group.Items.Count; i++)
                    {
                        group.Items[i].RemoveAllBeams(_doc);
                    }

                    // Beams are removed before the items so that no beam stays in the document
                    // without an item pointing to it.
                    group.Items.RemoveRange(neededBraceGroup.Items.Count,
                        group.Items.Count - neededBraceGroup.Items.Count);
                }
                else if (group.Items.Count < neededBraceGroup.Items.Count)
                {
                    for (var i = group.Items.Count; i < neededBraceGroup.Items.Count; i++)
                    {
                        group.Items.Add(neededBraceGroup.Items[i]);
                    }
                }

                // Overwrites geometry, orientation, joins and side on every kept item; appended
                // items simply copy onto themselves.
                for (var i = 0; i < neededBraceGroup.Items.Count; i++)
                {
                    group.Items[i].ProfileCurve.SetCurve(neededBraceGroup.Items[i].ProfileCurve.GetCurve());
                    group.Items[i].IsHorizontal = neededBraceGroup.Items[i].IsHorizontal;
                    group.Items[i].JoinsToOnStart = neededBraceGroup.Items[i].JoinsToOnStart;
                    group.Items[i].JoinsToOnEnd = neededBraceGroup.Items[i].JoinsToOnEnd;
                    group.Items[i].GetBraceSettings(_frame).AddToSide = neededBraceGroup.Items[i].GetBraceSettings(_frame).AddToSide;
                }
            }
            catch { }
        }
        /// <summary>
        /// Unpacks the boundary into its two sides and hands them to the overload below.
        /// </summary>
        private static FamilyInstance PickJoinsTo(BraceGroupBoundary braceGroupBoundary, Line line, int endPoint)
        {
            return PickJoinsTo(braceGroupBoundary?.Boundary1, braceGroupBoundary?.Boundary2, line, endPoint);
        }
        /// <summary>
        /// Returns stud1's beam when the chosen end of the line lies on stud1's segment line.
        /// Otherwise it returns stud2's beam without testing stud2.
        /// </summary>
        private static FamilyInstance PickJoinsTo(LineBeamAndSegmentUID stud1, LineBeamAndSegmentUID stud2, Line line, int endPoint)
        {
            if (stud1.SegmentLine.IsPointOnCurve(CurveUtils.GetEndPoint(line, endPoint)))
                return stud1.SegmentBeam;
            return stud2.SegmentBeam;
        }
        

        /// <summary>
        /// Returns null when settings, frame vectors or either boundary beam is missing, when no
        /// common line is found, or when an exception occurs. Although it only computes a group, it
        /// can flip studs and regenerate the document, and it may rewrite StartSpacing and
        /// EndSpacing in the settings.
        /// </summary>
        public static BraceGroup GetNeededBraceGroup(BraceGroupBoundary braceGroupBoundary, TotalFrame frame,
            FramingHost frameHost, BraceGroupSettings braceGroupSettings, bool placeBracesFromBottomOfConnectedElementAtEnd)
        {
            BraceGroup output = null;
            try
            {
                var fv = frame.CommonWallFrameInfo.FrameV;
                var roofSlope = frame.CommonWallFrameInfo.FrameHostSlope;
                if (braceGroupSettings != null &&
                    fv != null &&
                    braceGroupBoundary?.Boundary1?.SegmentBeam != null &&
                    braceGroupBoundary?.Boundary2?.SegmentBeam != null)
                {
                    // Studs are flipped before their segment lines are read, so the lines reflect
                    // the final orientation.
                    FlipRotateBySettings(braceGroupBoundary?.Boundary1?.SegmentBeam, braceGroupBoundary?.Boundary2?.SegmentBeam, frame, frameHost, braceGroupSettings);

                    Line line1= braceGroupBoundary?.Boundary1?.SegmentLine;
                    Line line2 = braceGroupBoundary?.Boundary2?.SegmentLine;
                    // The lines are passed by reference and may come back lengthened at either
                    // end.
                    LengthenLinesIfHasConnectedElementsOnEnds(braceGroupBoundary,
                    braceGroupSettings,
                    placeBracesFromBottomOfConnectedElementAtEnd,
                    ref line1,
                    ref line2);
                    // The cross product of the stud direction and the frame normal lies in the
                    // frame plane, across the studs. GetNeededItem uses it to mark items parallel
                    // to it as horizontal.
                    var vectorPerpendicularToPlacingDirection = line1.GetVectorOfCurve().CrossProduct(fv.Normal);
                    var commonLine = LineUtils.GetCommonLine(line1, line2, fv.Normal ,vectorPerpendicularToPlacingDirection);
                    if (commonLine != null)
                    {
                        // BraceGroupWarren turns the settings and the common line into the list of
                        // brace lines; the placement flag is passed to it negated.
                        var help = new BraceGroupWarren(braceGroupSettings, commonLine, line2, vectorPerpendicularToPlacingDirection, roofSlope, !placeBracesFromBottomOfConnectedElementAtEnd).GetLinesFromSettings();

                        output = GetNeededBraceGroupFromLines(braceGroupSettings,
                            help, frameHost.Document, vectorPerpendicularToPlacingDirection, braceGroupBoundary);

                    }
                }
            }
            catch { }
            return output;
        }

        /// <summary>
        /// Uses each stud's mid-point to decide its flip. The document is regenerated only when
        /// something changed.
        /// </summary>
        private static void FlipRotateBySettings(Element stud1, Element stud2, TotalFrame frame,
            FramingHost frameHost, BraceGroupSettings braceGroupSettings)
        {
            var rotatedOrFlipped = false;
            if (braceGroupSettings.AutomaticallyRotateStuds)
            {
                // Vector from stud1's mid-point to stud2's mid-point. Each stud is flipped when
                // the vector toward the other stud points to the side of its facing orientation.
                var vector = VectorUtils.GetVector(LocationUtils
                        .GetMiddlePointOfElementLocationCurve(stud1),
                    LocationUtils
                        .GetMiddlePointOfElementLocationCurve(stud2));
                if (VectorUtils.IsVectorPointingToSide(vector, (stud1 as FamilyInstance).GetFacingOrientation()))
                {
                    FlipStudService.FlipStud(frame, stud1 as FamilyInstance, frameHost, false);
                    rotatedOrFlipped = true;
                }

                if (VectorUtils.IsVectorPointingToSide(vector.Negate(), (stud2 as FamilyInstance).GetFacingOrientation()))
                {
                    FlipStudService.FlipStud(frame, stud2 as FamilyInstance, frameHost, false);
                    rotatedOrFlipped = true;
                }
            }
            else
            {
                rotatedOrFlipped = FlipStudService.UnflipStudIfFlipped(stud1 as FamilyInstance, frame);
                // The unflip call on stud2 comes before the OR, so the short-circuit cannot skip
                // it when stud1 was already unflipped.
                rotatedOrFlipped = FlipStudService.UnflipStudIfFlipped(stud2 as FamilyInstance, frame) || rotatedOrFlipped;
            }

            if (rotatedOrFlipped)
            {
                // Regenerating makes later location reads see the flipped studs.
                stud1.Document.RegenerateDocument();
            }
        }


        /// <summary>
        /// Start ends are handled before end ends; each call can replace the line and overwrite a
        /// spacing in the shared settings.
        /// </summary>
        private static void LengthenLinesIfHasConnectedElementsOnEnds(BraceGroupBoundary braceGroupBoundary,             
            BraceGroupSettings braceGroupSettings,
            bool placeBracesFromBottomOfConnectedElementAtEnd,
            ref Line line1,
            ref Line line2)
        {
            if ( placeBracesFromBottomOfConnectedElementAtEnd && 
                 !braceGroupSettings.MeasureFromBottomPlateAxis)
            {
                //start
                LengthenLineToIntersectedElementOnEnd(braceGroupBoundary?.Boundary1?.SegmentBeam,
                    0,
                    ref line1,
                    braceGroupSettings);
                LengthenLineToIntersectedElementOnEnd(braceGroupBoundary?.Boundary2?.SegmentBeam,
                    0,
                    ref line2,
                    braceGroupSettings);
                //end
                LengthenLineToIntersectedElementOnEnd(braceGroupBoundary?.Boundary1?.SegmentBeam,
                    1,
                    ref line1,
                    braceGroupSettings);
                LengthenLineToIntersectedElementOnEnd(braceGroupBoundary?.Boundary2?.SegmentBeam,
                    1,
                    ref line2,
                    braceGroupSettings);
            }
        }

        /// <summary>
        /// Moves one end of the line to a face of the first beam found at that end, such as a
        /// plate, and records the shift as start or end spacing. If no beam is found, or if neither
        /// offset line meets the stud line, the line is left as it is.
        /// </summary>
        private static void LengthenLineToIntersectedElementOnEnd(Element stud1, int endPoint, ref Line line1, BraceGroupSettings braceGroupSettings)
        {
            try
            {
                var startPoint = line1.GetEndPoint(endPoint);
                // Keeps only beams whose location curve passes within 0.001 of the line's end
                // point.
                var beamsA = NewCopingUtilities.GetBeamsIntersectingBemsEnd(stud1, startPoint).
                    Where(x => x.GetLocationCurveCurve().IsOnCurve(startPoint, 0.001)).ToList();
                if (beamsA.Any())
                {
                    var bottomPlate = beamsA.FirstOrDefault();
                    var locationLineBottomPlate = bottomPlate.GetLocationCurveLineAsCopy();
                    var isConnectingToHSide = (stud1 as FamilyInstance).IsConnectingToHSide(bottomPlate);
                    Line middleLineOfBottomPlate1;
                    Line middleLineOfBottomPlate2;
                    // Two lines are built parallel to the plate on either side of its location
                    // line. When the stud does not meet the plate's H side, the plate's own face
                    // offsets along its facing are used. Otherwise half the stud's H is used,
                    // along the cross product of the stud direction and the plate facing.
                    if (!isConnectingToHSide)
                    {
                        bottomPlate.GetFaseSideOffset(out var offset1, out var offset2);
                        middleLineOfBottomPlate1 = (locationLineBottomPlate.CreateTransformed(
                                Transform.CreateTranslation(
                                    bottomPlate.FacingOrientation *
                                    offset1))
                            as Line);
                        middleLineOfBottomPlate2 = (locationLineBottomPlate.CreateTransformed(
                                Transform.CreateTranslation(
                                    bottomPlate.FacingOrientation.Negate() *
                                    offset2))
                            as Line);
                    }
                    else
                    {
                        var h = stud1.GetH();
                        var vectorToOffset = line1.Direction.CrossProduct(bottomPlate.FacingOrientation);
                        middleLineOfBottomPlate1 = (locationLineBottomPlate.CreateTransformed(
                                Transform.CreateTranslation(vectorToOffset *
                                                            h / 2))
                            as Line);
                        middleLineOfBottomPlate2 = (locationLineBottomPlate.CreateTransformed(
                                Transform.CreateTranslation(
                                    vectorToOffset.Negate() *
                                    h / 2))
                            as Line);
                    }

                    // Unbounded lines are used so the intersection is found even when the faces
                    // lie beyond the current line ends.
                    var unboundedLine = CurveUtils.MakeUnbound(line1);
                    var unboundedMiddleLine1 = CurveUtils.MakeUnbound(middleLineOfBottomPlate1);
                    var unboundedMiddleLine2 = CurveUtils.MakeUnbound(middleLineOfBottomPlate2);
                    var intersectionPoint1 =
                        unboundedLine.GetCurvesIntersectionPoint(unboundedMiddleLine1);
                    var intersectionPoint2 =
                        unboundedLine.GetCurvesIntersectionPoint(unboundedMiddleLine2);

                    XYZ newEndPoint = null;
                    if (intersectionPoint1 != null && intersectionPoint2 != null)
                    {
                        // The comparison direction points from the chosen end back into the line.
                        // The point the comparer ranks lower along it is kept.
                        var xyz = line1.Direction;
                        if (endPoint == 1)
                            xyz = xyz.Negate();
                        if (new XYZ_ByDirectionComparer(xyz).Compare(intersectionPoint1, intersectionPoint2) > 0)
                            newEndPoint = intersectionPoint2;
                        else
                            newEndPoint = intersectionPoint1;
                    }
                    else if (intersectionPoint1 != null)
                    {
                        newEndPoint = intersectionPoint1;
                    }
                    else if (intersectionPoint2 != null)
                    {
                        newEndPoint = intersectionPoint2;
                    }

                    if (newEndPoint != null)
                    {
                        if (endPoint == 0)
                        {
                            // Example: a face 0.15 beyond the start gives StartSpacing = 0.15, and
                            // the line now begins at that face.
                            braceGroupSettings.StartSpacing = newEndPoint.DistanceTo(line1.GetEndPoint(0));
                            line1 = LineUtils.NewLineBound(newEndPoint, line1.GetEndPoint(1));
                        }
                        else
                        {
                            braceGroupSettings.EndSpacing = newEndPoint.DistanceTo(line1.GetEndPoint(1));
                            line1 = LineUtils.NewLineBound(line1.GetEndPoint(0), newEndPoint);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// GetNeededBraceGroupFromLines
        /// </summary>
        /// <param name="braceGroupSettings">braceGroupSettings</param>
        /// <param name="lines">lines</param>
        /// <param name="doc">doc</param>
        /// <param name="vectorPerpendicularToPlacingDirection">vectorPerpendicularToPlacingDirection</param>
        /// <param name="braceGroupBoundary"></param>
        /// <returns></returns>
        public static BraceGroup GetNeededBraceGroupFromLines(BraceGroupSettings braceGroupSettings, List<Line> lines, Document doc, XYZ vectorPerpendicularToPlacingDirection, BraceGroupBoundary braceGroupBoundary)
        {
            // Builds one item per line, or two per line when the side is ToCenterSided. Three
            // lines then give six items, each pair next to each other and sharing the same line
            // index.
            var output = new BraceGroup(braceGroupSettings, braceGroupBoundary);
            try
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    // The first item of each line takes side 1 from GetAddToSide; the centred
                    // second item takes side 2.
                    var braceGroupItem = GetNeededItem(lines, doc, braceGroupBoundary, vectorPerpendicularToPlacingDirection, i, braceGroupSettings.GetAddToSide(1), braceGroupSettings.BuildInPlace);
                    output.Items.Add(braceGroupItem);
                    if (braceGroupSettings.AddToSide == BraceAddPossiton.ToCenterSided)
                        output.Items.Add(GetNeededItem(lines, doc, braceGroupBoundary, vectorPerpendicularToPlacingDirection, i, braceGroupSettings.GetAddToSide(2), braceGroupSettings.BuildInPlace));
                }

            }
            catch { }

            return output;
        }

        /// <summary>
        /// Creates an item for line i with a fixed FrameSide.Left. It is horizontal when the line
        /// is parallel, in either direction, to the perpendicular placing vector.
        /// </summary>
        private static BraceGroupItem GetNeededItem(List<Line> lines, Document doc, BraceGroupBoundary braceGroupBoundary, XYZ vectorPerpendicularToPlacingDirection, int i, BraceAddPossiton addToSide, bool buildInPlace)
        {
            var line = lines[i];
            var braceGroupItem =
                new BraceGroupItem(line, i, FrameSide.Left, addToSide, buildInPlace)
                {
                    JoinsToOnStart = PickJoinsTo(braceGroupBoundary, line, 0),
                    JoinsToOnEnd = PickJoinsTo(braceGroupBoundary, line, 1),
                    IsHorizontal = VectorUtils.IsVectorsEqualAnySide(vectorPerpendicularToPlacingDirection,
                        line.GetVectorOfCurve())
                };
            // An empty slot is reserved so CreateUpdate can store a newly created beam at index 0.
            braceGroupItem.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(doc);
            return braceGroupItem;
        }

        /// <summary>
        /// The lists of opening-nogging and brace-group beams are fetched once per group and shared
        /// by all of its items.
        /// </summary>
        public void CutBraceGroup(BraceGroup group)
        {
            try
            {
                var beamsToExcludeHoleBeams = _frame.GetCutOpeningNoggingBeams(_doc);
                var beamsToExcludeGraceGroupBeams = _frame.GetBracingGroupBeams(_doc);
                foreach (var item in group.Items)
                {
                    var bracing = item.GetAllBeams(_doc).FirstOrDefault();
                    if (bracing != null)
                    {
                        // Horizontal items use their own cut mode.
                        var cutStudsType = group.Settings.CutStuds;
                        if (item.IsHorizontal)
                            cutStudsType = group.Settings.CutStudsHorizontal;
                        CutBraceGroupItemWithSearch(bracing, cutStudsType, beamsToExcludeHoleBeams, beamsToExcludeGraceGroupBeams);
                    }
                }
            }
            catch { }
        }

        private void CutBraceGroupItemWithSearch(FamilyInstance bracing, BridgingCutType cutStudsType, List<FamilyInstance> beamsToExcludeHoleBeams, List<FamilyInstance> beamsToExcludeGraceGroupBeams)
        {
            try
            {
                // Previous cuts are removed first, so running the update again does not stack
                // cuts.
                bracing.UnCutBrace();
                // The larger of B and H is used as the search distance around the brace ends.
                var rOrB = DoubleUtilities.GetMax(bracing.GetB(), bracing.GetH());
                var elementsIntersectingUniversalEnd =
                    NewCopingUtilities.GetBeamsIntersectingBemsEnds(_doc, bracing,rOrB);
                var elementsIntersectingAll = CollectorUtils.GetFamilyInstancesByBoundingBoxXYZ(bracing, true, null, true);
                elementsIntersectingAll = elementsIntersectingAll.FilterOutBeamsToExclude(beamsToExcludeHoleBeams);
                // The brace-group exclusion list is narrowed to group beams found at this brace's
                // ends. Other group beams that merely overlap the brace's bounding box are not
                // excluded here.
                beamsToExcludeGraceGroupBeams = elementsIntersectingUniversalEnd.FindAll(x => beamsToExcludeGraceGroupBeams.Any(y => y.Id == x.Id));
                elementsIntersectingAll = elementsIntersectingAll.FilterOutBeamsToExclude(beamsToExcludeGraceGroupBeams);
                // Only elements that the frame knows as vertical segments are candidates for
                // coping.
                var newCutStuds = elementsIntersectingAll.FindAll(x => _frame.FindVerticalSegmentByBeamUid(x.UniqueId) != null);
                // With the None mode no coping happens, but the opening-nogging cut at the end
                // still runs.
                if (cutStudsType == BridgingCutType.None)
                    newCutStuds.Clear();
                double offsetAlongClosedFaceToCut = 0;
                bool mergeOverlapingFaces = true;
                // In the steel tool, cuts at the back are not allowed.
                bool disallowCutAtBack = GLOBAL_STATE.IsSteelTool();

                // The two coping modes differ only in the fifth argument passed to
                // MakeCoping2EPP3.
                if (cutStudsType == BridgingCutType.BridgingElementCutsOtherElements)
                {
                    ExternalCommandCopingAlong2.MakeCoping2EPP3(_doc, bracing,
                        newCutStuds,
                        disallowCutAtBack, offsetAlongClosedFaceToCut, false,
                        mergeOverlapingFaces, false
                    );
                }
                else if (cutStudsType == BridgingCutType.OtherElementsCutsBridgingElement)
                {

                    ExternalCommandCopingAlong2.MakeCoping2EPP3(_doc, bracing,
                        newCutStuds,
                        disallowCutAtBack, offsetAlongClosedFaceToCut, true,
                        mergeOverlapingFaces, false
                    );
                }

                // The brace is cut against opening noggings in every cut mode.
                new CutOpeningNoggingCutter(_frame, _doc, new List<FamilyInstance> { bracing }).Cut();
            }
            catch { }
        }

    }


}
