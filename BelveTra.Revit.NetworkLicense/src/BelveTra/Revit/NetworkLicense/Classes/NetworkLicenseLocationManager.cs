using System.IO;
using Ac.Mui;
using BelveTra.Revit.NetworkLicense.Classes.Util;
using BelveTra.Revit.NetworkLicense.SerializableObjects;

namespace BelveTra.Revit.NetworkLicense.Classes
{
    /// <summary>
    /// Where the shared licence file is: checks that it can be reached and stores the folder the
    /// user chose in the local user licence.
    /// </summary>
    public static class NetworkLicenseLocationManager
    {
        public static bool CheckLicensePath(UserLicence userLicense, out string message)
        {
            return CheckLicensePath(userLicense?.LicensePath, out message);
        }

        /// <summary>
        /// True when the file is there; otherwise the message tells why it cannot be reached.
        /// </summary>
        public static bool CheckLicensePath(string licensePath, out string message)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(licensePath))
                message = Localization.GetString("messageConfigureLicencePath");
            else if (!File.Exists(licensePath))
                message = NewtorkUtilities.IsNetworkAvailable()
                    ? string.Format(Localization.GetString("messageLicenceFileCouldNotBeOpened"), Path.GetFileName(licensePath))
                    : Localization.GetString("messageNoNetwork");
            return message.Length == 0;
        }

        public static void SetNetworkLicenceLocation(UserLicence userLicense, string licenseFolder)
        {
            userLicense.LicensePath = Path.Combine(licenseFolder, NetworkLicenseManager.FileName_Licence);
            NetworkLicenseManager.SaveUserLicense(userLicense);
        }
    }
}
