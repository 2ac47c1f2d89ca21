/*
 * Records nogging splits on a wall frame and removes them again. PromptToSplitNogging has the user
 * pick one nogging, then optionally more noggings from the same frame, then a stud, and passes
 * them to Split. Split adds a SegmentSplitInfo to each picked nogging's manager, using a plane
 * through the stud's first endpoint, and then updates the frame once. PromtToDeleteSplits and
 * DeleteNoggingSplits clear the stored splits from each frame's nogging managers. The split lists
 * live on the NoggingsManager objects held by the frame, so changes show in the model only after a
 * FramingUpdater run.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit
{
    public class NoggingSplitManager
    {
        public NoggingSplitManager()
        {
        }

        /// <summary>
        /// Each plate gets a split only if the frame finds a nogging manager for its UniqueId;
        /// other plates are skipped. A null frame, stud or plate list does nothing. Any exception
        /// is swallowed, so a failure partway ends the method without the frame update.
        /// </summary>
        public void Split(FramingHost frameHost, TotalFrame frame, FamilyInstance stud, List<FamilyInstance> plates)
        {
            try
            {
                if (frame != null && plates != null && stud != null)
                {
                    bool updated = false;
                    foreach (var plate in plates)
                    {
                        // Besides the manager, the search result carries the Number stored below
                        // as NoggingNumber.
                        var noggingsSearchResult = frame.SearchNoggingsByBeamUid(plate.UniqueId, out NoggingsManager noggingsManager);
                        if (noggingsManager != null)
                        {
                            // A copy of the stud's location line is read; only its start point
                            // (index 0) is used, to place the split plane.
                            var line = stud.GetLocationCurveLineAsCopy();
                            var segmentSplitInfo = new SegmentSplitInfo();
                            segmentSplitInfo.SplitPlateType = SplitPlateTypes.OneWithNumber;
                            segmentSplitInfo.SplitReason = SplitReasons.NoggingSplit;
                            segmentSplitInfo.Settings.Add(SettingsConstants.SplitingStudUID, stud.UniqueId);
                            segmentSplitInfo.Settings.Add(SettingsConstants.PlateNumber, -99);
                            segmentSplitInfo.Settings.Add(SettingsConstants.NoggingNumber, noggingsSearchResult.Number);
                            // Index 2 is stored when the plate belongs to a profile in Noggings2.
                            // Otherwise, including when Noggings2 is null, index 1 is stored.
                            if (noggingsManager.Noggings2?.Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(plate.UniqueId)) != null)
                            {
                                segmentSplitInfo.Settings.Add(SettingsConstants.IndexOfNoggingsInNoggingManager, 2);
                            }
                            else
                            {
                                segmentSplitInfo.Settings.Add(SettingsConstants.IndexOfNoggingsInNoggingManager, 1);
                            }
                            // The plane's normal is the wall's start-to-end direction, so the cut
                            // is perpendicular to the wall run. For example, with the wall running
                            // along X and the stud starting at (3, 0, 0), the plane is x = 3.
                            segmentSplitInfo.SplitPlane = new FrameDatumPlane(frameHost, PlaneUtils.NewPlane(frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), CurveUtils.GetEndPoint(line, 0)));
                            noggingsManager.Splits.Splits.Add(segmentSplitInfo);
                            updated = true;
                        }
                    }
                    // A single update after the loop rebuilds the frame once, however many plates
                    // received splits.
                    if (updated)
                    {
                        var updater = new FramingUpdater(frameHost, frame);
                        updater.UpdateFrame(frame, true, null);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns Cancelled only when the frame has no main layer, after calling
        /// hostObjectStructureChanged for its host. An arc wall, an empty pick or a skipped stud
        /// pick all still return Succeeded without splitting.
        /// </summary>
        public static Result PromptToSplitNogging(UIDocument uiDoc, Action<FramingHost> hostObjectStructureChanged)
        {
            bool isMessageOnErrorNotNeeded = true;
            XYZ selectionPoint;
            FamilyInstance selectedNogging;
            var wallAndFrame = WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, out selectedNogging, out selectionPoint, isMessageOnErrorNotNeeded, FramingLocalizationUtils.GetString("messageSelectNoggingForSplit"), new OnlyNoggingsSelectionFilter(), false);
            SelectionUtils.ClearSelection(uiDoc);
            if(wallAndFrame != null && !wallAndFrame.IsArc())
            {
                if(wallAndFrame.Frames[0].LayerInfo.MainLayer == null)
                {
                    hostObjectStructureChanged(wallAndFrame.FrameHost);
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
                List<FamilyInstance> selectedNoggings = new List<FamilyInstance>() { selectedNogging };
                // Picks are limited to noggings of the first frame. The loop ends as soon as the
                // prompt returns anything that is not a FamilyInstance, including null.
                while (SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, new OnlyNoggingsSelectionFilter(wallAndFrame.Frames[0]), FramingLocalizationUtils.GetString("messageSelectMultipleNoggingForSplit"), true) is FamilyInstance selected)
                {
                    selectedNoggings.Add(selected);
                }
                // Only Frames[0] is split, even when the selected wall holds more frames.
                FamilyInstance studForNoggingCutting = WallStudSelectionManager.GetSingleStud(uiDoc, out selectionPoint, FramingLocalizationUtils.GetString("messagePickStudForNoggingSplit"), new VerticalJoistOrStudLineSelectionFilter(uiDoc.Document), true);
                if (studForNoggingCutting != null)
                {
                    var noggingSplitManager = new NoggingSplitManager();
                    noggingSplitManager.Split(wallAndFrame.FrameHost, wallAndFrame.Frames[0], studForNoggingCutting, selectedNoggings);
                }
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Returns Cancelled at the first frame whose update reports true, so later frames are left
        /// untouched. Otherwise it returns Succeeded, including when nothing was selected.
        /// </summary>
        public static Result PromtToDeleteSplits(UIDocument uiDoc)
        {
            var wallAndFrames = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, "", false);
            if(wallAndFrames.Any())
            {
                foreach (var wallAndFrame in wallAndFrames)
                {
                    foreach (var frame in wallAndFrame.Frames)
                    {
                        if (DeleteNoggingSplits(frame))
                        {
                            var wasFrameUpdated = FramingUpdater.GetUpdaterForFrame(wallAndFrame.FrameHost, frame).UpdateFrame(frame, true, null);
                            if (wasFrameUpdated)
                            {
                                return Autodesk.Revit.UI.Result.Cancelled;
                            }
                        }
                    }
                }
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Returns true if at least one manager had splits to clear. It returns false for a null
        /// frame or a null manager list. Null managers, or managers with null split lists, are
        /// passed over.
        /// </summary>
        public static bool DeleteNoggingSplits(TotalFrame frame)
        {
            var existingSplitsCleared = false;
            if (frame == null)
                return false;
            var noggs = frame.GetNoggingManagers(true, true, true, false);
            if (noggs == null)
                return false;
            noggs.ForEachExt(nm =>
            {
                if (nm?.Splits?.Splits?.Any() == true)
                {
                    nm.Splits.Splits.Clear();
                    existingSplitsCleared = true;
                }
            });
            return existingSplitsCleared;
        }
    }
}
