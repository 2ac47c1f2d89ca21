/*
 * Wraps licensing operations as static calls that forward to the NL-suffixed helper methods
 * imported through the static using directive, and opens the configuration and checkout dialogs.
 * Both tool launchers pass ShowMSG to the helper, so any message it reports appears as a warning
 * box.
 */
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.NetworkLicense.SoftwarePotentialTools.Forms;
using System;
using System.Windows.Forms;
using static BelveTra.Revit.NetworkLicense.SoftwarePotentialTools.Hellper;

namespace BelveTra.Revit.Extentions.Licencing
{
    public static class LicencingManager
    {
        public static bool ShowLicButton = false;

        /// <summary>
        /// Returns the dialog's nullable result unchanged, so callers must handle null as well as
        /// true and false.
        /// </summary>
        public static bool? ShowNetworkLicenceConfigurationDialog()
        {
            var dialog = new ConfigurationDialog();
            return dialog.ShowDialog();
        }

        public static void CheckInitalized()
        {
            VerifyStoresInitializedNL();
        }


        public static void InitalizeSharedStorage()
        {
            InitializeSharedLicenseStorageNL();
        }

        public static void ShowCheckOutDialog()
        {
            var dialog = new CheckoutDialog();
            dialog.ShowDialog();
        }


        public static void ShowMSG(string message)
        {
            MessageBoxUtilities.ShowMessage1(message, MessageBoxIcon.Warning, true, false);
        }

        public static void LaunchProtectedTool(Action startMethod)
        {
            // ShowMSG goes in as the message callback, not a direct call.
            LaunchProtectedToolNL(startMethod, ShowMSG);
        }

        public static void ReleaseNetworkLicense()
        {
        }

        public static bool LaunchProtectedToolFunction(Func<bool> startMethod)
        {
            // Returns whatever bool the helper produces for the wrapped function.
            return LaunchProtectedToolNL(startMethod, ShowMSG);
        }
    }
}
