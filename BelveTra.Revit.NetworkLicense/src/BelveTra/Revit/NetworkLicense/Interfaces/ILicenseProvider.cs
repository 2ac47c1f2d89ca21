using Ac.Products;

namespace BelveTra.Revit.NetworkLicense.Interfaces
{
    /// <summary>
    /// Takes, releases and checks a licence seat for a component of a package.
    /// </summary>
    public interface ILicenseProvider
    {
        bool GetLicense(Package package, Component component);
        void ReleaseLicense(bool fromIdle, Package package, Component component, bool showRealeasingMessage = true, bool showMessage = true);
        bool CheckLicense(Package package, Component component, out string message);
    }
}
