using System;

namespace BelveTra.Revit.UnitUtilities.HelperUtilities
{
    public static class UnitsHelperUtils
    {
        /// <summary>
        /// Only text with exactly one apostrophe counts. "4' 6\"" gives "4'", while "6\"" or "4'6'"
        /// gives "0'". A null value throws.
        /// </summary>
        public static string GetFeetsPartFromFeetFractionalInches(this string value)
        {
            // splits the feet and inches and returns the feet value with "'" appended
            // else returns "0'"
            var rtnVal = "0'";
            var valArray = value.Split('\'');
            if (valArray.Length == 2) rtnVal = valArray[0].Trim() + "'";
            return rtnVal;
        }

        public static string GetInchesPartFromFeetFractionalInches(this string value)
        {
            // splits the feet and inches and gets the val in the form of 48-1/2 converts to 49"
            // else returns "0\""
            var rtnVal = "0\"";
            var valArray = value.Split('\'');
            // With no "/", the inches text comes back as written, only trimmed and with hyphens
            // removed. "4' 6\"" gives "6\"".
            if (valArray.Length == 2) {
                // get just the right pot of the feet france string: 4' - 1- 1/2"
                rtnVal = valArray[1].Replace("-", "").Trim();

                // if it has a frac denominator
                if (rtnVal.Contains("/")) {
                    // split teh integer and frac denominator
                    var inchFracDenominator = rtnVal.Split(' ');

                    // if we have an int leading part
                    rtnVal = inchFracDenominator[0].Trim() + "\"";

                    // we have frac denominator
                    if (inchFracDenominator.Length == 2) {
                        // split teh num and denominator
                        var numAndDenominator = inchFracDenominator[1].Split('/');

                        // start values to use
                        double temp = 0.0d;
                        double num = 0.0d;
                        double denom = 0.0d;

                        // check all can be done
                        if (double.TryParse(inchFracDenominator[0].Trim(), out temp)
                            && double.TryParse(numAndDenominator[0].Replace("/", "").Replace("\"", "").Trim(), out num)
                            && double.TryParse(numAndDenominator[1].Replace("/", "").Replace("\"", "").Trim(),
                                out denom)) {
                            // "4'1 1/2\"" gives 1 plus 1/2, which is 1.5.
                            temp += num / denom;
                            // Math.Round rounds halves to the even number, so 1.5 becomes 2 and
                            // 2.5 also becomes 2.
                            temp = Math.Round(temp);
                            rtnVal = $"{(int)temp}\"";
                        }
                    }
                }
            }

            return rtnVal;
        }

        /// <summary>
        /// Strips every ' and " and then needs a whole integer: "12\"" gives 12. Decimals such as
        /// "6.5\"", spaced text such as "4' 6\"", and null all give 0.
        /// </summary>
        public static int RemoveInchFeetSymbol(object value)
        {
            try {
                var stringVal = value.ToString().Replace("'", "").Replace("\"", "").Trim();
                var intVal = 0;
                if (int.TryParse(stringVal, out intVal)) return intVal;
            } catch (Exception) {
                // ignored
            }

            return 0;
        }
    }
}
