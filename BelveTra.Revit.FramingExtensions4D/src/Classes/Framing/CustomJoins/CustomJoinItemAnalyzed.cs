using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    /// <summary>
    /// One member to place for an item of a custom joint: the item and its beam symbol, its order
    /// in the joint and in its group, and where it sits from the joint's zero point.
    /// </summary>
    public class CustomJoinItemAnalyzed
    {
        public CustomJoinItemWithType Item { get; set; }
        public FamilySymbolAndDimensionData Symbol { get; set; }

        /// <summary>
        /// Order of the member in the whole joint, from 0.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Order of the member within its item's count, from 1.
        /// </summary>
        public int IndexInGroup { get; set; }

        public XYZ TranslationFromZeroXAxis { get; set; }
        public XYZ TranslationFromXAxisToYAxis { get; set; }
        public JoinItemRotatedPositionType IsExternalInternal { get; set; } = JoinItemRotatedPositionType.Center;

        public CustomJoinItemAnalyzed()
        {
        }
    }
}
