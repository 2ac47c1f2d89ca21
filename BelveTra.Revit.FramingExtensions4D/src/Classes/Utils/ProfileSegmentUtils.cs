using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Finding plate (profile) segments by uid or position, and fitting them to planes.
    /// </summary>
    public static class ProfileSegmentUtils
    {
        public static T Find<T>(ProfileSegmentGroup<T> leftGroup, ProfileSegmentGroup<T> rightGroup, string uid) where T : ProfileSegment
        {
            return FindIn(leftGroup, uid) ?? FindIn(rightGroup, uid);
        }

        public static T FindLeft<T>(ProfileSegmentGroup<T> leftGroup, string uid) where T : ProfileSegment => FindIn(leftGroup, uid);

        public static T FindRight<T>(ProfileSegmentGroup<T> rightGroup, string uid) where T : ProfileSegment => FindIn(rightGroup, uid);

        private static T FindIn<T>(ProfileSegmentGroup<T> group, string uid) where T : ProfileSegment
        {
            if (string.IsNullOrWhiteSpace(uid)) return null;
            return group?.Segments?.FirstOrDefault(x => x?.UID == uid);
        }

        /// <summary>
        /// The segment of either group that comes nearest to the ends of the vertical segment.
        /// </summary>
        public static T FindClosestTo<T>(VerticalFrameSegment vertical, ProfileSegmentGroup<T> leftGroup, ProfileSegmentGroup<T> rightGroup) where T : ProfileSegment
        {
            var line = vertical?.ProfileCurve?.GetCurve();
            if (line == null) return null;
            var ends = new[] { line.GetEndPoint(0), line.GetEndPoint(1) };
            return All(leftGroup?.Segments, rightGroup?.Segments)
                .OrderBy(x => ends.Min(p => x.ProfileCurve.GetCurve().Distance(p))).FirstOrDefault();
        }

        /// <summary>
        /// The segment with an end nearest to the plane.
        /// </summary>
        public static T GetSegmentClosestToPlane<T>(Plane plane, List<T> leftSegments, List<T> rightSegments) where T : ProfileSegment
        {
            return All(leftSegments, rightSegments)
                .OrderBy(x => Math.Min(DistanceToPlane(plane, x.ProfileCurve.GetStartPoint()), DistanceToPlane(plane, x.ProfileCurve.GetEndPoint())))
                .FirstOrDefault();
        }

        private static IEnumerable<T> All<T>(List<T> left, List<T> right) where T : ProfileSegment
        {
            return (left ?? new List<T>()).Concat(right ?? new List<T>()).Where(x => x?.ProfileCurve != null);
        }

        private static double DistanceToPlane(Plane plane, XYZ point) => Math.Abs((point - plane.Origin).DotProduct(plane.Normal));

        /// <summary>
        /// The two curve end points projected onto the plane.
        /// </summary>
        public static void GetCurvePointsOnPlane(out XYZ p0OnPlane, Plane plane, Curve curve, XYZ p0, bool isArc, XYZ p1, out XYZ p1OnPlane)
        {
            p0OnPlane = ProjectionUtils.PointProjectionOnPlane(plane, p0);
            p1OnPlane = ProjectionUtils.PointProjectionOnPlane(plane, p1);
        }

        /// <summary>
        /// The segment of the list, other than exceptSegment, with an end nearest to the plane,
        /// when that end lies on the plane; otherwise null.
        /// </summary>
        public static T GetUnsiplitedSegmentClosestToPlaneCheckIfItTouchesThatPlane<T>(Plane plane, IEnumerable<T> segments, ProfileSegment exceptSegment) where T : ProfileSegment
        {
            var closest = (segments ?? new List<T>()).Where(x => x?.ProfileCurve != null && x != exceptSegment).ToList();
            var segment = GetSegmentClosestToPlane(plane, closest, null);
            if (segment == null) return null;
            double distance = Math.Min(DistanceToPlane(plane, segment.ProfileCurve.GetStartPoint()), DistanceToPlane(plane, segment.ProfileCurve.GetEndPoint()));
            return distance < 0.01 ? segment : null;
        }

        /// <summary>
        /// Moves the segment end nearer to the plane onto the plane, along the segment's line.
        /// onlyShorten (onlyLengthen) leaves the segment as it is when that would lengthen
        /// (shorten) it. A lengthened segment is handed to onLengthened with true when its start
        /// was moved.
        /// </summary>
        public static void ShothenLenghenSegmentToPlane<T>(Plane plane, T segment, bool onlyShorten, bool onlyLengthen,
            Action<T, bool> onLengthened, bool rotateBySlope) where T : ProfileSegment
        {
            var line = segment?.ProfileCurve?.GetLine();
            if (line == null) return;
            var direction = line.Direction;
            double along = direction.DotProduct(plane.Normal);
            if (Math.Abs(along) < 1e-9) return;
            XYZ p0 = line.GetEndPoint(0), p1 = line.GetEndPoint(1);
            bool moveStart = DistanceToPlane(plane, p0) < DistanceToPlane(plane, p1);
            var moved = moveStart ? p0 : p1;
            var onPlane = moved + direction * ((plane.Origin - moved).DotProduct(plane.Normal) / along);
            bool lengthens = moveStart ? (onPlane - p0).DotProduct(direction) < 0 : (onPlane - p1).DotProduct(direction) > 0;
            if (onlyShorten && lengthens || onlyLengthen && !lengthens) return;
            segment.ProfileCurve.SetCurve(moveStart ? Line.CreateBound(onPlane, p1) : Line.CreateBound(p0, onPlane));
            if (lengthens) onLengthened?.Invoke(segment, moveStart);
        }

        /// <summary>
        /// One slot per block member: surplus slots lose their members, missing ones are added by
        /// addEmpty (segment, slot index).
        /// </summary>
        public static void InitializeSegment(ProfileSegment segment, int count, Document doc, Action<ProfileSegment, int> addEmpty)
        {
            var manager = segment?.ProfileCurve?.FramingBeamsMngr;
            if (manager == null) return;
            if (manager.FramingBeams == null) manager.FramingBeams = new List<FramingBeam>();
            while (manager.FramingBeams.Count > count)
            {
                manager.FramingBeams.Last()?.RemoveAll(doc);
                manager.FramingBeams.RemoveAt(manager.FramingBeams.Count - 1);
            }
            for (int i = manager.FramingBeams.Count; i < count; i++)
            {
                addEmpty(segment, i);
            }
        }

        /// <summary>
        /// The members of the segment whose ends come nearest to the plane; the others are given
        /// in remaining.
        /// </summary>
        public static List<FamilyInstance> GetBeamsClosestToPlaneAndRemaining(Plane plane, ProfileSegment segment, Document doc, out List<FamilyInstance> remaining)
        {
            return Split(plane, segment?.ProfileCurve?.GetAllBeams(doc) ?? new List<FamilyInstance>(), out remaining);
        }

        public static List<Element> GetBeamsClosestToPlaneAndRemaining(Plane plane, List<FramingBeam> framingBeams, Document doc)
        {
            var beams = (framingBeams ?? new List<FramingBeam>()).Select(x => x?.GetBeam(doc) as FamilyInstance).Where(x => x != null).ToList();
            return Split(plane, beams, out _).Cast<Element>().ToList();
        }

        private static List<FamilyInstance> Split(Plane plane, List<FamilyInstance> beams, out List<FamilyInstance> remaining)
        {
            double Distance(FamilyInstance x)
            {
                var curve = x.GetLocationCurveCurve();
                return Math.Min(DistanceToPlane(plane, curve.GetEndPoint(0)), DistanceToPlane(plane, curve.GetEndPoint(1)));
            }
            var withCurve = beams.Where(x => x.GetLocationCurveCurve() != null).ToList();
            if (!withCurve.Any())
            {
                remaining = new List<FamilyInstance>();
                return new List<FamilyInstance>();
            }
            double min = withCurve.Min(Distance);
            var closest = withCurve.Where(x => Distance(x) - min < 1e-6).ToList();
            remaining = withCurve.Except(closest).ToList();
            return closest;
        }

        /// <summary>
        /// The top (bottom) plate segment a top cover (bottom pad) segment lies on.
        /// </summary>
        public static ProfileSegment GetAssociatedTopBottomPlateSegmentFromPadOrCover(TotalFrame frame, ProfileSegment segment, StudType plateType)
        {
            var middle = segment?.ProfileCurve?.GetCurve()?.Evaluate(0.5, true);
            if (middle == null) return null;
            List<ProfileSegment> plates = plateType == StudType.TopCover
                ? All(frame.TopLeftProfileSegmentGroup?.Segments, frame.TopRightProfileSegmentGroup?.Segments).Cast<ProfileSegment>().ToList()
                : All(frame.BottomLeftProfileSegmentGroup?.Segments, frame.BottomRightProfileSegmentGroup?.Segments).Cast<ProfileSegment>().ToList();
            return plates.OrderBy(x => x.ProfileCurve.GetCurve().Distance(middle)).FirstOrDefault();
        }
    }
}
