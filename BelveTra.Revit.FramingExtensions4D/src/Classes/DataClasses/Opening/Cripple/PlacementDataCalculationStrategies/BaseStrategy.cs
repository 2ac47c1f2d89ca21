using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.PlacementDataCalculationStrategies {
    /// <summary>
    /// Count rules shared by the placement strategies: a fixed number when asked for, else as many
    /// spacings as fit in the length.
    /// </summary>
    public abstract class BaseStrategy {
        const double Tolerance = 1e-9;

        protected BaseStrategy(int fixedNumber, bool useFixedNumber) {
            FixedNumber = fixedNumber;
            UseFixedNumber = useFixedNumber;
        }

        public int FixedNumber { get; }
        public bool UseFixedNumber { get; }

        protected virtual int GetCount(double length, double spacing) {
            if(UseFixedNumber) return FixedNumber;
            return FixCount(length, spacing, (int)Math.Floor(length / spacing + Tolerance));
        }

        /// <summary>
        /// A cripple that would land on the end of the length is dropped, and the count is never
        /// negative.
        /// </summary>
        protected int FixCount(double length, double spacing, int count) {
            if(count > 0 && Math.Abs(length - count * spacing) < Tolerance) count--;
            if(count < 0) count = 0;
            return count;
        }
    }
}
