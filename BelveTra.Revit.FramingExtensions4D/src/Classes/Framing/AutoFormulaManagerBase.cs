/*
 * Supplies spreadsheet-style helpers (not, and, or, Iif, guarded trigonometry, rounding and
 * tolerant comparisons) and angle constants in radians, which derived formula classes call as
 * plain static functions. Each helper is an ordinary method, so every argument is evaluated before
 * the call. As a result and, or and Iif never short-circuit, and both branches of an Iif are
 * always computed. This is why the trigonometry helpers map invalid results to 0 rather than
 * relying on unused branches being skipped.
 */
using BelveTra.Geometry;
using BelveTra.Utilities;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public class AutoFormulaManagerBase
    {
        /// <summary>
        /// Right angle in radians. Is90 compares against it with a tolerance rather than exact
        /// equality.
        /// </summary>
        protected static double _90 = Math.PI / 2;
        protected static double _45 = Math.PI / 4;
        protected static double _65 = 1.13446401;
        protected static double _180 = Math.PI;

        /// <summary>
        /// The @ is only the verbatim-identifier prefix, so callers write not(...).
        /// </summary>
        public static bool @not(bool expression)
        {
            return !expression;
        }

        /// <summary>
        /// Unlike the ?: operator, left and right are both already computed here. For example,
        /// Iif(x == 0, 0, 1 / x) still evaluates 1 / x, which in double arithmetic gives infinity
        /// for x = 0 rather than throwing.
        /// </summary>
        public static double Iif(bool cond, double left, double right)
        {
            return cond ? left : right;
        }

        /// <summary>
        /// When the IsValid extension rejects the Math.Sin result, the caller gets 0 instead. For
        /// example, Math.Sin(double.PositiveInfinity) is NaN.
        /// </summary>
        public static double sin(double argument)
        {
            var sinValue = Math.Sin(argument);
            if (sinValue.IsValid())
                return sinValue;
            else
                return 0;
        }

        /// <summary>
        /// Same guard as sin, applied to Math.Cos. A formula that divides by cos therefore divides
        /// by 0 when the cosine is rejected.
        /// </summary>
        public static double cos(double argument)
        {
            var sinValue = Math.Cos(argument);
            if (sinValue.IsValid())
                return sinValue;
            else
                return 0;
        }

        /// <summary>
        /// Math.Tan(Math.PI / 2) is a very large finite number rather than infinity, because π/2 is
        /// not exact in double. Whether it passes depends on IsValid.
        /// </summary>
        public static double tan(double argument)
        {
            var sinValue = Math.Tan(argument);
            if (sinValue.IsValid())
                return sinValue;
            else
                return 0;
        }

        public static double abs(double argument)
        {
            return Math.Abs(argument);
        }

        /// <summary>
        /// Floor, not truncation: rounddown(-1.2) is -2 and rounddown(1.8) is 1.
        /// </summary>
        public static double rounddown(double argument)
        {
            return Math.Floor(argument);
        }

        /// <summary>
        /// Overloads take two to five operands. All of them are evaluated before the call, so an
        /// earlier operand cannot guard a later one.
        /// </summary>
        public static bool or(bool expression1, bool expression2)
        {
            return expression1 || expression2;
        }
        public static bool or(bool expression1, bool expression2, bool expression3)
        {
            return expression1 || expression2 || expression3;
        }
        public static bool or(bool expression1, bool expression2, bool expression3, bool expression4)
        {
            return expression1 || expression2 || expression3 || expression4;
        }
        public static bool or(bool expression1, bool expression2, bool expression3, bool expression4, bool expression5)
        {
            return expression1 || expression2 || expression3 || expression4 || expression5;
        }
        /// <summary>
        /// Overloads take two to nine operands and, as with or, do not short-circuit across
        /// arguments.
        /// </summary>
        public static bool and(bool expression1, bool expression2)
        {
            return expression1 && expression2;
        }

        public static bool and(bool expression1, bool expression2, bool expression3)
        {
            return expression1 && expression2 && expression3;
        }
        public static bool and(bool expression1, bool expression2, bool expression3, bool expression4)
        {
            return expression1 && expression2 && expression3 && expression4;
        }
        public static bool and(bool expression1, bool expression2, bool expression3, bool expression4, bool expression5)
        {
            return expression1 && expression2 && expression3 && expression4 && expression5;
        }
        public static bool and(bool expression1, bool expression2, bool expression3, bool expression4, bool expression5, bool expression6)
        {
            return expression1 && expression2 && expression3 && expression4 && expression5 && expression6;
        }
        public static bool and(bool expression1, bool expression2, bool expression3, bool expression4, bool expression5, bool expression6, bool expression7)
        {
            return expression1 && expression2 && expression3 && expression4 && expression5 && expression6 && expression7;
        }
        public static bool and(bool expression1, bool expression2, bool expression3, bool expression4, bool expression5, bool expression6, bool expression7, bool expression8)
        {
            return expression1 && expression2 && expression3 && expression4 && expression5 && expression6 && expression7 && expression8;
        }
        public static bool and(bool expression1, bool expression2, bool expression3, bool expression4, bool expression5, bool expression6, bool expression7, bool expression8, bool expression9)
        {
            return expression1 && expression2 && expression3 && expression4 && expression5 && expression6 && expression7 && expression8 && expression9;
        }

        /// <summary>
        /// Uses the tolerance-based IsZero extension, so a tiny nonzero value can count as zero.
        /// </summary>
        public static bool IsZero(double value)
        {
            return value.IsZero();
        }

        /// <summary>
        /// Tolerant comparison with _90, so a value such as 1.5707963 still counts as a right
        /// angle.
        /// </summary>
        public static bool Is90(double value)
        {
            return value.IsDoublesEqual(_90);
        }

        /// <summary>
        /// Same tolerant equality as Is90, but against an arbitrary second value.
        /// </summary>
        public static bool IsEqual(double value, double otherValue)
        {
            return value.IsDoublesEqual(otherValue);
        }
    }
}
