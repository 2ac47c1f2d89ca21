using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Bounding
{
    /// <summary>
    /// The outline of a frame's host profile on the frame's datum plane, used to test whether
    /// members to be placed lie inside the frame.
    /// </summary>
    public class FramePolygon
    {
        private const double DefaultTolerance = 0.001;

        private readonly List<Curve> _loop;
        private readonly FrameDatumPlane _datumPlane;

        public FramePolygon(IEnumerable<Curve> profile, FrameDatumPlane datumPlane)
        {
            _datumPlane = datumPlane;
            _loop = profile.Select(x => datumPlane.PushCurveOnPlane(x)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// The polygon of the frame host profile that the updater frames; null when the profile
        /// cannot be read.
        /// </summary>
        public static FramePolygon GetFramePolygon(FramingUpdater updater)
        {
            var hostProfile = updater?._frameManager?.FrameHostProfile;
            if (hostProfile?.Profile == null) return null;

            return new FramePolygon(hostProfile.Profile.Cast<Curve>(), updater._frameManager.DatumPlane ?? hostProfile.ProfilePlane);
        }

        /// <summary>
        /// True when the point, taken onto the datum plane unless it is said to lie on it, is
        /// inside the outline. A point within tolerance of the outline counts as inside, unless
        /// strictlyInside asks for the inner area only.
        /// </summary>
        public bool IsPointInFrame(XYZ point, bool strictlyInside = false, double? tolerance = null, bool pointIsOnPlane = false)
        {
            if (_loop.Count == 0 || point == null) return true;

            var onPlane = pointIsOnPlane ? point : _datumPlane.PointProjectionOnPlane(point);
            bool onOutline = _loop.Any(x => x.Distance(onPlane) < (tolerance ?? DefaultTolerance));
            if (onOutline) return !strictlyInside;

            return CurveArrayUtils.IsPointInsideLoop(onPlane, _loop);
        }
    }
}
