/*
 * Re-cuts the framing of each opening in a frame with the custom connections set in that opening's
 * settings. Cut first gathers, once, the beams of all non-joined openings plus the top and bottom
 * plates into _allOpeningBeams. Every cutter built afterwards uses that list as the frame beams to
 * cut against. Joined openings go through CutJoined, which un-cuts the opening's own beams and
 * then cuts its trimmers, kings, headers, top supports and sills group by group. Other openings
 * cut their king, trimmer, header, sill, top and bottom trimmer and cripple segments in sequence
 * through GetCutter. Exceptions are caught per opening and, in CutJoined, per group, so a failure
 * only skips the rest of its own scope.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.BimCore;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CutUtils;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class OpeningOnlyEndsCutter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        /// <summary>
        /// Filled by Cut before any cutter is built. GetCutter and the diagonal cripple branch read
        /// it, so they depend on Cut having filled it first. Beams of joined openings are not in
        /// it.
        /// </summary>
        private List<FamilyInstance> _allOpeningBeams;

        public OpeningOnlyEndsCutter(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        /// <summary>
        /// An exception while cutting one opening is swallowed, and the remaining openings are
        /// still cut.
        /// </summary>
        public void Cut()
        {
            try
            {
                // With no openings nothing is regenerated or cut, and _allOpeningBeams keeps
                // whatever it held before.
                if (_frame.FrameOpenings.Any())
                {
                    _doc.RegenerateDocument();

                    // Beams of joined openings are left out, and the top and bottom plate beams
                    // are appended. Every opening, joined or not, is therefore cut against the
                    // members of non-joined openings and the plates.
                    _allOpeningBeams = _frame.FrameOpenings
                        .Where(x => !x.IsJoinedOpening())
                        .SelectMany(op =>
                            op.GetAllBeams(_doc, false, false)).ToList();
                    _allOpeningBeams.AddRange(_frame.GetAllTopBottomPlateBeams(_doc));

                    foreach (var fOpening in _frame.FrameOpenings)
                    {
                      // All the steps of one non-joined opening share this try, so their order
                      // decides what survives a failure. For example, a missing header means the
                      // sill, top support, trimmers and cripples of that opening are not cut,
                      // while the next opening is still processed.
                      try
                      {
                        // Refers to the same shared list as _allOpeningBeams, not a copy.
                        // CutJoined uses it as the beams to cut kings and trimmers against.
                        var allFrameBeamsExceptOpening = _allOpeningBeams;
                        if (fOpening.IsJoinedOpening())
                        {
                            CutJoined(fOpening, allFrameBeamsExceptOpening);
                        }
                        else
                        {
                            // Kings and trimmers are built as vertical cutters (isVertical true),
                            // while headers, top supports and sills below pass false.
                            GetCutter(
                                fOpening.OpeningSettings.CustomKingType.CustomKingTypeLeft,
                                fOpening.KingStudsManager.GetLeftSegment(), true).Cut();

                            GetCutter(
                                fOpening.OpeningSettings.CustomKingType.CustomKingTypeRight,
                                fOpening.KingStudsManager.GetRightSegment(), true).Cut();

                            GetCutter(
                                fOpening.OpeningSettings.CustomTrimmerType.CustomTypeLeft,
                                fOpening.TrimmerStudsManager.GetLeftSegment(), true).Cut();
                            GetCutter(
                                fOpening.OpeningSettings.CustomTrimmerType.CustomTypeRight,
                                fOpening.TrimmerStudsManager.GetRightSegment(), true).Cut();

                            // The null-conditional only yields a null segment when the header is
                            // missing. GetCutter then dereferences that null, so the catch ends
                            // the cutting of this opening.
                            GetCutter(
                                fOpening.OpeningSettings.CustommHeaderType,
                                fOpening.OpeningHeader?.TopSegment, false).Cut();
                            GetCutter(
                                fOpening.OpeningSettings.CustommTopSupportHeaderType,
                                fOpening.TopSupportHeader?.TopSegment, false).Cut();

                            // Unlike the header, the sill is guarded, so an opening without a sill
                            // still goes on to its trimmers and cripples.
                            if (fOpening.OpeningSill?.BottomSegment != null)
                                GetCutter(fOpening.OpeningSettings.CustomSillType,
                                    fOpening.OpeningSill.BottomSegment, false).Cut();

                            GetCutter(fOpening.OpeningSettings.CustommTopSupportHeaderType,
                                fOpening.TopSupportHeader?.TopSegment, false).Cut();

                            _frame.GetAllRidgeBeams(_doc, _frame, RidgeType.Any);

                            // The top and bottom trimmer managers are reached with ?., so when one
                            // is missing, a null segment reaches GetCutter. As with the header,
                            // the remaining steps of this opening are then skipped.
                            GetCutter(
                                fOpening.OpeningSettings.CustomTopTrimmerType.Left,
                                fOpening.TopTrimmerStudsManager
                                    ?.GetLeftSegment(), true).Cut();
                            GetCutter(
                                fOpening.OpeningSettings.CustomTopTrimmerType.Right,
                                fOpening.TopTrimmerStudsManager
                                    ?.GetRightSegment(), true).Cut();

                            GetCutter(
                                fOpening.OpeningSettings
                                    .CustomBottomTrimmerType.Left,
                                fOpening.BottomTrimmerStudsManager
                                    ?.GetLeftSegment(), true).Cut();
                            GetCutter(
                                fOpening.OpeningSettings
                                    .CustomBottomTrimmerType.Right,
                                fOpening.BottomTrimmerStudsManager
                                    ?.GetRightSegment(), true).Cut();

                            // Builds one cutter per segment, each with the same bottom cripple
                            // connection, and runs it at once.
                            fOpening.BottomCrippleStudsManager.GetAllSegments().ForEach(seg =>
                                GetCutter(
                                    fOpening.OpeningSettings.BottomCrippleBlock.CustomConnection,
                                    seg, true).Cut());


                            // Non-diagonal top cripples are cut per segment like the bottom ones,
                            // while diagonal ones are cut per framing beam in the else branch.
                            if (!fOpening.TopCrippleStudsManager.DiagonalPlacingCripple)
                            {
                                fOpening.TopCrippleStudsManager.GetAllSegments().ForEach(seg =>
                                    GetCutter(
                                        fOpening.OpeningSettings.TopCrippleBlock.CustomConnection,
                                        seg, true).Cut());
                            }
                            else
                            {
                                var allFrame = _allOpeningBeams;
                                foreach (var seg in fOpening.TopCrippleStudsManager.GetAllSegments())
                                {
                                    var beams = seg.ProfileCurve.FramingBeamsMngr.FramingBeams;
                                    foreach (var framingBeam in beams)
                                    {
                                        // Each diagonal cripple beam gets its own cutter, with a
                                        // one-item beam list. Its close elements are that beam and
                                        // its split pieces, not every beam on the segment's
                                        // profile curve as in GetCutter.
                                        var beamList = new List<FramingBeam>() {framingBeam};
                                        var close = framingBeam.GetBeamAndSplittedBeams(_doc);

                                        var cutter = new CustomConnectionOnlySeparateEndsCutter(
                                            true,
                                            _frame, _doc,
                                            fOpening.OpeningSettings.TopCrippleBlock.CustomConnection,
                                            beamList, close, allFrame);

                                        cutter.Cut();
                                    }
                                }
                            }
                        }
                      }
                      catch
                      {
                          // ignored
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
        /// Builds, but does not run, a separate-ends cutter for one segment. The segment's framing
        /// beams are the beams the connection applies to, and every beam on its profile curve is
        /// passed as the close elements. The shared _allOpeningBeams list is passed as the rest of
        /// the frame.
        /// </summary>
        private ICustomConnectionCutter GetCutter(
            CustomConnectionBase block,
            IProfileCurve segment,
            bool isVertical)
        {
            var framingBeams = segment.ProfileCurve.FramingBeamsMngr.FramingBeams;
            var closeElements = segment.ProfileCurve.GetAllBeams(_doc);
            var allFrame = _allOpeningBeams;

            return new CustomConnectionOnlySeparateEndsCutter(isVertical,
                _frame, _doc,
                block,
                framingBeams,
                closeElements,
                allFrame);
        }

        /// <summary>
        /// Handles one joined opening. Its own beams are first un-cut from each other, then each
        /// member group is cut by a cutter from CustomConnectionCutterDoubleCutSettingsFactory.
        /// Trimmers and kings are cut against allFrameBeamsExceptOpening, while headers, top
        /// supports and sills are cut against this opening's own beams. An opening that is not
        /// joined only has its beams collected, and nothing is cut.
        /// </summary>
        public void CutJoined(FrameOpening fOpening, List<FamilyInstance> allFrameBeamsExceptOpening)
        {
            try
            {
                // Collected once and used both as the input of the un-cut below and as the cut
                // targets for headers, top supports and sills.
                var allOpeningsBeams = fOpening.GetAllBeams(_doc, false, false);

                if (fOpening.IsJoinedOpening())
                {
                    // Un-cutting every pair of this opening's beams clears the cuts among them
                    // before the group cuts below apply theirs.
                    CutUtils.UnCutBeamsWithEachOtherList(allOpeningsBeams, allOpeningsBeams);

                    try
                    {
                        // Left trimmers, right trimmers, the in-between trimmers and each king
                        // side sit in separate try blocks, so a failure in one group does not stop
                        // the groups after it.
                        var leftTrimmers = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.LeftTrimmerManager
                                .CustomTrimmerType.CustomTypeLeft,
                            fOpening.JoinedOpening.LeftTrimmerManager
                                .GetAllBeams(_doc),
                            allFrameBeamsExceptOpening, null, false);
                        leftTrimmers.Cut();
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        var rightTrimmers = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.RightTrimmerManager
                                .CustomTrimmerType.CustomTypeRight,
                            fOpening.JoinedOpening.RightTrimmerManager
                                .GetAllBeams(_doc),
                            allFrameBeamsExceptOpening, null, false);
                        rightTrimmers.Cut();
                    }
                    catch
                    {
                        // ignored
                    }

                    // One try wraps the whole loop. CutInBetweenTrimmer already catches its own
                    // exceptions, so this catch only sees failures while reading the managers, and
                    // such a failure skips every later in-between set.
                    try
                    {
                        foreach (InBetweenTrimmers inBetweenTrimmers in fOpening
                            .JoinedOpening.OtherTrimmerManagers)
                        {
                            // Each in-between set has four stud managers (Left, Middle, Right and
                            // RotatedCenter), and each is cut on its own.
                            CutInBetweenTrimmer(inBetweenTrimmers.Left,
                                allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(inBetweenTrimmers.Middle,
                                allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(inBetweenTrimmers.Right,
                                allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(inBetweenTrimmers.RotatedCenter,
                                allFrameBeamsExceptOpening);
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        var leftKingDoubleCutManager = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.LeftKingManager
                                .CustomKingType.CustomKingTypeLeft,
                            fOpening.JoinedOpening.LeftKingManager
                                .GetAllBeams(_doc),
                            allFrameBeamsExceptOpening, null, false);
                        leftKingDoubleCutManager.Cut();
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        var rightKingDoubleCutManager = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.RightKingManager
                                .CustomKingType.CustomKingTypeRight,
                            fOpening.JoinedOpening.RightKingManager
                                .GetAllBeams(_doc),
                            allFrameBeamsExceptOpening, null, false);
                        rightKingDoubleCutManager.Cut();
                    }
                    catch
                    {
                        // ignored
                    }


                    //cut headers
                    foreach (SharedSegmentAndHeader header in
                        fOpening.JoinedOpening.HeaderPool.SharedSegments)
                    {
                        // Each header has its own try, so one failing header does not keep the
                        // other headers, the top supports or the sills from being cut.
                        try
                        {
                            var headerDoubleCutManager = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                                header.HeaderSettings
                                    .CustomConnection,
                                header.Header.GetAllBeams(_doc),
                                allOpeningsBeams, null, false);
                            headerDoubleCutManager.Cut();
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    foreach (SharedSegmentAndHeaderSimple header in
                        fOpening.JoinedOpening.TopSupportPool.SharedSegments)
                    {
                        try
                        {
                            var headerDoubleCutManager = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                                header.HeaderSettings
                                    .CustomConnection,
                                header.Header.GetAllBeams(_doc),
                                allOpeningsBeams, null, false);
                            headerDoubleCutManager.Cut();
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    // Sills follow the header pattern: the settings' CustomConnection, the sill's
                    // beams, and this opening's own beams as the cut targets.
                    foreach (SharedSegmentAndSill sill in
                        fOpening.JoinedOpening.SillPool.SharedSegments)
                    {
                        try
                        {
                            var headerDoubleCutManager = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                                sill.SillSettings
                                    .CustomConnection,
                                sill.Sill.GetAllBeams(_doc),
                                allOpeningsBeams, null, false);
                            headerDoubleCutManager.Cut();
                        }
                        catch
                        {
                            // ignored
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
        /// Cuts one in-between trimmer against openingBeams with its
        /// CustomTrimmerType.CustomTypeLeft connection, whichever of the four positions the manager
        /// came from. Any exception is swallowed here.
        /// </summary>
        private void CutInBetweenTrimmer(SingleTrimmerStudManager trimmerStudsManager,
            IEnumerable<FamilyInstance> openingBeams)
        {
            try
            {
                var inBetweenDoubleCutManager = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                    trimmerStudsManager
                        .CustomTrimmerType.CustomTypeLeft,
                    trimmerStudsManager
                        .GetAllBeams(_doc),
                    openingBeams, null, false
                );
                inBetweenDoubleCutManager.Cut();
            }
            catch
            {
                // ignored
            }
        }
    }
}
