using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T
{
    // Piece of TJoinUpdater: links a T-join stud to the plates it stands between.
    public static partial class TJoinUpdater
    {
        /// <summary>
        /// Sets the segment's BottomUID/TopUID to the bottom and top plate segments nearest to
        /// the stud's lower and upper end (startForFindJoin/endForFindJoin when given, else
        /// start/end), so the stud's slope and lengthening follow those plates. The end points
        /// themselves are kept: the stud line was already computed between the plates.
        /// </summary>
        private static void FindTopBottomJoins(TotalFrame frame, VerticalFrameSegment segment, ref XYZ start, ref XYZ end,
            XYZ startForFindJoin, XYZ endForFindJoin)
        {
            if (frame == null || segment == null)
            {
                return;
            }

            var helper = ConnectsToTopBottomProfileHelper.GetFromFrame(frame);
            XYZ bottomPoint = startForFindJoin ?? start;
            XYZ topPoint = endForFindJoin ?? end;

            // The lower of the two points looks for the bottom plate.
            if (bottomPoint != null && topPoint != null && bottomPoint.Z > topPoint.Z)
            {
                (bottomPoint, topPoint) = (topPoint, bottomPoint);
            }

            string bottomUid = helper.GetConnectedBottomSegmentUid(bottomPoint);
            string topUid = helper.GetConnectedTopSegmentUid(topPoint);
            if (!string.IsNullOrEmpty(bottomUid))
            {
                segment.BottomUID = bottomUid;
            }
            if (!string.IsNullOrEmpty(topUid))
            {
                segment.TopUID = topUid;
            }
        }
    }
}
