/*
 * Converts a DateTime's time of day into seconds since midnight and ignores the date; any result
 * under one minute is replaced by 3600.
 */
using System;

namespace BelveTra.Revit.NetworkLicense.Classes
{
    public class NetworkLicenseTimeSpanManager
    {

        public static int GetTimeStampInSecondsForDate(DateTime time)
        {
            int hours = time.Hour, minutes = time.Minute, seconds = time.Second, hoursSeconds = hours * 60 * 60, minSeconds = minutes * 60;
            seconds += hoursSeconds + minSeconds;
            // For example, 10:30:15 gives 36000 + 1800 + 15 = 37815, while 00:00:30 gives 30,
            // which becomes 3600.
            if (seconds < 60)
            {
                seconds = 3600;
            }
            return seconds;
        }


    }
}
