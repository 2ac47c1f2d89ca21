/*
 * Reports whether a GDI+ font family supports each of five styles, with one extension method per
 * style. Each method asks FontFamily.IsStyleAvailable and treats any exception as the style being
 * unavailable, so callers get a bool instead of an error.
 */
using System;
using System.Drawing;

namespace BelveTra.Utilities.Extensions
{
    public static class FontFamilyExtensions
    {
        public static Boolean IsBoldAvailable(this FontFamily fontFamily)
        {
            try
            {
                return fontFamily.IsStyleAvailable(FontStyle.Bold);
            }
            catch
            {
            }

            // Reached only when IsStyleAvailable threw. The exception is discarded and false is
            // returned, the same pattern used by the other four style checks.
            return false;
        }

        public static Boolean IsRegularAvailable(this FontFamily fontFamily)
        {
            try
            {
                return fontFamily.IsStyleAvailable(FontStyle.Regular);
            }
            catch
            {
            }

            return false;
        }

        public static Boolean IsItalicAvailable(this FontFamily fontFamily)
        {
            try
            {
                return fontFamily.IsStyleAvailable(FontStyle.Italic);
            }
            catch
            {
            }

            return false;
        }

        public static Boolean IsStrikeoutAvailable(this FontFamily fontFamily)
        {
            try
            {
                return fontFamily.IsStyleAvailable(FontStyle.Strikeout);
            }
            catch
            {
            }

            return false;
        }

        public static Boolean IsUnderlineAvailable(this FontFamily fontFamily)
        {
            try
            {
                return fontFamily.IsStyleAvailable(FontStyle.Underline);
            }
            catch
            {
            }

            return false;
        }
    }
}
