using System;

namespace BelveTra.Revit.NetworkLicense.Classes
{
    /// <summary>
    /// Expiry of a licence: past its last valid day, or the clock is set back before the day it was
    /// made or last run.
    /// </summary>
    public static class NetworkLicenseExpirationManager
    {
        public static bool IsExpired(DateTime created, DateTime lastRun, DateTime dayValidUntil)
        {
            DateTime today = DateTime.Now.Date;
            return today > dayValidUntil.Date || today < created.Date || today < lastRun.Date;
        }

        public static bool IsMaxLicenseCheckoutTimePassed(DateTime taken, TimeSpan maxCheckoutTime)
        {
            return DateTime.Now - taken > maxCheckoutTime;
        }
    }
}
