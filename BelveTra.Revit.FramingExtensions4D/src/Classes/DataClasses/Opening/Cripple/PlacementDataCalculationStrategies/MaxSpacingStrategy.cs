/*
 * Spreads top or bottom cripples evenly over the span. In spacing mode it counts how many studs
 * fit and turns that into an equal spacing no larger than the configured one. It then hands the
 * placement to CenteredStrategy.
 */
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.PlacementDataCalculationStrategies {
    public class MaxSpacingStrategy : BaseStrategy, ICalculateCrippleData {
        double _spacing;
        readonly bool _distributeBySpacing;

        public MaxSpacingStrategy(CrippleStudManager crippleManager, bool isBottom = false)
            : base(crippleManager.StudCount, !crippleManager.DistributeBySpacing) {
            _spacing = crippleManager.TopCrippleStudSpacing;
            _distributeBySpacing = crippleManager.DistributeBySpacing;
            // A bottom strategy replaces the top spacing with the bottom spacing.
            if(isBottom) _spacing = crippleManager.BottomCrippleStudSpacing;
        }

        #region ICalculateCrippleData Members
        public CripplePlacementData CalculateTopCrippleData(double length) {
            int crippleCount = GetCount(length, _spacing);
            if(crippleCount == 0 && !UseFixedNumber) crippleCount = 1;
            double spacing = length / crippleCount;
            return new CenteredStrategy(spacing, FixedNumber, UseFixedNumber).CalculateTopCrippleData(length);
        }

        protected override int GetCount(double length, double spacing) {
            if(UseFixedNumber) return base.GetCount(length, spacing);
            // Floor plus one makes the derived spacing smaller than the configured one: length 50
            // and spacing 16 give 4 studs at 12.5.
            int count = (int)Math.Floor(length / spacing) + 1;
            if(count < 0) count = 0;
            return count;
        }

        #endregion

    }
}
