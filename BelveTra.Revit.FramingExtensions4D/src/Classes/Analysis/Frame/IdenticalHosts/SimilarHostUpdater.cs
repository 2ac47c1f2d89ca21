/*
 * Updates the framing of one selected host through a caller-supplied callback, then copies the
 * result to hosts with the same profile. PrompToUpdateIdenticalHosts gathers hosts from the
 * selection and accepts only a single one. It passes that host to Update, which keeps only wood
 * frames, runs the callback and, on success, calls CopyFramesToSimilar.CopyToSimilar.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts
{
    public class SimilarHostUpdater
    {
        private Func<List<WallAndFrames>, Result> _update;
        private UIDocument _uidoc;

        public SimilarHostUpdater(UIDocument uidoc, Func<List<WallAndFrames>, Result> update)
        {
            _uidoc = uidoc;
            this._update = update;
        }

        /// <summary>
        /// Exactly one host must remain after the lookup; any other count, or an exception, yields
        /// Cancelled.
        /// </summary>
        public static Result PrompToUpdateIdenticalHosts(UIDocument uiDoc, Func<List<WallAndFrames>, Result> updateCallback, string progressCaption)
        {
            Result fh = Result.Cancelled;
            try
            {
                List<Classes.DataClasses.StudInfo> invalidStudsSelected = new List<Classes.DataClasses.StudInfo>();
                List<WallAndFrames> wfs = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, out invalidStudsSelected, "", false, true, false, false, false);
                wfs = wfs.SortByLevelAndId();

                SelectionUtils.ClearSelection(uiDoc);

                if (wfs.Any())
                {
                    if (wfs.Count > 1)
                    {
                        // With several hosts, the same lookup runs again after the selection was
                        // cleared, and the update goes ahead only if that returns exactly one.
                        wfs = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, out invalidStudsSelected, "", false, true, false, false, false);
                    }
                    if (wfs.Count == 1)
                    {
                        SimilarHostUpdater ih = new SimilarHostUpdater(uiDoc, updateCallback);
                        fh = ih.Update(wfs.FirstOrDefault(), progressCaption);
                    }
                    else
                    {
                        fh = Result.Cancelled;
                    }
                }
                else
                {
                    fh = Result.Cancelled;
                }
            }
            catch
            {
            }
            return fh;
        }

        public Result Update(WallAndFrames selectedHost, string copyToSimilarProgressCaption)
        {
            Result fh = Result.Cancelled;
            try
            {
                // Non-wood frames are dropped, and a host left with none gets its main frame added
                // as the frame to update.
                selectedHost.Frames.RemoveAll(x => x.GetConfigurationType() != Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Wood);
                if (selectedHost.Frames.Count == 0)
                {
                    selectedHost.Frames.Add(selectedHost.FrameHost.GetMainFrame());
                }
                if (selectedHost.Frames.Any())
                {
                    // Two UniqueFrameFilter checks gate the work: the main/secondary assembly
                    // check before the callback, and IsCommandAllowedToProceed before copying.
                    // Failing the second keeps the callback's Succeeded result without copying.
                    if (UniqueFrameFilter.IsCommandAllowedToProceedMainSecondaryAssemblySituation(selectedHost))
                    {
                        fh = _update(new List<WallAndFrames> { selectedHost });
                        if (fh == Result.Succeeded)
                        {
                            if (UniqueFrameFilter.IsCommandAllowedToProceed(selectedHost))
                            {
                                // The copy result, produced with the document's default copy
                                // options, becomes the return value.
                                fh = CopyFramesToSimilar.CopyToSimilar(selectedHost, _uidoc, copyToSimilarProgressCaption, CopyFrameOptions.GetDefaultOptions(_uidoc));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return fh;
        }
    }
}
