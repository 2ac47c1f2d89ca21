using Ac.Products;

namespace BelveTra.Revit.NetworkLicense
{
    /// <summary>
    /// The product and software the licence is for, read from the product file beside the
    /// assemblies, as the plug-in's own copies do.
    /// </summary>
    public static class CurrentComponentId
    {
        public static string Id = "CCC";
    }

    public static class CurrentPackage
    {
        public static Package Package = Package.Load();
    }

    public static class CurrentComponent
    {
        public static Component Component = CurrentPackage.Package?.Components.GetComponent(CurrentComponentId.Id);
    }
}
