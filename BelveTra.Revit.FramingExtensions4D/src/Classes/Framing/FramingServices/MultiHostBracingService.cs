/*
 * Interactive commands that add, edit and delete diagonal braces in framed hosts. Each command
 * asks the user to pick a stud, plate or brace, resolves it to a WallAndFrames, and works on the
 * first frame's BracingManager. Adding chains picks in a loop through BraceUtils.AddBrace. Editing
 * opens MainWindow on the brace's settings, writes them back, persists the frame and reruns
 * BraceUpdater. Deleting removes the brace's beams and its segment. After an edit or a delete,
 * FramingUpdater regenerates the whole frame unless the global short-update settings skip it, and
 * the public methods catch every exception and return their current result.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public static class MultiHostBracingService
    {
        /// <summary>
        /// Begins with one picked stud and its click point, then calls BraceUtils.AddBrace again
        /// and again; each call hands back the next stud and click point. With continious set, the
        /// far stud of one brace starts the next one with no new prompt. Otherwise the user picks a
        /// new start stud in the same frame after each brace. Returns Cancelled only for arc frames
        /// or frames with no main layer; every other path returns Succeeded, including an empty
        /// pick and a thrown exception.
        /// </summary>
        public static Result AddBracingBetweenStudsWithSearch(UIDocument uiDoc, bool continious,
            BraceAddPossiton bracePossition = BraceAddPossiton.ToExternalSide, bool isCornerBrace = false)
        {
            try
            {
                FamilyInstance stud1;
                XYZ clickPoint;
                ISelectionFilter filterToUse = null;

                string message = FramingLocalizationUtils.GetString("messageSelectStudOrPlate");
                // With the wood tool, corner braces start from a plate, so the pick is limited to
                // horizontal frame elements and the prompt text changes.
                if (isCornerBrace && GLOBAL_STATE.IsWoodTool())
                {
                    filterToUse = new OnlyHorizontalFrameElementSelectionFilter();
                    message = FramingLocalizationUtils.GetString("messageSelectPlate");
                }

                WallAndFrames selectedStudFrame = WallStudSelectionManager.GetSingleFrameFromStud(
                    uiDoc, out stud1, out clickPoint, false, message, filterToUse);

                SelectionUtils.ClearSelection(uiDoc);

                if (selectedStudFrame != null)
                {
                    // Arc frames are not braced, so the command stops here.
                    if (selectedStudFrame.IsArc())
                    {
                        return Result.Cancelled;
                    }

                    // A frame with no main layer is handed to FrameHostStructureChanged and the
                    // command ends without adding anything.
                    if (selectedStudFrame.Frames[0].LayerInfo.MainLayer == null)
                    {
                        FrameActionUtils.FrameHostStructureChanged(selectedStudFrame.FrameHost);
                        return Result.Cancelled;
                    }

                    // Makes sure a BracingManager with default settings exists before its settings
                    // are read.
                    selectedStudFrame.Frames[0].InitBracingManagerIfEmpty(selectedStudFrame.Frames[0].GetDefaultFrameInfo());

                    BracingInfo braceInfoToUse = selectedStudFrame.Frames[0].BracingManager.BracingSettings;
                    // Corner braces use the manager's separate corner settings; the flags below
                    // are set on whichever settings are chosen and then passed to AddBrace.
                    if (isCornerBrace)
                    {
                        braceInfoToUse = selectedStudFrame.Frames[0].BracingManager.CornerBracingSettings;
                    }

                    braceInfoToUse.IsCornerBrace = isCornerBrace;
                    braceInfoToUse.AddToSide = bracePossition;

                    // The loop ends when AddBrace fails, when it returns no next stud or point, or
                    // when the user picks no stud.
                    while (BraceUtils.AddBrace(uiDoc, selectedStudFrame, stud1, clickPoint, out FamilyInstance stud2,
                               out XYZ clickPoint2, bracePossition, braceInfoToUse) == Result.Succeeded)
                    {
                        // Regenerating before the next pick makes the new brace visible and part
                        // of the model geometry.
                        DocumentRefreshUtils.RegenerateWithRefreshActiveView(uiDoc);

                        //добавляем следующую связь
                        if (stud2 == null || clickPoint2 == null)
                        {
                            break;
                        }


                        stud1 = stud2;
                        clickPoint = clickPoint2;

                        if (!continious)
                        {
                            // In non-continuous mode the chained stud is replaced by a fresh pick,
                            // limited to the frame chosen at the start.
                            stud1 = StudSelectionManager.GetSingleStud(uiDoc, selectedStudFrame, out clickPoint);
                            if (stud1 == null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Reloads the global beam type cache from the document, asks for one brace through
        /// BraceSelectionFilter, and passes its frame, the cache and the global frame host type to
        /// ModifyBrace. If nothing valid is picked, it returns Succeeded with no change.
        /// </summary>
        public static Result PromptToModifyBrace(UIDocument uiDoc, string progressCaption)
        {
            Result res = Result.Succeeded;
            try
            {
                GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(uiDoc.Document);
                FamilyInstance stud;
                WallAndFrames selectedStudFrame = WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, out stud,
                    FramingLocalizationUtils.GetString("messageSelectBrace"), new BraceSelectionFilter());

                SelectionUtils.ClearSelection(uiDoc);
                if (stud != null && selectedStudFrame?.FrameHost != null && selectedStudFrame.Frames != null &&
                    selectedStudFrame.Frames.Count > 0)
                {
                    if (selectedStudFrame.Frames[0].LayerInfo.MainLayer == null)
                    {
                        FrameActionUtils.FrameHostStructureChanged(selectedStudFrame.FrameHost); 
                        return Result.Cancelled;
                    }
                    return ModifyBrace(selectedStudFrame, stud, GLOBAL_SETTINGS.GlobalBeamsCache,
                        GLOBAL_STATE.FRAME_HOST_TYPE, progressCaption);
                }
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// Finds the brace segment through the brace's UniqueId and opens MainWindow on its
        /// settings. After OK, it applies the settings, persists the frame and updates the segment
        /// through BraceUpdater. It returns Cancelled when the dialog is not confirmed, when the
        /// brace update reports failure, or when the full frame update returns true; all other
        /// paths return Succeeded. The finally block hides the progress bar on every exit.
        /// </summary>
        public static Result ModifyBrace(WallAndFrames selectedFrame, Element selectedBrace,
            BeamTypesCahce beamCache, FrameHostType frameHostType, string progressCaption)
        {
            try
            {
                if (selectedFrame != null && selectedFrame.Frames != null && selectedFrame.Frames.Count > 0 &&
                    selectedFrame.Frames[0].BracingManager != null)
                {
                    Document doc = selectedBrace.Document;
                    string id = selectedBrace.UniqueId;

                    DiagonalFrameSegment braceSegment = selectedFrame.Frames[0].BracingManager.GetBraceByBeamUid(id);
                    if (braceSegment != null)
                    {
                        // The updater is fetched before the dialog opens; its MainLayer is used
                        // when the frame is persisted.
                        FramingUpdater updater =
                            FramingUpdater.GetUpdaterForFrame(selectedFrame.FrameHost, selectedFrame.Frames[0]);

                        MainWindow w = new MainWindow(frameHostType);
                        w.Init(braceSegment.GetBraceSettings(selectedFrame.Frames[0]), selectedFrame.Frames[0], doc,
                            787, beamCache);
                        w.SetTitle(progressCaption, doc, selectedFrame.Frames[0]);
                        w.configGrid.Visibility = System.Windows.Visibility.Collapsed;
                        w.configBorder.Visibility = System.Windows.Visibility.Collapsed;
                        w.Height = 580;

                        BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.
                            BindWindowSettingsToFile(w, "ModifyBraceWindowSettings.xml");

                        w.ShowDialog();
                        // A dialog closed without a result counts as cancelled, the same as a
                        // false result.
                        if (w.DialogResult.HasValue && w.DialogResult.Value)
                        {
                            try
                            {
                                // The progress bar, with a cancel button, stays up for the update
                                // and is hidden in the outer finally.
                                Ac.ProgressBar.Progress.Show(progressCaption, true);
                                Ac.ProgressBar.Progress.ShowCancelButton();
                                Ac.ProgressBar.Progress.SetComment(
                                    FramingLocalizationUtils.GetString("messageUpdatingBracing"));

                                // The edited settings go into the segment before PersistOn, so the
                                // stored frame holds the new values.
                                braceSegment.SetBraceSettings(selectedFrame.Frames[0]);

                                selectedFrame.Frames[0].PersistOn(selectedFrame.FrameHost, updater.MainLayer);

                                WallFramingManager wfm =
                                    WallFramingManager.GetFrameManager(selectedFrame.FrameHost,
                                        selectedFrame.Frames[0]);
                                bool needToDelete;
                                // A true result means the update failed and ends the command as
                                // Cancelled. needToDelete set to true makes the brace be removed
                                // instead of having its geometry refreshed.
                                bool failUpdate = new BraceUpdater(wfm).UpdateBraceSegment(braceSegment,
                                    selectedFrame.Frames[0],
                                    FrameBoxes.GetOpeningBoxesNoHeightWidth(wfm), out needToDelete);
                                if (failUpdate)
                                {
                                    return Result.Cancelled;
                                }

                                if (needToDelete)
                                {
                                    DeleteBrace(braceSegment, doc, id, selectedFrame.Frames[0]);
                                }
                                else
                                {
                                    //обновление геометрии
                                    SlopeAngleCalculator.SetSlopeWithGround(wfm, doc);
                                    // Slope, formula parameters and the bracing mark are set on
                                    // the kept brace before the segment is updated a second time.
                                    BeamAutoParameterFiller.AutoCalculateFormulasIfNeeded(selectedBrace as FamilyInstance,
                                        selectedFrame.Frames[0].CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                                        selectedFrame.Frames[0], doc);

                                    FrameMarker.GetFrameMarker(selectedFrame.Frames[0], selectedFrame.FrameHost).
                                        SetFramingMark(selectedBrace, StudType.BracingStud);

                                    failUpdate = new BraceUpdater(wfm).UpdateBraceSegment(braceSegment,
                                        selectedFrame.Frames[0],
                                        FrameBoxes.GetOpeningBoxesNoHeightWidth(wfm), out needToDelete);
                                }

                                //обновление в фрейме
                                if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible &&
                                    !braceSegment.BracingSettings.IsCornerBrace &&
                                    !GLOBAL_SETTINGS.BraceOperationsAlwaysForceShortUpdate)
                                {
                                    // The whole frame is regenerated only when short updates are
                                    // neither enabled nor forced and the brace is not a corner
                                    // brace.
                                    FramingUpdater updaterF =
                                        FramingUpdater.GetUpdaterForFrame(selectedFrame.FrameHost,
                                            selectedFrame.Frames[0]);
                                    if (updaterF.UpdateFrame(selectedFrame.Frames[0]))
                                    {
                                        return Result.Cancelled;
                                    }
                                }
                            }
                            catch
                            {
                            }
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
            }
            finally
            {
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Removes every beam of the segment from the document. Then it drops from the frame's
        /// brace list each segment whose beam manager holds the given UniqueId. Segments with no
        /// profile curve or no beam manager are kept, because the null-conditional test only
        /// matches true.
        /// </summary>
        private static void DeleteBrace(DiagonalFrameSegment braceSegment, Document doc, string braceUid,
            TotalFrame frame)
        {
            braceSegment.RemoveAllBeams(doc);

            frame.BracingManager.Braces.RemoveAll(x =>
                x.ProfileCurve?.FramingBeamsMngr?.IsBeamPresent(braceUid) == true);
        }


        /// <summary>
        /// Keeps prompting for braces until an empty selection comes back. One selection can span
        /// several hosts and frames. Each brace is deleted, its frame is persisted and, unless
        /// short updates apply, the frame is regenerated; a true result from UpdateFrame ends the
        /// command as Cancelled.
        /// </summary>
        public static Result PromptToDeleteBrace(UIDocument uiDoc)
        {
            Result res = Result.Succeeded;
            try
            {
                List<WallStudSelectionManager.FrameHostAndStudsWithFrame> s = WallStudSelectionManager.GetSelectedStudsWithFramePairs(
                    uiDoc, new BraceSelectionFilter(), FramingLocalizationUtils.GetString("messageSelectBrace"), null, false, true);

                while (s.Any())
                {
                    foreach (WallStudSelectionManager.FrameHostAndStudsWithFrame item in s)
                    {

                        foreach (var wallAndStuds in item.StudsInFrames)
                        {
                            foreach (FamilyInstance brace in wallAndStuds.Item1)
                            {
                                string id = brace.UniqueId;
                                TotalFrame frame = wallAndStuds.Item2;

                                DiagonalFrameSegment braceSegment = frame.BracingManager.GetBraceByBeamUid(id);
                                DeleteBrace(braceSegment, uiDoc.Document, id, frame);
                                // The removal is kept with the frame also when no frame update follows, as deleting a stud keeps it.
                                frame.PersistOn(item.FrameHost, frame.LayerInfo.MainLayer);

                                // Unlike ModifyBrace, corner braces are not exempt from the full
                                // frame update here.
                                if (!GLOBAL_SETTINGS.UseShortUpdateWerePossible &&
                                    !GLOBAL_SETTINGS.BraceOperationsAlwaysForceShortUpdate)
                                {
                                    FramingUpdater updater =
                                        FramingUpdater.GetUpdaterForFrame(item.FrameHost, frame);
                                    if (updater.UpdateFrame(frame))
                                    {
                                        return Result.Cancelled;
                                    }
                                }
                            }
                        }
                    }

                    s = WallStudSelectionManager.GetSelectedStudsWithFramePairs(
                        uiDoc, new BraceSelectionFilter(),
                        FramingLocalizationUtils.GetString("messageSelectBrace"), null, false);
                    // The selection is cleared after each new pick so it is not carried into the
                    // next round.
                    SelectionUtils.ClearSelection(uiDoc);
                }

                return res;
            }
            catch
            {
            }

            return res;
        }

        public static Result PromptToAddCornerBrace(UIDocument uiDoc, BraceAddPossiton braceSide)
        {
            // Corner braces are always added one at a time, never chained.
            return AddBracingBetweenStudsWithSearch(uiDoc, false, braceSide, true);
        }
    }
}
