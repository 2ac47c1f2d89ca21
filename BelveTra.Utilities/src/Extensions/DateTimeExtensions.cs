/*
 * Compares two DateTime values down to whole seconds, ignoring milliseconds, smaller ticks and
 * Kind. For example, 10:00:00.1 and 10:00:00.9 on the same day are equal.
 */
using System;

namespace BelveTra.Utilities.Extensions
{
    public static class DateTimeExtensions
    {
        public static bool AreEqual(this DateTime t1, DateTime t2)
        {
            return t1.Date.Year == t2.Date.Year && t1.Date.Month == t2.Date.Month && t1.Date.Day == t2.Date.Day &&
                   t1.TimeOfDay.Hours == t2.TimeOfDay.Hours && t1.TimeOfDay.Minutes == t2.TimeOfDay.Minutes &&
                   t1.TimeOfDay.Seconds == t2.TimeOfDay.Seconds;
        }
    }
}
