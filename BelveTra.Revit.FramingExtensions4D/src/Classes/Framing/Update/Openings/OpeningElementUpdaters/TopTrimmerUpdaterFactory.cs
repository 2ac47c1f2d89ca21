/*
 * Builds a TopTrimmerUpdater for one opening, passing on the host, document, frame, opening, level
 * and intersection provider.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    public static class TopTrimmerUpdaterFactory
    {
        public static TopTrimmerUpdater Create(WallFramingManager frameManager, FramingHost frameHost, Document doc, TotalFrame frame,
            FrameOpening fOpening, Level level, IProfileIntersectionProvider intersectManager)
        {
            // Each call returns a new updater, and nothing is cached between calls.
            return new TopTrimmerUpdater(frameHost, doc, frame, fOpening, level, intersectManager);
        }
    }
}
