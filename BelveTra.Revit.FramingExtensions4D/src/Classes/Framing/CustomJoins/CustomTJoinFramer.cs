/*
 * Frames a T connection's custom block by measuring the block's width for the current layer, then
 * passing the block to KingUpdater, laid along the frame's left-to-right direction from the
 * connection's centre segment. Intersections are taken against the joined wall's own profile and
 * plane, and KingUpdater gets no frame manager here.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    /// <summary>
    /// Places the members of a T connection's custom connection centred on the connection's
    /// centre line, each over the whole height of the frame's profile at its position.
    /// </summary>
    public class CustomTJoinFramer
    {
        /// <summary>
        /// True when the connection was framed.
        /// </summary>
        public bool CreateUpdate(FramingHost frameHost, Document doc, TotalFrame frame, TJoinInfo tJoinInfo, Level level,
            List<OrientedXYZBox> openingBoxes, HostObjectProfileInLayer currentWallProfile, SegmentSplitInfo layerGapAsTJoin)
        {
            var block = tJoinInfo?.ConnectionConfig?.CustomConnection;
            // Any missing input returns false before anything is placed, so the caller can tell
            // that the connection was not framed.
            if (block == null || tJoinInfo.CenterSegment?.ProfileCurve == null || currentWallProfile == null)
            {
                return false;
            }
            var width = new CustomJoinDimensionAnalyzer(block, frame.GetCurrentLayerWidth(), doc).GetCustomDimension(XYZ.BasisX, XYZ.BasisY);
            var intersectManager = new ProfileIntersectionProvider(currentWallProfile.Profile, currentWallProfile.ProfilePlane);
            // Starting at minus half the width centres the block on the centre line. For a width
            // of 0.5, it starts 0.25 to the left and ends 0.25 to the right, which is why the side
            // is always Left.
            new KingUpdater(frameHost, frame, "", level, intersectManager, null, null)
                .CreateUpdateKingStudsBySide(block, tJoinInfo.CenterSegment, frame.CommonWallFrameInfo.FrameV.LeftToRight, -width / 2, FrameSide.Left);
            return true;
        }
    }
}
