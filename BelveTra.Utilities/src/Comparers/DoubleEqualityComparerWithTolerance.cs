using System;
using System.Collections.Generic;

namespace BelveTra.Utilities.Comparers
{
    /// <summary>
    /// Doubles are equal when they differ by no more than 10^-precision (by default the
    /// DoubleUtilities tolerance). The hash is taken from the value rounded to precision digits.
    /// </summary>
    public class DoubleEqualityComparerWithTolerance : IEqualityComparer<double>
    {
        private readonly int _precision;
        private readonly double _tolerance;

        public DoubleEqualityComparerWithTolerance() : this(6)
        {
        }

        public DoubleEqualityComparerWithTolerance(int precision)
        {
            _precision = precision;
            _tolerance = Math.Pow(10, -precision);
        }

        public bool Equals(double x, double y) => DoubleUtilities.IsDoublesEqual(x, y, _tolerance);

        public int GetHashCode(double obj) => Math.Round(obj, _precision).GetHashCode();
    }
}
