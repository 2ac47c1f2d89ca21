/*
 * Resets moved studs on the picked frames. For every frame of each selected host, it removes the
 * MoveThisElement and MoveDistanceThisElement settings from all framing beams in vertical segment
 * groups and cripple managers. It then runs the frame's updater and stops with Cancelled at the
 * first update that returns true.
 */
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services
{
    public class MovedStudsRestoreService
    {
        public static Result PromtToRestoreMovedStuds(UIDocument uiDoc)
        {
            var framesByWall = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc);

            foreach (var hostAndFramesPair in framesByWall)
            foreach (var frame in hostAndFramesPair.Frames)
            {
                ClearMoveStudSetting(frame);

                var gotIt = FramingUpdater.GetUpdaterForFrame(hostAndFramesPair.FrameHost, frame).UpdateFrame(frame);

                if (gotIt) return Result.Cancelled;
            }

            return Result.Succeeded;
        }

        private static void ClearMoveStudSetting(TotalFrame frame)
        {
            // Cripple segments are cleared as well as vertical segment groups, so moved cripple
            // studs are reset too before the update rebuilds the frame.
            frame.VerticalSegmentGroups.SelectMany(x => x.Segments.SelectMany(y => y.ProfileCurve.GetAllFramingBeams()))
                .ForEachExt(x =>
                    {
                        x.RemoveSetting("MoveThisElement");
                        x.RemoveSetting("MoveDistanceThisElement");
                    }
                );

            frame.GetAllCrippleManagers().SelectMany(x => x.GetAllSegments().SelectMany(y => y.ProfileCurve.GetAllFramingBeams()))
                .ForEachExt(x =>
                    {
                        x.RemoveSetting("MoveThisElement");
                        x.RemoveSetting("MoveDistanceThisElement");
                    }
                );
        }
    }
}
