namespace Ac.Products.Licence
{
    /// <summary>
    /// Asks the licence server for a licence of one component of an installed package.
    /// </summary>
    public static class Manager
    {
        public static bool CheckLicence(Package package, InstalledPackageBase installedPackage, string componentId)
        {
            return LicenceServer.Server.RequestLicence(package.Definition.Id, componentId, out string message);
        }
    }
}
