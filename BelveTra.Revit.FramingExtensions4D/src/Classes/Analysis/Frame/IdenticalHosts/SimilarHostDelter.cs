/*
 * Deletes frames from one chosen host and then from the hosts found to have the same profile. The
 * caller supplies the deletion as a callback, which SimilarHostDelter holds and calls twice: first
 * for the selected host alone, then for the matching hosts in one batch. The second call happens
 * only after the first succeeds and UniqueFrameFilter lets the command continue.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Ac.ProgressBar;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts
{
    public class SimilarHostDelter
    {
        /// <summary>
        /// Deletion callback taking hosts with the frames to remove and studs to treat as invalid;
        /// its Result decides whether the identical hosts are processed.
        /// </summary>
        private Func<List<WallAndFrames>, List<StudInfo>, Result> _delete;
        private UIDocument _uiDoc;

        public SimilarHostDelter(UIDocument uidoc, Func<List<WallAndFrames>, List<StudInfo>, Result> delete)
        {
            _uiDoc = uidoc;
            this._delete = delete;
        }

        /// <summary>
        /// Uses the current selection when it holds exactly one framed host; otherwise it asks for
        /// a single frame through a stud. A null pick, or an exception before Delete runs, returns
        /// Cancelled.
        /// </summary>
        public static Result PromptToDeleteIdenticalFrames(UIDocument uiDoc, Func<List<WallAndFrames>, List<StudInfo>, Result> deleteCallback, string progressCaption)
        {
            Result result = Result.Cancelled;
            try
            {
                var selectedElements = FramedHostObjectSelectionManager.GetHostObjectsFromSelection(uiDoc, new Selection.FrameHost.FramedHostObjectSelectionFilter(false, null, false));
                WallAndFrames inputStud;
                if (selectedElements.Count == 1)
                {
                    inputStud = WallAndFrames.Get(selectedElements.First());
                }
                else
                {
                    inputStud = WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, false, false);
                }
                if (inputStud != null)
                {
                    SimilarHostDelter ih = new SimilarHostDelter(uiDoc, deleteCallback);
                    result = ih.Delete(inputStud, new List<StudInfo>(), progressCaption);
                }
            }
            catch
            {
            }
            return result;
        }

        public Result Delete(WallAndFrames selectedHost, List<StudInfo> invalidStuds, string progressCaption)
        {
            var result = Result.Cancelled;
            try
            {
                // A host with no frames does nothing even though All reports true for it, because
                // the Any check below stops it.
                var isWood = selectedHost.Frames.All(x => x.GetConfigurationType() == Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Wood);
                if (selectedHost.Frames.Any())
                {
                    // For wood framing, the host data is rebuilt from the frame host with
                    // WallAndFrames.Get instead of using the frames that were passed in.
                    if (isWood)
                    {
                        selectedHost = WallAndFrames.Get(selectedHost.FrameHost);
                    }
                    result = _delete(new List<WallAndFrames> { selectedHost }, invalidStuds);
                    if (result == Result.Succeeded)
                    {
                        if (UniqueFrameFilter.IsCommandAllowedToProceed(selectedHost))
                        {
                            var identicalHostElements = FrameHostSameProfileFinder.GetSimmilarHosts(_uiDoc, selectedHost.FrameHost, Analysis.Frame.ProfileComparison.FrameHostComaringOptions.GetFindIdenticalOptions());
                            // The selected host is removed by its parent host id, matching the
                            // parent-or-main elements that GetSimmilarHosts returns.
                            identicalHostElements.RemoveAll(x => x.Id == selectedHost.FrameHost.ParentHost.Id);
                            if (identicalHostElements.Any())
                            {
                                var wfs = new List<WallAndFrames>();
                                foreach (HostObject deleteAlso in identicalHostElements)
                                {
                                    var wf = new WallAndFrames(deleteAlso);
                                    if (isWood)
                                    {
                                        wf = WallAndFrames.Get(deleteAlso);
                                    }
                                    else
                                    {
                                        // For non-wood framing, only frames whose configuration
                                        // type and layer both match some selected frame are
                                        // queued. For example, selecting a frame of type X on
                                        // layer L deletes only type-X frames on layer L in the
                                        // other hosts.
                                        List<Classes.DataClasses.TotalFrame> frs = TotalFrameUtils.GetTotalFramesFromElement(deleteAlso);
                                        wf.Frames.AddRange(frs.FindAll(x => selectedHost.Frames.Any(y => x.GetConfigurationType() == y.GetConfigurationType() && LayerComparer.IsEqual(x.LayerInfo, y.LayerInfo))));
                                    }
                                    // Hosts with nothing to delete are left out of the batch.
                                    if (wf != null && wf.Frames.Any())
                                    {
                                        wfs.Add(wf);
                                    }
                                }

                                // The batch result becomes the return value; when no identical
                                // host was found, the first call's result stands.
                                result = _delete(wfs, new List<StudInfo>());
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }
    }
}
