using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    /// <summary>
    /// Places the members of a frame end's custom connection: laid out from the end's line into
    /// the frame, each over the whole height of the frame's profile at its position (as the king
    /// studs of an opening are), then given the end's build-in-place and link-to-wall flags.
    /// </summary>
    public class CustomJoinFramer
    {
        private readonly WallFramingManager _frameManager;

        public CustomJoinFramer(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        public void UpdateSideProfileBeams(FramingHost frameHost, Document doc, EndFrameSegment frameEnd, Level level, TotalFrame frame)
        {
            var block = frameEnd?.ConnectionConfig?.CustomConnection;
            if (block == null)
            {
                return;
            }
            var intoFrame = frame.CommonWallFrameInfo.FrameV.LeftToRight;
            if (frameEnd.Side == FrameSide.Right)
            {
                intoFrame = intoFrame.Negate();
            }
            var intersectManager = new ProfileIntersectionProvider(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane);
            // The end line runs through the first member's centre; the block is laid from the wall end.
            var toWallEnd = FrameEndUtils.GetSideFamilySymbolOffset(frameEnd.Side, frame, _frameManager.FrameHostProfile, doc, 0);
            new KingUpdater(frameHost, frame, "", level, intersectManager, _frameManager, null)
                .CreateUpdateKingStudsBySide(block, frameEnd, intoFrame, -toWallEnd, frameEnd.Side);
            FrameEndsUpdater.SetBuildInPlaceAnLinkToWallParameters(frameEnd, doc);
        }
    }
}
