using System.Collections.Generic;
using BelveTra.Geometry;

namespace BelveTra.SplitExtentions.Models
{
    /// <summary>
    /// Treats two points as equal within a tolerance of 0.0001. A null value, or a null P, is never
    /// equal to anything, not even another null.
    /// </summary>
    public class LayoutSplitPointEqyalityComparer : IEqualityComparer<LayoutSplitPoint>
    {
        public bool Equals(LayoutSplitPoint x, LayoutSplitPoint y)
        {
            if (x != null && x.P != null && y != null && y.P != null &&
                PointUtils.IsTwoPointsEqualByDoubleComparison(x.P, y.P, 0.0001))
            {
                return true;
            }
            else
                return false;
            
        }

        public int GetHashCode(LayoutSplitPoint bx)
        {
            // All points share one hash so that points equal within the tolerance are always compared by Equals.
            return 0;
        }
    }
}
