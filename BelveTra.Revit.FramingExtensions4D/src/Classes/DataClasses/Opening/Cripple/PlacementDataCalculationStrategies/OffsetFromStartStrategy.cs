/*
 * Places top cripples at a fixed spacing from a configured start offset. In spacing mode the count
 * comes from the length left after the offset, passed through the base class's FixCount.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.PlacementDataCalculationStrategies {
    public class OffsetFromStartStrategy : BaseStrategy, ICalculateCrippleData {
        readonly double _spacing;
        readonly double _startOffset;

        public OffsetFromStartStrategy(CrippleStudManager crippleManager)
            : base(crippleManager.StudCount, !crippleManager.DistributeBySpacing) {
            _spacing = crippleManager.TopCrippleStudSpacing;
            _startOffset = crippleManager.StartOffset;
        }

        #region ICalculateCrippleData Members
        public CripplePlacementData CalculateTopCrippleData(double length) {
            return new CripplePlacementData(GetCount(length, _spacing), _startOffset, _spacing, length,
                UseFixedNumber);
        }

        protected override int GetCount(double length, double spacing) {
            if(UseFixedNumber) return base.GetCount(length, spacing);
            // Only the local copy shrinks; CalculateTopCrippleData still passes the full length
            // on. Example: length 60, offset 10, spacing 16 gives floor(50/16) = 3 before
            // FixCount.
            length -= _startOffset;
            int count = (int)System.Math.Floor(length / spacing);
            count = FixCount(length, spacing, count);
            return count;
        }
        #endregion
    }
}
