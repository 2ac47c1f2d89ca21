/*
 * Extension methods for Revit Line: endpoints, center, moving, a plane-side test, a parameter from
 * distance, and a point-on-line test. Moving always builds a new Line through MoveLine or
 * Line.CreateUnbound.
 */
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Geometry.Extensions
{
    public static class LineExtensions
    {
        /// <summary>
        /// This comparer is created once in the static constructor. Only IsPointLine uses it.
        /// </summary>
        private static readonly IEqualityComparer<double> _doubleEqualityComparer;

        static LineExtensions()
        {
            _doubleEqualityComparer = new DoubleEqualityComparerWithTolerance();
        }

        public static IEnumerable<XYZ> GetEnds(this Line line)
        {
            // A null line yields an empty sequence. Otherwise the start point comes first, then
            // the end point.
            if (line == null)
            {
                yield break;
            }

            yield return line.GetEndPoint(0);
            yield return line.GetEndPoint(1);
        }

        public static XYZ Center(this Line line)
            => LineUtils.GetCenter(line);

        public static Line MoveTo(this Line line, XYZ point)
        {
            // A bound line is moved so that its center lands on point. An unbound line has no
            // center, so its Origin is moved to point instead, and the direction is kept.
            if (line.IsBound)
            {
                var vector = point - line.Center();
                return line.MoveBy(vector);
            }
            else
            {
                var vector = point - line.Origin;
                return line.MoveUnboundBy(vector);
            }
        }

        public static Line MoveBy(this Line line, XYZ vector)
            => LineUtils.MoveLine(line, vector);

        public static Line MoveUnboundBy(this Line line, XYZ vector)
            => Line.CreateUnbound(line.Origin + vector, line.Direction);

        /// <summary>
        /// Checks whether line's ends are on different plane sides
        /// </summary>
        public static bool IsIntersectingPlane(this Line line, Plane plane)
        {
            int s1 = PlaneUtils.PointSideOfPlane(plane, line.GetEndPoint(0));
            int s2 = PlaneUtils.PointSideOfPlane(plane, line.GetEndPoint(1));

            // Any difference between the two side codes counts, whatever code PointSideOfPlane
            // gives to an end lying on the plane.
            return s1 != s2;
        }

        /// <summary>
        /// This is the distance from the start point divided by the length. For example, a length
        /// of 10 and a point 4 from the start give 0.4. The value has no sign, so a point behind
        /// the start also gives a positive result.
        /// </summary>
        public static double EvaluatePoint(this Line line, XYZ point)
            => (point - line.GetEndPoint(0)).GetLength() / line.Length;

        /// <summary>
        /// The point is on the line when its distance to the line equals 0 under the comparer's
        /// tolerance.
        /// </summary>
        public static bool IsPointLine(this Line line, XYZ point)
            => _doubleEqualityComparer.Equals(line.Distance(point), 0);

        public static void DrawLines(this List<Line> curves, Document doc)
        {
            foreach (var curve in curves)
            {
                curve.DrawCurve(doc);
            }
        }
    }
}
