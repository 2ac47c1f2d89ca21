/*
 * Reports a butt connection when the two lines are parallel or antiparallel and the end point lies
 * on the other line; the unjoined variant ignores its element host and runs the same test.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Utilities;
using System;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class EndConnectionChecker : IButtConnectionChecker
    {
        public bool HasConnection(Line mainLine, Line otherLine, XYZ endPoint)
        {
            var angle = mainLine.Direction.AngleTo(otherLine.Direction);
            // Angles of 0 or pi give whole numbers here; a right angle gives 0.5, which fails the
            // rounding check below.
            var angleDividedByPI = angle / Math.PI;
            if (!DoubleUtilities.IsDoublesEqual(angleDividedByPI, Math.Round(angleDividedByPI, 0)))
                return false;
            return LineUtils.IsPointInLine(otherLine, endPoint);
        }

        public bool HasConnectionForUnjoined(Line mainLine, Line otherLine, XYZ endPoint, ElementHost elementHost)
        {
            return HasConnection(mainLine, otherLine, endPoint);
        }
    }
}
