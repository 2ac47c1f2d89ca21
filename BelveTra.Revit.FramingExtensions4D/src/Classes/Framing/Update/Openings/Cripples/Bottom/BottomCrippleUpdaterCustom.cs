/*
 * Places or updates the bottom cripples under an opening's sill, one custom block of members per
 * cripple position. CreateUpdateBottomCrippleStuds picks the layout manager, the placement data
 * and the vertical segments to align with. CreateUpdate syncs the cripple manager's segments to
 * that data, then walks each left-stud segment and places each analyzed block item on its own
 * framing beam. GetBottomCrippleInsertLine supplies each member's line from below up to the sill.
 * Members that fail the direction, length or overlay checks are removed, and placed ones get
 * parameters and are registered with the overlay manager. Exceptions are swallowed, so a failure
 * part way leaves the members already handled as they are.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom
{
    /// <summary>
    /// Places the bottom cripples of an opening (or of a joined opening's sill line) as the
    /// members of the bottom cripple block, like TopCrippleUpdaterCustom does above the header:
    /// one block per cripple position, each member from the plate below up to the sill.
    /// </summary>
    public class BottomCrippleUpdaterCustom : IBottomCrippleUpdater, IBottomCrippleInsertLineProvider
    {
        private readonly WallFramingManager _frameManager;
        private readonly OpeningOverlayManager _overlayManagerSingleton;
        private readonly FrameOpening _fOpening;
        private readonly IProfileIntersectionProvider _intersectManager;
        private readonly SharedSegmentAndSill _openingSill;
        private readonly CrippleStudManager _bottomCrippleStudsManager;
        private readonly string _openingUid;
        private readonly double _openingBottomOffset;
        /// <summary>
        /// Block whose analyzed items give the members of one cripple position; its total beam
        /// count sets how many framing beams each segment holds.
        /// </summary>
        private readonly CustomConnectionBase _block;
        private readonly List<VerticalFrameSegment> _verticalSegments;
        private readonly bool _useVerticalSegments;
        /// <summary>
        /// Segments used for alignment instead of _verticalSegments when top cripples are allowed
        /// and stud alignment is off.
        /// </summary>
        private readonly List<VerticalFrameSegment> _topCripplesFroBottomCrippleAlign;
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        /// <summary>
        /// Computes the raw cripple line from the point on the opening profile down to what lies
        /// below; built with a null final argument.
        /// </summary>
        private readonly BottomCrippleUpdater _lineUpdater;
        private readonly RotateBySlopeAndPushToSideReCalculator _rotateBySlopeCalculator;

        public BottomCrippleUpdaterCustom(WallFramingManager frameManager, OpeningOverlayManager overlayManagerSingleton, FrameOpening fOpening,
            IProfileIntersectionProvider intersectManager, SharedSegmentAndSill openingSill, CrippleStudManager bottomCrippleStudsManager,
            string openingUid, double openingBottomOffset, CustomConnectionBase block, List<VerticalFrameSegment> verticalSegments,
            bool useVerticalSegments, List<VerticalFrameSegment> topCripplesFroBottomCrippleAlign)
        {
            _frameManager = frameManager;
            // Frame and document are taken from the manager, so frameManager and its FrameHost
            // must not be null.
            _frame = frameManager.Frame;
            _doc = frameManager.FrameHost.Document;
            _overlayManagerSingleton = overlayManagerSingleton;
            _fOpening = fOpening;
            _intersectManager = intersectManager;
            _openingSill = openingSill;
            _bottomCrippleStudsManager = bottomCrippleStudsManager;
            _openingUid = openingUid;
            _openingBottomOffset = openingBottomOffset;
            _block = block;
            _verticalSegments = verticalSegments;
            _useVerticalSegments = useVerticalSegments;
            _topCripplesFroBottomCrippleAlign = topCripplesFroBottomCrippleAlign;
            _rotateBySlopeCalculator = new RotateBySlopeAndPushToSideReCalculator(frameManager);
            _lineUpdater = BottomCrippleUpdater.GetBottomCrippleUpdater(frameManager.FrameHost, _frame, fOpening, intersectManager,
                frameManager.FrameHostLevel, null);
        }

        public void CreateUpdateBottomCrippleStuds(bool headerFrameExists)
        {
            try
            {
                // Returns with nothing placed when the opening has no bottom cripple manager.
                if (_fOpening?.BottomCrippleStudsManager == null)
                {
                    return;
                }

                // The length comes from the top cripple helper; it feeds the placement data and is
                // later stored on the bottom manager.
                double length = TopCrippleUpdater.GetTopCrippleLength(_doc, _frame, _fOpening);
                // When alignment with top cripples is set and the opening has a top cripple
                // manager, its layout drives the positions so cripples above and below line up.
                CrippleStudManager layoutManager = _bottomCrippleStudsManager.AlignBottomCripplesWithTopCripples && _fOpening.TopCrippleStudsManager != null
                    ? _fOpening.TopCrippleStudsManager
                    : _bottomCrippleStudsManager;
                CripplePlacementData placementData = layoutManager.GetCripplePlacementData(length, _frame, _doc, _fOpening, true, false);

                // As in BottomCrippleUpdater: without alignment to studs the cripples still line up
                // under the top cripples when these are allowed.
                if (!_useVerticalSegments && BottomCrippleUpdater.IsTopCripplesAllowed(_fOpening, headerFrameExists))
                {
                    // The top cripple segments take the place of the vertical segments, with
                    // alignment forced on.
                    CreateUpdate(placementData, CustomSillFramer.GetSillLine(_fOpening, _frame, _doc), _topCripplesFroBottomCrippleAlign, true);
                    return;
                }

                CreateUpdate(placementData, CustomSillFramer.GetSillLine(_fOpening, _frame, _doc), _verticalSegments, _useVerticalSegments);
            }
            catch
            {
            }
        }

        public void CreateUpdateBottomCrippleBySide(CripplePlacementData placementData, Line sillLine, bool updatingJoinedOpening = false)
        {
            // Uses the segments and alignment flag given to the constructor.
            CreateUpdate(placementData, sillLine, _verticalSegments, _useVerticalSegments);
        }

        private void CreateUpdate(CripplePlacementData placementData, Line sillLine, List<VerticalFrameSegment> verticalSegments, bool useVerticalSegments)
        {
            try
            {
                // The segment calculator gets this instance as its insert-line provider, so
                // syncing calls back into GetBottomCrippleInsertLine.
                var syncer = new CrippleSegmentSyncWithNeeded(_bottomCrippleStudsManager,
                    new BottomCrippleSegmentsCalculator(_frame, this, sillLine, useVerticalSegments, verticalSegments), _doc);
                syncer.Sync(placementData);
                // Stored after the sync, so the manager's length matches the data its segments
                // were built from.
                _bottomCrippleStudsManager.Length = placementData.Length;

                List<CustomJoinItemAnalyzed> items = GetItemsToPlace();
                // Only the left-stud segments of the manager are walked.
                foreach (VerticalFrameSegment segment in _bottomCrippleStudsManager.LeftStuds.Segments)
                {
                    if (segment?.ProfileCurve == null)
                    {
                        continue;
                    }
                    // A locked beam on a segment ends the whole update, leaving this and all later
                    // segments unchanged.
                    if (segment.ProfileCurve.IsAnyBeamLocked(_doc))
                    {
                        return;
                    }

                    // The segment runs from the plate up to the sill; its upper end is the cripple
                    // position on the opening profile.
                    XYZ pointOnSill = segment.ProfileCurve.GetEndPoint();
                    segment.TopUID = _openingSill?.Sill?.BottomSegment?.UID;
                    // Sets the segment's framing beams to the block's total beam count; the item
                    // loop below reads them by item index.
                    UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, _block.Definition.GetTotalBeamCount(), _doc);

                    // Index into the segment's framing beams; it advances on every path so each
                    // item stays paired with its own framing beam.
                    int i = 0;
                    foreach (CustomJoinItemAnalyzed item in items)
                    {
                        FramingBeam framingBeam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i];
                        framingBeam.RemoveSetting("SideCutOutCripple");
                        FamilyInstance beam = framingBeam.GetBeam(_doc) as FamilyInstance;
                        // A member with a delete setting or a locked beam is skipped and left as
                        // it is.
                        if (DeleteStudService.DeleteStudIfHasDeleteSetting(framingBeam, _doc, segment.ProfileCurve, onlyFramingBeam: true) ||
                            BeamCreator.IsBeamLocked(beam))
                        {
                            i++;
                            continue;
                        }

                        // Moves the sill point by the item's offset inside the block; the insert
                        // line call may change the point, as it takes it by ref.
                        XYZ itemPoint = Transform.CreateTranslation(item.TranslationFromZeroXAxis).OfPoint(pointOnSill);
                        CrippleInsertLineData lineData = GetBottomCrippleInsertLine(ref itemPoint);
                        if (lineData?.InsertLine == null)
                        {
                            // With no line under this point the framing beam and its member are
                            // removed.
                            framingBeam.RemoveAll(_doc);
                            i++;
                            continue;
                        }

                        segment.BottomUID = lineData.BottomUID;
                        framingBeam.JoinstoOnStart = lineData.BottomIntersectCustom;
                        ProfileSegment joinsToBottomSegment = _frame.SearchBottomProfileSegment(lineData.BottomUID);
                        // The line is shifted by the item's offset across the block, recalculated
                        // for the slope of the bottom segment it joins, then moved by any move
                        // setting of the framing beam.
                        Line insertLine = lineData.InsertLine.CreateTransformed(Transform.CreateTranslation(item.TranslationFromXAxisToYAxis)) as Line;
                        insertLine = _rotateBySlopeCalculator.ReCalculate(insertLine, item.TranslationFromXAxisToYAxis, null, joinsToBottomSegment);
                        insertLine = MoveStudService.MoveStudLineIfHasSettings(insertLine, framingBeam, _frame.CommonWallFrameInfo.FrameV.LeftToRight);

                        // Length between the flange centres, e.g. a 10 ft line with a 0.5 ft top
                        // flange and a 0.3 ft bottom flange gives 10 - 0.25 - 0.15 = 9.6 ft.
                        double cutLength = insertLine.GetLength() - lineData.TopFlange / 2.0 - lineData.BottomFlange / 2.0;
                        // A line that no longer points bottom-to-top is rejected, as is one not
                        // longer than the minimal distance or refused by the overlay manager.
                        bool placeIt = insertLine.Direction.IsAlmostEqualTo(_frame.CommonWallFrameInfo.FrameV.BottomToTop) &&
                                       cutLength > _frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(StudType.BottomCripleStud) &&
                                       _overlayManagerSingleton.CanAddElement(insertLine, item.Symbol.Symbol, null, StudType.BottomCripleStud, _openingUid, _frame.Get180());
                        if (placeIt)
                        {
                            bool dissallowJoins = _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
                            // An existing beam is reused by reassigning its location curve.
                            // Otherwise a new beam is created and its wrapper replaces entry i,
                            // and the local framingBeam is refreshed so the parameter update works
                            // on the new wrapper.
                            if (beam != null)
                            {
                                UtilsWallPlus.AssignLocationCurve(beam, insertLine, item.Symbol.Symbol, segment.ProfileCurve.FramingBeamsMngr, dissallowJoins);
                            }
                            else
                            {
                                beam = BeamCreator.CreateBeam(_frame.GetCreateBeamData(), _frameManager.FrameHost.UniqueId, _doc, item.Symbol.Symbol,
                                    _frameManager.FrameHostLevel, insertLine, dissallowJoins, false, _openingUid, false);
                                segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                                framingBeam = segment.ProfileCurve.FramingBeamsMngr.FramingBeams[i];
                            }
                            if (beam != null)
                            {
                                StudCreatorUpdaterBase.UpdateParameters(_frameManager, beam, item, segment, null, joinsToBottomSegment, framingBeam, false);
                                OpeningUpdater.SetTopSlopeAndFlangeForBottomOpening(_openingSill, beam, framingBeam, _frame);
                                _overlayManagerSingleton.Add(beam, StudType.BottomCripleStud, _openingUid, segment.TMP_TAG);
                                // A cripple shorter than the minimal bottom cut length, though
                                // long enough to place, is still placed but marked out.
                                if (cutLength < _frame.CommonWallFrameInfo.ToolsSettings.MinimalBottomCripleCutLength)
                                {
                                    _overlayManagerSingleton.AddElementToMarkOut(beam);
                                }
                            }
                        }
                        else
                        {
                            framingBeam.RemoveAll(_doc);
                        }
                        i++;
                    }
                    // Set once per segment after all its items are handled.
                    CustomJoinUpdaterUtils.SetBuildInPlaceParameter(segment, _doc, _block);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The line of a cripple under the point on the opening profile, from the member or plate
        /// below up to the underside of the sill (see BottomCrippleUpdater.GetBottomCrippleInsertLine).
        /// </summary>
        public CrippleInsertLineData GetBottomCrippleInsertLine(ref XYZ startPointOnOpeningProfile)
        {
            // Flanges start at zero and the bottom point at the profile point; the line updater
            // overwrites them through ref.
            double bottomFlange = 0, topFlange = 0;
            XYZ bottomPoint = startPointOnOpeningProfile;
            Line line = _lineUpdater.GetBottomCrippleInsertLine(null, _openingSill, _openingUid, _frame.CommonWallFrameInfo.FrameV.BottomToTop,
                _openingBottomOffset, -1, startPointOnOpeningProfile, ref bottomFlange, ref bottomPoint, ref topFlange, out PointAndElement below);
            if (line == null)
            {
                return null;
            }

            // The member found below, if any, becomes the start join; BottomUID stays empty in
            // that case.
            var result = new CrippleInsertLineData(line, bottomFlange, topFlange, null, below)
            {
                BottomIntersectCustom = below,
                TopUID = _openingSill?.Sill?.BottomSegment?.UID,
                BottomUID = "",
            };
            if (below == null)
            {
                // With no member below, the bottom UID comes from the frame's bottom profile
                // segment connected at the bottom point.
                result.BottomUID = ConnectsToTopBottomProfileHelper.GetFromFrame(_frame).GetConnectedBottomSegmentUid(bottomPoint);
            }
            return result;
        }

        /// <summary>
        /// Items are analyzed once per update, at the origin in the frame's left-to-right and
        /// normal axes, so their translations act as offsets applied to each sill point.
        /// </summary>
        private List<CustomJoinItemAnalyzed> GetItemsToPlace()
        {
            var analyzer = new CustomJoinAnalyzer(_block, _frame.GetCurrentLayerWidth(), _doc, null, null, _frame.GetIFamilySymbolAndDimensionDataProvider());
            return analyzer.AnalyzeT(XYZ.Zero, _frame.CommonWallFrameInfo.FrameV.LeftToRight, _frame.CommonWallFrameInfo.FrameV.Normal,
                _frame.CommonWallFrameInfo.FrameV.Normal, 0.0);
        }
    }
}
