/*
 * Builds a Revit Color from a hex string of six digits, or eight with a two-digit prefix, reading
 * red, green and blue as consecutive digit pairs.
 */
using Autodesk.Revit.DB;
using System;

namespace BelveTra.ElementUtils.ColorUtilities
{
    public class RevitColorUtils
    {
        public static Color GenerateRevitColor(string hexCode)
        {
            byte r;
            byte g;
            byte b;
            string hexCodeSegment;
            Color color;
            try
            {
                if (hexCode == "")
                    return null;
                if (hexCode.Length == 8)
                {
                    // With eight digits the first two are dropped, so "FF336699" becomes "336699".
                    hexCode = hexCode.Substring(2, 6);
                }

                hexCodeSegment = "";
                hexCodeSegment += hexCode[0];
                hexCodeSegment += hexCode[1];

                // Each pair is parsed as base 16, so "33" gives 51.
                r = Convert.ToByte(hexCodeSegment, 16);

                hexCodeSegment = "";
                hexCodeSegment += hexCode[2];
                hexCodeSegment += hexCode[3];

                g = Convert.ToByte(hexCodeSegment, 16);

                hexCodeSegment = "";
                hexCodeSegment += hexCode[4];
                hexCodeSegment += hexCode[5];

                b = Convert.ToByte(hexCodeSegment, 16);

                color = new Color(r, g, b);
                return color;
            }
            catch { }
            // Null, too short or non-hex input throws inside the try and also ends here with null.
            return null;
        }
    }
}
