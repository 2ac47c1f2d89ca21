/*
 * Creates, updates and removes the bottom cripple studs under an opening's sill as Revit beams
 * held in the slots of the left segment's FramingBeams list. CreateUpdateBottomCrippleStuds
 * gathers the placement data and the segments to align with. CreateUpdateBottomCrippleBySide turns
 * these into positions and bounds checks. GetBottomCrippleInsertLine finds each cripple's bottom
 * and top, and CreateUpdateBottomCrippleBeam reuses, creates or deletes the beam in the slot.
 * State is shared through OpeningUpdater: its static segment lists feed the constructor, and
 * OverlayManagerSingelton both decides whether a cripple may be placed and records each beam kept.
 */
#region Namespaces

using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom
{
    public class BottomCrippleUpdater : CrippleUpdaterBase, IBottomCrippleUpdater
    {
        /// <summary>
        /// The one family type this updater creates or re-types bottom cripples with, and the type
        /// checked against the overlay.
        /// </summary>
        private readonly FamilySymbol _bottomCripleSymbol;
        /// <summary>
        /// Private, so instances come from GetBottomCrippleUpdater, which supplies OpeningUpdater's
        /// static segment lists.
        /// </summary>
        private BottomCrippleUpdater(
            List<VerticalFrameSegment> topCripplesFroBottomCrippleAlign,
            List<VerticalFrameSegment> verticalSegmenstForCripples,
            FramingHost frameHost,
            TotalFrame frame,
            FrameOpening fOpening,
            IProfileIntersectionProvider intersectManager,
            Level frameHostLevel,
            FamilySymbol bottomCripleSymbol)
            : base(
                topCripplesFroBottomCrippleAlign,
                verticalSegmenstForCripples,
                frameHost,
                frame,
                fOpening,
                intersectManager,
                frameHostLevel)
        {
            _bottomCripleSymbol = bottomCripleSymbol;
        }

        public static BottomCrippleUpdater GetBottomCrippleUpdater(
            FramingHost frameHost,
            TotalFrame frame,
            FrameOpening fOpening,
            IProfileIntersectionProvider intersectManager,
            Level frameHostLevel,
            FamilySymbol bottomCripleSymbol)
        {
            // Reads OpeningUpdater's static lists at the moment of the call.
            return new BottomCrippleUpdater(
                OpeningUpdater._topCripplesFroBottomCrippleAllign,
                OpeningUpdater._verticalSegmenstForCripples,
                frameHost,
                frame,
                fOpening,
                intersectManager,
                frameHostLevel,
                bottomCripleSymbol);
        }

        /// <summary>
        /// Handles only the left segment of the bottom cripple manager. Nothing happens without
        /// that manager, and any exception ends the whole update silently. headerFrameExists only
        /// matters when automatic alignment is off.
        /// </summary>
        public void CreateUpdateBottomCrippleStuds(bool headerFrameExists)
        {
            try
            {
                if (_fOpening?.BottomCrippleStudsManager != null)
                {
                    var segment = _fOpening.BottomCrippleStudsManager.GetLeftSegment();

                    var startToEndDirection = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                    var topCrippleLength = TopCrippleUpdater.GetTopCrippleLength(
                        _doc,
                        _frame,
                        _fOpening);

                    var autoAllign = _frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value;

                    var verticalSegmentsC = _verticalSegmenstForCripples;

                    // Count, spacing, length and start offset come from the top cripple manager,
                    // measured with the top cripple length, so bottom cripples follow the top
                    // cripple layout.
                    var placementData = _fOpening.TopCrippleStudsManager.GetCripplePlacementData(
                        topCrippleLength,
                        _frame,
                        _doc,
                        _fOpening,
                        true,
                        false);

                    // With automatic alignment switched off, bottom cripples are still aligned, to
                    // the top cripples, whenever top cripples are allowed. Spaced positions are
                    // used only when neither holds.
                    if (!autoAllign)
                    {
                        var isTopCrippleActive = IsTopCripplesAllowed(_fOpening, headerFrameExists);
                        if (isTopCrippleActive)
                        {
                            verticalSegmentsC = TopCripplesFroBottomCrippleAlign;
                            autoAllign = true;
                        }
                    }

                    // StartToEndDirection is passed both as the direction segments are filtered
                    // against and as the push vector that positions advance along.
                    CreateUpdateBottomCrippleBySide(
                        _fOpening.BottomCrippleStudsManager,
                        segment,
                        new SharedSegmentAndSill(_fOpening, _doc, _frame),
                        _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                        placementData,
                        startToEndDirection,
                        verticalSegmentsC,
                        autoAllign,
                        _fOpening.OpeningInfo.OpeningUID,
                        _frame.CommonWallFrameInfo.FrameV.BottomToTop,
                        _fOpening.GetBottomOffset(true),
                        CustomSillFramer.GetSillLine(_fOpening, _frame, _doc),
                        false);
                }
            }
            catch
            {

            }
        }

        public void CreateUpdateBottomCrippleBySide(
            CripplePlacementData placementData,
            Line sillLine,
            bool updatingJoinedOpening = false)
        {

        }

        /// <summary>
        /// Places cripples for one side. It returns early if any beam on the segment is locked,
        /// settles NeededCount and the positions, then for each slot either clears an out-of-bounds
        /// cripple or creates or updates it. counter advances in both branches, so it always equals
        /// i.
        /// </summary>
        public void CreateUpdateBottomCrippleBySide(
            CrippleStudManager bottomCrippleStudsManager,
            VerticalFrameSegment segment,
            SharedSegmentAndSill openingSill,
            XYZ startToEndDirection,
            CripplePlacementData placementData,
            XYZ pushVector,
            List<VerticalFrameSegment> verticalSegments,
            bool useVerticalSegments,
            string openingUid,
            XYZ frameBottomToTopVector,
            double offset,
            Line sillLine,
            bool updatingJoinedOpening = false)
        {
            try
            {
                if (segment?.ProfileCurve != null)
                {
                    var isBeamLocked = segment.ProfileCurve.IsAnyBeamLocked(_doc);
                    if (isBeamLocked)
                    {
                        return;
                    }

                    Func<XYZ, bool> checkSegmentIsNotInBounds;

                    double flangeOffset = 0.0;
                    // Positions start this distance back along pushVector from the segment start;
                    // this is the offset the top cripple calculator gives for the left side. size
                    // is not used here.
                    var initialOffset = TopCrippleSegmentsCalculator.GetTopCrippleInitialOffset(
                        _fOpening,
                        _frame,
                        _doc,
                        FrameSide.Left,
                        out var size);

                    var customUseVertSeg = useVerticalSegments;

                    var foundPoints = new List<XYZ>();

                    if (useVerticalSegments
                        && !placementData.IsUseFixedNumberAndZero())
                    {
                        placementData.StartOffset = 0;
                        // In alignment mode the section line starts at the first cripple position
                        // (the segment start pulled back by initialOffset) and runs Length along
                        // pushVector. A sill line, projected into the frame plane there, replaces
                        // it.
                        var startPoint2 = segment.ProfileCurve.GetStartPoint() + pushVector.Negate() * initialOffset;
                        var sectionLine = LineUtils.NewLineBound(
                            startPoint2,
                            startPoint2 + pushVector * placementData.Length);

                        if (sillLine != null)
                        {
                            sectionLine = ProjectionUtils.LineProjectationOnPlane(
                                Plane.CreateByNormalAndOrigin(
                                    _frame.CommonWallFrameInfo.FrameV.Normal,
                                    startPoint2),
                                sillLine);
                        }

                        // Only segments perpendicular to startToEndDirection are crossed.
                        // RemoveAll changes the list passed in, which can be one of
                        // OpeningUpdater's shared lists.
                        verticalSegments
                            .RemoveAll(x => 
                            !VectorUtils.IsVectorsPerpendicular(
                                startToEndDirection,
                                VectorUtils.GetVectorOfCurve(
                                    x.ProfileCurve.GetLine())));

                        foreach (var section in verticalSegments)
                        {
                            // A segment whose intersection throws is skipped on its own instead of
                            // ending the side.
                            try
                            {
                                var intPoint = 
                                    IntersectionUtils.GetCurvesIntersectionPoint(
                                        section.ProfileCurve.GetLine().MakeLineUnbound(),
                                        sectionLine);
                                if (intPoint != null)
                                {
                                    foundPoints.Add(intPoint);
                                }
                            }
                            catch
                            {

                            }
                        }

                        // The crossings set the count and StartOffset was zeroed, so positions
                        // come only from foundPoints.
                        placementData.NeededCount = foundPoints.Count;
                    }

                    // Offset of the first position from the segment. For example, StartOffset 0.5
                    // and initialOffset 0.125 give 0.375 along pushVector, and each later position
                    // adds Spacing.
                    var basicPushVector2 = pushVector * placementData.StartOffset + pushVector.Negate() * initialOffset;

                    var topFlangeWallLocationLine = segment.ProfileCurve.GetStartPoint();
                    var bottomFlangeWallLocationLine = segment.ProfileCurve.GetEndPoint();

                    var counter = 0;
                    // Called with the final NeededCount before any slot is read, since the loop
                    // indexes FramingBeams by i and counter.
                    CrippleUpdaterBase.AddRemoveCrippleFramingBeams(
                        placementData.NeededCount,
                        _fOpening,
                        segment,
                        _doc);

                    // Bounds for alignment mode without a sill run from the first position to
                    // Length further along pushVector. flangeOffset is zero, so neither end is
                    // inset.
                    XYZ originalStart = topFlangeWallLocationLine.Add(basicPushVector2) + pushVector * flangeOffset;
                    XYZ originalEnd = topFlangeWallLocationLine.Add(basicPushVector2) + pushVector * placementData.Length - pushVector * flangeOffset;

                    // True when a cripple's bottom point must be dropped. With a sill line, two
                    // inward-facing planes at its ends bound it, and a point outside them fails in
                    // either mode. Without one, only alignment mode checks: a point before
                    // originalStart or past originalEnd along pushVector fails. For example, with
                    // originalEnd at 3.0 a point at 3.5 gives a dot of 0.5 > 0. Spaced mode
                    // without a sill never fails.
                    checkSegmentIsNotInBounds = (XYZ end) => {
                        var result = useVerticalSegments && (pushVector.DotProduct(VectorUtils.GetVector(originalStart, end))
                                                             < 0 ||
                                                             pushVector.DotProduct(VectorUtils.GetVector(originalEnd, end))
                                                             > 0);
                        if (sillLine != null)
                        {
                            var planes = new TwoBoundingPlanes(
                                Plane.CreateByNormalAndOrigin(
                                    sillLine.Direction,
                                    sillLine.GetEndPoint(0)),
                                Plane.CreateByNormalAndOrigin(
                                    sillLine.Direction.Negate(),
                                    sillLine.GetEndPoint(1)));
                            return !planes.IsPointBetweenBounds(end, true);
                        }
                        else
                        {
                            return result;
                        }
                    };
                    for (int i = 0; i < placementData.NeededCount; i++)
                    {
                        if (i != 0)
                        {
                            basicPushVector2 += pushVector * placementData.Spacing;
                        }
                        XYZ topFlangeWallLocationLine2 = topFlangeWallLocationLine.Add(basicPushVector2);
                        XYZ bottomFlangeWallLocationLine2 = bottomFlangeWallLocationLine.Add(basicPushVector2);

                        // In alignment mode both ends start at the crossing point;
                        // GetBottomCrippleInsertLine then sets the real top and bottom.
                        if (customUseVertSeg)
                        {
                            topFlangeWallLocationLine2 = foundPoints[i];
                            bottomFlangeWallLocationLine2 = foundPoints[i];
                        }

                        double bottomFlange = 0.0;
                        double topFlange = 0.0;
                        // Returns the line, or null when both ends meet. It sets
                        // bottomFlangeWallLocationLine2 to the cripple's bottom and the flanges by
                        // ref, and records the join in slot counter.
                        var CrippleInsertLineData = GetBottomCrippleInsertLine(
                            segment,
                            openingSill,
                            openingUid,
                            frameBottomToTopVector,
                            offset,
                            counter,
                            topFlangeWallLocationLine2,
                            ref bottomFlange,
                            ref bottomFlangeWallLocationLine2,
                            ref topFlange,
                            out PointAndElement regularOpeningSillPoint);
                        // The bounds check uses the bottom point returned above. Out-of-bounds
                        // positions have their slot's beams removed, except while a joined opening
                        // is updated, where every position is kept.
                        if(checkSegmentIsNotInBounds.Invoke(bottomFlangeWallLocationLine2)
                           && !updatingJoinedOpening)
                        {
                            counter++;
                            segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams[i]?.RemoveAll(_doc);
                            continue;
                        }

                        // The slot loses the SideCutOutCripple setting before it is reused.
                        segment.ProfileCurve.FramingBeamsMngr.FramingBeams[counter].RemoveSetting("SideCutOutCripple");

                        CreateUpdateBottomCrippleBeam(
                            bottomCrippleStudsManager,
                            segment,
                            openingSill,
                            startToEndDirection,
                            openingUid,
                            counter,
                            CrippleInsertLineData,
                            bottomFlange,
                            topFlange);
                        counter++;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Brings slot totalCounter of the segment in line with insertLine and returns its beam, or
        /// null when the beam was deleted. Locked beams and beams with a delete setting are
        /// returned untouched.
        /// </summary>
        public Element CreateUpdateBottomCrippleBeam(
            CrippleStudManager bottomCrippleStudsManager,
            VerticalFrameSegment segment,
            SharedSegmentAndSill openingSill,
            XYZ startToEndDirection,
            string openingUid,
            int totalCounter,
            Line insertLine,
            double topFlange,
            double bottomFlange,
            Action<FamilyInstance, FramingBeam> customRotate = null)
        {
            var beam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter].GetBeam(_doc);

            if (BeamCreator.IsBeamLocked(beam))
            {
                return beam;
            }

            if (DeleteStudService.DeleteStudIfHasDeleteSetting(
                segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter],
                _doc, 
                segment.ProfileCurve,
                false))
            {
                return beam;
            }

            var sizeA = _frame.Get180();

            // A move setting on the slot may shift the line along the frame's left-to-right
            // direction before anything is measured.
            insertLine = MoveStudService.MoveStudLineIfHasSettings(
                insertLine,
                segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter],
                _frame.CommonWallFrameInfo.FrameV.LeftToRight);

            // The line runs from centre line to centre line, so half of each flange is removed.
            // For example, 2.0 − (0.125/2 + 0.125/2) = 1.875.
            var bottomCrippleHeight =
                insertLine.GetLength()
                - ((topFlange / 2)
                   + (bottomFlange / 2));

            // A cripple is kept only if it reaches the minimal length set for bottom cripple studs
            // and the overlay manager allows this type and symbol on the line for this opening.
            var minLengthToShow =
                _frame.CommonWallFrameInfo.ToolsSettings
                   .GetMinimalDistanceWithDeleteSetting(StudType.BottomCripleStud) <=
                bottomCrippleHeight;

            var studIsInOpening = OpeningUpdater.OverlayManagerSingelton.CanAddElement(
                insertLine,
                _bottomCripleSymbol,
                null,
                StudType.BottomCripleStud,
                openingUid,
                sizeA);

            if (studIsInOpening && minLengthToShow)
            {
                var dissallowJoins = _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
                // An existing beam is moved and re-typed in place. Otherwise a new beam is created
                // and stored as a new FramingBeam built from the old slot entry.
                if (beam != null)
                {
                    beam.AssignLocationCurve(
                        insertLine,
                        _bottomCripleSymbol,
                        segment.ProfileCurve.FramingBeamsMngr,
                        dissallowJoins);
                }
                else
                {
                    beam = BeamCreator.CreateBeam(
                        _frame.GetCreateBeamData(),
                        _frameHost.UniqueId,
                        _doc,
                        _bottomCripleSymbol,
                        _frameHostLevel,
                        insertLine,
                        dissallowJoins,
                        false,
                        openingUid);

                    segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter] =
                            new FramingBeam(beam, segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter]);
                }

                if (beam != null)
                {
                    BeamCreator.SetCenterAndOtherCommonParameters(
                        beam, 
                        _frame.GetCreateBeamData(),
                        false);

                    // The default rotation honours the manager's Rotate180First flag; customRotate
                    // replaces it entirely.
                    if (customRotate == null)
                    {
                        CommonTypeInfoBase.RotateBeamRevit(
                            _frame.GetCreateBeamData(),
                            beam as FamilyInstance,
                            startToEndDirection,
                            bottomCrippleStudsManager.Rotate180First,
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter]);
                    }
                    else
                    {
                        customRotate.Invoke(
                            beam as FamilyInstance,
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter]);
                    }

                    beam.SetRoofSlope(
                        segment,
                        _frame,
                        Classes.Joins.CustomFramingJoins.ViewModel.ExtendEndsData.GetDefault(), true, true,
                        null, null, false, false, true);

                    OpeningUpdater.SetTopSlopeAndFlangeForBottomOpening(
                        openingSill,
                        beam,
                        segment.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter],
                        _frame);
                }
            }
            else
            {
                // Failing either test deletes any existing beam. The slot entry itself is not
                // reassigned.
                DocumentUtils.DeleteElement(beam);
                beam = null;
            }

            if (beam != null)
            {
                // Each kept beam is registered, with the segment's TMP_TAG, in the overlay manager
                // that CanAddElement consulted above.
                OpeningUpdater.OverlayManagerSingelton.Add(
                    beam,
                    StudType.BottomCripleStud,
                    openingUid,
                    segment.TMP_TAG);

                // Cripples shorter than MinimalBottomCripleCutLength are still placed, but are
                // also added to the mark-out list.
                if (bottomCrippleHeight <
                    _frame.CommonWallFrameInfo.ToolsSettings.MinimalBottomCripleCutLength)
                {
                    OpeningUpdater.OverlayManagerSingelton.AddElementToMarkOut(beam);
                }
            }
            
            return beam;
        }

        /// <summary>
        /// The insert line of one bottom cripple, drawn from its bottom up to its top. The top is
        /// topPoint lowered by the opening's bottom offset to the lowest sill member's centre line
        /// (GetTopOffsetForBottomTrimmer; topFlange gets that member's width). The bottom is the
        /// first member of another opening straight below (regularOpeningSillPoint, kept as the
        /// start join of slot counter of the segment, its flange in bottomFlange), else the lowest
        /// point of the frame profile below, else the level of the segment's end, raised to the
        /// bottom plate's centre line there (bottomFlange: that plate's). bottomPoint is set to it.
        /// Null when both ends meet.
        /// </summary>
        public Line GetBottomCrippleInsertLine(
            VerticalFrameSegment segment,
            SharedSegmentAndSill openingSill,
            string openingUid,
            XYZ frameBottomToTopVector,
            double offset,
            int counter,
            XYZ topPoint,
            ref double bottomFlange,
            ref XYZ bottomPoint,
            ref double topFlange,
            out PointAndElement regularOpeningSillPoint)
        {
            var down = frameBottomToTopVector.Negate();
            // topFlange is set on every call; bottomFlange is set only when a bottom is found.
            var top = topPoint + down * openingSill.GetTopOffsetForBottomTrimmer(offset, out topFlange);

            regularOpeningSillPoint = OpeningUpdater.OverlayManagerSingelton?.Intersector?.IntersectWithElementOrOpeningEdgeHeader(
                top, down, openingUid, StudType.BottomCripleStud, _frame.CommonWallFrameInfo.FrameV.Normal);

            XYZ bottom = regularOpeningSillPoint?.Point;
            if (bottom != null)
            {
                try
                {
                    // If the flange lookup fails, bottomFlange keeps the value the caller passed.
                    bottomFlange = BeamCreator.GetFlange(regularOpeningSillPoint.Element as FamilyInstance, frameBottomToTopVector);
                }
                catch
                {
                }
            }
            else
            {
                // Reached only when no member of another opening lies below; the intersection
                // provider's point takes precedence over the segment end.
                _intersectManager?.ProvideIntersection(_doc, top, down, out _, out bottom);
                if (bottom == null && segment?.ProfileCurve != null)
                {
                    // This is the point straight below top at the level of the segment end. With
                    // top at z 3, the end at z 0 and down (0,0,−1), the dot product is 3, so
                    // bottom lands at z 0.
                    bottom = top + down * down.DotProduct(segment.ProfileCurve.GetEndPoint() - top);
                }
                if (bottom != null)
                {
                    var plate = _frame.SearchBottomProfileSegment(ConnectsToTopBottomProfileHelper.GetFromFrame(_frame).GetConnectedBottomSegmentUid(bottom));
                    bottomFlange = BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, plate, true);
                    // Up to the plate's centre line, as the studs stand (StudCreatorUpdaterBase.GetInsertLine).
                    bottom += frameBottomToTopVector * (BottomProfileInsertLineCalculator.GetBlockHeight(_frame, _doc, plate) - bottomFlange / 2);
                }
            }

            var framingBeams = segment?.ProfileCurve?.FramingBeamsMngr?.FramingBeams;
            // The join is written even when it is null, replacing any earlier join of this slot. A
            // counter out of range skips the write.
            if (framingBeams != null && counter >= 0 && counter < framingBeams.Count && framingBeams[counter] != null)
            {
                framingBeams[counter].JoinstoOnStart = regularOpeningSillPoint;
            }

            // bottomPoint is left unchanged when null is returned.
            if (bottom == null || bottom.IsAlmostEqualTo(top))
            {
                return null;
            }

            bottomPoint = bottom;
            return LineUtils.NewLineBound(bottom, top);
        }

        /// <summary>
        /// True when the opening's top is valid or a header frame exists; the | operator evaluates
        /// both operands.
        /// </summary>
        public static bool IsTopCripplesAllowed(FrameOpening fOpening, bool headerFrameExists)
        {
            return fOpening.OpeningInfo.IsTopValid | headerFrameExists;
        }

        /// <summary>
        /// Рассчитывает прямую линию горизонтальной поперечины нижнего прокладыша для объединённого проёма.
        /// </summary>
        /// <param name="segment">Левая вертикальная структура нижнего проёма.</param>
        /// <param name="placementData">Данные о количестве прокладышей и смещения.</param>
        /// <param name="pushVector">Вектор смещения для построения прокладышей.</param>
        /// <param name="initialOffset">Первоначальное смещения прокладышей.</param>
        /// <returns>Прямая линия перекладины нижнего прокладыша.</returns>
        public Line GetJoinedOpeningBottomCripleHorizontalLine(
            VerticalFrameSegment segment,
            CripplePlacementData placementData,
            XYZ pushVector,
            double initialOffset = 0d)
        {
            // Same first-position offset as in CreateUpdateBottomCrippleBySide: StartOffset
            // forward and initialOffset back along pushVector.
            XYZ offset = pushVector * placementData.StartOffset + pushVector.Negate() * initialOffset;
            XYZ topFlangeWallLocationLine = segment.ProfileCurve.GetStartPoint();
            XYZ bottomFlangeWallLocationLine = segment.ProfileCurve.GetEndPoint();
            XYZ topFlangeWallLocationLine2 = topFlangeWallLocationLine.Add(offset);
            XYZ bottomFlangeWallLocationLine2 = bottomFlangeWallLocationLine.Add(offset);
            // Both the segment's start and end are moved by that offset, so the line keeps the
            // segment's direction and length.
            return LineUtils.NewLine(topFlangeWallLocationLine2, bottomFlangeWallLocationLine2, true);
        }
    }
}
