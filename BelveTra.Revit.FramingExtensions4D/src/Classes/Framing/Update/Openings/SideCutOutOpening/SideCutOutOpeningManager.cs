/*
 * Adds framing for openings whose profile cuts through the left or right side of a wall frame. An
 * instance is built for one opening. ApplyConstraintsIfSideCutOutOpening strips king studs,
 * trimmers and offsets from each cut-out side. AddCrippleSides then places one cripple beam at
 * that edge above the header and below the sill, prunes overlapping cripples through the shared
 * overlay manager, and tells the matching plate segment to lengthen toward the new cripple. The
 * static helpers classify profile models by substrings of their Tag, rebuild a frame profile
 * without cut-out curves, set stable edge references and reset frame end segments. Most steps
 * catch and discard every exception, so a failure keeps whatever was already changed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using ProfileCurveModel = BelveTra.Geometry.DataClasses.ProfileCurveModel;
using SimpleProfileModel = BelveTra.Geometry.DataClasses.SimpleProfileModel;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening
{
    public class SideCutOutOpeningManager
    {
        /// <summary>
        /// Tags are tested with Contains, not equality, so a single tag can carry several markers;
        /// a tag holding both the left and the top-bottom marker counts as a left cut-out and as a
        /// top-bottom cut-out.
        /// </summary>
        public const string LeftSideCutOutOpeningTag = "LeftSideCutOutOpening";
        public const string RightSideCutOutOpeningTag = "RightSideCutOutOpening";
        public const string TopBottomSideCutOutOpeningTag = "TopBottomSideCutOutOpening";


        /// <summary>
        /// Static and mutable, so one value is shared by every instance. It is only read as the
        /// argument to the side-validity checks in NulifySidesIfHasSideCutOutOpening; the instance
        /// checks always pass true instead.
        /// </summary>
        public static bool IncludeTopBottomSideCutOpenings = false;
        private readonly FrameOpening _fOpening;
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly IProfileIntersectionProvider _intersectManager;
        private readonly FramingHost _frameHost;
        /// <summary>
        /// Both cripple paths read this symbol: half its GetB() value shifts the reference point
        /// off each cut-out edge, and its negated GetFaceOffset() becomes the plate lengthening in
        /// SetPlateToConnectToThisCripple.
        /// </summary>
        private readonly FamilySymbol _topCrippleSymbol;


        /// <summary>
        /// Only stores its arguments and checks none of them, so a null here shows up later, mostly
        /// inside the try blocks of the cripple methods.
        /// </summary>
        public SideCutOutOpeningManager(FrameOpening fOpening, TotalFrame frame, FramingHost frameHost,
            Document doc, IProfileIntersectionProvider intersectManager, FamilySymbol topCrippleSymbol)
        {
            _topCrippleSymbol = topCrippleSymbol;
            _frameHost = frameHost;
            _intersectManager = intersectManager;
            _doc = doc;
            _frame = frame;
            _fOpening = fOpening;
        }

        /// <summary>
        /// For each cut-out side it clears the king studs, the trimmer stud count, the bottom
        /// trimmer beam count and that side's offset. It then copies the opening's top and bottom
        /// validity into IsTopValid and IsBottomValid. AddSideTopCripple reads IsTopValid, so call
        /// this before AddCrippleSides.
        /// </summary>
        public void ApplyConstraintsIfSideCutOutOpening()
        {
            if (IsLeftSideCutOut())
            {
                _fOpening.ClearKingStudsOnSide(FrameSide.Left);
                // Symmetry is turned off because one side has just lost its king studs while the
                // other keeps its own count.
                _fOpening.OpeningSettings.CustomKingType.IsSymetrical = false;

                _fOpening.TrimmerStudsManager.ClearStudCount(FrameSide.Left);
                _fOpening.OpeningSettings.CustomTrimmerType.IsSymetrical = false;
                _fOpening.OpeningSettings.CustomBottomTrimmerType.NullifyBeamCount(FrameSide.Left);
                _fOpening.OpeningInfo.OffsetInfo.ClearLeftOffset();
            }

            if (IsRightSideCutOut())
            {
                _fOpening.ClearKingStudsOnSide(FrameSide.Right);
                _fOpening.OpeningSettings.CustomKingType.IsSymetrical = false;

                _fOpening.TrimmerStudsManager.ClearStudCount(FrameSide.Right);
                _fOpening.OpeningSettings.CustomTrimmerType.IsSymetrical = false;
                _fOpening.OpeningSettings.CustomBottomTrimmerType.NullifyBeamCount(FrameSide.Right);
                _fOpening.OpeningInfo.OffsetInfo.ClearRightOffset();
            }

            // This method only ever sets these flags to false, never back to true.
            if (!_fOpening.OpeningInfo.IsOpeningTopSideValid())
            {
                _fOpening.OpeningInfo.IsTopValid = false;
            }

            if (!_fOpening.OpeningInfo.IsOpeningBottomSideValid())
            {
                _fOpening.OpeningInfo.IsBottomValid = false;
            }
        }

        /// <summary>
        /// A side counts as cut out when the validity check, called with true, reports it invalid.
        /// </summary>
        private bool IsRightSideCutOut()
        {
            return _fOpening.OpeningInfo.IsOpeningRightSideValid(true) == false;
        }

        private bool IsLeftSideCutOut()
        {
            return _fOpening.OpeningInfo.IsOpeningLeftSideValid(true) == false;
        }

        /// <summary>
        /// Both sides can be cut out at once. Each one gets its own pass through AddCrippleOnSide,
        /// so start/end data is refreshed once per cut-out side.
        /// </summary>
        public void AddCrippleSides()
        {
            if (IsLeftSideCutOut())
            {
                AddCrippleOnSide(FrameSide.Left);
            }

            if (IsRightSideCutOut())
            {
                AddCrippleOnSide(FrameSide.Right);
            }
        }

        /// <summary>
        /// A top cripple is tried only when the top side is valid and the header has beams. A
        /// bottom cripple is tried only when the bottom side is valid and the sill has beams.
        /// Start/end data is refreshed afterwards even if neither cripple was placed.
        /// </summary>
        private void AddCrippleOnSide(FrameSide side)
        {
            if (_fOpening.OpeningInfo.IsOpeningTopSideValid())
            {
                if (_fOpening.OpeningHeader.HasAnyBeams(_doc))
                {
                    AddSideTopCripple(side);
                }
            }

            if (_fOpening.OpeningInfo.IsOpeningBottomSideValid())
            {
                if (_fOpening.OpeningSill.HasSillBeams(_doc))
                {
                    AddSideBottomCripple(side);
                }
            }

            new StartEndDataSetter(_frame, null).SetStartEndData(_fOpening, _doc);
        }


        /// <summary>
        /// Picks the segment and framing beam to reuse, and computes a reference point at the
        /// cut-out end of the opening's top line. It asks the top cripple updater for an insert
        /// line, creates or updates the beam with a rotation callback, and registers it with the
        /// overlay manager. Then it deletes overlapping top cripples of the same opening and links
        /// the plate to the cripple. Any exception is swallowed, and elements created before the
        /// failure stay in the document.
        /// </summary>
        private void AddSideTopCripple(FrameSide side)
        {
            try
            {
                // With an invalid top, every element held by the top cripple manager is deleted,
                // and no new cripple is placed.
                if (!_fOpening.OpeningInfo.IsTopValid)
                {
                    FrameDeleter.Delete(_fOpening.TopCrippleStudsManager, _doc);
                    return;
                }

                var topCrippleSegmentToAttachTo =
                    GetTopCrippleSegmentToAttachTo(out FramingBeam fb, out int totalCounter);


                var testPoint = XYZ.Zero;
                var referencePoint = XYZ.Zero;
                var endpointToFixInsertLine = 0;

                // The shift is half the cripple symbol's width along the frame's left-to-right
                // vector. For example, with B = 0.2 and the left end of the top line at x = 3
                // along a unit left-to-right vector, the reference point lands at x = 3.1.
                var moveByFactorFirst = _frame.CommonWallFrameInfo.FrameV.LeftToRight *
                                        _topCrippleSymbol.GetB() /
                                        2;

                // The right side uses the top line's second end point and the reversed shift. The
                // two sides therefore move by half a width in opposite directions along the frame
                // axis.
                if (side == FrameSide.Right)
                {
                    moveByFactorFirst = -moveByFactorFirst;
                    endpointToFixInsertLine = 1;
                }

                testPoint = _fOpening.OpeningInfo.GetTopLine(_frame.CommonWallFrameInfo.FrameV)
                                .GetEndPoint(endpointToFixInsertLine) +
                            moveByFactorFirst;

                referencePoint = _fOpening.OpeningInfo.GetTopLine(_frame.CommonWallFrameInfo.FrameV)
                                     .GetEndPoint(endpointToFixInsertLine) +
                                 moveByFactorFirst;
                var level = _frameHost.DirectFrameHost.GetLevel(false);

                var studManager =
                    new SharedSegmentAndHeader(_fOpening, _doc, _frame);

                var topCrippleUpdater =
                    TopCrippleUpdater.GetTopCrippleUpdater(_frameHost, _frame, _fOpening, _intersectManager,
                        level,
                        _topCrippleSymbol, studManager, _fOpening.TopCrippleStudsManager);
                var offset =
                    _fOpening.GetTopOffset(true);


                // The line provider is keyed by the opening UID and gets the top offset from
                // GetTopOffset(true).
                var topInsertLineProvider = topCrippleUpdater.GetLineProvider(_fOpening.OpeningInfo.OpeningUID, offset);

                // referencePoint is passed by ref, so the provider may move it.
                var topInsertLineData =
                    topInsertLineProvider.GetTopCrippleInsertLineData(ref referencePoint);

                // The segment's TopUID is overwritten only when the provider reports one;
                // otherwise it keeps its previous value.
                if (topInsertLineData.TopUID != null)
                {
                    topCrippleSegmentToAttachTo.TopUID = topInsertLineData.TopUID;
                }


                var chosedInsertLine = topInsertLineData.InsertLine;
                // The join target is written to the framing beam before the insert line is
                // checked, so it changes even when no cripple is placed.
                fb.JoinstoOnEnd = topInsertLineData.TopIntersectCustom;
                if (chosedInsertLine != null)
                {
                    // The updater runs this callback on the created or updated instance. The face
                    // normal is the frame's left-to-right vector, except in the steel tool, where
                    // right-side cripples use the negated vector so the two sides mirror each
                    // other.
                    System.Action<FamilyInstance, FramingBeam> onBeenCreateAction = (b, framingBeam) =>
                    {
                        var faceNormalToExternal =
                            _frame.CommonWallFrameInfo.FrameV.LeftToRight;
                        if (GLOBAL_STATE.IsSteelTool())
                        {
                            if (side == FrameSide.Right)
                            {
                                faceNormalToExternal = faceNormalToExternal.Negate();
                            }
                        }

                        _frame.GetCreateBeamData().RotateBeamRevit(b, faceNormalToExternal, false,
                            framingBeam);
                    };

                    // chosedInsertLine is passed by ref. The length computed below uses the line
                    // as the updater leaves it.
                    var beam =
                        topCrippleUpdater.CreateUpdateTopCrippleBeam(topCrippleSegmentToAttachTo, totalCounter,
                            ref chosedInsertLine,
                            _fOpening.OpeningInfo
                                .OpeningUID,
                            onBeenCreateAction);
                    if (beam != null)
                    {
                        OpeningUpdater.OverlayManagerSingelton.Add(beam, StudType.TopCrippleStud,
                            this._fOpening.OpeningInfo.OpeningUID, null);
                        // The clear length is the insert line minus half of each flange. For
                        // example, a 3.0 line with a 0.2 top flange and a 0.1 bottom flange gives
                        // 3.0 − 0.1 − 0.05 = 2.85. Below MinimalCripleCutLength the beam is marked
                        // out.
                        var beamLength = chosedInsertLine.GetLength() - topInsertLineData.TopFlange / 2d -
                                         topInsertLineData.BottomFlange / 2d;

                        if (beamLength < _frame.CommonWallFrameInfo.ToolsSettings.MinimalCripleCutLength)
                        {
                            OpeningUpdater.OverlayManagerSingelton.AddElementToMarkOut(beam);
                        }


                        // Gathers the top-cripple boxes registered for this opening. It finds the
                        // box holding the new beam, removes every box holding it from the
                        // candidates, then deletes out elements of the remaining boxes that
                        // intersect the new beam's box.
                        var cantCrossItemsFromAllOpening =
                            OpeningUpdater.OverlayManagerSingelton.CantCrossBoxes.FindAll(x =>
                                x.StudType == StudType.TopCrippleStud && x.OpeningUid ==
                                this._fOpening.OpeningInfo.OpeningUID);

                        var itemOfAddedBeam =
                            cantCrossItemsFromAllOpening
                                .Find(x => x.Beams.Where(y => y.IsValidObject)
                                    .Any(y => y.Id == beam.Id));

                        cantCrossItemsFromAllOpening.RemoveAll(x =>
                            x.Beams.Where(y => y.IsValidObject)
                                .Any(y => y.Id == beam.Id));


                        OpeningOverlayManager.DeleteOutIntersectingElementsInSameOpening(cantCrossItemsFromAllOpening,
                            new List<OrientedBoundingBoxFromElementsWithOpeningInfo> {itemOfAddedBeam}, false);


                        // The plate is looked up by the TopUID from the line provider, not by the
                        // segment's TopUID.
                        SetPlateToConnectToThisCripple(side, topInsertLineData.TopUID, beam);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds the top or bottom plate segment by UID and records a lengthening equal to the
        /// negated cripple face offset together with the cripple element. A right-side cripple sets
        /// the plate's End connection and a left-side cripple sets its Start. If no segment
        /// matches, nothing changes.
        /// </summary>
        private void SetPlateToConnectToThisCripple(FrameSide side, string plateSegmentUid, Element crippleBeam)
        {
            var plateToApplyExcptionTo =
                _frame.SearchTopBottomSegment(plateSegmentUid);

            if (plateToApplyExcptionTo != null)
            {
                if (side == FrameSide.Right)
                {
                    plateToApplyExcptionTo.SideCutOpeningConnection
                            .End =
                        new LengthenPlateNearSideCutOpening(
                            -_topCrippleSymbol.GetFaceOffset(),
                            crippleBeam);
                }
                else
                {
                    plateToApplyExcptionTo.SideCutOpeningConnection
                            .Start =
                        new LengthenPlateNearSideCutOpening(
                            -_topCrippleSymbol.GetFaceOffset(),
                            crippleBeam);
                }
            }
        }

        /// <summary>
        /// Mirrors the top path along the opening's bottom line. There is no IsBottomValid check
        /// here and no delete-all step. The insert line comes from the bottom cripple updater
        /// together with values it returns by ref. Any exception is swallowed, and partial changes
        /// are kept.
        /// </summary>
        private void AddSideBottomCripple(FrameSide side)
        {
            try
            {
                var bottomCrippleSegmentToAttachTo =
                    GetBottomCrippleSegmentToAttachTo(out FramingBeam fb, out int totalCounter);


                var testPoint = XYZ.Zero;
                var referencePoint = XYZ.Zero;

                var endpointToFixInsertLine = 0;

                // The same half-width shift as the top path, taken from the same cripple symbol;
                // the right side again uses end point 1 and the negated shift.
                var moveByFactorFirst = _frame.CommonWallFrameInfo.FrameV.LeftToRight *
                                        _topCrippleSymbol.GetB() /
                                        2;

                if (side == FrameSide.Right)
                {
                    moveByFactorFirst = -moveByFactorFirst;
                    endpointToFixInsertLine = 1;
                }

                testPoint = _fOpening.OpeningInfo.GetBottomLine(_frame.CommonWallFrameInfo.FrameV)
                                .GetEndPoint(endpointToFixInsertLine) +
                            moveByFactorFirst;

                referencePoint = _fOpening.OpeningInfo.GetBottomLine(_frame.CommonWallFrameInfo.FrameV)
                                     .GetEndPoint(endpointToFixInsertLine) +
                                 moveByFactorFirst;

                var level = _frameHost.DirectFrameHost.GetLevel(false);

                var bottomCrippleUpdater = BottomCrippleUpdater.GetBottomCrippleUpdater(
                    _frameHost, _frame, _fOpening, _intersectManager,
                    level, _topCrippleSymbol);
                // These start at zero and are handed to GetBottomCrippleInsertLine by ref, so the
                // updater can supply the cut length and top offset used when the beam is created.
                var offsetFromTop = 0d;
                var minimalBeamCutLength = 0d;
                var offset = _fOpening.GetTopOffset(true);


                PointAndElement referenceToAttachtTo;
                // Uses the bottom offset from GetBottomOffset(true) and the frame's bottom-to-top
                // vector. referencePoint may be moved by the call.
                var insertLineUpdater = bottomCrippleUpdater.GetBottomCrippleInsertLine(
                    bottomCrippleSegmentToAttachTo,
                    new SharedSegmentAndSill(_fOpening, _doc, _frame),
                    _fOpening.OpeningInfo.OpeningUID,
                    _frame.CommonWallFrameInfo.FrameV.BottomToTop,
                    _fOpening.GetBottomOffset(true), totalCounter, testPoint,
                    ref minimalBeamCutLength,
                    ref referencePoint, ref offsetFromTop,
                    out referenceToAttachtTo);

                // A null insert line means no bottom cripple is created or updated on this side.
                if (insertLineUpdater != null)
                {
                    // Same rotation rule as the top path: the steel tool flips the face normal for
                    // right-side cripples.
                    System.Action<FamilyInstance, FramingBeam> onBeenCreateAction = (b, framingBeam) =>
                    {
                        var faceNormalToExternal =
                            _frame.CommonWallFrameInfo.FrameV.LeftToRight;
                        if (GLOBAL_STATE.IsSteelTool())
                        {
                            if (side == FrameSide.Right)
                            {
                                faceNormalToExternal = faceNormalToExternal.Negate();
                            }
                        }


                        _frame.GetCreateBeamData().RotateBeamRevit(b, faceNormalToExternal, false,
                            framingBeam);
                    };

                    var beam =
                        bottomCrippleUpdater.CreateUpdateBottomCrippleBeam(_fOpening.BottomCrippleStudsManager,
                            bottomCrippleSegmentToAttachTo,
                            new SharedSegmentAndSill(_fOpening, _doc, _frame),
                            _frame.CommonWallFrameInfo.FrameV.LeftToRight, _fOpening.OpeningInfo.OpeningUID,
                            totalCounter, insertLineUpdater, minimalBeamCutLength, offsetFromTop, onBeenCreateAction);


                    if (beam != null)
                    {
                        // Same overlap pruning as the top path, restricted to bottom-cripple boxes
                        // of this opening.
                        var cantCrossItemsFromAllOpening =
                            OpeningUpdater.OverlayManagerSingelton.CantCrossBoxes.FindAll(x =>
                                x.StudType == StudType.BottomCripleStud && x.OpeningUid ==
                                this._fOpening.OpeningInfo.OpeningUID);

                        var itemOfAddedBeam =
                            cantCrossItemsFromAllOpening
                                .Find(x => x.Beams.Where(y => y.IsValidObject)
                                    .Any(y => y.Id == beam.Id));

                        // As in the top path, invalid elements are filtered out here before
                        // matching, so boxes that hold only deleted elements stay among the
                        // candidates.
                        cantCrossItemsFromAllOpening.RemoveAll(x =>
                            x.Beams.Where(y => y.IsValidObject)
                                .Any(y => y.Id == beam.Id));

                        OpeningOverlayManager.DeleteOutIntersectingElementsInSameOpening(cantCrossItemsFromAllOpening,
                            new List<OrientedBoundingBoxFromElementsWithOpeningInfo> {itemOfAddedBeam}, false);


                        // Unlike the top path, the plate is found through the segment's own
                        // BottomUID.
                        SetPlateToConnectToThisCripple(side, bottomCrippleSegmentToAttachTo.BottomUID, beam);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the right segment for the new custom cripple layout and the left segment otherwise.
        /// totalCounter is the index of the last framing beam on that segment, which becomes fb and
        /// is tagged SideCutOutCripple. Any earlier beam carrying that tag has its elements
        /// deleted, so one tagged side cripple remains. For example, with 3 beams, index 2 is
        /// tagged and indices 0 and 1 are checked. With no beams, totalCounter is −1 and the
        /// indexing throws into the caller's catch.
        /// </summary>
        private VerticalFrameSegment GetTopCrippleSegmentToAttachTo(out FramingBeam fb, out int totalCounter)
        {
            VerticalFrameSegment topCrippleSegmentToAttachTo;
            if (BottomCrippleUpdaterFactory.IsNewCustomCripples(_fOpening?.TopCrippleStudsManager))
            {
                topCrippleSegmentToAttachTo = _fOpening.TopCrippleStudsManager.GetRightSegment();
            }
            else
            {
                topCrippleSegmentToAttachTo = _fOpening.TopCrippleStudsManager.GetLeftSegment();
            }


            totalCounter = topCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams.Count - 1;
            // The segment's framing beams are adjusted to the current count before fb is read. fb
            // therefore reflects the list as this call leaves it.
            UtilsWallPlus.RemoveAddSegmentFramingBeams(topCrippleSegmentToAttachTo, totalCounter + 1,
                _doc);
            fb = topCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter];
            fb.SetSetting("SideCutOutCripple", true);
            for (var i = 0; i < totalCounter; i++)
            {
                if (topCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams[i]
                    .HasSetting("SideCutOutCripple"))
                {
                    topCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams[i]
                        .GetBeamAndSplittedBeams(_doc, true).DeleteElements(_doc);
                }
            }

            return topCrippleSegmentToAttachTo;
        }

        /// <summary>
        /// Same selection and tagging as the top version, but without adjusting the segment's
        /// framing beam list first.
        /// </summary>
        private VerticalFrameSegment GetBottomCrippleSegmentToAttachTo(out FramingBeam fb, out int totalCounter)
        {
            VerticalFrameSegment bottomCrippleSegmentToAttachTo;
            if (BottomCrippleUpdaterFactory.IsNewCustomCripples(_fOpening?.BottomCrippleStudsManager))
            {
                bottomCrippleSegmentToAttachTo = _fOpening.BottomCrippleStudsManager.GetRightSegment();
            }
            else
            {
                bottomCrippleSegmentToAttachTo = _fOpening.BottomCrippleStudsManager.GetLeftSegment();
            }

            totalCounter = bottomCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams.Count - 1;
            fb = bottomCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter];
            fb.SetSetting("SideCutOutCripple", true);

            for (var i = 0; i < totalCounter; i++)
            {
                if (bottomCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams[i]
                    .HasSetting("SideCutOutCripple"))
                {
                    bottomCrippleSegmentToAttachTo.ProfileCurve.FramingBeamsMngr.FramingBeams[i]
                        .GetBeamAndSplittedBeams(_doc, true).DeleteElements(_doc);
                }
            }

            return bottomCrippleSegmentToAttachTo;
        }

        /// <summary>
        /// Runs only for openings that have a profile and count as side cut-outs. Each of the last
        /// top and last bottom cripple beams is turned into an unbound line. Header/sill beams
        /// crossing that line are then trimmed to the crossing point.
        /// </summary>
        private void FixHeaderSillAndSideCrippleIntersectionAndData(FrameOpening fOpening,
            List<FamilyInstance> headerSillBeams,
            StudType studType, bool setStartData, bool setEndData,
            ref FamilyInstance joinsToOnStart, ref FamilyInstance joinsToOnEnd)
        {
            if (fOpening.OpeningInfo.HasProfileAndIsSideCutOutOpening(true))
            {
                var beamIsJoined = false;
                int fixedEndPoint = -1;
                var lastTopCrippleBeam = fOpening.GetTopCrippleBeams(_doc).LastOrDefault();
                if (lastTopCrippleBeam != null)
                {
                    // The cripple line is made unbound so a crossing is found even when the
                    // cripple stops short of the beam.
                    var crippleCurve = CurveUtils.MakeUnbound(lastTopCrippleBeam.GetLocationCurveCurve());
                    beamIsJoined = FixEndPointsToIntersection(crippleCurve, headerSillBeams, out fixedEndPoint);
                }

                var lastBottomCrippleBeam = fOpening.GetBottomCrippleBeams(_doc).LastOrDefault();
                if (lastBottomCrippleBeam != null)
                {
                    var crippleCurve = CurveUtils.MakeUnbound(lastBottomCrippleBeam.GetLocationCurveCurve());
                    beamIsJoined = FixEndPointsToIntersection(crippleCurve, headerSillBeams, out fixedEndPoint);
                }

                // fixedEndPoint is 0 when a beam's start was moved and 1 when its end was moved.
                // At −1 neither ref argument is touched.
                if (beamIsJoined)
                {
                    if (fixedEndPoint == 0)
                    {
                        joinsToOnStart = lastTopCrippleBeam;
                    }
                    else if (fixedEndPoint == 1)
                    {
                        joinsToOnEnd = lastTopCrippleBeam;
                    }
                }
            }
        }

        /// <summary>
        /// For each beam that crosses testCurve, it moves the beam end nearest the crossing onto it
        /// and reassigns the location curve. For example, a beam from (0,0) to (4,0) crossed at
        /// (1,0) is nearer its start (1 &lt; 3), so it becomes (1,0)–(4,0) and fixedEndPoint is 0.
        /// fixedEndPoint reports the last beam that was trimmed. Equal distances move the end. An
        /// exception stops the loop and keeps ret as it stood.
        /// </summary>
        private bool FixEndPointsToIntersection(Curve testCurve, List<FamilyInstance> beams, out int fixedEndPoint)
        {
            fixedEndPoint = -1;
            var ret = false;
            try
            {
                foreach (var beam in beams)
                {
                    var beamCurve = beam.GetLocationCurveLine();

                    var interSectionPoint =
                        IntersectionUtils.GetCurvesIntersectionPoint(testCurve, beamCurve, null);
                    if (interSectionPoint != null)
                    {
                        Line beamCurveWithFixedEndPoint;
                        if (beamCurve.GetEndPoint(0).DistanceTo(interSectionPoint) <
                            beamCurve.GetEndPoint(1).DistanceTo(interSectionPoint))
                        {
                            beamCurveWithFixedEndPoint = LineUtils.NewLineBound(interSectionPoint,
                                beamCurve.GetEndPoint(1));
                            fixedEndPoint = 0;
                        }
                        else
                        {
                            beamCurveWithFixedEndPoint = LineUtils.NewLineBound(beamCurve.GetEndPoint(0),
                                interSectionPoint);
                            fixedEndPoint = 1;
                        }

                        // ret becomes true only when a bounded line was built and assigned.
                        if (beamCurveWithFixedEndPoint != null)
                        {
                            ret = true;
                            // The tool setting DissallowJoins is passed through when the new
                            // location curve is assigned.
                            beam.AssignLocationCurve(beamCurveWithFixedEndPoint, null, null, _frame
                                    .CommonWallFrameInfo
                                    .ToolsSettings
                                    .DissallowJoins
                                    .Value);
                        }
                    }
                }
            }
            catch
            {
            }

            return ret;
        }


        /// <summary>
        /// A null manager is a no-op; otherwise it forwards the manager's openings and frame.
        /// </summary>
        public static void NulifySidesIfHasSideCutOutOpening(WallFramingManager frameManager)
        {
            if (frameManager != null)
            {
                NulifySidesIfHasSideCutOutOpening(frameManager.FrameHostOpenings, frameManager.Frame);
            }
        }

        /// <summary>
        /// If any opening reports its left side invalid, the frame's left end segment is set to
        /// _0Y0X and its custom connection beam count is cleared; the right side is handled the
        /// same way. The static IncludeTopBottomSideCutOpenings flag is passed to the checks.
        /// Exceptions are swallowed, so the left end can already be changed when the right side
        /// fails.
        /// </summary>
        public static void NulifySidesIfHasSideCutOutOpening(List<FrameOpening> frameHostOpenings,
            TotalFrame frame)
        {
            try
            {
                if (frameHostOpenings != null && frame != null)
                {
                    if (frameHostOpenings.Any(x =>
                        x.OpeningInfo.IsOpeningLeftSideValid(IncludeTopBottomSideCutOpenings) == false))
                    {
                        frame.GetLeftEndFrameSegment().EndType = FrameEndType._0Y0X;
                        frame.GetLeftEndFrameSegment().ConnectionConfig.CustomConnection.NullifyBeamCount();
                    }

                    if (frameHostOpenings.Any(x =>
                        x.OpeningInfo.IsOpeningRightSideValid(IncludeTopBottomSideCutOpenings) ==
                        false))
                    {
                        frame.GetRightEndFrameSegment().EndType = FrameEndType._0Y0X;
                        frame.GetRightEndFrameSegment().ConnectionConfig.CustomConnection.NullifyBeamCount();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the face loops whose model tag marks a left or right cut-out. For each one it
        /// builds an outline from the loop's profile and attaches the loop model as the outline's
        /// Profile. On an exception it returns the outlines collected so far, and if nothing
        /// matches the list is empty.
        /// </summary>
        public static List<ExtendedOutline> AnalyzeSideProfileCutOpenings(FaceClosedLoopsAnalyzer
            openingProfileAnalyzer)
        {
            var openingOutlines = new List<ExtendedOutline>();
            try
            {
                var closedLoopsWichAreCutOpenings = openingProfileAnalyzer.ClosedLoopsOfFace.FindAll(x =>
                    IsLeftSideCutOutOpening(x.Item1) || IsRightSideCutOutOpening(x.Item1));
                foreach (var close in closedLoopsWichAreCutOpenings)
                {
                    var outLinerFromProfile =
                        OpeningProfilesUtilities.GetOutlineho(close.Item1.Profile);
                    outLinerFromProfile.Profile = close.Item1;
                    openingOutlines.Add(outLinerFromProfile);
                }
            }
            catch
            {
            }

            return openingOutlines;
        }

        /// <summary>
        /// Gathers every profile curve lying on the infinite line through sideCurveOriginal. When
        /// there are two or more, it joins them with JoinLines using the frame normal. The joined
        /// line replaces them all, placed at the index of the first match. With fewer than two
        /// matches, or a null side curve, the list is left unchanged.
        /// </summary>
        private static void ReplaceShortLinesEqualToSideLineWithOneLine(Curve sideCurveOriginal,
            List<Curve> frameProfileCurves, FrameVectorBase fv)
        {
            try
            {
                if (sideCurveOriginal != null)
                {
                    // The curve is cloned because MakeUnbound changes a curve in place, and the
                    // caller's curve must stay bounded.
                    var sideCurve = sideCurveOriginal.Clone();
                    sideCurve.MakeUnbound();
                    var curvesEqualToSideLine = frameProfileCurves.FindAll(x =>
                        x.IsCurvesSubsetOrEqual(sideCurve));
                    if (curvesEqualToSideLine.Count > 1)
                    {
                        var indexOfInsert = frameProfileCurves.FindIndex(x =>
                            x.IsCurvesSubsetOrEqual(sideCurve));
                        Line lineClean = curvesEqualToSideLine[0] as Line;
                        for (int i = 1; i < curvesEqualToSideLine.Count; i++)
                        {
                            lineClean = lineClean.JoinLines(curvesEqualToSideLine[i] as Line, fv.Normal);
                        }

                        frameProfileCurves.RemoveAll(x => x.IsCurvesSubsetOrEqual(sideCurve));
                        frameProfileCurves.Insert(indexOfInsert, lineClean);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts only when the outline's profile is tagged as a left or right cut-out. It replaces
        /// the layer's frame profile with the cleaned profile and then sets stable edge references
        /// for the cut-out curves. Exceptions are swallowed, so the profile may already be replaced
        /// when reference setting fails.
        /// </summary>
        public static void SideProfileCutOpeningAddedAsFrameProfileOpening(HostObjectProfileInLayer frameProfileInLayer
            , ExtendedOutline openingOutline, TotalFrame frame)
        {
            try
            {
                var sideCutOutOpeningProfile = openingOutline.Profile;

                if (sideCutOutOpeningProfile != null)
                {
                    if (IsLeftSideCutOutOpening(sideCutOutOpeningProfile) ||
                        IsRightSideCutOutOpening(sideCutOutOpeningProfile))
                    {
                        frameProfileInLayer.Profile = RemoveSideCutOpeningsFromProfileReplaceThemWithCleanSide(
                            frameProfileInLayer.Profile,
                            frameProfileInLayer.FrameVectors,
                            sideCutOutOpeningProfile.Profile);

                        // References are matched against the cut-out profile curves, not against
                        // the cleaned frame profile assigned above.
                        SetDataForOpeningUidGenerationFromEdgeReferences(openingOutline,
                            sideCutOutOpeningProfile.Profile, frameProfileInLayer, frame);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every frame curve that equals a cut-out curve in either direction. It then
        /// merges collinear pieces left on the original left and right side lines. Finally it
        /// merges pieces sharing a vertical line when all of them are bottom curves or all are top
        /// curves of the profile model. The result is a new array. A null cut-out list, or any
        /// exception, returns the input profile unchanged.
        /// </summary>
        public static CurveArray RemoveSideCutOpeningsFromProfileReplaceThemWithCleanSide(
            CurveArray profile, FrameVectorBase fv, List<Curve> sideCutOutOpeningProfile)
        {
            try
            {
                if (sideCutOutOpeningProfile != null)
                {
                    var framingCurves = profile.ToList();


                    framingCurves.RemoveAll(x => sideCutOutOpeningProfile.Any(cutOutOpProfileCurve =>
                        x.IsCurvesEqualAnyDirection(cutOutOpProfileCurve)));

                    // The model is built from the input profile, not from the reduced list, so its
                    // side curves are those of the full outline.
                    var profileModel =
                        BelveTra.GeometryAnalyzer.Analyzers.BaseProfileManager.GetProfileCurveModel(profile,
                            fv.LeftToRight, fv.BottomToTop,
                            true);

                    var beam = profileModel.RightSideCurves.FirstOrDefault();
                    var leftSideCurve = profileModel.LeftSideCurves.FirstOrDefault();

                    ReplaceShortLinesEqualToSideLineWithOneLine(leftSideCurve, framingCurves, fv);
                    ReplaceShortLinesEqualToSideLineWithOneLine(beam, framingCurves, fv);

                    // A curve counts as vertical when its direction matches bottom-to-top in
                    // either sense.
                    var verticalFramingCurves = framingCurves.FindAll(x =>
                        x.GetVectorOfCurve().IsVectorsEqualAnySide(fv.BottomToTop));

                    BelveTra.Geometry.DataClasses.ProfileCurveModel profileModelNoCutOpenings =
                        BelveTra.GeometryAnalyzer.Analyzers.BaseProfileManager.GetProfileCurveModel(profile,
                            fv.LeftToRight, fv.BottomToTop,
                            true);

                    // verticalFramingCurves is a separate list, so framingCurves can be modified
                    // inside this loop.
                    foreach (var verticalCurve in verticalFramingCurves)
                    {
                        var sideCurve = verticalCurve.Clone();
                        sideCurve.MakeUnbound();
                        var curvesEqualToSideLine = framingCurves.FindAll(x =>
                            x.IsCurvesSubsetOrEqual(sideCurve));
                        if (curvesEqualToSideLine.Count > 1)
                        {
                            // The merge happens only when every piece on that line is a bottom
                            // curve of the model, or every piece is a top curve of the model.
                            if (curvesEqualToSideLine.All(vert => profileModelNoCutOpenings.BottomCurves.Any(c =>
                                    c.IsCurvesEqualAnyDirection(vert))) ||
                                curvesEqualToSideLine.All(vert => profileModelNoCutOpenings.TopCurves.Any(c =>
                                    c.IsCurvesEqualAnyDirection(vert))))
                            {
                                ReplaceShortLinesEqualToSideLineWithOneLine(verticalCurve, framingCurves, fv);
                            }
                        }
                    }

                    var rProfile = framingCurves.ConvertToArray();
                    return rProfile;
                }
            }
            catch
            {
            }

            return profile;
        }

        /// <summary>
        /// A null or whitespace tag gives false. The model itself is not null-checked.
        /// </summary>
        private static bool IsRightSideCutOutOpening(SimpleProfileModel sideCutOutOpeningProfile)
        {
            if (!string.IsNullOrWhiteSpace(sideCutOutOpeningProfile.Tag))
            {
                return sideCutOutOpeningProfile.Tag.Contains(RightSideCutOutOpeningTag);
            }

            return false;
        }


        private static bool IsLeftSideCutOutOpening(SimpleProfileModel sideCutOutOpeningProfile)
        {
            if (!string.IsNullOrWhiteSpace(sideCutOutOpeningProfile.Tag))
            {
                return sideCutOutOpeningProfile.Tag.Contains(LeftSideCutOutOpeningTag);
            }

            return false;
        }

        /// <summary>
        /// When includeTopBottomPlatesSidesCutOpenings is false, a tag that also contains the
        /// top-bottom marker is rejected. For example, a tag with both the right and top-bottom
        /// markers returns true by default and false with the flag off. A null model throws here.
        /// </summary>
        public static bool IsRightSideCutOutOpening(ProfileCurveModel sideCutOutOpeningProfile,
            bool includeTopBottomPlatesSidesCutOpenings = true)
        {
            if (!string.IsNullOrWhiteSpace(sideCutOutOpeningProfile.Tag))
            {
                var ret = sideCutOutOpeningProfile.Tag.Contains(RightSideCutOutOpeningTag);
                if (ret && !includeTopBottomPlatesSidesCutOpenings)
                {
                    ret = !IsTopBottomSideCutOutOpening(sideCutOutOpeningProfile);
                }

                return ret;
            }

            return false;
        }

        /// <summary>
        /// Same rule as the right-side check, except that a null model returns false instead of
        /// throwing.
        /// </summary>
        public static bool IsLeftSideCutOutOpening(ProfileCurveModel sideCutOutOpeningProfile,
            bool includeTopBottomPlatesSidesCutOpenings = true)
        {
            if (sideCutOutOpeningProfile != null)
            {
                if (!string.IsNullOrWhiteSpace(sideCutOutOpeningProfile.Tag))
                {
                    var ret = sideCutOutOpeningProfile.Tag.Contains(LeftSideCutOutOpeningTag);
                    if (ret && !includeTopBottomPlatesSidesCutOpenings)
                    {
                        ret = !IsTopBottomSideCutOutOpening(sideCutOutOpeningProfile);
                    }

                    return ret;
                }
            }


            return false;
        }

        /// <summary>
        /// True when the tag contains the top-bottom marker. A blank tag gives false, and a null
        /// model throws.
        /// </summary>
        public static bool IsTopBottomSideCutOutOpening(ProfileCurveModel sideCutOutOpeningProfile)
        {
            if (!string.IsNullOrWhiteSpace(sideCutOutOpeningProfile.Tag))
            {
                return sideCutOutOpeningProfile.Tag.Contains(TopBottomSideCutOutOpeningTag);
            }

            return false;
        }

        /// <summary>
        /// Same substring test as the checks above, using the literal marker "CornerTop".
        /// </summary>
        public static bool IsTopCornerCutOutOpening(ProfileCurveModel sideCutOutOpeningProfile)
        {
            if (!string.IsNullOrWhiteSpace(sideCutOutOpeningProfile.Tag))
            {
                return sideCutOutOpeningProfile.Tag.Contains("CornerTop");
            }

            return false;
        }

        /// <summary>
        /// Same substring test, using the literal marker "CornerBottom".
        /// </summary>
        public static bool IsBottomCornerCutOutOpening(ProfileCurveModel sideCutOutOpeningProfile)
        {
            if (!string.IsNullOrWhiteSpace(sideCutOutOpeningProfile.Tag))
            {
                return sideCutOutOpeningProfile.Tag.Contains("CornerBottom");
            }

            return false;
        }

        /// <summary>
        /// Takes the host face used for opening analysis in the layer's frame plane. Every edge of
        /// its longest loop and of its inner loops whose curve equals one of frameProfileCurves in
        /// either direction is recorded as a stable reference on the outline. An exception stops
        /// the scan, but references already set are kept.
        /// </summary>
        public static void SetDataForOpeningUidGenerationFromEdgeReferences(ExtendedOutline openingOutline,
            List<Curve> frameProfileCurves,
            HostObjectProfileInLayer frameProfileInLayer, TotalFrame frame)
        {
            try
            {
                Face faceWithProfile =
                    frameProfileInLayer.Host.GetFaceForOpeningAnalysis(
                        frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile,
                        frameProfileInLayer.ProfilePlane
                            .FramePlane);

                EdgeArray longestEdgeLoop =
                    faceWithProfile.EdgeLoops.GetLongestEdgeLoop();
                foreach (Edge edge in longestEdgeLoop)
                {
                    var edgeCurve = edge.AsCurve();
                    if (frameProfileCurves.Any(x => x.IsCurvesEqualAnyDirection(edgeCurve as Line)))
                    {
                        OpeningProfilesUtilities.SetStableReference(
                            frameProfileInLayer.Host.DirectFrameHost,
                            openingOutline, edge);
                    }
                }

                var innerLoops = faceWithProfile.EdgeLoops.GetInnerEdgeLoops();
                foreach (EdgeArray innerLoop in innerLoops)
                {
                    foreach (Edge edge in innerLoop)
                    {
                        var edgeCurve = edge.AsCurve();
                        if (frameProfileCurves.Any(x => x.IsCurvesEqualAnyDirection(edgeCurve as Line)))
                        {
                            OpeningProfilesUtilities.SetStableReference(
                                frameProfileInLayer.Host.DirectFrameHost,
                                openingOutline, edge);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the top trimmer symbol for the frame's current layer width. A null opening or
        /// null settings give null, and the null-conditional chain then skips the argument, so
        /// frame is not read in that case.
        /// </summary>
        public static FamilySymbol GetFamilySymbolOnFrameSide(FrameOpening fOpening, Document doc,
            TotalFrame frame)
        {
            return fOpening?.OpeningSettings?.GetTopTrimmerSymbol(doc, frame.GetCurrentLayerWidth());
        }
    }
}
