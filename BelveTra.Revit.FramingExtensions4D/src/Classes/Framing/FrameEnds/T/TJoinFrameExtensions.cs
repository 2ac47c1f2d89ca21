/*
 * Runs the T-join clean-up that follows framing. When needed it re-runs the updater's T-join
 * update, and for frames whose parent host is a wall it splits panels at T-joins and then extends
 * the top and bottom members. Every step sits in its own try block with errors ignored, so a
 * failure in one step does not stop the steps after it. All inputs come from the
 * WallFramingManager kept by the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T
{
    public class TJoinFrameExtensions
    {
        private readonly WallFramingManager _frameManager;

        public TJoinFrameExtensions(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        public void FixTJoinsAndExtendIfNeeded(FramingUpdater reUpdater, List<OrientedXYZBox> openingAndWallEndBoxes)
        {
            try
            {
                // The update runs only when a T-joins manager exists and at least one of its joins
                // has type T2YP0X1ZB. It passes VerticalStudSymbol.B and the opening and wall-end
                // boxes to the updater.
                if (_frameManager.Frame.TJoinsManger is not null &&
                 _frameManager.Frame.TJoinsManger.TJoins.Any(x => x.JoinType == FramingJoins.JoinTypes.TJoinType.T2YP0X1ZB))
                {
                    reUpdater.UpdateTJoins(_frameManager.Frame,
                        _frameManager.FramingSymbols.VerticalStudSymbol.B, openingAndWallEndBoxes);
                }
            }
            catch
            {
                // ignored
            }
           
            try
            {
                if (_frameManager.FrameHost.ParentHost is Wall)
                {
                    // The splitter runs before the top/bottom extender, and both get the same
                    // frame, wall connection info and host profile. If the splitter throws, the
                    // extender still runs.
                    try
                    {
                        var tJoinPanelSplitter = new TJoinPanelSplitter(
                            _frameManager.Frame,
                            _frameManager.WallConnectionInfo,
                            _frameManager.FrameHostProfile
                        );
                        tJoinPanelSplitter.ExtendToAndSplit();
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        var topBottomExtender = new TopBottomExtender(_frameManager.Frame,
                            _frameManager.WallConnectionInfo, _frameManager.FrameHostProfile);
                        topBottomExtender.Extend();
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
