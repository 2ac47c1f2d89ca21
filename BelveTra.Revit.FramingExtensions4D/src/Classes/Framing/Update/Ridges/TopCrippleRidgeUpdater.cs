/*
 * Builds a TopCrippleRidgeUpdaterCustom, backed by a StudsUpdaterCustom that works on the same
 * ridge block, and runs its vertical update for one ridge. Any exception during the update is
 * swallowed, so a failing ridge does not stop the caller.
 */
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class TopCrippleRidgeUpdater
    {
        private readonly TopCrippleRidgeUpdaterCustom _ridgeUpdater;
        private WallFramingManager _frameManager;

        public TopCrippleRidgeUpdater(WallFramingManager frameManager, FrameBoxes frameBoxes, PointAndElement bottomIntersectCustom, RidgeBlock ridgeBlock)
        {
            // The passed bottomIntersectCustom is only a starting value, because the custom
            // updater replaces it whenever GetInsertLine finds an element below a stud.
            _ridgeUpdater = new TopCrippleRidgeUpdaterCustom(new StudsUpdaterCustom(frameManager, frameBoxes, ridgeBlock.Block), frameManager, bottomIntersectCustom, ridgeBlock);
        }

        public void CreateUpdate(Ridge ridge, ProfileNode profileNode)
        {
            try
            {
                // Only the ridge is forwarded; the insert lines come from the base updater's own
                // processing.
                _ridgeUpdater.UpdateVertical(ridge);
            }
            catch
            {
                // ignored
            }
        }
    }
}
