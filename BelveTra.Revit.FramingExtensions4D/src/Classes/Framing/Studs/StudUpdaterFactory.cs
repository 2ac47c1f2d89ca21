/*
 * Builds the stud updater for a wall frame, always a StudsUpdaterCustom built from the manager,
 * the prepared frame boxes and the frame's stud block.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    public static class StudUpdaterFactory
    {
        public static IStudsUpdater Create(WallFramingManager frameManager, FrameBoxes frameBoxes)
        {
            return new StudsUpdaterCustom(
                    frameManager,
                    frameBoxes,
                frameManager.Frame.GetStudBlock()
                    );
        }
    }
}
