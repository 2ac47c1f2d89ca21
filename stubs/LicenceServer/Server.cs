// Stand-in for the product licence server asked by Ac.Products.Licence.Manager: no server is
// reachable here, so every request for a licence is refused.
namespace LicenceServer
{
    public static class Server
    {
        public static bool RequestLicence(string packageId, string componentId, out string message)
        {
            message = "No licence for '" + componentId + "' of product '" + packageId + "': the licence server refuses.";
            return false;
        }
    }
}
