/*
 * Builds T-join framing for a frame whose parent host is a wall, then collects the oriented boxes
 * the T-joins occupy. TJoinCreator keeps the WallFramingManager given to its constructor and reads
 * the document, frame, host, host profile and layer width from it.
 */
using System.Collections.Generic;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using Ac.ProgressBar;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T
{
    public class TJoinCreator
    {
        private readonly WallFramingManager _frameManager;

        public TJoinCreator(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        /// <summary>
        /// Returns true only when the user cancels the progress bar after the joins are framed. In
        /// every other case it returns false, including when the host is not a wall.
        /// </summary>
        internal bool CreateTJoins(List<OrientedXYZBox> openingBoxes,
            FramingUpdater reUpdater, ref List<OrientedXYZBox> tJoinBoxes)
        {
            if (_frameManager.FrameHost.ParentHost is Wall)
            {
                TJoinManager.FrameTTypeJoins(_frameManager.FrameHost.Document,
                    _frameManager.Frame, _frameManager.FrameHost, openingBoxes,
                    _frameManager.FrameHostProfile,
                    reUpdater._neededTJoinSplits, _frameManager);

                // On cancel, box collection is skipped, so tJoinBoxes keeps the list the caller
                // passed in.
                if (Progress.IsShown && Progress.WasTerminatedByUser) return true;

                // Any exception while collecting boxes is swallowed, leaving tJoinBoxes unchanged
                // and the result false.
                try
                {
                    tJoinBoxes = OrientedXyzBoxUtils.GetTJoinBoxes(_frameManager.FrameHost.Document,
                        _frameManager.FrameHost.DirectFrameHost as Wall,
                        _frameManager.Frame.TJoinsManger, _frameManager.Frame,
                        _frameManager.CurrentLayerWidth);
                }
                catch
                {
                    // ignored
                }
            }

            return false;
        }
    }
}
