/*
 * Binds the ridge-update logic of RidgeUpdaterBase to top-plate profile nodes; it passes the
 * framing manager, the opening boxes and the deleted-ridge reconnection object straight to the
 * base constructor and adds no members of its own.
 */
using System.Collections.Generic;

using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class TopRidgeUpdater : RidgeUpdaterBase<TopProfileNode>
    {
        public TopRidgeUpdater(WallFramingManager wallFramingMngr, List<OrientedXYZBox> openingBoxes, DeleteRidgeReconnectPlates deletedRidgeManager)
            : base(wallFramingMngr, openingBoxes, deletedRidgeManager)
        {
        }
    }
}
