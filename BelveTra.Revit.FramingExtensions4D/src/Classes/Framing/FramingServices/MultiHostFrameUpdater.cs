/*
 * Regenerates the existing framing on a set of hosts. The parameterless UpdateFrame reads hosts
 * and frames from the selection, sorts them by level and id, clears the selection and calls the
 * list overload. That overload sorts each host's frames. Each frame that has a main layer is
 * updated by FramingUpdater inside its own transaction group, which is rolled back on failure or
 * cancel and assimilated otherwise. A frame with no layer info instead goes to
 * FrameHostStructureChanged while the progress bar is hidden. The result is Cancelled on a user
 * cancel, Failed if any frame update threw, and Succeeded otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.CollectionExtensions;
using BelveTra.Utilities;
using Autodesk.Revit.UI.Selection;
using Ac.ProgressBar;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using Autodesk.Revit.ApplicationServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public class MultiHostFrameUpdater
    {
        /// <summary>
        /// Document behind _uiDoc; transaction groups are created on it.
        /// </summary>
        Document _doc;
        /// <summary>
        /// Kept for selection, clearing the selection and refreshing the active view.
        /// </summary>
        UIDocument _uiDoc;
        public MultiHostFrameUpdater(UIDocument uiDoc)
        {
            _doc = uiDoc.Document;
            _uiDoc = uiDoc;
        }

        public Result UpdateFrame()
        {
            Result result = Result.Succeeded;
            try
            {
                // Unlike the deleter, this selection overload returns no invalid studs.
                List<WallAndFrames> selectedWalls = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(_doc, _uiDoc, "", false, false, false, false, false);
                selectedWalls = SortUtilities.SortByLevelAndId(selectedWalls);
                SelectionUtils.ClearSelection(_uiDoc);
                result = UpdateFrame(selectedWalls);
            }
            catch { }
            finally
            {
                // Hides a bar that is still shown, also after an exception.
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }
            return result;
        }

        public Result UpdateFrame(List<WallAndFrames> selectedWalls)
        {
            Result result = Result.Succeeded;
            try
            {
                // An empty list shows no progress and returns Succeeded.
                if (selectedWalls.Count > 0)
                {
                    Progress.Show(Localization.GetString("messageUpdatingFrame"), true);
                    Progress.ShowCancelButton();
                    int count = 0;
                    
                    foreach (var selectedWall in selectedWalls)
                    {
                        // count goes up once per host, not per frame, so every frame of a host
                        // shows the same position.
                        Progress.SetStatus(String.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleFrames", ""), ++count, selectedWalls.Count, selectedWall.FrameHost.DirectFrameHost.Id.IntegerValue, ParameterUtilsAc.GetMark(selectedWall.FrameHost.DirectFrameHost)));

                        // Always Update, so the switch below can only take its Update branch.
                        FrameAction frameActionForAllConficts = FrameAction.Update;
                        
                        // Frames are sorted before the loop, which then updates them in that
                        // order.
                        selectedWall.SortFrames();
                    
                        foreach (var frame in selectedWall.Frames)
                        {
                            // Only a frame with both LayerInfo and MainLayer is updated; any other
                            // frame goes to the structure-changed handling.
                            if (frame.LayerInfo != null && frame.LayerInfo.MainLayer != null)
                            {
                                // Revit cannot start a transaction group while a transaction is
                                // open, so the global transaction helper is called first.
                                GlobalTransaction.CommitOnlyTransaction();
                                TransactionGroup transGr = new TransactionGroup(_doc);
                                try
                                {
                                    // A failed Start is swallowed; the RollBack or Assimilate
                                    // below then sits in its own empty catch.
                                    transGr.Start(AppDomainUtils.ConfigAppDomain.GetComponentDisplayName() + "Inner");
                                }
                                catch { }
                                // The helper is called again once the group is open, so the update
                                // runs inside the group.
                                GlobalTransaction.CommitTransactionWallPlus();
                                bool updateFailed = false;
                                // UPDATE
                                try
                                {

                                    FramingUpdater framingManager = new FramingUpdater(selectedWall.FrameHost, frame);
                                    switch (frameActionForAllConficts)
                                    {
                                        case FrameAction.Update:
                                            framingManager.UpdateFrame(frame, false);
                                            break;
                                    }
                                }
                                catch
                                {
                                    // A failure marks only this frame; the loop goes on with the
                                    // next frame, and the overall result stays Failed.
                                    updateFailed = true;
                                    result = Result.Failed;
                                }
                                // Called again before the group is closed, since Revit needs the
                                // transactions inside a group closed before it can roll back or
                                // assimilate it.
                                GlobalTransaction.CommitTransactionWallPlus();
                                try
                                {
                                    // A cancel or a failed update rolls back only this frame's group. Frames finished
                                    // earlier were already assimilated and stay.
                                    if (updateFailed || (Progress.IsShown && Progress.WasTerminatedByUser))
                                    {
                                        transGr.RollBack();
                                    }
                                    else
                                    {
                                        transGr.Assimilate();
                                    }
                                }
                                catch { }
                                // Checked after the group is closed, so a cancel ends the whole
                                // run and leaves the remaining frames and hosts untouched.
                                if (Progress.IsShown && Progress.WasTerminatedByUser)
                                {
                                    return Result.Cancelled;
                                }
                                // The view is redrawn after each frame only when more than one
                                // host is being updated.
                                if (selectedWalls.Count > 1)
                                {
                                    DocumentRefreshUtils.RefreshActiveView(_uiDoc);
                                }
                            }
                            else
                            {
                                // Runs once for each frame that lacks layer info, so a host with
                                // two such frames is handled twice, with the bar hidden and shown
                                // again each time.
                                Progress.Hide(false);
                                FrameActionUtils.FrameHostStructureChanged(selectedWall.FrameHost);
                                Progress.Show(false);
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Hides the bar on every exit path except the early cancel return, where the outer
                // overload's finally hides it.
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }
            return result;
        }
    }
}
