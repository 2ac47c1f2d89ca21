/*
 * Turns an Orientation value into a compass label for display. It joins localized short captions
 * for north, west, south and east in the same letter order as the value's name, so N maps to one
 * caption, NW to two and NNW to three. Each lookup passes the enum's own name as the second
 * argument to Localization.GetString. If any lookup throws, the exception is swallowed and the
 * method returns the plain enum name. INVALID, and any value without a case, also return the plain
 * enum name.
 */
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    public static class OrientationUtis
    {
        /// <summary>
        /// The enum name computed here is both the second argument of every lookup and the value
        /// returned when no case returns or a lookup throws. For example, SE returns the south
        /// caption followed by the east caption.
        /// </summary>
        public static string GetTranslated(Orientation orientation)
        {
            string result = orientation.ToString();
            // An exception in any one of the two or three concatenated lookups abandons that whole
            // label, so no partially translated string is returned.
            try
            {
                switch (orientation)
                {
                    case Orientation.N:
                        return Localization.GetString("globalCaptionNorthShort", result);

                    case Orientation.NW:
                        return Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionWestShort", result);

                    // Three-letter directions follow the name literally, so NNW repeats the north
                    // caption before the west caption.
                    case Orientation.NNW:
                        return Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionWestShort", result);

                    case Orientation.WNW:
                        return Localization.GetString("globalCaptionWestShort", result) +
                               Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionWestShort", result);

                    case Orientation.W:
                        return Localization.GetString("globalCaptionWestShort", result);

                    // WSW starts and ends with the west caption, mirroring the letters W, S, W in
                    // that order.
                    case Orientation.WSW:
                        return Localization.GetString("globalCaptionWestShort", result) +
                               Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionWestShort", result);

                    case Orientation.SW:
                        return Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionWestShort", result);

                    case Orientation.SSW:
                        return Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionWestShort", result);

                    case Orientation.S:
                        return Localization.GetString("globalCaptionSouthShort", result);

                    case Orientation.SSE:
                        return Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionEastShort", result);

                    case Orientation.SE:
                        return Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionEastShort", result);

                    case Orientation.ESE:
                        return Localization.GetString("globalCaptionEastShort", result) +
                               Localization.GetString("globalCaptionSouthShort", result) +
                               Localization.GetString("globalCaptionEastShort", result);

                    case Orientation.E:
                        return Localization.GetString("globalCaptionEastShort", result);

                    case Orientation.ENE:
                        return Localization.GetString("globalCaptionEastShort", result) +
                               Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionEastShort", result);

                    case Orientation.NE:
                        return Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionEastShort", result);

                    case Orientation.NNE:
                        return Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionNorthShort", result) +
                               Localization.GetString("globalCaptionEastShort", result);

                    // INVALID has no caption, so it leaves the switch and returns the text
                    // "INVALID".
                    case Orientation.INVALID:
                        break;
                }
            }
            catch
            {
            }
            // Reached only for INVALID, for a value with no case, or after a caught exception;
            // each case that matches returns from inside the switch.
            return result;
        }
    }
}
