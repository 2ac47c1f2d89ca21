using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Intersect
{
    /// <summary>
    /// Collects the points where lines meet the edges of a host profile, with both pushed onto
    /// the frame's datum plane. Failures are swallowed and give the points found so far.
    /// </summary>
    public class IntersectManager : IProfileIntersectionProvider
    {
        private readonly List<Curve> _profileCurves = new List<Curve>();

        public FrameDatumPlane DatumPlane { get; }

        public IntersectManager(CurveArray profile, FrameDatumPlane datumPlane)
        {
            DatumPlane = datumPlane;
            if (profile != null)
            {
                foreach (Curve curve in profile)
                {
                    _profileCurves.Add(curve);
                }
            }
        }

        /// <summary>
        /// Points where the line meets the profile; each edge is lengthened at both ends by
        /// lengthenDist first, so a line that just misses a corner still hits. Coincident points
        /// are given once.
        /// </summary>
        public List<XYZ> Intersect(Line line, double lengthenDist = 0)
        {
            var result = new List<XYZ>();
            try
            {
                var onPlane = DatumPlane.PushCurveOnPlane(line);
                if (onPlane == null) return result;

                foreach (var curve in _profileCurves)
                {
                    var edge = lengthenDist > 0 ? curve.LenthenCurve(lengthenDist, lengthenDist) : curve;
                    var points = DatumPlane.PushCurveOnPlane(edge).GetIntersectPointsReal(onPlane);
                    if (points == null) continue;

                    foreach (var point in points)
                    {
                        if (!result.Any(x => x.IsAlmostEqualTo(point)))
                        {
                            result.Add(point);
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// One list of profile hits for each of count unbound lines in the up direction, the
        /// first through startPoint and the next ones spacing apart along the layer surface.
        /// </summary>
        public List<List<XYZ>> Intersect(double count, double spacing, XYZ startPoint, XYZ direction, FrameDatumPlane plane, XYZ upDirection, double lengthenDist = 0)
        {
            var result = new List<List<XYZ>>();
            try
            {
                for (int i = 0; i < (int)count; i++)
                {
                    var point = plane.OffsetPointOnLayerSurface(startPoint, direction, spacing * i);
                    result.Add(Intersect(LineUtils.NewLineUnbound(point, upDirection), lengthenDist));
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Hits of the unbound line through the line's start in the bottom-to-top direction,
        /// ordered bottom to top.
        /// </summary>
        public List<XYZ> GetIntersectionsFromUnboundLine(Line line, XYZ bottomToTop, double lengthenDist = 0)
        {
            var result = Intersect(LineUtils.NewLineUnbound(line.GetEndPoint(0), bottomToTop), lengthenDist);
            result.Sort(new XYZ_ByDirectionComparer(bottomToTop));
            return result;
        }

        /// <summary>
        /// The lowest and the highest hit of the line through the point in the direction; both
        /// are null when the line misses the profile.
        /// </summary>
        public void ProvideIntersection(Document doc, XYZ point, XYZ direction, out XYZ startPoint, out XYZ endPoint)
        {
            var points = Intersect(LineUtils.NewLineUnbound(point, direction));
            points.Sort(new XYZ_ByDirectionComparer(direction));
            startPoint = points.FirstOrDefault();
            endPoint = points.Count > 1 ? points.Last() : null;
        }

        /// <summary>
        /// A stud line that crosses the profile more than twice (points ordered bottom to top)
        /// keeps only its first span: coincident points are merged, then all points after the
        /// second are dropped.
        /// </summary>
        public static void FixMoreThenTwoPointsInStud(List<XYZ> points)
        {
            for (int i = points.Count - 1; i > 0; i--)
            {
                if (points[i].IsAlmostEqualTo(points[i - 1]))
                {
                    points.RemoveAt(i);
                }
            }

            if (points.Count > 2)
            {
                points.RemoveRange(2, points.Count - 2);
            }
        }
    }
}
