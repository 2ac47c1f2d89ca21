using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalBlock
{
    /// <summary>
    /// Base of the updaters that place vertical members (additional studs) at chosen points of a
    /// frame: the member line at a point runs across the frame profile from the bottom plate to
    /// the top plate, like a stud.
    /// </summary>
    public class VerticalBlockBase
    {
        protected readonly WallFramingManager _frameManager;
        protected readonly FramePolygon _framePolygonBase;

        public VerticalBlockBase(WallFramingManager frameManager, FramePolygon framePolygon)
        {
            _frameManager = frameManager;
            _framePolygonBase = framePolygon;
        }

        /// <summary>
        /// The member line through the point (null outside the frame); orientation is the stud
        /// segment of that line.
        /// </summary>
        protected Line GetInsertLine(XYZ point, out VerticalFrameSegment orientation, FamilySymbol fs)
        {
            orientation = null;
            var up = _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
            var hits = new IntersectManager(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane)
                .Intersect(LineUtils.NewLineUnbound(point, up));
            var comparer = new XYZ_ByDirectionComparer(up);
            var below = hits.Where(x => (x - point).DotProduct(up) <= 0).OrderBy(x => x, comparer).LastOrDefault();
            var above = hits.Where(x => (x - point).DotProduct(up) > 0).OrderBy(x => x, comparer).FirstOrDefault();
            if (below == null || above == null) return null;

            orientation = new VerticalFrameSegment(Line.CreateBound(below, above), 0, FrameSide.Left);
            var studs = new StudCreatorUpdaterBase(_frameManager, null);
            return studs.GetInsertLine(orientation, orientation.ProfileCurve.GetLine(), out _, out _);
        }
    

        /// <summary>
        /// The point the group member's block is laid out from: the main member's reference (the
        /// picked point on its reference stud, or the frame's start or end when measured from
        /// there) moved by this member's lock distance to the chosen side (from the start or end:
        /// into the frame). Null when there is no reference.
        /// </summary>
        protected XYZ GetZeroPoint(AdditionalVerticalCreateData mainGroupSegment, LockToElementSettings current, LockToElementSettings main)
        {
            var leftToRight = _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight;
            XYZ side = main.DirectionFromSelected == InsertDirection.Left ? leftToRight.Negate() : leftToRight;
            XYZ reference;
            if (MeasureDirectionUtils.IsFromStartOrEnd(main.LockDirectionForm))
            {
                var points = _frameManager.FrameHostProfile.Profile.Cast<Curve>()
                    .SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
                if (!points.Any()) return null;
                var centre = points.Aggregate(XYZ.Zero, (a, b) => a + b) / points.Count;
                bool fromStart = main.LockDirectionForm == MeasureDirection.FromStart;
                double edge = fromStart ? points.Min(p => p.DotProduct(leftToRight)) : points.Max(p => p.DotProduct(leftToRight));
                reference = centre + leftToRight * (edge - centre.DotProduct(leftToRight));
                side = fromStart ? leftToRight : leftToRight.Negate();
            }
            else
            {
                var start = mainGroupSegment?.StartSegment;
                if (start != null && start.SegmentLine == null)
                {
                    start.GetSegmentBeamAndRefreshInfo(_frameManager.FrameHost.Document, _frameManager.Frame);
                }
                reference = start?.PickedSegmentPoint ?? start?.SegmentLine?.Evaluate(0.5, true);
            }
            return reference == null ? null : reference + side * current.DistanceFromLock;
        }

        /// <summary>
        /// Stud parameters of a placed member, with the top and bottom plates its line meets.
        /// </summary>
        protected void UpdateParameters(FamilyInstance beam, CustomJoinItemAnalyzed item, VerticalFrameSegment orientation, FramingBeam fb)
        {
            var line = beam?.GetLocationCurveLineAsCopy();
            if (line == null) return;
            var frame = _frameManager.Frame;
            var plates = ConnectsToTopBottomProfileHelper.GetFromFrame(frame);
            var top = frame.SearchTopProfileSegment(plates.GetConnectedTopSegmentUid(line.GetEndPoint(1)));
            var bottom = frame.SearchBottomProfileSegment(plates.GetConnectedBottomSegmentUid(line.GetEndPoint(0)));
            StudCreatorUpdaterBase.UpdateParameters(_frameManager, beam, item, orientation, top, bottom, fb, false);
        }
    }
}
