using System;
using System.Globalization;

namespace BelveTra.Utilities
{
    /// <summary>Values written in the regional format of the user.</summary>
    public static class RegionUtils
    {
        public static string GetDateInCurrentShortDateFormate(DateTime date)
        {
            return date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
        }
    }
}
