using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Merging lines that lie on one another into single lines.
    /// </summary>
    public static class CurveMergeUtils
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Joins the lines of the list that are parallel, lie on one line and touch or overlap,
        /// into one line each (over the extreme ends, on the first line's position and direction),
        /// repeating until nothing joins any more. Curves that are not lines are kept as they are.
        /// With projectionPlane, the lines are first projected onto it; with normal, an offset
        /// along normal does not keep two lines apart (they are compared as seen along normal).
        /// </summary>
        public static List<Curve> ConnectAllConnectedOrIntersectedParallelCurves(this List<Curve> curves, Plane projectionPlane = null, XYZ normal = null)
        {
            if (curves == null)
            {
                return new List<Curve>();
            }

            XYZ unitNormal = normal != null && !normal.IsZeroLength() ? normal.Normalize() : null;
            var lines = new List<Line>();
            var others = new List<Curve>();
            foreach (var curve in curves.Where(x => x != null))
            {
                if (curve is Line line && line.IsBound)
                {
                    lines.Add(projectionPlane != null ? Project(projectionPlane, line) ?? line : line);
                }
                else
                {
                    others.Add(curve);
                }
            }

            bool joined = true;
            while (joined)
            {
                joined = false;
                for (int i = 0; i < lines.Count && !joined; i++)
                {
                    for (int j = i + 1; j < lines.Count && !joined; j++)
                    {
                        Line merged = TryJoin(lines[i], lines[j], unitNormal);
                        if (merged != null)
                        {
                            lines[i] = merged;
                            lines.RemoveAt(j);
                            joined = true;
                        }
                    }
                }
            }

            var result = new List<Curve>(lines);
            result.AddRange(others);
            return result;
        }

        private static Line TryJoin(Line a, Line b, XYZ unitNormal)
        {
            XYZ direction = a.Direction.Normalize();
            if (!direction.CrossProduct(b.Direction.Normalize()).IsZeroLength() &&
                direction.CrossProduct(b.Direction.Normalize()).GetLength() > Tolerance)
            {
                return null;
            }

            XYZ start = a.GetEndPoint(0);
            foreach (XYZ point in new[] { b.GetEndPoint(0), b.GetEndPoint(1) })
            {
                XYZ offset = point - start;
                XYZ perpendicular = offset - direction * offset.DotProduct(direction);
                if (unitNormal != null)
                {
                    perpendicular -= unitNormal * perpendicular.DotProduct(unitNormal);
                }
                if (perpendicular.GetLength() > Tolerance)
                {
                    return null;
                }
            }

            double a0 = 0;
            double a1 = (a.GetEndPoint(1) - start).DotProduct(direction);
            double b0 = (b.GetEndPoint(0) - start).DotProduct(direction);
            double b1 = (b.GetEndPoint(1) - start).DotProduct(direction);
            double aMin = Math.Min(a0, a1), aMax = Math.Max(a0, a1);
            double bMin = Math.Min(b0, b1), bMax = Math.Max(b0, b1);
            if (Math.Max(aMin, bMin) - Math.Min(aMax, bMax) > Tolerance)
            {
                // a gap between them
                return null;
            }

            double min = Math.Min(aMin, bMin);
            double max = Math.Max(aMax, bMax);
            return Line.CreateBound(start + direction * min, start + direction * max);
        }

        private static Line Project(Plane plane, Line line)
        {
            XYZ Projected(XYZ p) => p - plane.Normal * (p - plane.Origin).DotProduct(plane.Normal);
            XYZ p0 = Projected(line.GetEndPoint(0));
            XYZ p1 = Projected(line.GetEndPoint(1));
            return p0.DistanceTo(p1) > Tolerance ? Line.CreateBound(p0, p1) : null;
        }
    }
}
