using System;
using System.Globalization;
using System.Linq;

namespace BelveTra.Utilities
{
    /// <summary>
    /// Tolerant comparison and rounding of doubles (lengths in feet, angles in radians).
    /// </summary>
    public static class DoubleUtilities
    {
        public const double Tolerance = 1.0e-6;
        private const int RoundDigits = 6;

        public static bool IsDoublesEqual(this double d1, double d2, double tolerance = Tolerance)
            => Math.Abs(d1 - d2) <= tolerance;

        public static bool IsZero(this double d) => IsDoublesEqual(d, 0);

        public static bool IsNaN(double d) => double.IsNaN(d);

        public static bool IsNegative(double d) => d < 0 && !IsZero(d);

        public static bool IsMoreThenZero(this double d) => d > 0 && !IsZero(d);

        public static bool IsMoreThenZeroAndLessThen(double d, double max)
            => IsMoreThenZero(d) && IsLessAndNotEqual(d, max);

        public static bool IsLessOrEqual(this double d1, double d2) => d1 < d2 || IsDoublesEqual(d1, d2);

        // The optional tolerance keeps BelveTra.Geometry.Extensions.DoubleValueExtensions, which wraps
        // these three, the better match where both namespaces are imported.
        public static bool IsMoreOrEqual(this double d1, double d2, double tolerance = Tolerance)
            => d1 > d2 || IsDoublesEqual(d1, d2, tolerance);

        public static bool IsLessAndNotEqual(this double d1, double d2, double tolerance = Tolerance)
            => d1 < d2 && !IsDoublesEqual(d1, d2, tolerance);

        public static bool IsMoreAndNotEqual(this double d1, double d2, double tolerance = Tolerance)
            => d1 > d2 && !IsDoublesEqual(d1, d2, tolerance);

        /// <summary>
        /// Inclusive: the bounds themselves (within tolerance) are between.
        /// </summary>
        public static bool IsBetween(this double d, double min, double max)
            => IsMoreOrEqual(d, min) && IsLessOrEqual(d, max);

        public static double GetMin(double d1, double d2) => Math.Min(d1, d2);

        public static double GetMin(this double[] values) => values.Min();

        public static double GetMax(double d1, double d2) => Math.Max(d1, d2);

        public static double GetMax(this double[] values) => values.Max();

        /// <summary>
        /// The smallest value above zero; 0 when there is none.
        /// </summary>
        public static double GetMinOnlyPossitive(params double[] values)
            => values.Where(v => IsMoreThenZero(v)).DefaultIfEmpty(0).Min();

        /// <summary>
        /// Trigonometric results within tolerance of zero are returned as exactly zero.
        /// </summary>
        public static double SafeSin(this double angle) => ZeroIfNearZero(Math.Sin(angle));

        public static double SafeCos(this double angle) => ZeroIfNearZero(Math.Cos(angle));

        public static double SafeTan(this double angle) => ZeroIfNearZero(Math.Tan(angle));

        private static double ZeroIfNearZero(double d) => IsZero(d) ? 0 : d;

        /// <summary>
        /// Rounds away the floating point noise below the tolerance.
        /// </summary>
        public static double RoundTruncate(this double d) => Math.Round(d, RoundDigits);

        public static double RoundOff(double d, int digits) => Math.Round(d, digits);

        public static bool Is0Or360Angle(this double angle)
            => IsZero(angle) || IsDoublesEqual(angle, 2 * Math.PI);

        public static bool Is0Or180Or360Angle(double angle)
            => Is0Or360Angle(angle) || IsDoublesEqual(angle, Math.PI);

        public static bool Is90Or270Angle(this double angle)
            => IsDoublesEqual(angle, Math.PI / 2) || IsDoublesEqual(angle, 1.5 * Math.PI);

        public static bool Is90OrMinus90Angle(this double angle)
            => IsDoublesEqual(Math.Abs(angle), Math.PI / 2);

        public static bool Is90Or270AnglePlusOrMinus(this double angle)
            => Is90Or270Angle(Math.Abs(angle));

        /// <summary>
        /// Either sign counts: 0, ±90 or ±180 degrees.
        /// </summary>
        public static bool IsZeroOr90or180Angle(this double angle)
            => IsZero(angle) || IsDoublesEqual(Math.Abs(angle), Math.PI / 2) || IsDoublesEqual(Math.Abs(angle), Math.PI);

        /// <summary>
        /// Accepts both '.' and ',' as the decimal separator.
        /// </summary>
        public static bool TryParse(string s, out double result)
        {
            result = 0;
            return s != null && double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}
