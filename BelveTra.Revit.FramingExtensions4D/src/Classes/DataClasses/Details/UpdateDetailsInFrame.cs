/*
 * Rebuilds the details of every frame in the given hosts, one frame at a time, under a progress
 * display. For each frame it deletes the existing details, runs the frame's updater, writes the
 * framing mark and persists the changes. The first updater error stops the run with Cancelled, and
 * frames handled before it stay updated. Any exception also gives Cancelled, and the progress
 * display is hidden on every exit.
 */
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class UpdateDetailsInFrame
    {
        private Document _doc;
        private readonly List<WallAndFrames> _frames;

        public UpdateDetailsInFrame(Document doc, List<WallAndFrames> frames)
        {
            this._doc = doc;
            this._frames = frames;
        }

        public Result UpdateDetails()
        {
            try
            {
                FramingUpdater.StartProgress(true, Localization.GetString("globalMessageUpdatingDetails"), true);

                // Example: hosts holding 3 and 2 frames give 5, and the status counts from 1 to 5.
                var numOfFrames =
                    this._frames.Where(x => x.Frames != null).Sum(x => x.Frames.Count);
                int currentFrameIndex = 0;

                foreach (var hostAndFrames in this._frames)
                {
                    foreach (var frame in hostAndFrames.Frames)
                    {
                        //++++++++++
                        //display progress
                        Progress.SetStatus(
                            string.Format(Localization.GetString("globalMessageUpdatingDetailsMulti"), ++currentFrameIndex,
                                numOfFrames));
                        //++++++++++

                        var updater = FramingUpdater.GetUpdaterForFrame(hostAndFrames.FrameHost, frame);

                        FramingUpdater.DeleteAllDetails(frame, this._doc);

                        bool wasError = updater.UpdateDetails(false);
                        if (wasError)
                        {
                            return Result.Cancelled;
                        }

                        // Reached only after an error-free update of this frame.
                        updater.GetFrameMarker().WriteFramingMarkForDetails(updater._frameManager.Frame);
                        updater.PersistChanges();
                    }
                }

                return Result.Succeeded;
            }
            catch
            {
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }

            return Result.Cancelled;
        }
    }
}
