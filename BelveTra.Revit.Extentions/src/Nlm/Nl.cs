using Ac.Products;
using BelveTra.Revit.NetworkLicense.Classes;

namespace BelveTra.Revit.Extentions.Nlm
{
	/// <summary>
	/// Licence check of a command start: a product licence from the licence server, else a seat of
	/// the network licence.
	/// </summary>
	public static class Nl
	{
		public static bool CheckLicence(Package package, InstalledPackageBase installedPackage, Component component, string componentId)
		{
			if (Ac.Products.Licence.Manager.CheckLicence(package, installedPackage, componentId))
				return true;
			return NetworkLicenseManager_Runner.NetworkLicenseManager.GetLicense(package, component);
		}

		/// <summary>
		/// Restarts the idle time after which the network licence is released.
		/// </summary>
		public static void ResetTimer(Package package)
		{
			NetworkLicenseManager_Runner.NetworkLicenseManager.ResetTimer();
		}
	}
}
