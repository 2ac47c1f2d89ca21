using System.Linq;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// Splits the plates of a framed layer automatically (stock length) and updates the framing.
    /// </summary>
    public static class AutoPlateSplitter
    {
        /// <summary>
        /// Replaces the frame's earlier automatic plate splits by newly calculated ones and
        /// updates the frame with them; when <paramref name="promptUser"/> is set, the user is
        /// asked first.
        /// </summary>
        public static bool AutoSplitAndUpdate(WallFramingManager frameManager, bool promptUser)
        {
            if (frameManager?.Frame == null || promptUser && !UserAllowsToContinue(1))
            {
                return false;
            }

            var splits = new MinimalLengthOfLastPlateSplitter(frameManager).CalculateAutoSplitsOfPlates();
            var frameSplits = frameManager.Frame.SplitsOfFrame ?? (frameManager.Frame.SplitsOfFrame = new FrameSplits());
            frameSplits.Splits.RemoveAll(x => x.Settings != null && x.Settings.ContainsKey(SettingsConstants.SplitReasonIsAutoPlateSplitWithFreeDistance));
            frameSplits.Splits.AddRange(splits.Where(x => x != null));
            return FramingUpdater.GetUpdaterForFrame(frameManager.FrameHost, frameManager.Frame).Update(frameManager.Frame);
        }

        /// <summary>
        /// Asks whether the plates of the given number of frames are to be split.
        /// </summary>
        public static bool UserAllowsToContinue(int framesCount)
        {
            return MessageBox.Show(string.Format(FramingLocalizationUtils.GetString("globalAutoSplitFramesQuestion", "Split the plates of {0} frame(s)?"), framesCount),
                FramingLocalizationUtils.GetString("globalCaptionAutoSplittingFrames"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
