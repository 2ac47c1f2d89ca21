/*
 * Lets Revit lines act as keys in hashed collections, with equality decided by
 * LineUtils.AreLinesEqual and the hash built from the text of both endpoints.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    public class LineComparer : IEqualityComparer<Line>
    {
        public bool Equals(Line x, Line y)
        {
            return LineUtils.AreLinesEqual(x, y);
        }

        public int GetHashCode(Line obj)
        {
            try
            {
                var epStart = CurveUtils.GetEndPoint(obj, 0);
                var epEnd = CurveUtils.GetEndPoint(obj, 1);
                // Joins the start and end point strings, so lines whose endpoints print alike
                // share a hash.
                return (epStart.ToString() + epEnd.ToString()).GetHashCode();
            }
            catch
            {
            }

            // Reached only when reading an endpoint throws.
            return obj.GetHashCode();
        }
    }
}
