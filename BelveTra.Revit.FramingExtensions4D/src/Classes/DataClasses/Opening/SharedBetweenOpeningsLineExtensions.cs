using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Joining the header (or sill) lines of neighbouring openings into one shared line.
    /// </summary>
    public static class SharedBetweenOpeningsLineExtensions
    {
        private const double DirectionTolerance = 1e-6;

        /// <summary>
        /// Whether the two lines can become one: the gap between them along the frame's
        /// left-to-right direction is at most the tolerance (overlapping lines always can), and,
        /// with joinOnlySameDirectionLines, they run the same way.
        /// lastInThisVectorIsOriginalOriginIfJoined is not needed for the test (JoinWith uses it).
        /// </summary>
        public static bool CanJoinWith(this SharedBetweenOpenings<Line> line, SharedBetweenOpenings<Line> other, double tolerance,
            XYZ lastInThisVectorIsOriginalOriginIfJoined, FrameVectorBase frameVectors, bool joinOnlySameDirectionLines)
        {
            Line a = line?.SharedItem;
            Line b = other?.SharedItem;
            if (a == null || b == null || frameVectors?.LeftToRight == null)
            {
                return false;
            }

            if (joinOnlySameDirectionLines && !a.Direction.IsAlmostEqualTo(b.Direction, DirectionTolerance))
            {
                return false;
            }

            XYZ axis = frameVectors.LeftToRight.Normalize();
            GetRange(a, axis, out double aMin, out double aMax);
            GetRange(b, axis, out double bMin, out double bMax);
            double gap = Math.Max(aMin, bMin) - Math.Min(aMax, bMax);
            return gap <= tolerance;
        }

        /// <summary>
        /// One line over both: it lies on the line that reaches farthest along
        /// lastInThisVectorIsOriginalOriginIfJoined (the higher header, the lower sill, for
        /// bottom-to-top and its negation) and spans both lines' ends projected onto it. It is shared
        /// between the openings of both, the other's first.
        /// </summary>
        public static SharedBetweenOpenings<Line> JoinWith(this SharedBetweenOpenings<Line> line, SharedBetweenOpenings<Line> other,
            XYZ lastInThisVectorIsOriginalOriginIfJoined, XYZ frameNormal)
        {
            Line a = line.SharedItem;
            Line b = other.SharedItem;

            Line origin = a;
            if (lastInThisVectorIsOriginalOriginIfJoined != null)
            {
                double aLevel = Midpoint(a).DotProduct(lastInThisVectorIsOriginalOriginIfJoined);
                double bLevel = Midpoint(b).DotProduct(lastInThisVectorIsOriginalOriginIfJoined);
                origin = bLevel > aLevel ? b : a;
            }

            XYZ start = origin.GetEndPoint(0);
            XYZ direction = origin.Direction.Normalize();
            var parameters = new[] { a.GetEndPoint(0), a.GetEndPoint(1), b.GetEndPoint(0), b.GetEndPoint(1) }
                .Select(p => (p - start).DotProduct(direction))
                .ToList();
            Line joined = Line.CreateBound(start + direction * parameters.Min(), start + direction * parameters.Max());

            var sharedBetween = new List<string>();
            foreach (var uid in (other.SharedBetween ?? new List<string>()).Concat(line.SharedBetween ?? new List<string>()))
            {
                if (!sharedBetween.Contains(uid))
                {
                    sharedBetween.Add(uid);
                }
            }
            return new SharedBetweenOpenings<Line>(joined, sharedBetween);
        }

        private static XYZ Midpoint(Line line) => (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2;

        private static void GetRange(Line line, XYZ axis, out double min, out double max)
        {
            double p0 = line.GetEndPoint(0).DotProduct(axis);
            double p1 = line.GetEndPoint(1).DotProduct(axis);
            min = Math.Min(p0, p1);
            max = Math.Max(p0, p1);
        }
    }
}
