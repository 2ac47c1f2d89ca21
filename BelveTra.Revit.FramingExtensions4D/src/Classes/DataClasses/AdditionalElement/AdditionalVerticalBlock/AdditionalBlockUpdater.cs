using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    /// <summary>
    /// Re-places the members of the frame's additional vertical blocks: each block's members are
    /// laid out from the block's line, each over the whole height of the frame's profile at its
    /// position (as an opening's king studs are). Locked members are left alone.
    /// </summary>
    public class AdditionalBlockUpdater : VerticalBlockBase
    {
        public AdditionalBlockUpdater(WallFramingManager frameManager, FramePolygon framePolygon) : base(frameManager, framePolygon)
        {
        }

        public void Update()
        {
            var blocks = _frameManager.Frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks;
            if (blocks == null)
            {
                return;
            }
            var intersectManager = new ProfileIntersectionProvider(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane);
            var placer = new KingUpdater(_frameManager.FrameHost, _frameManager.Frame, "", _frameManager.FrameHostLevel, intersectManager, _frameManager, null);
            foreach (var block in blocks)
            {
                var line = block?.CreatedSegment?.ProfileCurve?.GetLine();
                if (line == null || block.Settings?.Block == null)
                {
                    continue;
                }
                var segment = new VerticalFrameSegment(line, 0, FrameSide.Left) { ProfileCurve = block.CreatedSegment.ProfileCurve };
                placer.CreateUpdateKingStudsBySide(block.Settings.Block, segment, _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight, 0, FrameSide.Left);
            }
        }
    }
}
