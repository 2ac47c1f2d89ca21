using System.Linq;
using Autodesk.Revit.DB;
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
    }
}
