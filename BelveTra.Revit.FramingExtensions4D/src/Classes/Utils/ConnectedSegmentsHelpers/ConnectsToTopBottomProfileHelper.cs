using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers
{
    /// <summary>
    /// Finds the top and bottom plate segments a vertical member joins: the segment whose line is
    /// nearest to the member's top (or bottom) end. With a search distance, a segment farther
    /// than it is not taken and the uid is empty.
    /// </summary>
    public class ConnectsToTopBottomProfileHelper
    {
        private readonly List<ProfileSegment> _topSegments;
        private readonly List<ProfileSegment> _bottomSegments;
        private double _searchDistance;

        public ConnectsToTopBottomProfileHelper(IEnumerable<ProfileSegment> topSegments, IEnumerable<ProfileSegment> bottomSegments, double searchDistance = 0)
        {
            _topSegments = topSegments?.Where(x => x != null).ToList() ?? new List<ProfileSegment>();
            _bottomSegments = bottomSegments?.Where(x => x != null).ToList() ?? new List<ProfileSegment>();
            _searchDistance = searchDistance;
        }

        /// <summary>
        /// From the plates the frame has now.
        /// </summary>
        public static ConnectsToTopBottomProfileHelper GetFromFrame(TotalFrame frame, double searchDistance = 0)
        {
            return new ConnectsToTopBottomProfileHelper(frame?.GetTopPlateSegments(), frame?.GetBottomPlateSegments(), searchDistance);
        }

        /// <summary>
        /// From the plates the frame needs for its host's current profile.
        /// </summary>
        public static ConnectsToTopBottomProfileHelper GetFromNeededFrameManager(WallFramingManager frameManager, double searchDistance = 0)
        {
            var top = frameManager.GetNeededTopProfileModel();
            var bottom = frameManager.GetNeededBottomProfileModel();
            var topSegments = new List<ProfileSegment>();
            var bottomSegments = new List<ProfileSegment>();
            if (top?.LeftSegmentGroup?.Segments != null) topSegments.AddRange(top.LeftSegmentGroup.Segments);
            if (top?.RightSegmentGroup?.Segments != null) topSegments.AddRange(top.RightSegmentGroup.Segments);
            if (bottom?.LeftSegmentGroup?.Segments != null) bottomSegments.AddRange(bottom.LeftSegmentGroup.Segments);
            if (bottom?.RightSegmentGroup?.Segments != null) bottomSegments.AddRange(bottom.RightSegmentGroup.Segments);
            return new ConnectsToTopBottomProfileHelper(topSegments, bottomSegments, searchDistance);
        }

        public string GetConnectedTopSegmentUid(XYZ topPoint) => GetNearestUid(_topSegments, topPoint);

        public string GetConnectedBottomSegmentUid(XYZ bottomPoint) => GetNearestUid(_bottomSegments, bottomPoint);

        /// <summary>
        /// Sets the search distance: a segment farther than it from the end point is not taken
        /// (0: the nearest one is always taken).
        /// </summary>
        public void SetTolerance(double searchDistance)
        {
            _searchDistance = Math.Max(0, searchDistance);
        }

        /// <summary>
        /// The top plate segment nearest to the top point, and in topPoint the point of that
        /// segment's line straight above or below the given point (null when none is found).
        /// </summary>
        public ProfileSegment GetConnectedTopSegment(XYZ point, out XYZ topPoint)
        {
            topPoint = null;
            ProfileSegment nearest = GetNearest(_topSegments, point);
            Curve curve = nearest?.ProfileCurve?.GetCurve();
            if (curve == null)
            {
                return nearest;
            }

            XYZ a = curve.GetEndPoint(0);
            XYZ b = curve.GetEndPoint(1);
            XYZ ab = b - a;
            double horizontalLengthSquared = ab.X * ab.X + ab.Y * ab.Y;
            if (horizontalLengthSquared < 1e-12)
            {
                // A vertical plate segment: the nearest point of it.
                topPoint = curve.Project(point)?.XYZPoint;
                return nearest;
            }

            double t = ((point.X - a.X) * ab.X + (point.Y - a.Y) * ab.Y) / horizontalLengthSquared;
            topPoint = a + ab * t;
            return nearest;
        }

        private ProfileSegment GetNearest(List<ProfileSegment> segments, XYZ point)
        {
            if (point == null)
            {
                return null;
            }
            ProfileSegment nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (var segment in segments)
            {
                var curve = segment.ProfileCurve?.GetCurve();
                if (curve == null) continue;
                double distance = curve.Distance(point);
                if (distance < nearestDistance)
                {
                    nearest = segment;
                    nearestDistance = distance;
                }
            }
            if (nearest == null || (_searchDistance > 0 && nearestDistance > _searchDistance))
            {
                return null;
            }
            return nearest;
        }

        private string GetNearestUid(List<ProfileSegment> segments, XYZ point)
        {
            if (point == null)
            {
                return "";
            }
            ProfileSegment nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (var segment in segments)
            {
                var curve = segment.ProfileCurve?.GetCurve();
                if (curve == null) continue;
                double distance = curve.Distance(point);
                if (distance < nearestDistance)
                {
                    nearest = segment;
                    nearestDistance = distance;
                }
            }
            if (nearest == null || (_searchDistance > 0 && nearestDistance > _searchDistance))
            {
                return "";
            }
            return nearest.UID ?? "";
        }
    }
}
