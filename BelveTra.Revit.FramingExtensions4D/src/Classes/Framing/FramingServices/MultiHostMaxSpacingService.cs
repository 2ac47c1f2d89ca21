/*
 * Resets one frame's stud spacing from a maximum the user enters. The frame width and that maximum
 * are passed to RecalculateStudSpacing, and the resulting spacing is written to SPLM, DGL1, DGR1
 * and Spacing in both the common and the default stud info. The frame is then regenerated through
 * FramingUpdater. The constructor stores the document, frame and host that CalulateMaxSpacing
 * works on.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using ProgressWithCancellationExecutor = Ac.ProgressBar.Progress;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public class MultiHostMaxSpacingService
    {
        private Document _doc;
        private TotalFrame _frame;
        private FramingHost _frameHost;

        public MultiHostMaxSpacingService(Document doc, TotalFrame frame, FramingHost frameHost)
        {
            _frameHost = frameHost;
            _frame = frame;
            _doc = doc;
        }

        /// <summary>
        /// Returns Succeeded only if the update finishes and the user did not stop the progress
        /// bar; any exception leaves the result as Cancelled. A cancelled prompt still recalculates
        /// from the existing spacing and updates the frame.
        /// </summary>
        public Result CalulateMaxSpacing()
        {
            Result res = Result.Cancelled;
            try
            {
                double frameWidth = TotalFrameUtils.GetFrameWidth(_frame, _doc);
                double neededMaxSpacing = PrompToEnterMaxSpacing(_frame.CommonWallFrameInfo.SPLM, _doc);
                double newSpacing = CalculateSpacing(frameWidth, neededMaxSpacing);
                _frame.CommonWallFrameInfo.SPLM = newSpacing;
                // Both the common info and the default stud info get the value, so later
                // default-based work uses the same spacing.
                _frame.DefaultFrameInfo.DefaultVerticalStudsInfo.SPLM = newSpacing;

                _frame.CommonWallFrameInfo.DGL1 = _frame.CommonWallFrameInfo.DGR1 = newSpacing;
                _frame.DefaultFrameInfo.DefaultVerticalStudsInfo.DGL1 =
                    _frame.DefaultFrameInfo.DefaultVerticalStudsInfo.DGR1 = newSpacing;

                _frame.CommonWallFrameInfo.Spacing = newSpacing;
                _frame.DefaultFrameInfo.DefaultVerticalStudsInfo.Spacing = newSpacing;

                FramingUpdater updater = FramingUpdater.GetUpdaterForFrame(_frameHost, _frame);
                updater.UpdateFrame(_frame);
                

                // Cancellation is read from the progress bar's state after the update, not from
                // UpdateFrame's return value.
                if (ProgressWithCancellationExecutor.IsShown &&
                    ProgressWithCancellationExecutor.WasTerminatedByUser)
                {
                    return res;
                }

                res = Result.Succeeded;
            }
            catch
            {
            }

            return res;
        }

        private double CalculateSpacing(double frameWidth, double neededMaxSpacing)
        {
            return BelveTra.SplitExtentions.Utilities.LayoutSplitUtils.RecalculateStudSpacing(
                frameWidth, neededMaxSpacing);
        }

        /// <summary>
        /// Returns the entered length on OK and the existing spacing otherwise, so the caller
        /// always gets a number.
        /// </summary>
        private double PrompToEnterMaxSpacing(double existingSpacing, Document doc)
        {
            Forms.GetValueLength gv = new Forms.GetValueLength();
            gv.ApiLengthValue = existingSpacing;

            gv.Doc = doc;

            gv.labelValue.Content = Ac.Mui.Localization.GetString("globalCaptionMaximalSpacing");
            gv.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            bool? res = gv.ShowDialog();

            if (res.HasValue && res.Value)
            {
                return gv.ApiLengthValue;
            }
            else return existingSpacing;
        }
    }
}
