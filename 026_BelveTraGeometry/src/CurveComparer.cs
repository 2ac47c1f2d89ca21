using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Treats curves as equal when CurveUtils.IsCurvesEqual accepts them at a tolerance of 0.0001.
    /// </summary>
    public class CurveComparer : IEqualityComparer<Curve>
    {
        public bool Equals(Curve x, Curve y)
        {
            return CurveUtils.IsCurvesEqual(x, y, 0.0001);
        }

        public int GetHashCode(Curve obj)
        {
            int hashCode = 0;

            try
            {
                // The hash is built from the end points' text, so equal curves only land in the
                // same bucket when that text matches exactly.
                hashCode = (CurveUtils.GetEndPoint(obj, 0).ToString() + CurveUtils.GetEndPoint(obj, 1).ToString()).GetHashCode();
            }
            catch
            {
                // If the end points cannot be read, the hash falls back to the object's own hash.
                hashCode = obj.GetHashCode();
            }

            return hashCode;
        }

    }
}
