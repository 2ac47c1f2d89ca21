/*
 * Rebuilds the cuts and copes of a wall frame after it has been updated.
 * CustomJoinOpeningHorizontalCutter first uncuts all opening beams from each other. It then
 * reapplies each opening's custom king, trimmer, header, top-support and sill connections, using
 * separate paths for joined and ordinary openings. FrameCutter runs the whole frame pass: it
 * regenerates the document, copes or cuts studs according to the frame's tool settings, then
 * handles openings, plates, external additional elements and ridges. The NewCuttingSystemForSteel
 * flag decides whether opening coping runs before or after the plate and element cuts.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.External;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.SortAndCope.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using AcProgress = Ac.ProgressBar.Progress;
using AcLocalization = Ac.Mui.Localization;
using DocUtils = BelveTra.ElementUtils.DocumentRefreshUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class CustomJoinOpeningHorizontalCutter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        public CustomJoinOpeningHorizontalCutter(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        /// <summary>
        /// Does nothing unless the frame has openings. Each opening is processed in its own try
        /// block, so a failure on one opening does not stop the rest.
        /// </summary>
        public void Cut()
        {
            try
            {
                if (_frame.FrameOpenings.Any())
                {
                    // The document is regenerated before beams are collected, so geometry queries
                    // see the current model.
                    DocUtils.RegenerateDocument(_doc);

                    // Beams are gathered only from non-joined openings. Joined openings are
                    // handled by CutJoined, and their beams stay in the frame list passed to it.
                    var allFrameBeamsExceptOpening = _frame.GetAllFrameBeams(_doc, true);

                    var allOpeningBeams = _frame.FrameOpenings
                        .Where(x => x.IsJoinedOpening() is false)
                        .SelectMany(op => op.GetAllBeams(_doc)).ToList();

                    var allOpeningTopSupports = _frame.FrameOpenings
                        .Where(x => x.IsJoinedOpening() is false)
                        .SelectMany(op => op.GetTopSupportHeaderBeams(_doc, true)).ToList();

                    // This is a copy of the full frame beam list, taken before opening beams are
                    // filtered out. The trimmer cuts below therefore can still reach other
                    // openings' beams.
                    var allOpeningBeamsExceptCurrent = allFrameBeamsExceptOpening.ToList();
                    // Non-joined opening beams are removed by UniqueId, so king studs only cut the
                    // surrounding frame.
                    allFrameBeamsExceptOpening = allFrameBeamsExceptOpening
                        .Where(b => allOpeningBeams.All(opB => opB.UniqueId != b.UniqueId)).ToList();

                    var allFrameOpeningBeams = _frame.FrameOpenings
                        .SelectMany(op => op.GetAllBeams(_doc)).ToList();

                    // All opening beams, joined ones included, are uncut from each other first.
                    // The connections below then reapply the cuts from a clean state.
                    CutUtils.UnCutBeamsWithEachOtherList(allFrameOpeningBeams, allFrameOpeningBeams);

                    foreach (var op in _frame.FrameOpenings)
                    {
                      try
                      {
                        if (op.IsJoinedOpening())
                        {
                            CutJoined(op, allFrameBeamsExceptOpening);
                        }
                        else
                        {
                            var allOpBeams = allOpeningBeams;
                            // Kings cut the frame beams outside the openings, and trimmers cut the
                            // wider snapshot. Headers, top supports and sills cut only against the
                            // beams of all non-joined openings.
                            new CustomConnectionCutWithEndsCutter(op.OpeningSettings.CustomKingType.CustomKingTypeLeft, op.KingStudsManager.GetLeftSegment().GetAllBeams(_doc), allFrameBeamsExceptOpening).Cut();
                            new CustomConnectionCutWithEndsCutter(op.OpeningSettings.CustomKingType.CustomKingTypeRight, op.KingStudsManager.GetRightSegment().GetAllBeams(_doc), allFrameBeamsExceptOpening).Cut();
                            new CustomConnectionCutWithEndsCutter(op.OpeningSettings.CustomTrimmerType.CustomTypeLeft, op.TrimmerStudsManager.GetLeftSegment().GetAllBeams(_doc), allOpeningBeamsExceptCurrent).Cut();
                            new CustomConnectionCutWithEndsCutter(op.OpeningSettings.CustomTrimmerType.CustomTypeRight, op.TrimmerStudsManager.GetRightSegment().GetAllBeams(_doc), allOpeningBeamsExceptCurrent).Cut();
                            new CustomConnectionCutter(op.OpeningSettings.CustommHeaderType, op.GetHeaderBeams(_doc, true), allOpBeams).Cut();
                            new CustomConnectionCutter(op.OpeningSettings.CustommTopSupportHeaderType, op.GetTopSupportHeaderBeams(_doc, true), allOpBeams).Cut();
                            new CustomConnectionCutter(op.OpeningSettings.CustomSillType, op.GetSillBeams(_doc, true), allOpBeams).Cut();
                            new CustomConnectionCutter(op.OpeningSettings.CustommTopSupportHeaderType, op.GetTopSupportHeaderBeams(_doc, true), allOpBeams).Cut();
                        }
                      }
                      catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Works only when the opening is joined. The opening's own beams are uncut from each
        /// other, then the outer trimmers, in-between trimmers and kings cut the surrounding frame
        /// beams. Each shared header, top-support and sill segment then cuts against the opening's
        /// own beams. Each connection has its own try block, so one failure skips only that
        /// connection.
        /// </summary>
        public void CutJoined(FrameOpening fOpening, List<FamilyInstance> allFrameBeamsExceptOpening)
        {
            try
            {
                var allFOpBeams = fOpening.GetAllBeams(_doc);
                if (fOpening.IsJoinedOpening())
                {
                    var joinOpenings = allFOpBeams;
                    CutUtils.UnCutBeamsWithEachOtherList(joinOpenings, joinOpenings);

                    try
                    {
                        var exceptedBeamsToCut = allFrameBeamsExceptOpening;
                        new CustomConnectionCutWithEndsCutter(fOpening.JoinedOpening.LeftTrimmerManager.CustomTrimmerType.CustomTypeLeft, fOpening.JoinedOpening.LeftTrimmerManager.GetAllBeams(_doc), exceptedBeamsToCut).Cut();
                    }
                    catch { }

                    try
                    {
                        var exceptedBeamsToCut = allFrameBeamsExceptOpening;
                        new CustomConnectionCutWithEndsCutter(fOpening.JoinedOpening.RightTrimmerManager.CustomTrimmerType.CustomTypeRight, fOpening.JoinedOpening.RightTrimmerManager.GetAllBeams(_doc), exceptedBeamsToCut).Cut();
                    }
                    catch { }

                    try
                    {
                        // Each in-between trimmer manager contributes four parts, and each part is
                        // cut separately. CutInBetweenTrimmer catches its own errors, so the outer
                        // try only guards enumerating the managers.
                        foreach (var inBetT in fOpening.JoinedOpening.OtherTrimmerManagers)
                        {
                            CutInBetweenTrimmer(inBetT.Left, allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(inBetT.Middle, allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(inBetT.Right, allFrameBeamsExceptOpening);
                            CutInBetweenTrimmer(inBetT.RotatedCenter, allFrameBeamsExceptOpening);
                        }
                    }
                    catch { }

                    try
                    {
                        var exceptedBeamsToCut = allFrameBeamsExceptOpening;
                        new CustomConnectionCutWithEndsCutter(fOpening.JoinedOpening.LeftKingManager.CustomKingType.CustomKingTypeLeft, fOpening.JoinedOpening.LeftKingManager.GetAllBeams(_doc), exceptedBeamsToCut).Cut();
                    }
                    catch { }

                    try
                    {
                        var exceptedBeamsToCut = allFrameBeamsExceptOpening;
                        new CustomConnectionCutWithEndsCutter(fOpening.JoinedOpening.RightKingManager.CustomKingType.CustomKingTypeRight, fOpening.JoinedOpening.RightKingManager.GetAllBeams(_doc), exceptedBeamsToCut).Cut();
                    }
                    catch { }

                    // Shared segments cut only against the joined opening's own beams, not the
                    // wider frame.
                    foreach (var hM in fOpening.JoinedOpening.HeaderPool.SharedSegments)
                    {
                        try
                        {
                            new CustomConnectionCutter(hM.HeaderSettings.CustomConnection, hM.Header.GetAllBeams(_doc, true), allFOpBeams).Cut();
                        }
                        catch { }
                    }

                    foreach (var tShM in fOpening.JoinedOpening.TopSupportPool.SharedSegments)
                    {
                        try
                        {
                            new CustomConnectionCutter(tShM.HeaderSettings.CustomConnection, tShM.Header.GetAllBeams(_doc, true), allFOpBeams).Cut();
                        }
                        catch { }
                    }

                    foreach (var sillM in fOpening.JoinedOpening.SillPool.SharedSegments)
                    {
                        try
                        {
                            new CustomConnectionCutter(sillM.SillSettings.CustomConnection, sillM.Sill.GetAllBeams(_doc, true), allFOpBeams).Cut();
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        private void CutInBetweenTrimmer(SingleTrimmerStudManager trimmerStudsManager, IEnumerable<FamilyInstance> openingBeams)
        {
            try
            {
                var exceptedBeamsToCut = openingBeams;
                new CustomConnectionCutWithEndsCutter(trimmerStudsManager.CustomTrimmerType.CustomTypeLeft, trimmerStudsManager.GetAllBeams(_doc), exceptedBeamsToCut).Cut();
            }
            catch { }
        }
    }

    public class FrameCutter
    {
        private readonly TotalFrame _frame;
        private readonly FramingHost _frameHost;
        private readonly Document _doc;

        public FrameCutter(TotalFrame frame, FramingHost frameHost)
        {
            _frame = frame;
            _frameHost = frameHost;
            _doc = frameHost.Document;
        }

        /// <summary>
        /// Returns true only when the user cancels the progress bar during the coping path; every
        /// other path returns false. The steps run in this order: document regeneration, then
        /// either stud coping or bridging and nogging coping, then bottom plates with opening
        /// voids, then the other elements. With the new steel cutting system, opening coping comes
        /// last.
        /// </summary>
        public bool CutFrame()
        {
            DocUtils.RegenerateDocument(_frameHost.Document);

            if (_frame.CommonWallFrameInfo.ToolsSettings.UseCopingOrCutting)
            {
                // Cancellation is checked before and after coping between top and bottom, which is
                // the long step. The cutting branch never checks it.
                if (AcProgress.IsShown && AcProgress.WasTerminatedByUser)
                {
                    return true;
                }

                _frame.CopeBeamsBetweenTopAndBottom(_frameHost.Document);

                if (AcProgress.IsShown && AcProgress.WasTerminatedByUser)
                {
                    return true;
                }

                // Under the old system, opening coping runs here, before the plate cuts. Under the
                // new system, it waits until the end of the method.
                if (OpeningCutter.NewCuttingSystemForSteel is false)
                {
                    OpeningCutter.UpdateOpeningCoping(_frame, _frameHost.Document);
                }
            }
            else
            {
                // In cutting mode, opening coping precedes the bridging and nogging cope, so
                // noggings are cut against the updated opening beams.
                if (OpeningCutter.NewCuttingSystemForSteel is false)
                {
                    OpeningCutter.UpdateOpeningCoping(_frame, _frameHost.Document);
                }
                _frame.CopeBridgingAndNogging(_frameHost.Document, _frame.GetAllFrameBeamsParticipatingInNoggingsCut(_frameHost.Document));
            }

            new PlateCutter(_frame, _doc).CutBottomPlatesWithOpeningAdditonalVoids();

            CutOtherElements();

            if (OpeningCutter.NewCuttingSystemForSteel)
            {
                OpeningCutter.UpdateOpeningCoping(_frame, _frameHost.Document);
            }

            return false;
        }

        /// <summary>
        /// Runs in this order: external additional elements, ridges, conditional plate cuts, then
        /// plate-to-plate cuts. Plate end cuts run only when wood-element formulas are on or the
        /// global separate-end-cuts setting allows them.
        /// </summary>
        private void CutOtherElements()
        {
            new ExternalAdditionalElementsCutManager(_frame, _frameHost.Document).Cut();
            CutRidges();
            if (_frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements || GLOBAL_SETTINGS.AllowSeparateCutsOnEnd)
            {
                new PlateCutter(_frame, _doc).Cut();
            }
            new PlatePlateCutter(_frame, _doc).Cut();
        }

        /// <summary>
        /// This is a lighter refresh than CutFrame. It has no cancellation checks and does not cut
        /// bottom plates with opening voids. Each of the first two phases swallows its own errors,
        /// so CutOtherElements and the final opening coping always run.
        /// </summary>
        public void UpdateCoping()
        {
            DocUtils.RegenerateDocument(_doc);

            AcProgress.SetComment(AcLocalization.GetString("messageUpdatingCutting"));
            try
            {
                if (_frame.CommonWallFrameInfo.ToolsSettings.UseCopingOrCutting)
                {
                    _frame.CopeBeamsBetweenTopAndBottom(_doc);
                }
                else
                {
                    // In cutting mode, beams are uncoped before custom end and T-join connections
                    // are reapplied, so the earlier copes do not remain.
                    _frame.UnCopeBeams(_doc);
                    CutCustomEnds(_frame, _doc);

                    _frame.CopeBridgingAndNogging(_doc, _frame.GetAllFrameBeamsParticipatingInNoggingsCut(_doc));
                }
            }
            catch { }

            try
            {
                if (OpeningCutter.NewCuttingSystemForSteel is false)
                {
                    OpeningCutter.UpdateOpeningCoping(_frame, _doc);
                }

                // In cutting mode, bridging and nogging are coped a second time here, after the
                // opening coping just above.
                if (_frame.CommonWallFrameInfo.ToolsSettings.UseCopingOrCutting is false)
                {
                    _frame.CopeBridgingAndNogging(_doc, _frame.GetAllFrameBeamsParticipatingInNoggingsCut(_doc));
                }
            }
            catch { }

            CutOtherElements();

            if (OpeningCutter.NewCuttingSystemForSteel)
            {
                OpeningCutter.UpdateOpeningCoping(_frame, _doc);
            }
        }

        /// <summary>
        /// The full frame beam list is collected once and shared by every end and T-join
        /// connection. Each connection is created with useUnCut set to true, and nothing happens
        /// unless wood-element formulas are enabled.
        /// </summary>
        private void CutCustomEnds(TotalFrame frame, Document doc)
        {
            var allBeamsToCut = frame.GetAllFrameBeams(doc, true);
            try
            {
                if (frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements)
                {
                    // Both end cutters are built before either cut runs. If building one fails,
                    // neither end is cut.
                    var cutLeftCustomEnd = new CustomConnectionCutWithEndsCutter(frame.GetLeftEndFrameSegment().ConnectionConfig.CustomConnection,
                        frame.GetLeftEndFrameSegment().GetAllBeams(doc), allBeamsToCut, true);
                    var cutRightCustomEnd = new CustomConnectionCutWithEndsCutter(frame.GetRightEndFrameSegment().ConnectionConfig.CustomConnection,
                        frame.GetRightEndFrameSegment().GetAllBeams(doc), allBeamsToCut, true);

                    cutLeftCustomEnd.Cut();
                    cutRightCustomEnd.Cut();
                }
            }
            catch { }

            try
            {
                if (frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements)
                {
                    // All T-joins share one try block, so an exception on one T-join stops the
                    // remaining ones.
                    foreach (var tJoin in frame.TJoinsManger.TJoins)
                    {
                        var cutTJoin = new CustomConnectionCutWithEndsCutter(tJoin.ConnectionConfig.CustomConnection,
                            tJoin.CenterSegment.GetAllBeams(doc),
                            allBeamsToCut, true);

                        cutTJoin.Cut();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies only to the wood tool when cutting of non-steeped ridges is enabled. Each
        /// non-steeped ridge then cuts the frame beams with its ends. The beam list is fetched only
        /// when at least one such ridge exists.
        /// </summary>
        private void CutRidges()
        {
            if (_frame.CommonWallFrameInfo.ToolsSettings.CutNonSteepedRidges && GLOBAL_STATE.IsWoodTool())
            {
                var nonSteepedRidges = _frame.GetAllRidgeBeams(_frameHost.Document, _frame, RidgeType.NonSteeped);
                if (nonSteepedRidges.Any())
                {
                    var underlyingBeams = _frame.GetAllFrameBeams(_frameHost.Document, true);
                    var cutNonSteepedRidgesUnderlying = new CutBeamsWithBeamEndsCutter();
                    foreach (var ridge in nonSteepedRidges)
                    {
                        cutNonSteepedRidgesUnderlying.Cut(ridge, underlyingBeams);
                    }
                }
            }
        }
    }
}
