using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    /// <summary>
    /// Top trimmer studs at one end of a joined opening's header: the block's members stand on
    /// the header (its top line moved up by the header height) and run up to the top of the frame.
    /// </summary>
    public class TopTrimmerJoinedOpeningUpdaterCustom
    {
        private readonly WallFramingManager _frameManager;
        private readonly IProfileIntersectionProvider _intersectManager;

        public TopTrimmerJoinedOpeningUpdaterCustom(WallFramingManager frameManager, IProfileIntersectionProvider intersectManager)
        {
            _frameManager = frameManager;
            _intersectManager = intersectManager;
        }

        public void Update(VerticalFrameSegment segment, CustomConnectionBase block, XYZ pushDirection, double offset, string openingUid, SharedSegmentAndHeader header)
        {
            var fv = _frameManager.Frame.CommonWallFrameInfo.FrameV;
            Line headerLine = header?.Header?.TopSegment?.ProfileCurve?.GetLine();
            double headerHeight = header.GetHeaderHeight();

            TrimmerUpdater.PlaceVerticalBlock(_frameManager.Frame, _frameManager.FrameHost, _frameManager.FrameHostLevel, _intersectManager,
                block, segment, pushDirection, offset, openingUid,
                point => TrimmerUpdater.GetPointOnLine(point, fv.BottomToTop, headerLine)?.Add(fv.BottomToTop * headerHeight),
                point => null);
        }
    }
}
