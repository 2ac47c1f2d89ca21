/*
 * Applies the double-cut settings of each frame opening's custom connections to its beams. Cut
 * regenerates the document, collects the frame beams and un-cuts every opening beam against every
 * other. It then walks the openings in order. A joined opening goes to CutJoined with the frame
 * beams that lie outside the non-joined openings. Any other opening gets one factory-made cutter
 * per part (kings, trimmers, header, top support header, sill), each run against the beams of all
 * non-joined openings.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class OpeningDoubleCutSettingsCutter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        public OpeningDoubleCutSettingsCutter(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        /// <summary>
        /// Any exception ends the whole pass silently, so the openings after the failing one are
        /// left uncut.
        /// </summary>
        public void Cut()
        {
            try
            {
                if (_frame.FrameOpenings.Any())
                {
                    // Regeneration happens once, before any beam list is built or any cutter runs.
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    var allFrameBeams = _frame.GetAllFrameBeams(_doc, true);
                    // Holds the beams of non-joined openings only. This one list is the cut
                    // partner for every single opening's cutters, so an opening's parts are also
                    // cut against the beams of the other non-joined openings.
                    var allOpeningBeams = _frame.FrameOpenings.Where(x => !x.IsJoinedOpening()).SelectMany(op => op.GetAllBeams(_doc)).ToList();
                    var topSupportHeaderBeams = _frame.FrameOpenings.Where(x => !x.IsJoinedOpening()).SelectMany(op => op.GetTopSupportHeaderBeams(_doc, true)).ToList();
                    // A copy of all frame beams, filtered below by UniqueId to drop any beam also
                    // in allOpeningBeams; for example, 40 frame beams of which 12 belong to
                    // non-joined openings leave 28.
                    var allFrameBeamsExceptOpening = allFrameBeams.ToList();
                    // This list is passed to CutJoined; the single-opening cutters receive the
                    // opening beams instead.
                    allFrameBeamsExceptOpening = allFrameBeamsExceptOpening.Where(b =>
                        allOpeningBeams.All(opB => opB.UniqueId != b.UniqueId)).ToList();

                    //areas overlapping two openings
                    //should be uncut 
                    var joinedOpeningsAreasBeams = _frame.FrameOpenings.SelectMany(op => op.GetAllBeams(_doc)).ToList();

                    // Runs before any cutter, so the cuts made in the loop below come after this
                    // un-cut and are not reset by it.
                    CutUtils.UnCutBeamsWithEachOtherList(joinedOpeningsAreasBeams, joinedOpeningsAreasBeams);

                    foreach (var fOpening in _frame.FrameOpenings)
                    {
                        // The same list is used for every opening; it is not narrowed to
                        // fOpening's own beams.
                        var openingBeams = allOpeningBeams;
                        if (fOpening.IsJoinedOpening())
                        {
                            // Joined openings skip the per-part cutters below and are handled
                            // entirely by CutJoined.
                            CutJoined(fOpening, allFrameBeamsExceptOpening);
                            continue;
                        }

                        // Each part takes its connection type from the opening settings, its own
                        // beams as the beams to cut, and openingBeams as the cut partners; the
                        // factory picks the cutter and Cut applies it. The order is left king,
                        // right king, left trimmer, right trimmer, header, top support header,
                        // sill, then top support header again.
                        var leftKingCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustomKingType.CustomKingTypeLeft,
                            fOpening.KingStudsManager.GetLeftSegment().GetAllBeams(_doc),
                            openingBeams);
                        leftKingCutter.Cut();

                        var rightKingCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustomKingType.CustomKingTypeRight,
                            fOpening.KingStudsManager.GetRightSegment().GetAllBeams(_doc),
                            openingBeams);
                        rightKingCutter.Cut();

                        var leftTrimmerCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustomTrimmerType.CustomTypeLeft,
                            fOpening.TrimmerStudsManager.GetLeftSegment().GetAllBeams(_doc),
                            openingBeams);
                        leftTrimmerCutter.Cut();

                        var rightTrimmerCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustomTrimmerType.CustomTypeRight,
                            fOpening.TrimmerStudsManager.GetRightSegment().GetAllBeams(_doc),
                            openingBeams);
                        rightTrimmerCutter.Cut();

                        var headerCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustommHeaderType,
                            fOpening.GetHeaderBeams(_doc, true),
                            openingBeams);
                        headerCutter.Cut();

                        var topSupportHeaderCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustommTopSupportHeaderType,
                            fOpening.GetTopSupportHeaderBeams(_doc, true),
                            openingBeams);
                        topSupportHeaderCutter.Cut();

                        var sillCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustomSillType,
                            fOpening.GetSillBeams(_doc, true),
                            openingBeams);
                        sillCutter.Cut();

                        var topSupportCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.OpeningSettings.CustommTopSupportHeaderType,
                            fOpening.GetTopSupportHeaderBeams(_doc, true),
                            openingBeams);
                        topSupportCutter.Cut();
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Public, so it can be called for a single opening. It takes the non-opening frame beams
        /// as partners for trimmers and kings, and this opening's own beams as partners for shared
        /// headers, top supports and sills.
        /// </summary>
        public void CutJoined(FrameOpening fOpening, List<FamilyInstance> allFrameBeamsExceptOpening)
        {
            try
            {
                var openingBeams = fOpening.GetAllBeams(_doc);

                // When the opening passed in is not joined, only its beams are fetched and nothing
                // is cut or un-cut.
                if (fOpening.IsJoinedOpening())
                {
                    //based on settings for file 
                    //some king traimmer can be cut
                    //some headers, sill etc can not
                    CutUtils.UnCutBeamsWithEachOtherList(openingBeams, openingBeams);

                    //cut trimmers end (to cut with king studs)
                    try
                    {
                        // This opening's beams are un-cut against each other before any cutter
                        // runs, so the cuts below are not reset by it. Each trimmer and king
                        // cutter has its own try, so a failing side does not stop the other side
                        // or the later steps.
                        var leftJoinedTrimmerCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.LeftTrimmerManager.CustomTrimmerType.CustomTypeLeft,
                            fOpening.JoinedOpening.LeftTrimmerManager.GetAllBeams(_doc, null),
                            allFrameBeamsExceptOpening);
                        leftJoinedTrimmerCutter.Cut();
                    }
                    catch { }
                    try
                    {
                        var rightJoinedTrimmerCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.RightTrimmerManager.CustomTrimmerType.CustomTypeRight,
                            fOpening.JoinedOpening.RightTrimmerManager.GetAllBeams(_doc, null),
                            allFrameBeamsExceptOpening);
                        rightJoinedTrimmerCutter.Cut();
                    }
                    catch { }

                    //in between trimmers
                    try
                    {
                        // One try covers the whole loop, but CutInBetweenTrimmer catches its own
                        // errors. Only a failure outside it, such as a null list or a null
                        // manager, ends the remaining managers.
                        foreach (InBetweenTrimmers trimmerManager in fOpening.JoinedOpening.OtherTrimmerManagers)
                        {
                            CutInBetweenTrimmer(trimmerManager.Left, allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(trimmerManager.Middle, allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(trimmerManager.Right, allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(trimmerManager.RotatedCenter, allFrameBeamsExceptOpening);
                        }
                    }
                    catch { }

                    //cut king studs (to cut with trimmers)
                    try
                    {
                        // Kings are cut after all the trimmers, including the in-between ones,
                        // with the same non-opening frame beams as partners.
                        var kingStudLeftCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.LeftKingManager.CustomKingType.CustomKingTypeLeft,
                            fOpening.JoinedOpening.LeftKingManager.GetAllBeams(_doc, null),
                            allFrameBeamsExceptOpening);
                        kingStudLeftCutter.Cut();
                    }
                    catch { }
                    try
                    {
                        var kingStudRightCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                            fOpening.JoinedOpening.RightKingManager.CustomKingType.CustomKingTypeRight,
                            fOpening.JoinedOpening.RightKingManager.GetAllBeams(_doc, null),
                            allFrameBeamsExceptOpening);
                        kingStudRightCutter.Cut();
                    }
                    catch { }

                    //cut shared segments
                    //cut shared headers 
                    foreach (SharedSegmentAndHeader sharedSegmentAndHeader in fOpening.JoinedOpening.HeaderPool.SharedSegments)
                    {
                        try
                        {
                            // Shared headers, top supports and sills are cut against this
                            // opening's own beams, not the frame beams. Each shared segment has
                            // its own try, so a failing segment is skipped and the loop goes on.
                            var headerCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                                sharedSegmentAndHeader.HeaderSettings.CustomConnection,
                                sharedSegmentAndHeader.Header.GetAllBeams(_doc, true),
                                openingBeams);
                            headerCutter.Cut();
                        }
                        catch { }
                    }
                    //cut shared top support headers
                    foreach (SharedSegmentAndHeaderSimple sharedSegmentAndTopSupport in fOpening.JoinedOpening.TopSupportPool.SharedSegments)
                    {
                        try
                        {
                            var topSupportCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                                sharedSegmentAndTopSupport.HeaderSettings.CustomConnection,
                                sharedSegmentAndTopSupport.Header.GetAllBeams(_doc, true),
                                openingBeams);
                            topSupportCutter.Cut();
                        }
                        catch { }

                    }
                    //cut shared sills
                    foreach (SharedSegmentAndSill sharedSegmentAndSill in fOpening.JoinedOpening.SillPool.SharedSegments)
                    {
                        try
                        {
                            var sillCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                                sharedSegmentAndSill.SillSettings.CustomConnection,
                                sharedSegmentAndSill.Sill.GetAllBeams(_doc, true),
                                openingBeams);
                            sillCutter.Cut();
                        }
                        catch { }
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Uses the manager's CustomTypeLeft connection whatever position it was passed for (Left,
        /// Middle, Right or RotatedCenter); the beam list it gets from CutJoined is the non-opening
        /// frame beams. A null manager or a failing cutter is swallowed here.
        /// </summary>
        private void CutInBetweenTrimmer(SingleTrimmerStudManager trimmerStudsManager, IEnumerable<FamilyInstance> openingBeams)
        {
            try
            {
                var trimmerLeftCutter = CustomConnectionCutterDoubleCutSettingsFactory.Create(
                    trimmerStudsManager.CustomTrimmerType.CustomTypeLeft,
                    trimmerStudsManager.GetAllBeams(_doc, null),
                    openingBeams);
                trimmerLeftCutter.Cut();
            }
            catch { }
        }
    }
}
