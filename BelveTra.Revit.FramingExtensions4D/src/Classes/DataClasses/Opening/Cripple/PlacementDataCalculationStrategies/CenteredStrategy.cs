/*
 * Works out how many cripples fit over a length and where the first one sits so that the group is
 * centered, and returns both with the spacing.
 */
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.PlacementDataCalculationStrategies {
    /// <summary>
    /// Places the cripples as a group centered on the length, the given spacing apart.
    /// </summary>
    public class CenteredStrategy : BaseStrategy, ICalculateCrippleData {
        const double Tolerance = 1e-9;
        readonly double _spacing;

        public CenteredStrategy(double spacing, int fixedNumber, bool useFixedNumber)
            : base(fixedNumber, useFixedNumber) {
            _spacing = spacing;
        }

        public CripplePlacementData CalculateTopCrippleData(double length) {
            int count = GetCount(length, _spacing);
            // The first cripple sits at half the length left over beyond the group's span. For
            // example, length 100 and spacing 16 give 6 cripples spanning 80, so the first sits at
            // 10.
            double startOffset = count > 0 ? (length - (count - 1) * _spacing) / 2 : 0;
            return new CripplePlacementData(count, startOffset, _spacing, length, UseFixedNumber);
        }

        protected override int GetCount(double length, double spacing) {
            if(UseFixedNumber) return FixedNumber;
            // Tolerance stops an exact fit such as 96 / 16 from flooring to 5 through rounding
            // error.
            return Math.Max(0, (int)Math.Floor(length / spacing + Tolerance));
        }
    }
}
