using System;
using BelveTra.Revit.NetworkLicense.Classes;
using Sp.Agent;

namespace BelveTra.Revit.NetworkLicense.SoftwarePotentialTools
{
    /// <summary>
    /// Runs a tool only while the user holds a network licence of the current component;
    /// otherwise the reason is handed to the given message callback and the tool does not run.
    /// </summary>
    public static class Hellper
    {
        public static void LaunchProtectedToolNL(Action startMethod, Action<string> showMessage)
        {
            LaunchProtectedToolNL(() => { startMethod(); return true; }, showMessage);
        }

        public static bool LaunchProtectedToolNL(Func<bool> startMethod, Action<string> showMessage)
        {
            if (!NetworkLicenseManager_Runner.NetworkLicenseManager.CheckLicense(CurrentPackage.Package, CurrentComponent.Component, out string message))
            {
                showMessage(message);
                return false;
            }
            NetworkLicenseManager_Runner.NetworkLicenseManager.ResetTimer();
            return startMethod();
        }

        public static void VerifyStoresInitializedNL()
        {
            InitializeSharedLicenseStorageNL();
        }

        public static void InitializeSharedLicenseStorageNL()
        {
            SpAgent.Configuration.InitializeSharedLicenseStorage();
        }
    }
}
