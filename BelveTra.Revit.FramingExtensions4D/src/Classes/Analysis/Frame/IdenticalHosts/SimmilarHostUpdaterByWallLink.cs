/*
 * Resets a picked host's wood frames to default framing and then copies them to similar hosts.
 * PromptToUpdateIdenticalByLink collects hosts with their frames from a stud-or-host pick and
 * sorts them by level and id. It repeats the pick while more than one host comes back, and calls
 * Update once exactly one is left. Update keeps only wood frames and falls back to the host's main
 * frame. It then runs the assembly check, ChangeWallFramingToDefault and the unique-frame check
 * before CopyFramesToSimilar. Exceptions are swallowed and yield the current result.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts
{
    public class SimmilarHostUpdaterByWallLink
    {
        /// <summary>
        /// Set once in the constructor; Update passes it to both the default-framing reset and the
        /// copy step.
        /// </summary>
        UIDocument _uidoc;

        public SimmilarHostUpdaterByWallLink(UIDocument uidoc)
        {
            _uidoc = uidoc;
        }

        public static Result PromptToUpdateIdenticalByLink
            (UIDocument uiDoc
            , string progressCaption
            )
        {
            var result = Result.Cancelled;
            try
            {
                var framedWallAssemblies = new List<StudInfo>();
                // The string and boolean arguments are passed as they stand; the second call below
                // uses the same values.
                var hosts = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, out framedWallAssemblies, "", false, true, false, false, false);
                hosts = hosts.SortByLevelAndId();

                SelectionUtils.ClearSelection(uiDoc);

                if (hosts.Any())
                {
                    if (hosts.Count > 1)
                    {
                        // The second pick replaces the host list outright. If it returns zero
                        // hosts or several, the count check below fails and the result is
                        // Cancelled. An empty first selection is never kept, unlike in
                        // SimilarHostFramer.
                        hosts = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, out framedWallAssemblies, "", false, true, false, false, false);
                    }

                    if (hosts.Count == 1)
                    {
                        var framer = new SimmilarHostUpdaterByWallLink(uiDoc);
                        result = framer.Update(hosts.FirstOrDefault(), progressCaption);
                    }
                    else
                    {
                        result = Result.Cancelled;
                    }
                }
                else
                {
                    result = Result.Cancelled;
                }
            }
            catch
            {
            }
            return result;
        }

        public Result Update
            (WallAndFrames selectedHost
            , string copyToSimilarProgressCaption
            )
        {
            var result = Result.Cancelled;
            try
            {
                // This mutates the caller's WallAndFrames in place: frames of any other
                // configuration type are removed from its list.
                selectedHost.Frames.RemoveAll(x => x.GetConfigurationType() != ConfigurationType.Wood);

                if (!selectedHost.Frames.Any())
                {
                    // When no wood frame remains, the host's main frame is added, so the reset and
                    // copy work on that frame instead.
                    selectedHost.Frames.Add(selectedHost.FrameHost.GetMainFrame());
                }

                if (selectedHost.Frames.Any())
                {
                    // A frame in a secondary assembly shows a message and stops here, with the
                    // result still Cancelled.
                    if (UniqueFrameFilter.IsCommandAllowedToProceedMainSecondaryAssemblySituation(selectedHost))
                    {
                        // FrameActionUtils.FrameHostStructureChanged is passed as the action for
                        // the reset. A result other than Succeeded is returned unchanged, with no
                        // copy.
                        result = FrameDefaultUtilities.ChangeWallFramingToDefault(new List<WallAndFrames>() { selectedHost }, _uidoc, FrameActionUtils.FrameHostStructureChanged);

                        if (result == Result.Succeeded)
                        {
                            // A unique-frame host is reset but not copied, and Update returns
                            // Succeeded.
                            if (UniqueFrameFilter.IsCommandAllowedToProceed(selectedHost))
                            {
                                return CopyFramesToSimilar.CopyToSimilar(selectedHost, _uidoc, copyToSimilarProgressCaption, CopyFrameOptions.GetDefaultOptions(_uidoc));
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
