/*
 * Maps a license-type text to one of three installation kinds through a static method; the
 * instance constructor does nothing.
 */
namespace BelveTra.Revit.Extentions
{
    using System;
    using System.Windows;
    using BelveTra.Utilities;

    public class InstallationTypeManager
    {
        public enum InstallationType
        {
            /// <summary>
            /// Simple is the fallback value, not a parsed name.
            /// </summary>
            Simple,
            Power,
            Free
        }

        public InstallationTypeManager()
        {
        }

        /// <summary>
        /// Case-insensitive match on the enum names; any other text, including null, gives Simple.
        /// </summary>
        public static InstallationTypeManager.InstallationType GetInstallationType(string licenseTypeString)
        {
            try
            {
                // A null string throws here and the catch makes it Simple.
                licenseTypeString = licenseTypeString.ToLower();
                // Both sides are lowercased, so "POWER" or "Power" becomes "power" and gives
                // Power. Text padded with spaces, such as " power", matches nothing.
                if (licenseTypeString == Enum.GetName(typeof(InstallationTypeManager.InstallationType), InstallationTypeManager.InstallationType.Power).ToLower())
                {
                    return InstallationTypeManager.InstallationType.Power;
                }

                if (licenseTypeString == Enum.GetName(typeof(InstallationTypeManager.InstallationType), InstallationTypeManager.InstallationType.Free).ToLower())
                {
                    return InstallationTypeManager.InstallationType.Free;
                }
            }
            catch
            {
            }
            // Reached either when no name matched or when an exception was caught.
            return InstallationTypeManager.InstallationType.Simple;
        }
    }
}
