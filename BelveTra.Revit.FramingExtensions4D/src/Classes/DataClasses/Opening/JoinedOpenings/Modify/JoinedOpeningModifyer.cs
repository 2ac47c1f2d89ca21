/*
 * Lets the user pick part of a joined opening in a Revit wall frame, edit its configuration in a
 * dialog and rebuild the framing. JoinedOpeningModifyer starts from a selected trimmer and edits
 * the JoinedOpeningConfig of the in-between found for that trimmer. It can copy the accepted
 * result to every in-between that shared the original config GUID. JoinedOpeningSubOpeningModifyer
 * starts from one sub-opening, shows the opening modify form, recomputes the trimmer and king
 * types of the enclosing joined opening, then updates the frame. Both rebuild
 * GLOBAL_SETTINGS.GlobalBeamsCache before prompting and hide the progress bar on every exit.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.JoinedOpenings.Modify
{
    using System;
    using System.Collections.Generic;

    using BelveTra.ElementUtils;
    using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Openings;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
    using Autodesk.Revit.UI;

    using Ac.ProgressBar;
    using Autodesk.Revit.DB;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

    using UIDocument = Autodesk.Revit.UI.UIDocument;
    using Document = Autodesk.Revit.DB.Document;
    using System.Linq;
    using BelveTra.Revit.FramingExtensions4D.Forms;
    using DataClasses.Opening.OpeningModel;
    using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
    public class JoinedOpeningModifyer
    {
        private readonly UIDocument _uiDoc;
        private readonly Document _doc;

        /// <summary>
        /// When true, an accepted edit goes to every in-between whose config had the same GUID as
        /// the edited one; when false, only the selected in-between changes.
        /// </summary>
        private readonly bool _modifyAllJoinsOfSameConfiguration;

        public JoinedOpeningModifyer(UIDocument uiDoc, bool modifyAllJoinsOfSameConfiguration)
        {
            _modifyAllJoinsOfSameConfiguration = modifyAllJoinsOfSameConfiguration;
            _uiDoc = uiDoc;
            _doc = uiDoc.Document;
        }
        /// <summary>
        /// Returns Succeeded when no wall or frame host comes back from the pick, or when an
        /// exception is swallowed. Returns Cancelled when the first frame has no main layer.
        /// Otherwise it returns whatever PromptToChangeOpeningParameters returns.
        /// </summary>
        public Result PromptToModifyJoinedOpening()
        {
            Result returnType = Result.Succeeded;

            try
            {
                // The cache is rebuilt on every call and stored globally, and the same instance is
                // then passed on to the dialog.
                GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);

                FrameOpening joinedOpening;
                WallAndFrames wallFromSelectedTrimmer;
                var joinedOpeningTrimmer = FramedHostObjectSelectionManager.GetSingleJoinedOpeningFromTrimmerAndFrame(_uiDoc,out joinedOpening, out wallFromSelectedTrimmer);
                // The selection is cleared right after the pick, before any dialog opens.
                SelectionUtils.ClearSelection(_uiDoc);
                if (wallFromSelectedTrimmer != null && wallFromSelectedTrimmer.FrameHost != null)
                {
                    // Without a main layer the frame is not updated: the host is passed to
                    // FrameHostStructureChanged and the command ends.
                    if (wallFromSelectedTrimmer.Frames[0].LayerInfo.MainLayer == null)
                    {
                        FrameActionUtils.FrameHostStructureChanged(wallFromSelectedTrimmer.FrameHost);
                        return Result.Cancelled;
                    }
                    return PromptToChangeOpeningParameters(wallFromSelectedTrimmer, joinedOpening, joinedOpeningTrimmer, GLOBAL_SETTINGS.GlobalBeamsCache);
                }
            }
            catch(Exception ex)
            {
            }
            return returnType;
          
        }
        /// <summary>
        /// The results follow the code as written. A failed UpdateFrame returns Succeeded. A
        /// successful update, a declined dialog or a missing in-between or config all reach
        /// Cancelled. A failed frame check or a swallowed exception gives Succeeded.
        /// </summary>
        private Result PromptToChangeOpeningParameters(WallAndFrames selectedFrame, FrameOpening joinedOpening, Autodesk.Revit.DB.Element selectedTrimmer, BeamTypesCahce beamCache)
        {
            try
            {
                if (selectedFrame != null && selectedFrame.Frames != null && selectedFrame.Frames.Count > 0 && selectedFrame.Frames[0].CommonWallFrameInfo != null)
                {
                    var frame = selectedFrame.Frames[0];
                    var frameHost = selectedFrame.FrameHost;
                    
                    var cJoinedOpening = joinedOpening.JoinedOpening;
                    // A null result leaves configToEdit null, so no dialog is shown and the method
                    // returns Cancelled.
                    var inBetweenVerticalOpening = cJoinedOpening.GetInbetweenByTrimmer(selectedTrimmer);
                    JoinedOpeningConfig configToEdit = null;
                    
                    if(inBetweenVerticalOpening != null)
                    {
                        configToEdit = inBetweenVerticalOpening.Config;
                    }

                    if (configToEdit != null)
                    {
                        // The GUID is captured before the dialog, because the dialog may replace
                        // configToEdit through the ref with another config. Matching at 165 must
                        // use the GUID that the in-betweens held before the edit.
                        string configGuid = configToEdit.GUID;
                        var ciche = new ModifyJoinedOpeningChooseConfigurationController(frame, frameHost, _doc, beamCache);

                        if (ciche.ShowModifyOpeningForm(ref configToEdit))
                        {

                            if (_modifyAllJoinsOfSameConfiguration)
                            {

                                foreach (var e in cJoinedOpening.InBetweens.InBetweens)
                                {

                                    if (e.Config != null && e.Config.GUID == configGuid)
                                    {
                                        // CloneXML is called once per match, so each in-between
                                        // receives the result of its own call rather than the
                                        // dialog's object.
                                        e.Config = ObjectCopier.CloneXML(configToEdit);

                                    }
                                }
                            }
                            else
                            {
                                inBetweenVerticalOpening.Config = ObjectCopier.CloneXML(configToEdit);
                            }

                            // The whole frame is updated, not only the edited in-between.
                            var frUpdater = new FramingUpdater(frameHost, frame);
                            
                            bool isOperationOk = frUpdater.UpdateFrame(frame, true);
                            if (!isOperationOk)
                            {
                                return Result.Succeeded; 
                            }
                        }
                    }
                    return Result.Cancelled;
                }
            }
            catch(Exception ex) { }
            finally
            {
                // Runs on every exit path, including the early returns and swallowed exceptions.
                if (Ac.ProgressBar.Progress.IsShown) Ac.ProgressBar.Progress.Hide(true);
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// The steps run in a fixed order. The frame is persisted, the updater is initialised from
        /// it, and progress is started only if startProgress is true. SingleOpeningShortUpdater
        /// then updates the one opening. Unless that returns Cancelled, the frame is persisted
        /// again. An exception returns Succeeded.
        /// </summary>
        public static Result UpdateSingleOpening(FrameOpening fOpening, TotalFrame frame, FramingHost frameHost, FramingUpdater framingUpdater, bool startProgress = true)
        {
            try
            {
                
                frame.PersistOn(frameHost, framingUpdater.MainLayer);
                
                framingUpdater.Init(frame);

                if(startProgress)FramingUpdater.StartProgress(true, "", true);
                Ac.ProgressBar.Progress.SetComment(Ac.Mui.Localization.GetString("messageUpdatingFrameOpenings"));

               
                SingleOpeningShortUpdater shortUpdater = new SingleOpeningShortUpdater(framingUpdater);
                var returnResult = shortUpdater.UpdateSingleOpening(fOpening);
                if(returnResult != Result.Cancelled)
                {
                    // A full UpdateFrame runs only when the frame has splitting horizontals;
                    // otherwise the short update result stands.
                    if (VerticalFreeNoggingsFromHorSplitter.HasSplitingHorizontals(frame)) framingUpdater.UpdateFrame(frame, true);
                    frame.PersistOn(frameHost, framingUpdater.MainLayer);
                }
              
                    
                return returnResult;
            }
            catch { }
            return Result.Succeeded; 
        }
    }

    public class JoinedOpeningSubOpeningModifyer
    {
        private UIDocument _uiDoc;
        private Document _doc;
        public JoinedOpeningSubOpeningModifyer(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
            _doc = uiDoc.Document;
        }
        /// <summary>
        /// If more than one element is selected, the selection is cleared and the user is prompted
        /// once more. Anything other than exactly one element after that returns Succeeded without
        /// changes.
        /// </summary>
        public Result PromptToModifySubOpeningOfJoinedOpening()
        {
            Result returnType = Result.Succeeded;

            try
            {
          
                GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
                
                SingleOpeningInJoinedOpeningSelectionFilter filter = new SingleOpeningInJoinedOpeningSelectionFilter();

                List<Element> elements = SelectionUtils.GetSelectedElementsOrPrompt(_uiDoc, filter,
                         Ac.Mui.Localization.GetString("messageSelectOpening"));


                if(elements.Count > 1)
                {
                    SelectionUtils.ClearSelection(_uiDoc);
                    elements = SelectionUtils.GetSelectedElementsOrPrompt(_uiDoc, filter,
                       Ac.Mui.Localization.GetString("messageSelectOpening"));
                }
                if (elements.Count == 1)
                {
                    string openingUid= "";
                    // Both the frame and a non-blank opening uid are needed; either missing ends
                    // the command with Succeeded.
                    var selectedFrame = filter.GetSelectedOpeningAndFrame(elements[0],out openingUid);

                    if (!string.IsNullOrWhiteSpace(openingUid) && selectedFrame != null)
                    {

                        var frame = selectedFrame;
                        var frameHost = selectedFrame.FrameHost;
                        if (frameHost != null)
                        {

                            // Only the first frame of the selection is edited.
                            return PromptToChangeOpeningParameters(frame.Frames[0], frameHost,openingUid, GLOBAL_SETTINGS.GlobalBeamsCache);
                        }
                    }
                }

            }
            catch { }
           
            
            return returnType;

        }
        /// <summary>
        /// The results match the other class: a failed update gives Succeeded, while a successful
        /// update or a declined form gives Cancelled. A missing frame or opening, or a swallowed
        /// exception, gives Succeeded.
        /// </summary>
        private Result PromptToChangeOpeningParameters(TotalFrame frame, BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost frameHost, string  openingUid, BeamTypesCahce beamCache)
        {
            try
            {

                if (frame != null)
                {
                    var existingOpening = frame.SearchOpening(openingUid, frameHost, true); 

                    if (existingOpening != null)
                    {
                        
                        // The caller decides whether to update by reading DialogResult from the
                        // returned window.
                        var form = ShowModifyOpeningForm(existingOpening, frame, _doc, beamCache);
                        if (form.DialogResult.HasValue && form.DialogResult.Value)
                        {
                            //logic to extend original hardware to Left and Right
                            ExtendSillHeadersHack(frame, frameHost, openingUid);


                            // The trimmer and king types have already been recomputed at this
                            // point, so the frame update uses them.
                            var framingUpdater = new FramingUpdater(frameHost, frame);
                            bool isOperationOk = framingUpdater.UpdateFrame(frame,true);
                            if (!isOperationOk)
                            {
                                return Result.Succeeded;
                            }
                        }
                        return Result.Cancelled;
                    }
                }
            }
            catch(Exception ex)
            {
            }
            finally
            {
                if (Ac.ProgressBar.Progress.IsShown) Ac.ProgressBar.Progress.Hide(true);
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Finds the first joined opening in the frame that contains the sub-opening uid. It then
        /// recomputes the left and right trimmer and king types from that joined opening. If none
        /// is found, the null access is caught, nothing changes, and the caller still updates the
        /// frame.
        /// </summary>
        private static void ExtendSillHeadersHack(TotalFrame frame, FramingHost frameHost, string openingUid)
        {
            try
            {

                var joinedOpening = frame.FrameOpenings.Where(x => x.IsJoinedOpening()).FirstOrDefault(x => x.JoinedOpening.FindFrameOpening(openingUid) != null)?.JoinedOpening;
                joinedOpening.LeftTrimmerManager.CustomTrimmerType = joinedOpening.GetTrimmerSettings(BelveTra.Revit.FramingExtensions4D.Frame.FrameSide.Left, frame, frameHost);
                joinedOpening.RightTrimmerManager.CustomTrimmerType = joinedOpening.GetTrimmerSettings(BelveTra.Revit.FramingExtensions4D.Frame.FrameSide.Right, frame, frameHost);
                joinedOpening.LeftKingManager.CustomKingType = joinedOpening.GetKingSettings(BelveTra.Revit.FramingExtensions4D.Frame.FrameSide.Left, frame, frameHost);
                joinedOpening.RightKingManager.CustomKingType = joinedOpening.GetKingSettings(BelveTra.Revit.FramingExtensions4D.Frame.FrameSide.Right, frame, frameHost);

            }
            catch { }
        }
        public static BelveTra.Revit.FramingExtensions4D.Forms.MainWindow ShowModifyOpeningForm(FrameOpening fOpening, TotalFrame frame, Document doc, BeamTypesCahce beamCache)
        {
            // Modify.ModifyOpeningChooseConfigurationController is the single-opening controller,
            // not the joined-opening one in this namespace.
            var controller = new BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Modify.ModifyOpeningChooseConfigurationController(fOpening, frame, doc, beamCache);

            return controller.ShowModifyOpeningForm();
        }
    }
}
