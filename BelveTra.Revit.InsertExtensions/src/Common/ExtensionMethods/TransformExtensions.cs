/*
 * Maps a line through a transform by transforming its two endpoints and rebuilding a bound line,
 * keeping start and end order; a null line comes back as null.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Common.ExtensionMethods
{
    public static class TransformExtensions
    {
        public static Line OfLine(this Transform transform, Line line)
        {
            if (line == null)
            {
                return line;
            }

            return Line.CreateBound(transform.OfPoint(line.GetEndPoint(0)), transform.OfPoint(line.GetEndPoint(1)));
        }
    }
}
