using System.Collections.Generic;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem
{
    /// <summary>
    /// The dimensions of one pass on the two sides of the element: top or left, bottom or right.
    /// </summary>
    public class DimensionsPair
    {
        public List<DimensionInfo> TopOrLeftDimensions { get; set; } = new List<DimensionInfo>();
        public List<DimensionInfo> BottomOrRightDimensions { get; set; } = new List<DimensionInfo>();
        /// <summary>Dimensions along neither of the view's directions.</summary>
        public List<DimensionInfo> Others { get; set; } = new List<DimensionInfo>();

        public DimensionsPair()
        {
        }

        /// <summary>Both passes together: each side holds the first pair's entries, then the second's.</summary>
        public DimensionsPair(DimensionsPair first, DimensionsPair second)
        {
            TopOrLeftDimensions.AddRange(first.TopOrLeftDimensions);
            TopOrLeftDimensions.AddRange(second.TopOrLeftDimensions);
            BottomOrRightDimensions.AddRange(first.BottomOrRightDimensions);
            BottomOrRightDimensions.AddRange(second.BottomOrRightDimensions);
        }
    }
}
