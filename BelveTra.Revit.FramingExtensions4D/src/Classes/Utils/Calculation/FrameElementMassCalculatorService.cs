/*
 * Computes and stores mass for each frame element of the framing hosts taken from the current
 * selection, as a batch the user can cancel. Hosts are sorted by level and id and processed one at
 * a time. For each element, its mass is set first, then its sort mark, cut and volume. A shared
 * progress window shows host and element counters. The finally block closes that window on every
 * exit path.
 */
using System;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.ElementUtils;
using Ac.Mui;
using Ac.ProgressBar;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.Calculation
{
    public static class FrameElementMassCalculatorService
    {
        /// <summary>
        /// Returns Succeeded when every element was processed or nothing was selected. Returns
        /// Cancelled when the user stops the run or any exception is thrown.
        /// </summary>
        public static Result PromptToCalculalateMassForFrameElements(UIDocument uiDoc, string progressTitle)
        {
            try
            {
                var wafrs = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, "", false, false, false, false, false);
                wafrs = SortUtilities.SortByLevelAndId(wafrs);

                // The selection is cleared before processing starts, so it stays cleared even when
                // no host is found or the run is cancelled.
                SelectionUtils.ClearSelection(uiDoc);

                // With no hosts, the progress window is never shown, and the method goes straight
                // to returning Succeeded.
                if (wafrs.Any())
                {
                    Progress.Show(progressTitle, true);
                    Progress.ShowCancelButton();

                    int countOfFrames = wafrs.Count;
                    int indexForFrame = 0;
                    foreach (var wafr in wafrs)
                    {

                        // The pre-increment makes the counter 1-based. With 3 hosts the status
                        // reads 1 of 3, 2 of 3, then 3 of 3.
                        Progress.SetStatus(string.Format(Localization.GetString("globalCaptionProcessingOneOfFrameHosts"),
                            ++indexForFrame, countOfFrames));

                        var elements = wafr.FrameHost.GetAllFrameElementsAsInFramingAssembly(false, false);

                        int elsCount = elements.Count;
                        int eleIndex = 0;

                        foreach (var el in elements)
                        {
                            GravityPointManager.CalculateAndSetElementMass(el, uiDoc.Application, "Framing Member Mass");
                            FrameMarker.SetSortMarkCutAndVolumeForFrameElement(el);
                            // Cancellation is checked only after the current element's mass and
                            // mark are written. Elements already processed keep their new values,
                            // and later elements are left untouched.
                            if (Progress.IsShown && Progress.WasTerminatedByUser)
                            {
                                return Result.Cancelled;
                            }
                            Progress.SetComment(string.Format(Localization.GetString("globalCaptionOneOfElements"),
                                ++eleIndex, elsCount));
                        }
                    }

                }

                return Result.Succeeded;
            }
            catch { }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }
            // Reached only when the empty catch has swallowed an exception, so any failure is
            // reported as Cancelled rather than rethrown.
            return Result.Cancelled;
        }
    }
}
