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
                // Equality uses a tolerance, so no coordinate-based hash stays consistent with it;
                // every curve shares one hash value and Equals decides.
                hashCode = 0;
            }
            catch
            {
                hashCode = obj.GetHashCode();
            }

            return hashCode;
        }

    }
}
