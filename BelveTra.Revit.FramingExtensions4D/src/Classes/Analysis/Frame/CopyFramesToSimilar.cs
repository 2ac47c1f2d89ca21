/*
 * Copies one frame picked by the user to every host with an identical profile.
 * PromptToCopyToSimilar gets the source and applies the unique-frame filters. CopyToSimilar finds
 * the matching hosts, selects them in the UI and warns when there are none. CopyToIdentical runs
 * the controller's before hook, copies to each host in turn under a progress bar, and then runs
 * the after hook. The first two methods catch exceptions and then return Cancelled unless a result
 * was already set.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    public class CopyFramesToSimilar
    {
        /// <summary>
        /// Keeps no state; all work is done by the static methods.
        /// </summary>
        public CopyFramesToSimilar(UIDocument uiDoc)
        { }

        /// <summary>
        /// Returns Cancelled when the picked frame fails either filter check or when anything
        /// throws.
        /// </summary>
        public static Result PromptToCopyToSimilar(UIDocument uiDoc, string progressCaption, CopyFrameOptions copyOptions)
        {
            Result result = Result.Cancelled;
            try
            {
                Selection.WallAndFrames fromElement = Selection.WallStudSelectionManager.GetSingleFrameFromStud(uiDoc, false, false);
                if (Analysis.Frame.IdenticalHosts.UniqueFrameFilter.IsCommandAllowedToProceed(fromElement) && Analysis.Frame.IdenticalHosts.UniqueFrameFilter.IsCommandAllowedToProceedMainSecondaryAssemblySituation(fromElement))
                {
                    result = CopyToSimilar(fromElement, uiDoc, progressCaption, copyOptions);
                }
            }
            catch { }
            return result;
        }

        public static Result CopyToSimilar(Selection.WallAndFrames sourceHostAndFrame, UIDocument uiDoc, string progressCaption, CopyFrameOptions copyOptions)
        {
            Result retValue = Result.Cancelled;

            try
            {
                if (sourceHostAndFrame != null)
                {
                    List<BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison.ProfileComparerData> similar = Analysis.Frame.FrameHostSameProfileFinder.GetIdenticalHosts(uiDoc, sourceHostAndFrame.FrameHost, Analysis.Frame.ProfileComparison.FrameHostComaringOptions.GetFindIdenticalOptions());
                    // Drops any result on the source's own parent host, so the frame is never
                    // copied onto itself.
                    similar.RemoveAll(x => x.Host.ParentHost.Id == sourceHostAndFrame.FrameHost.ParentHost.Id);

                    // The hosts are selected in the UI before copying starts, and this also runs
                    // when the list is empty.
                    ElementUtils.SelectionUtils.SelectElements(uiDoc, similar.Select(x => x.Host.ParentHost).Cast<Autodesk.Revit.DB.Element>().ToList(), true);

                    if (similar.Any())
                    {
                        retValue = CopyToIdentical(uiDoc, progressCaption, sourceHostAndFrame, similar, copyOptions);
                    }
                    else
                    {
                        BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString("globalMessageNoSimilarHostsFound"), System.Windows.Forms.MessageBoxIcon.Warning);
                    }
                }
            }
            catch { }

            return retValue;
        }

        /// <summary>
        /// Returns Succeeded only when every destination copies and the after hook does not return
        /// Cancelled. A failed copy, or a cancel on the progress bar, returns Cancelled at once.
        /// The remaining hosts are then left untouched and AfterCopyOperation is not reached, so
        /// assemblies taken apart in BeforeCopyOperation are not passed to the rebuild callback.
        /// When showProgress is true, the finally block hides a shown progress bar on every exit
        /// path.
        /// </summary>
        public static Result CopyToIdentical(UIDocument uiDoc, string progressCaption, Selection.WallAndFrames sourceHostAndFrame, List<Analysis.Frame.ProfileComparison.ProfileComparerData> simmilar, CopyFrameOptions copyOptions, bool showProgress = true)
        {
            Result result = Result.Cancelled;

            if (showProgress)
            {
                Ac.ProgressBar.Progress.Show(progressCaption, true);
                Ac.ProgressBar.Progress.ShowCancelButton();
            }

            try
            {
                int processNumber = 1;

                var sourceData = new Analysis.Frame.ProfileComparison.ProfileComparerData(sourceHostAndFrame.FrameHost);

                result = copyOptions.CopyController.BeforeCopyOperation(sourceData, simmilar);
                // BeforeCopyOperation as shown returns Succeeded, so this check passes.
                if (result == Result.Cancelled) return Result.Cancelled;

                foreach (var trg in simmilar)
                {
                    if (showProgress)
                    {
                        // processNumber starts at 1, so with three hosts the status shows
                        // positions 1, 2 and 3 out of 3.
                        Ac.ProgressBar.Progress.SetStatus(string.Format(Ac.Mui.Localization.GetString("globalMessageCopyingTo"), processNumber++, simmilar.Count));
                    }

                    // showMessages is false here. A destination that already has a frame in the
                    // layer is therefore skipped as a success instead of stopping the run with a
                    // warning.
                    bool copySuccessful = Analysis.Frame.FrameCopier.CopyFrame(uiDoc, sourceHostAndFrame, copyOptions, sourceData, trg, false);

                    if (!copySuccessful)
                    {
                        return Result.Cancelled;
                    }
                    else
                    {
                        // Cancellation is checked only after a successful copy, so the current
                        // host is always finished first.
                        if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }

                        DocumentRefreshUtils.RefreshActiveView(uiDoc);
                    }
                }

                result = copyOptions.CopyController.AfterCopyOperation();
                if (result == Result.Cancelled) return Result.Cancelled;

                result = Result.Succeeded;
            }
            finally
            {
                if (showProgress)
                {
                    if (Ac.ProgressBar.Progress.IsShown)
                    {
                        Ac.ProgressBar.Progress.Hide(true);
                    }
                }
            }

            return result;
        }

    }
}
