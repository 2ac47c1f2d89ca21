/*
 * Tests whether a point from the main line meets the other line at one of its ends. The point is
 * projected onto the plane through the other line's start, using the given normal. The result is
 * true only if the projection lies on that line and matches one of its two end points.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    public class LConnectionChecker
    {
        public static bool HasConnection(Line mainLine, Line otherLine, XYZ endPointOnMainLine, XYZ normal)
        {
            XYZ otherLineProjected = ProjectionUtils.PointProjectionOnPlane(
                              Plane.CreateByNormalAndOrigin(normal, otherLine.GetEndPoint(0)),
                              endPointOnMainLine);

            if (LineUtils.IsPointInLine(otherLine, otherLineProjected))
            {
                // A projection that falls inside the line but on neither end means the lines cross
                // mid-span, which counts as no L connection.
                return PointUtils.IsTwoPointsEqual(otherLine.GetEndPoint(0), otherLineProjected)
                     || PointUtils.IsTwoPointsEqual(otherLine.GetEndPoint(1), otherLineProjected);
            }

            return false;
        }
    }
}
