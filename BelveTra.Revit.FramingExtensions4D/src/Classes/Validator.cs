using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes
{
    /// <summary>
    /// Static class with methods for validation of user entered values.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Method for validation of positive value.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="rp">The Revit rule parameter info.</param>
        /// <returns>Error, if values validation wasn't success fully. Otherwise, returns empty string.</returns>
        public static string ValidateDoubleValuePossitive(Document doc, RuleParameterExtended rp)
        {
            string error = null;

            try
            {
                ValidateDoubleValuePossitive(doc, rp, out error);
            }
            catch
            {
                // ignored
            }

            return error;
        }

        /// <summary>
        /// Method for validation of double value.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="rp">The Revit rule parameter info.</param>
        /// <returns>Error, if values validation wasn't success fully. Otherwise, returns empty string.</returns>
        public static string ValidateDouble(Document doc, RuleParameterExtended rp)
        {
            string error = null;

            try
            {
                ValidateDouble(doc, rp, out error);
            }
            catch
            {
                // ignored
            }

            return error;
        }

        /// <summary>
        /// Method for validation of possitive double value.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="rp">The Revit rule parameter info.</param>
        /// <param name="error">Out parameter. Error, if values validation wasn't success fully. Otherwise, returns empty string.</param>
        /// <returns>The entered value.</returns>
        private static double ValidateDoubleValuePossitive(Document doc, RuleParameterExtended rp, out string error)
        {
            error = null;
            // The sentinel is passed as the fallback value. If the same value comes back, the text
            // did not parse as a number.
            Double value = -9.912399e6;
            Double doubleValue = rp.GetValueDoubleFromDoubleForValidation(doc, value);

            if (DoubleUtilities.IsDoublesEqual(doubleValue,
                value))
            {
                error = Localization.GetString("messageEnterNumericValue");
            }

            // This check runs after the numeric one. Because the sentinel is negative, unparsable
            // input ends with the positive-value message, which overwrites the numeric one.
            if (doubleValue < 0)
            {
                error = Localization.GetString("messageEnterPossitiveNumericValue");
            }

            return doubleValue;
        }

        /// <summary>
        /// Method for validation of double value.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="rp">The Revit rule parameter info.</param>
        /// <param name="error">Out parameter. Error, if values validation wasn't success fully. Otherwise, returns empty string.</param>
        /// <returns>The entered value.</returns>
        public static double ValidateDouble(Document doc, RuleParameterExtended rp, out string error)
        {
            error = null;
            Double value = -9.912399e6;
            Double doubleValue = rp.GetValueDoubleFromDoubleForValidation(doc, value);

            if (DoubleUtilities.IsDoublesEqual(doubleValue,
                value))
            {
                error = Localization.GetString("messageEnterNumericValue");
            }

            return doubleValue;
        }

        /// <summary>
        /// Method for validation of angle.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="rp">The Revit rule parameter info.</param>
        /// <returns>Error, if values validation wasn't success fully. Otherwise, returns empty string.</returns>
        public static string ValidateAngle(Document doc, RuleParameterExtended rp)
        {
            string error = null;

            try
            {
                // The same sentinel is used for angle text. Angle values are in radians.
                Double value = -9.912399e6;
                Double doubleValue = rp.GetAngleValueDoubleFromDoubleOfFractional(doc, value);

                if (DoubleUtilities.IsDoublesEqual(doubleValue,
                    value))
                {
                    error = Localization.GetString("messageEnterNumericValue");
                }

                // Later checks overwrite earlier ones, so an unparsable entry reports the 0–90
                // degree range message, not the numeric one.
                if (doubleValue < 0)
                {
                    error = Localization.GetString("messageEnterPossitiveNumericValue");
                }

                // The upper bound is exclusive. For example, 90° (π/2 ≈ 1.5708) is rejected and
                // 89.9° is accepted.
                if (DoubleUtilities.IsMoreOrEqual(doubleValue, Math.PI / 2))
                {
                    error = Localization.GetString("messageValueMustBeBetween0And90Degree");
                }
            }
            catch
            {
                //ignore
            }

            return error;
        }
    }
}
