/*
 * Sets up a ridge updater for bottom profile nodes through the shared RidgeUpdaterBase. Its
 * constructor also adds oriented ridge boxes, built from the frame's top profile nodes, to the
 * opening boxes the base works with.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class BottomRidgeUpdater : RidgeUpdaterBase<BottomProfileNode>
    {
        public BottomRidgeUpdater(WallFramingManager wallFramingMngr, List<OrientedXYZBox> openingBoxes, DeleteRidgeReconnectPlates deletedRidgeManager) : 
            base(wallFramingMngr, openingBoxes, deletedRidgeManager)
        {
            // The boxes are oriented along the wall's start-to-end direction and the frame normal.
            // They are appended after the base constructor has stored the given opening boxes.
            var boundingBoxesBottom = Bounding.OrientedXyzBoxUtils.GetRidgeBoxes(FrameHost.Document, Frame.TopProfileNodes, Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                FrameHost.Fv.Normal, FrameHost);

            OpeningBoxes.AddRange(boundingBoxesBottom);

        }

        
    }
}
