using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport
{
    /// <summary>
    /// Where a support stud stands: under the member it supports (its start segment), at the
    /// picked point moved by the lock distance to the chosen side, from the bottom of the frame up
    /// to that member.
    /// </summary>
    public class VerticalSupportUtility
    {
        private readonly AdditionalVerticalAdditionalStudCreateData _segment;
        private readonly WallFramingManager _frameManager;

        public VerticalSupportUtility(AdditionalVerticalAdditionalStudCreateData segment, WallFramingManager frameManager)
        {
            _segment = segment;
            _frameManager = frameManager;
        }

        /// <summary>
        /// Null when the supported member is not known or no frame outline lies below it.
        /// </summary>
        public Line GetVerticalSupportStudInsertLine()
        {
            Line supported = _segment?.StartSegment?.SegmentLine;
            if (supported == null)
                return null;

            var fv = _frameManager.Frame.CommonWallFrameInfo.FrameV;
            var lockSettings = _segment.Settings.LockToElementSettings;
            XYZ side = lockSettings.DirectionFromSelected == InsertDirection.Left ? fv.LeftToRight.Negate() : fv.LeftToRight;
            XYZ point = (_segment.StartSegment.PickedSegmentPoint ?? supported.Evaluate(0.5, true)) + side * lockSettings.DistanceFromLock;

            XYZ top = IntersectionUtils.GetCurvesIntersectionPoint(LineUtils.NewLineUnbound(point, fv.BottomToTop), CurveUtils.MakeUnbound(supported));
            if (top == null)
                return null;

            XYZ bottom = new IntersectManager(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane)
                .Intersect(LineUtils.NewLineUnbound(top, fv.BottomToTop))
                .Where(x => (top - x).DotProduct(fv.BottomToTop) > 1e-6)
                .OrderBy(x => (top - x).DotProduct(fv.BottomToTop))
                .LastOrDefault();
            return bottom == null ? null : LineUtils.NewLineBound(bottom, top);
        }
    }
}
