/*
 * Changes the configuration of a single framed opening picked by the user and rebuilds the framing
 * around it. The public entry points rebuild the global beam cache and pick one opening with its
 * host frame. They then either reset the opening to defaults or show the modify dialog through
 * ShowModifyOpeningForm. After a confirmed dialog, UpdateSingleOpening runs the short
 * single-opening update and falls back to a full frame update when needed. MultipleOpeningModifyer
 * reuses ShowModifyOpeningForm and UpdateSingleOpening for batches.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Ac.Mui;
using Ac.ProgressBar;
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Modify;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.AdditionalOpeningUpdaters
{
    public class OpeningModifyer
    {
        private UIDocument _uiDoc;
        private Document _doc;

        public OpeningModifyer(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
            _doc = uiDoc.Document;
        }

        /// <summary>
        /// Returns Cancelled when the pick yields no frame. Otherwise it rebuilds both global
        /// caches from the document; the two InitMaterialClassTypes calls differ only in their last
        /// flag. The reset is then handed to FrameDefaultUtilities, with FrameHostStructureChanged
        /// as its callback.
        /// </summary>
        public Result ChangeOpeningToDefault()
        {
            var selFrameOp = FramedHostObjectSelectionManager.GetSingleOpeningAndFrame(_uiDoc, out var openingUid, out var selectedFrame, true, true, false);

            if (selectedFrame != null)
            {
                GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
                GLOBAL_SETTINGS.GlobalDetailsStatic = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, false);
                return FrameDefaultUtilities.ChangeOpeningToDefault(selectedFrame, openingUid, _uiDoc, FrameActionUtils.FrameHostStructureChanged);
            }

            return Result.Cancelled;
        }

        public Result PromptToChangeOpeningParameters()
        {
            Result res = Result.Succeeded;

            try
            {
                // The cache is rebuilt before the pick and is later passed on as the dialog's beam
                // cache.
                GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);

                var selFrameOp = FramedHostObjectSelectionManager.GetSingleOpeningAndFrame(_uiDoc, out var openingUid, out var selectedFrame, true, true, false);
                SelectionUtils.ClearSelection(_uiDoc);

                if (!string.IsNullOrWhiteSpace(openingUid) && selectedFrame != null)
                {
                    if(selectedFrame.FrameHost != null)
                    {
                        // Frames[0] is read without a count check, so an empty Frames list throws
                        // here and ends as Failed.
                        if(selectedFrame.Frames[0].LayerInfo.MainLayer == null)
                        {
                            FrameActionUtils.FrameHostStructureChanged(selectedFrame.FrameHost);
                            return Result.Cancelled;
                        }

                        return PromptToChangeOpeningParameters(selectedFrame, openingUid, GLOBAL_SETTINGS.GlobalBeamsCache);
                    }
                }
            }
            catch
            {
                res = Result.Failed;
            }

            // A missing pick ends with Succeeded; an exception ends with Failed.
            return res;
        }

        /// <summary>
        /// Returns Succeeded without changing anything when the frame data is incomplete or the
        /// opening is not found. It returns Cancelled when the pre-update asks for it or the dialog
        /// is not confirmed, Failed on an exception, and otherwise the result of
        /// UpdateSingleOpening.
        /// </summary>
        private Result PromptToChangeOpeningParameters(WallAndFrames selectedFrame, string openingUid, BeamTypesCahce beamCache)
        {
            try
            {
                if (selectedFrame != null && selectedFrame.Frames != null && selectedFrame.Frames.Count > 0 && selectedFrame.Frames[0].CommonWallFrameInfo != null)
                {
                    var frame = selectedFrame.Frames[0];
                    var host = selectedFrame.FrameHost;

                    var foundOpening = frame.SearchOpening(openingUid, host);

                    if (foundOpening != null)
                    {
                        var framingUpdater = new FramingUpdater(host, frame);

                        // With UpdateBeforeModify on, the whole frame is updated and committed
                        // first. When UpdateFrame returns true, the dialog is skipped and
                        // Cancelled returned. Any exception in this block is swallowed, and the
                        // dialog is shown anyway.
                        if (frame.CommonWallFrameInfo.ToolsSettings.UpdateBeforeModify)
                        {
                            try
                            {
                                GlobalTransaction.StartTransaction();

                                var shouldTryToUpdateShortWay = framingUpdater.UpdateFrame(frame, true);

                                GlobalTransaction.CommitTransactionWallPlus();
                                var uiDoc = new UIDocument(_doc);
                                uiDoc.RefreshActiveView();

                                if (shouldTryToUpdateShortWay)
                                {
                                    return Result.Cancelled;
                                }
                            }
                            catch
                            {

                            }
                        }

                        var wnd = ShowModifyOpeningForm(foundOpening, frame, _doc, beamCache);

                        if (wnd.DialogResult.HasValue && wnd.DialogResult.Value)
                        {
                            // The default startProgress is used, so UpdateSingleOpening starts the
                            // progress display and the finally block below hides it.
                            return UpdateSingleOpening(foundOpening, frame, host, framingUpdater);
                        }
                        else
                        {
                            return Result.Cancelled;
                        }
                    }                    
                }
            }
            catch
            {
                return Result.Failed;
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Builds the controller for this opening and frame and returns its window; both callers
        /// read DialogResult on that window as soon as this returns.
        /// </summary>
        public static MainWindow ShowModifyOpeningForm(FrameOpening fOpening, TotalFrame frame, Document doc, BeamTypesCahce beamCache)
        {
            var modifyOpeningController = new ModifyOpeningChooseConfigurationController(fOpening, frame, doc, beamCache);
            return modifyOpeningController.ShowModifyOpeningForm();
        }

        /// <summary>
        /// Tries the short single-opening update first. It falls back to a full frame update when
        /// the frame has splitting horizontals or short updates are turned off. Returns the short
        /// updater's result, or Failed if an exception is thrown.
        /// </summary>
        public static Result UpdateSingleOpening(FrameOpening fOpening, TotalFrame frame, FramingHost frameHost, FramingUpdater framingUpdater, bool startProgress = true)
        {
            try
            {
                // Trimmer analyzers are set up for this single opening, using the frame's current
                // layer width and FrameV, before anything is persisted or updated.
                CustomTypeLeftRightSideAnalyzer.InitTrimmersCustomAnalyzers(new List<FrameOpening> { fOpening }, frameHost.Document, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV);

                // PersistOn runs here before Init and runs again after the updates, unless the
                // short update is cancelled.
                frame.PersistOn(frameHost, framingUpdater.MainLayer);

                framingUpdater.Init(frame);                

                // Batch callers pass false after starting one display themselves; the comment is
                // set on the display in both cases.
                if (startProgress)
                {
                    FramingUpdater.StartProgress(true, "", true);
                }
                Progress.SetComment(Localization.GetString("messageUpdatingFrameOpenings"));

                var singleOpeningUpdateer = new SingleOpeningShortUpdater(framingUpdater);
                // Build-in-place parameters are cleared before the short update runs.
                new NulifyBuildInPlaceParameters(frame, frameHost.Document).SetBuildInPlaceToFalse();
                var res = singleOpeningUpdateer.UpdateSingleOpening(fOpening);
                if (res != Result.Cancelled)
                {
                    // Even a successful short update is followed by a full frame update when the
                    // frame has splitting horizontals or short updates are turned off globally,
                    // and the parameter persistor is reset first. A Cancelled result skips this
                    // step and the second PersistOn.
                    if (VerticalFreeNoggingsFromHorSplitter.HasSplitingHorizontals(frame) || !GLOBAL_SETTINGS.UseShortUpdateWerePossible)
                    {
                        GLOBAL_STATE.ResetParameterPersistor();
                        framingUpdater.UpdateFrame(frame, true);
                    }
                    frame.PersistOn(frameHost, framingUpdater.MainLayer);
                }

                return res;
            }
            catch
            {
            }

            return Result.Failed;
        }
    }
}
