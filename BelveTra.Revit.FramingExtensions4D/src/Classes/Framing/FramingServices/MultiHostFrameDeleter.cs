/*
 * Deletes the existing framing from a set of framed hosts, one host at a time. The parameterless
 * DeleteFrame reads hosts and their frames from the current selection, sorts them by level and id,
 * clears the selection and hands them on. The two-argument overload turns progress on. The
 * three-argument overload walks the hosts, calls the static DeleteFrames on each and then runs the
 * invalid-stud cleanup. DeleteFrames disassembles the frames' assembly, then deletes each frame
 * between the group deleter's BeforeUpdate and AfterUpdate calls. Exceptions are swallowed
 * throughout, so the only results returned are Succeeded and Cancelled.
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
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using Autodesk.Revit.ApplicationServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public class MultiHostFrameDeleter
    {
        /// <summary>
        /// Document that every deletion and the invalid-stud cleanup work on; it is set only in the
        /// constructor.
        /// </summary>
        Document _doc;
        
        public MultiHostFrameDeleter(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Always shows the progress bar with a cancel button.
        /// </summary>
        public Result DeleteFrame(List<WallAndFrames> selectedWalls, List<StudInfo> invalidStuds)
        {
            return DeleteFrame(selectedWalls, invalidStuds, true);
        }

        public Result DeleteFrame()
        {
            Result result = Result.Succeeded;
            try
            {
                UIDocument uiDoc = new UIDocument(_doc);
                List<StudInfo> invalidStuds;
                // The same call that collects hosts and frames fills invalidStuds, which is later
                // passed to the invalid-stud cleanup.
                List<WallAndFrames> selectedWalls = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(_doc, uiDoc, out invalidStuds,"", false, true,false, false,false);
                // Sorting fixes the order in which hosts are deleted and numbered in the progress
                // status.
                selectedWalls = SortUtilities.SortByLevelAndId(selectedWalls);
                // The selection is cleared before any deletion, so no element deleted below is
                // left selected.
                SelectionUtils.ClearSelection(uiDoc);
                result = DeleteFrame(selectedWalls, invalidStuds);
            }
            catch { }
            // If selection or deletion throws, result is still Succeeded here.
            return result;
        }

        /// <summary>
        /// Cancellation is checked before each host and after the last one. A cancel therefore
        /// returns Cancelled and skips the remaining hosts, and it also skips the
        /// invalid-stud cleanup.
        /// </summary>
        public Result DeleteFrame(List<WallAndFrames> selectedWalls, List<StudInfo> invalidStuds, bool showProgress)
        {
            Result result = Result.Succeeded;
            try
            {
                // An empty list shows no progress and deletes nothing, but the invalid-stud
                // cleanup below still runs.
                if (selectedWalls.Count > 0)
                {
                    if (showProgress)
                    {
                        Progress.Show(Localization.GetString("messageDeletingFrame"), true);
                        Progress.ShowCancelButton();
                    }
                    int count = 0;
                    foreach (var selectedWall in selectedWalls)
                    {
                        // IsShown is tested first, so a cancel flag is honored only while a
                        // progress bar is on screen.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }
                        // Null entries are skipped and not counted, so for [A, null, C] the
                        // statuses read 1 of 3 and then 2 of 3.
                        if (selectedWall != null)
                        {
                            if (showProgress)
                            {
                                Progress.SetStatus(string.Format(FramingLocalizationUtils.GetString("messageDeletingMultipleFrames", ""), ++count, selectedWalls.Count, selectedWall.FrameHost.DirectFrameHost.Id.IntegerValue, ParameterUtilsAc.GetMark(selectedWall.FrameHost.DirectFrameHost)));
                            }
                            // Assembly handling and group bookkeeping for each host are done in
                            // DeleteFrames.
                            DeleteFrames(selectedWall, _doc);
                        }
                    }
                    // A second check catches a cancel pressed while the last host was being
                    // deleted.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return Result.Cancelled;
                    }
                }
                // Runs both after the loop and when the list is empty, but not after a cancel.
                DeleteInvalidFrame.DeleteInvalidFrameStuds(_doc, invalidStuds);
            }
            catch { }
            finally
            {
                // The bar is hidden only when this call showed it, so a bar owned by a caller
                // passing false stays up.
                if (showProgress)
                {
                    if (Progress.IsShown)
                    {
                        Progress.Hide(true);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Static so it can run without an instance; it needs selectedWall.Frames and FrameHost to
        /// be set.
        /// </summary>
        public static void DeleteFrames(WallAndFrames selectedWall, Document doc)
        {
            AssemblyInstance assembly = FrameAssemblyUtils.GetAssemblyInstanceFromFrame(selectedWall.Frames, doc);

            if (assembly != null)
            {
                try
                {
                    // A failed disassemble is ignored, and the frames are still deleted.
                    assembly.Disassemble();
                }
                catch { }
            }
            FrameInGroupDeleter groupUpdater = new FrameInGroupDeleter(selectedWall.FrameHost, Localization.GetString("messageUpdatingFrame"));
            // When BeforeUpdate reports a cancel, no frame is deleted.
            bool canceled = groupUpdater.BeforeUpdate();
            if (!canceled)
             {
                foreach (var frame in selectedWall.Frames)
                {
                    frame.DeleteFrameFrom(selectedWall.FrameHost);
                }
            }
            // AfterUpdate runs in both cases, so every BeforeUpdate has a matching AfterUpdate.
            groupUpdater.AfterUpdate();
        }

    }
}
