using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    /// <summary>
    /// Places the ridge studs of a sloped ridge clear of openings: the block's members run from
    /// the bottom plate to the top plate at the ridge, as the custom stud updater places studs.
    /// </summary>
    public class NonSteepedRidgeUpdater
    {
        private readonly StudCustomUpdater _ridgeUpdater;

        public NonSteepedRidgeUpdater(WallFramingManager frameManager, FrameBoxes frameBoxes, RidgeBlock ridgeBlock)
        {
            _ridgeUpdater = new RidgeStudCustomUpdater(new StudsUpdaterCustom(frameManager, frameBoxes, ridgeBlock.Block), frameManager, ridgeBlock.Block);
        }

        /// <summary>
        /// Any exception is swallowed so one ridge failing does not stop the rest.
        /// </summary>
        public void CreateUpdate(Ridge ridge, ProfileNode profileNode)
        {
            try
            {
                _ridgeUpdater.UpdateVertical(ridge);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Ridge studs skip the placement check, so every insert line is accepted.
        /// </summary>
        private class RidgeStudCustomUpdater : StudCustomUpdater
        {
            public RidgeStudCustomUpdater(StudsUpdaterCustom updater, WallFramingManager frameManager, CustomConnectionBase block)
                : base(updater, frameManager, block)
            {
            }

            protected override bool IsAllowedToPlace(ref IInsertLineData insertLine, FamilySymbol fs)
            {
                return true;
            }
        }
    }
}
