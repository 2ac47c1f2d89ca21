/*
 * Creates, updates or deletes the top cripple studs between an opening's header and the framing
 * above it. The static factory builds an updater from OpeningUpdater's shared overlay manager and
 * segment lists. CreateUpdateTopCripples then either deletes the cripples or picks one of four
 * placements: straight or diagonal, each either aligned to wall studs or laid out from placement
 * data. Both placement methods resize the left segment's beam list and get insert lines from a
 * TopCrippleInsertLineProvider. They then hand each line to CreateUpdateTopCrippleBeam, which
 * edits or creates the Revit beam. Created beams are registered with the overlay manager, and the
 * resulting segments are appended to the list used to align bottom cripples.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    public class TopCrippleUpdater : CrippleUpdaterBase, ITopCrippleUpdater
    {
        /// <summary>
        /// Shared overlay manager. It decides whether a cripple line may be added and records each
        /// created cripple with its stud type, opening UID and tag.
        /// </summary>
        protected readonly BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings.OpeningOverlayManager _overlayManagerSingleton;
        private readonly Autodesk.Revit.DB.FamilySymbol _topCrippleSymbol;
        /// <summary>
        /// Header whose top segment UID becomes each cripple segment's BottomUID and whose
        /// existence gates beam creation.
        /// </summary>
        protected readonly BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.SharedSegmentAndHeader _openingHeader;
        /// <summary>
        /// Manager read by the two side-placement methods. CreateUpdateTopCrippleStuds reads
        /// _fOpening.TopCrippleStudsManager instead.
        /// </summary>
        protected readonly BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CrippleStudManager _topCrippleStudsManager;
        protected  TopCrippleUpdater(
            BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings.OpeningOverlayManager overlayManagerSingleton,
            List<VerticalFrameSegment> topCripplesFroBottomCrippleAlign,
            List<VerticalFrameSegment> verticalSegmenstForCripples,
            FramingHost frameHost,
            TotalFrame frame,
            FrameOpening fOpening,
            Intersect.IProfileIntersectionProvider intersectManager,
            Autodesk.Revit.DB.Level frameHostLevel,
            Autodesk.Revit.DB.FamilySymbol topCrippleSymbol,
            SharedSegmentAndHeader openingHeader,
            CrippleStudManager topCrippleStudsManager) : base(topCripplesFroBottomCrippleAlign, verticalSegmenstForCripples, frameHost, frame, fOpening, intersectManager, frameHostLevel)
        {
            _overlayManagerSingleton = overlayManagerSingleton;
            _topCrippleSymbol = topCrippleSymbol;
            _openingHeader = openingHeader;
            _topCrippleStudsManager = topCrippleStudsManager;
        }
        /// <summary>
        /// Public entry point for construction. Updaters built here all take the overlay manager
        /// and the two static segment lists from OpeningUpdater, so they append into the same
        /// shared lists.
        /// </summary>
        public static TopCrippleUpdater GetTopCrippleUpdater(
            FramingHost frameHost,
            TotalFrame frame,
            FrameOpening fOpening,
            Intersect.IProfileIntersectionProvider intersectManager,
            Autodesk.Revit.DB.Level frameHostLevel,
            Autodesk.Revit.DB.FamilySymbol topCrippleSymbol,
            SharedSegmentAndHeader openingHeader,
            CrippleStudManager topCrippleStudsManager)
        {
            return new TopCrippleUpdater(
                OpeningUpdater.OverlayManagerSingelton,
                OpeningUpdater._topCripplesFroBottomCrippleAllign,
                OpeningUpdater._verticalSegmenstForCripples,
                frameHost,
                frame,
                fOpening,
                intersectManager,
                frameHostLevel,
                topCrippleSymbol,
                openingHeader,
                topCrippleStudsManager);
        }
        /// <summary>
        /// Creates or updates cripples when OpeningUpdater allows top cripples for this opening and
        /// header state. Otherwise it deletes every cripple held by the opening's top cripple
        /// manager.
        /// </summary>
        public void CreateUpdateTopCripples(bool headerFrameExists)
        {
            if (OpeningUpdater.IsTopCripplesAllowed(_fOpening, headerFrameExists))
            {
                CreateUpdateTopCrippleStuds();
            }
            else
            {
                FrameDeleter.Delete(_fOpening.TopCrippleStudsManager, _doc);
            }
        }
        private void CreateUpdateTopCrippleStuds()
        {
            try
            {
                if (_fOpening?.TopCrippleStudsManager != null)
                {
                    CrippleStudManager top = _fOpening.TopCrippleStudsManager;
                    // With another opening above, diagonal placement is switched off, so only
                    // straight cripples are placed under it.
                    if (_overlayManagerSingleton.IsAnyOpeningAbove(_fOpening))
                    {
                        top.DiagonalPlacingCripple = false;
                    }
                    VerticalFrameSegment leftsec = top.GetLeftSegment();
                    // Only the first left segment is kept, and every cripple of this opening is
                    // placed through that segment's beam list.
                    top.ClearNonFirstLeftSegments(_doc);
                    Autodesk.Revit.DB.XYZ pushVector = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                    // The zone length is the projected opening width plus both initial offsets
                    // (see GetTopCrippleLength), and the placement data is derived from it.
                    double length = GetTopCrippleLength(_doc, _frame, _fOpening);
                    BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.CripplePlacementData placementData = top.GetCripplePlacementData(
                        length,
                        _frame,
                        _doc,
                        _fOpening);
                    // Stud alignment mode: straight cripples are positioned where the shared
                    // vertical segments cross the zone rather than by spacing.
                    if (_frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value)
                    {
                        if (!top.DiagonalPlacingCripple)
                        {
                            List<VerticalFrameSegment> allings = CreateUpdateTopCrippleBySide(
                               placementData,
                               pushVector,
                               _verticalSegmenstForCripples,
                               true,
                               _fOpening.OpeningInfo.OpeningUID,
                               _fOpening.GetTopOffset(true));
                            TopCripplesFroBottomCrippleAlign.AddRange(allings);
                        }
                        else
                        {
                            // Diagonal with stud alignment places a single diagonal across the
                            // full length with no lengthening at either end.
                            List<VerticalFrameSegment> allings = CreateUpdateTopCrippleBySideDiagonal(
                                1,
                                leftsec,
                                pushVector,
                                0,
                                0,
                                _verticalSegmenstForCripples,
                                true,
                                length,
                                _fOpening.OpeningInfo.OpeningUID,
                                _fOpening.GetOffsetInfoWithRecalculations());
                            TopCripplesFroBottomCrippleAlign.AddRange(allings);
                        }
                    }
                    else
                    {
                        if (!top.DiagonalPlacingCripple)
                        {
                            if (_frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCriplesWithNearestLeftStud)
                            {
                                // The free aligner changes the manager, so the placement data is
                                // rebuilt afterwards to reflect the new positions.
                                OpeningCripplesFreeAlligner freeAlligner = new OpeningCripplesFreeAlligner(_frame, _doc);
                                freeAlligner.Allign(top, _fOpening);
                                placementData = top.GetCripplePlacementData(length, _frame, _doc, _fOpening);
                            }
                            else
                            {
                                // Without any alignment, an OffsetFromStart spacing is converted
                                // to Centered before placing.
                                if (top.SpacingType == BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CrippleSpacingType.OffsetFromStart)
                                {
                                    top.SpacingType = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CrippleSpacingType.Centered;
                                }
                            }
                            List<VerticalFrameSegment> segments = CreateUpdateTopCrippleBySide(
                                placementData,
                                pushVector,
                            null,
                                false,
                                _fOpening.OpeningInfo.OpeningUID,
                                _fOpening.GetTopOffset(true));
                            TopCripplesFroBottomCrippleAlign.AddRange(segments);
                        }
                        else
                        {
                            double len = length;
                            // The manager supplies how many diagonals fit into the length and how
                            // much to trim from each end of the zone.
                            int diagonalCount = top.CalculateTopDiagonalData(
                            len,
                            out double dLengthenInside,
                            out double dLengthenOutside);
                            List<VerticalFrameSegment> segments = CreateUpdateTopCrippleBySideDiagonal(
                                diagonalCount,
                                leftsec,
                                pushVector,
                                dLengthenOutside,
                                dLengthenInside,
                                null,
                                false,
                                len,
                                 _fOpening.OpeningInfo.OpeningUID,
                                _fOpening.GetOffsetInfoWithRecalculations()
                                );
                            TopCripplesFroBottomCrippleAlign.AddRange(segments);
                        }

                    }

                }
            }
            catch { }
        }
        /// <summary>
        /// Places straight top cripples along the left segment and returns one segment per
        /// position, including positions whose beam was removed. Positions come from StartOffset
        /// and Spacing, or from crossings with vertical segments when useVerticalSegments is true.
        /// Each position's line comes from the line provider. A position is removed if it falls
        /// outside the zone window, is shorter than the minimal distance, or hits another opening's
        /// element when the global setting forbids that.
        /// </summary>
        public virtual List<VerticalFrameSegment> CreateUpdateTopCrippleBySide(
          CripplePlacementData placementData,
          Autodesk.Revit.DB.XYZ pushVector,
          List<VerticalFrameSegment> verticalSegments,
          bool useVerticalSegments,
          string openingUid,
          double topOffset
          )
        {
            List<VerticalFrameSegment> result = new List<VerticalFrameSegment>();
            try
            {
                VerticalFrameSegment leftsec = _topCrippleStudsManager.GetLeftSegment();

                if (leftsec?.ProfileCurve != null)
                {
                    _topCrippleStudsManager.Length = placementData.Length;
                    // A locked beam anywhere on the left segment stops the update with an empty
                    // result. Only the manager Length has been set by then.
                    if (leftsec.ProfileCurve.IsAnyBeamLocked(_doc)) { return result; }

                    // stepOffset moves the zone start back, against pushVector, from the left
                    // segment; wallcutLen shrinks the acceptance window at both ends.
                    double stepOffset = TopCrippleSegmentsCalculator.GetTopCrippleInitialOffset(
                        _fOpening, _frame,
                        _doc,
                        FrameSide.Left,
                        out double wallcutLen);

                    List<Autodesk.Revit.DB.XYZ> checkIntersects = new List<Autodesk.Revit.DB.XYZ>();
                    if (useVerticalSegments)
                    {
                        // Unless a fixed number is set, the count becomes the number of vertical
                        // segments whose unbound lines cross the zone line. The zone line runs
                        // from the shifted left end for placementData.Length along pushVector.
                        if (!placementData.IsUseFixedNumberAndZero())
                        {
                            // StartOffset is zeroed because in this mode positions come from the
                            // crossing points instead of from the offset.
                            placementData.StartOffset = 0;
                            Autodesk.Revit.DB.XYZ pt = leftsec.ProfileCurve.GetEndPoint() + pushVector.Negate() * stepOffset;
                            Autodesk.Revit.DB.Line zone = BelveTra.Geometry.LineUtils.NewLineBound(pt, pt + pushVector * placementData.Length);

                            foreach (VerticalFrameSegment segment in verticalSegments)
                            {
                                var pointInSegment = BelveTra.Geometry.IntersectionUtils.GetCurvesIntersectionPoint(
                                    BelveTra.Geometry.LineUtils.MakeLineUnbound(segment.ProfileCurve.GetLine()), zone);
                                if (pointInSegment != null)
                                {
                                    checkIntersects.Add(pointInSegment);
                                }
                            }
                            placementData.NeededCount = checkIntersects.Count;
                        }
                    }
                    // The loop below reads FramingBeams at indexes 0 to NeededCount - 1 after this
                    // call.
                    AddRemoveCrippleFramingBeams(placementData.NeededCount, _fOpening, leftsec, _doc);

                    Autodesk.Revit.DB.XYZ pointBaseStart = leftsec.ProfileCurve.GetStartPoint();
                    Autodesk.Revit.DB.XYZ pointBaseEnd = leftsec.ProfileCurve.GetEndPoint();
                    // First position offset: StartOffset 0, stepOffset 1.5 and Spacing 16 give
                    // cripples at -1.5, 14.5, 30.5 … along pushVector from the segment points.
                    Autodesk.Revit.DB.XYZ stepsOffsetStart = pushVector * placementData.StartOffset + pushVector.Negate() * stepOffset;
                    // Acceptance window along pushVector. For example, base 0, stepOffset 1.5,
                    // wallcutLen 0.5 and Length 40 give a window from -1.0 to 38.0.
                    Autodesk.Revit.DB.XYZ checkOffsetStart = pointBaseStart.Add(pushVector.Negate() * stepOffset) + pushVector * wallcutLen;
                    Autodesk.Revit.DB.XYZ checkOffsetEnd = pointBaseStart.Add(pushVector.Negate() * stepOffset) + pushVector * placementData.Length - pushVector * wallcutLen;
                    int index = 0;
                    TopCrippleInsertLineProvider lineProvider = GetLineProvider(openingUid, topOffset);
                    for (int i = 0; i < placementData.NeededCount; i++)
                    {
                        FramingBeam beam = leftsec.ProfileCurve.FramingBeamsMngr.FramingBeams[index];
                        // The side cutout setting is cleared on every pass so a stale value does
                        // not carry into the new geometry.
                        beam.RemoveSetting("SideCutOutCripple");
                        if (i != 0)
                        {
                            stepsOffsetStart += pushVector * placementData.Spacing;
                        }

                        Autodesk.Revit.DB.XYZ paramPointStart = pointBaseStart.Add(stepsOffsetStart);
                        Autodesk.Revit.DB.XYZ paramPointEnd = pointBaseEnd.Add(stepsOffsetStart);
                        if (useVerticalSegments)
                        {
                            paramPointStart = checkIntersects[i];
                            paramPointEnd = checkIntersects[i];
                        }
                        // TopUID is reset on each pass so a cripple with no top hit does not keep
                        // the previous cripple's value.
                        leftsec.TopUID = "";
                        leftsec.BottomUID = _openingHeader.Header.TopSegment.UID;

                        // The provider may move paramPointEnd through ref, and the window test
                        // below uses the moved point.
                        CrippleInsertLineData lineResult = lineProvider.GetTopCrippleInsertLineData(ref paramPointEnd);
                        if (lineResult.TopUID != null)
                        {
                            leftsec.TopUID = lineResult.TopUID;
                        }
                        Autodesk.Revit.DB.Line insertLine = lineResult.InsertLine;

                        // The custom top intersection, if any, becomes the beam's end join.
                        beam.JoinstoOnEnd = lineResult.TopIntersectCustom;

                        // The position is rejected if its top point lies before the window start
                        // or beyond the window end along pushVector. In the example above, a point
                        // at -1.5 falls before -1.0 and is removed.
                        bool removeCrippleBeam = (pushVector.DotProduct(VectorUtils.GetVector(checkOffsetStart, paramPointEnd)) < 0 ||
                               pushVector.DotProduct(VectorUtils.GetVector(checkOffsetEnd, paramPointEnd)) > 0);

                        // Usable length excludes half of each flange. For example, a 10 line with
                        // 1.5 top and bottom flanges gives 8.5, compared against the minimal top
                        // cripple distance.
                        double lengthResult = insertLine.GetLength() - lineResult.TopFlange / 2 - lineResult.BottomFlange / 2;
                        if (lengthResult < _frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(
                            Classes.Mark.StudType.TopCrippleStud))
                        {
                            removeCrippleBeam = true;
                        }

                        // Evaluates as removed OR (custom top hit AND the global setting forbids
                        // cripples that intersect another opening).
                        removeCrippleBeam = removeCrippleBeam || lineResult.TopIntersectCustom != null && !GLOBAL_SETTINGS.ADD_TOP_OPENING_CRIPLES_IF_INTERSECTING_OTHER_OPENING;

                        // A removed position has its beam deleted, no beam is created for it, and
                        // nothing is registered with the overlay manager.
                        if (removeCrippleBeam)
                        {
                            beam.RemoveAll(_doc);
                        }

                        //CREATE UPDATE
                        Autodesk.Revit.DB.Element createdBeam = removeCrippleBeam ? null : CreateUpdateTopCrippleBeam(
                             leftsec,
                             index,
                             ref insertLine,
                             openingUid,
                             null);

                        if (createdBeam != null)
                        {
                            _overlayManagerSingleton.Add(
                                createdBeam,
                                Classes.Mark.StudType.TopCrippleStud,
                                openingUid,
                                leftsec.TMP_TAG);
                        }
                        // A segment is added for every position whether or not a beam was created,
                        // so result.Count equals NeededCount when no exception occurs.
                        result.Add(new VerticalFrameSegment(insertLine, 0, FrameSide.Undefined));
                        index += 1;
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Places count diagonal cripples across the zone, which is shortened by the outside and
        /// inside lengthening at its ends: cripple i runs from the header at station i up to the
        /// top at station i + 1, the stations being evenly spaced. Returns one segment per cripple.
        /// </summary>
        public List<VerticalFrameSegment> CreateUpdateTopCrippleBySideDiagonal(int count, VerticalFrameSegment leftsec,
            Autodesk.Revit.DB.XYZ pushVector, double lengthenOutside, double lengthenInside, List<VerticalFrameSegment> verticalSegments,
            bool useVerticalSegments, double length, string openingUid, OffsetInfo offsetInfo)
        {
            List<VerticalFrameSegment> result = new List<VerticalFrameSegment>();
            try
            {
                // A missing profile curve, a non-positive count or any locked beam returns an
                // empty list before anything is changed.
                if (leftsec?.ProfileCurve == null || count <= 0 || leftsec.ProfileCurve.IsAnyBeamLocked(_doc)) { return result; }

                _topCrippleStudsManager.Length = length;
                // Without an opening, the stations start directly at the left segment's end point.
                double stepOffset = _fOpening == null ? 0 : TopCrippleSegmentsCalculator.GetTopCrippleInitialOffset(_fOpening, _frame, _doc, FrameSide.Left, out _);
                AddRemoveCrippleFramingBeams(count, _fOpening, leftsec, _doc);

                TopCrippleInsertLineProvider lineProvider = GetLineProvider(openingUid, _fOpening?.GetTopOffset(true) ?? 0);
                Autodesk.Revit.DB.XYZ baseEnd = leftsec.ProfileCurve.GetEndPoint() + pushVector.Negate() * stepOffset;
                // For example, length 48, lengthenOutside 2, lengthenInside 4 and count 3 give
                // step 14. The stations are then at 2, 16, 30 and 44 along pushVector from
                // baseEnd.
                double step = (length - lengthenOutside - lengthenInside) / count;
                // Each station's vertical insert line comes from the provider. Its bottom end is
                // used as a diagonal's start and its top end as the previous diagonal's end.
                Func<int, Autodesk.Revit.DB.Line> stationLine = k =>
                {
                    Autodesk.Revit.DB.XYZ point = baseEnd + pushVector * (lengthenOutside + k * step);
                    return lineProvider.GetTopCrippleInsertLineData(ref point).InsertLine;
                };

                // Every diagonal sits on the header top segment, so BottomUID is set once for all
                // of them.
                leftsec.BottomUID = _openingHeader.Header.TopSegment.UID;
                for (int i = 0; i < count; i++)
                {
                    Autodesk.Revit.DB.Line insertLine = BelveTra.Geometry.LineUtils.NewLineBound(stationLine(i).GetEndPoint(0), stationLine(i + 1).GetEndPoint(1));
                    Autodesk.Revit.DB.Element createdBeam = CreateUpdateTopCrippleBeam(leftsec, i, ref insertLine, openingUid, null);
                    if (createdBeam != null)
                    {
                        _overlayManagerSingleton.Add(createdBeam, Classes.Mark.StudType.TopCrippleStud, openingUid, leftsec.TMP_TAG);
                    }
                    result.Add(new VerticalFrameSegment(insertLine, 0, FrameSide.Undefined));
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Applies a prepared insert line to the beam at index in the segment's beam list and
        /// returns the Revit element, or null when the beam was removed. A locked beam is returned
        /// untouched. A delete setting makes the stud service handle it. Otherwise the line is
        /// first moved per stud settings, then validated, then either assigned to the existing beam
        /// or used to create a new one. The ref line lets the caller see the moved line.
        /// </summary>
        public Autodesk.Revit.DB.Element CreateUpdateTopCrippleBeam(
          VerticalFrameSegment segment,
          int index,
            ref Autodesk.Revit.DB.Line insertLine,
          string openingUid,
          Action<Autodesk.Revit.DB.FamilyInstance, FramingBeam> customRotate = null
            )
        {
            FramingBeam framingBeam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[index];
            Autodesk.Revit.DB.XYZ newVect = insertLine.GetVectorOfCurve();
            Autodesk.Revit.DB.Element beam = framingBeam.GetBeam(_doc);
            bool headerExists = true;

            // If the header check throws, the header is treated as existing.
            try { headerExists = _openingHeader.Header.HeaderExists(_doc); } catch { }
            if (beam.IsBeamLocked()) { }
            else if (DeleteStudService.DeleteStudIfHasDeleteSetting(framingBeam, _doc, segment.ProfileCurve))
            {

            }
            else
            {
                // Per-stud move settings shift the line along LeftToRight before validation.
                // Through ref, the caller's segment records the shifted line.
                insertLine = MoveStudService.MoveStudLineIfHasSettings(insertLine, framingBeam,
                    _frame.CommonWallFrameInfo.FrameV.LeftToRight);

                // A line is accepted only if its original direction is almost equal to
                // BottomToTop, the header exists and the overlay manager allows this cripple.
                // Otherwise the beam is removed.
                if (newVect.IsAlmostEqualTo(_frame.CommonWallFrameInfo.FrameV.BottomToTop) & headerExists &&
                    _overlayManagerSingleton.CanAddElement(
                        insertLine,
                        _topCrippleSymbol,
                         null,
                        BelveTra.Revit.FramingExtensions4D.Classes.Mark.StudType.TopCrippleStud,
                        openingUid,
                        _frame.Get180()))
                {
                    // The wall's DissallowJoins setting decides whether the beam is cut to the
                    // model when placed.
                    bool cutToModel = _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
                    if (!beam.IsBeamLocked())
                    {
                        if (beam != null)
                        {
                            // An existing beam keeps its identity and only gets the new location
                            // curve and symbol.
                            UtilsWallPlus.AssignLocationCurve(beam, insertLine, _topCrippleSymbol, segment.ProfileCurve.FramingBeamsMngr, cutToModel);
                        }
                        else
                        {
                            beam = BeamCreator.CreateBeam(
                                _frame.GetCreateBeamData(),
                                _frameHost.UniqueId,
                                _doc,
                                _topCrippleSymbol,
                                _frameHostLevel,
                                insertLine,
                                cutToModel,
                                false,
                                openingUid,
                                false);
                            // The created element is wrapped in a new FramingBeam at the same
                            // index, so the next update finds and edits it instead of creating
                            // another.
                            segment.ProfileCurve.FramingBeamsMngr.FramingBeams[index] = new FramingBeam(beam, framingBeam, "");
                        }

                        if (beam != null)
                        {
                            beam.SetCenterAndOtherCommonParameters(_frame.GetCreateBeamData());
                            if (customRotate == null)
                            {
                                // Default rotation uses the wall start-to-end direction and the
                                // manager's Rotate180First flag. A caller-supplied customRotate
                                // replaces it.
                                CommonTypeInfoBase.RotateBeamRevit(_frame.GetCreateBeamData(), beam as Autodesk.Revit.DB.FamilyInstance, _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), _topCrippleStudsManager.Rotate180First, framingBeam);
                            }
                            else
                            {
                                customRotate(beam as Autodesk.Revit.DB.FamilyInstance, framingBeam);
                            }
                            // Roof slope and then the top-opening slope and flange are applied
                            // after placement, so they see the final location.
                            beam.SetRoofSlope(segment, _frame, Classes.Joins.CustomFramingJoins.ViewModel.ExtendEndsData.GetDefault(), true);
                            OpeningUpdater.SetTopSlopeAndFlangeForTopOpening(_openingHeader, beam, framingBeam, _frame);
                        }
                    }
                }
                else
                {
                    // A rejected line deletes the beam, and null tells callers not to register it.
                    framingBeam.RemoveAll(_doc);
                    beam = null;
                }
            }
            return beam;
        }
        /// <summary>
        /// Each call builds a new provider bound to this updater's frame, header, overlay manager,
        /// intersector and opening, plus the given UID and top offset.
        /// </summary>
        public TopCrippleInsertLineProvider GetLineProvider(string openingUid, double topOffset)
        {
            return new TopCrippleInsertLineProvider(
                _frame,
                _doc,
                _openingHeader,
                _overlayManagerSingleton,
                _intersectManager,
                openingUid,
                _fOpening, topOffset);
        }
        /// <summary>
        /// Zone length for top cripples is the opening's top line length projected onto
        /// LeftToRight, plus the left and right initial offsets.
        /// </summary>
        public static double GetTopCrippleLength(
            Autodesk.Revit.DB.Document doc,
            TotalFrame frame,
            FrameOpening fOpening)
        {
            double leftLength;
            bool leftPassThroughExists = fOpening.TrimmerStudsManager.GetPassThroughDistanceTop(doc, out leftLength, out _, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Left);
            double rightLength;
            bool rightPassThroughExists = fOpening.TrimmerStudsManager.GetPassThroughDistanceTop(doc, out rightLength, out _, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Right);
            Autodesk.Revit.DB.Line topLine = fOpening.OpeningInfo.GetTopLine(frame.CommonWallFrameInfo.FrameV);
            // For example, a top line of 36 along LeftToRight with initial offsets of 1.5 on each
            // side gives 39.
            double wl = topLine.ApproximateLength.ConvertDistanceInSrcVectorToDistanceInDestVectorDestIsSmaller(
                topLine.Direction, frame.CommonWallFrameInfo.FrameV.LeftToRight);
            double offsetLeft = TopCrippleSegmentsCalculator.GetTopCrippleInitialOffset(fOpening, frame, doc, FrameSide.Left, out double up);
            double offsetRight = TopCrippleSegmentsCalculator.GetTopCrippleInitialOffset(fOpening, frame, doc, FrameSide.Right, out up);
            wl += offsetLeft;
            wl += offsetRight;
            return wl;
        }
        /// <summary>
        /// Finds where a top cripple starting at start should meet the header and records the join
        /// on framingBeam.JoinstoOnStart. The header frame is tried first for L0Y0X0Y1Z headers or
        /// invalid opening tops. For a sloped single-line header, or a header not parallel to
        /// LeftToRight, a downward ray is cast next. With no header beams, the start falls back to
        /// the opening top curve with offsets. It returns the final point and a slope flag.
        /// </summary>
        public static InersectionResult GetStartIntersectionWithHeaderFrameIfNeeded(
            Autodesk.Revit.DB.Document doc,
            FrameOpening fOpening,
            Autodesk.Revit.DB.XYZ start,
            GeometryAnalyzer.ValueObjects.FrameVectorBase fv,
            FramingBeam framingBeam,
            SharedSegmentAndHeader header,
            string openingUid,
            TotalFrame frame)
        {
            bool specialCaseForSlope = false;

            if (fOpening != null)
            {
                // Only these header cases ask the header frame for an intersection. A hit replaces
                // the start and becomes the start join.
                if (header.Header.HeaderType == OpeningHeaderType.L0Y0X0Y1Z || !fOpening.OpeningInfo.IsTopValid)
                {
                    if (fOpening.HeaderFrame != null)
                    {
                        PointAndElement intr = fOpening.HeaderFrame.GetIntersection(
                            fOpening, fv, doc, start, true, frame);
                        if (intr != null)
                        {
                            start = intr.Point;
                            framingBeam.JoinstoOnStart = intr;
                            if (intr.AdditionalData != null)
                            {
                                // The flag stays false unless AdditionalData reads as a boolean
                                // true.
                                bool.TryParse(intr.AdditionalData.ToString(), out specialCaseForSlope);
                            }
                        }
                    }
                }
            }

            // Evaluates as (opening exists AND header is sloped single-line) OR header top segment
            // not parallel to LeftToRight, so the second test applies even without an opening.
            bool isHeaderSlopedSingle = fOpening != null && fOpening.OpeningInfo.IsHeaderSlopedAndSingleLine(fv) ||
                !VectorUtils.IsVectorsEqualAnySide(fv.LeftToRight, header.Header.TopSegment.ProfileCurve.GetVector());

            if (isHeaderSlopedSingle)
            {
                // Casts from start straight down (BottomToTop negated) to find an element to join
                // the cripple's start to.
                PointAndElement headerIntersection = OpeningUpdater.OverlayManagerSingelton.Intersector.IntersectWithElement(
                            start, fv.BottomToTop.Negate(), fv.Normal, openingUid,
                                        BelveTra.Revit.FramingExtensions4D.Classes.Mark.StudType.TopCrippleStud);

                if (headerIntersection != null)
                {
                    start = headerIntersection.Point;
                    framingBeam.JoinstoOnStart = headerIntersection;
                }
                else if (!header.Header.GetAllBeams(doc).Any())
                {
                    if (fOpening != null)
                    {
                        // The fallback limit is the opening top curve including both opening
                        // offsets, intersected with a downward unbound line through start.
                        Autodesk.Revit.DB.Line limitLine = fOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets(fv, fOpening);
                        Autodesk.Revit.DB.Line bottomLine = LineUtils.NewLineUnbound(start,
                                        fv.BottomToTop.Negate());
                        Autodesk.Revit.DB.XYZ pointIntersection = limitLine.GetCurvesIntersectionPoint(bottomLine);

                        if (pointIntersection != null)
                        {
                            start = pointIntersection;
                            // This point lies on the opening outline rather than on an element, so
                            // any start join set earlier is cleared.
                            framingBeam.JoinstoOnStart = null;
                        }
                    }

                }

            }
            // If nothing matched, the start is returned unchanged, with the flag only from the
            // header-frame step.
            return new InersectionResult(start, specialCaseForSlope);
        }
    }
}
