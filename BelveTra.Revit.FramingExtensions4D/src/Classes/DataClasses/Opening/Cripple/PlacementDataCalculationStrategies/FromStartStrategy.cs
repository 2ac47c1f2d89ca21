/*
 * Computes top cripple placement starting one spacing in from the start of the span, using the
 * base class's count.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.PlacementDataCalculationStrategies {
    public class FromStartStrategy : BaseStrategy, ICalculateCrippleData {
        readonly double _spacing;

        public FromStartStrategy(CrippleStudManager crippleManager)
            : base(crippleManager.StudCount,
                !crippleManager.DistributeBySpacing) {
            _spacing = crippleManager.TopCrippleStudSpacing;
        }

        #region ICalculateCrippleData Members
        public CripplePlacementData CalculateTopCrippleData(double length) {
            double startDistance = _spacing;
            int crippleCount = GetCount(length, _spacing);
            // In spacing mode a span shorter than one spacing gets no cripples: spacing 16 and
            // length 10 give 0, whatever GetCount returned.
            if(length<_spacing && !UseFixedNumber) crippleCount = 0;

            return new CripplePlacementData(crippleCount, startDistance, _spacing, length,
                UseFixedNumber);
        }
        #endregion
    }
}
