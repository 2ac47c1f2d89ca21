using Ac.Products;
using System;

namespace BelveTra.Revit.SortAndCope
{
    /// <summary>
    /// This software's component of the product, read as 012's copies read theirs: every missing
    /// piece throws from the static constructor rather than leaving a null field behind.
    /// </summary>
    class CurrentComponent
    {
        public static Component Component = null;
        public static InstalledComponent InstalledComponent = null;

        static CurrentComponent()
        {
            Component = CurrentPackage.Package.Components.GetComponent(CurrentComponentId.Id);
            if (Component == null)
                throw new Exception("Software '" + CurrentComponentId.Id + "' not found in product '" + CurrentPackage.Package.Definition.Id + "')");

            InstalledComponent = CurrentPackage.InstalledPackage.InstalledComponents.GetInstalledComponent(CurrentComponentId.Id);
            if (InstalledComponent == null)
                throw new Exception("Installed Software '" + CurrentComponentId.Id + "' not found in product '" + CurrentPackage.InstalledPackage.Id + "')");
        }
    }

    class CurrentComponentId
    {
        public static string Id = "SAC";
    }

    class CurrentPackage
    {
        public static Package Package;
        public static InstalledPackageBase InstalledPackage;

        /// <summary>
        /// Resolves the installed package from this assembly's own location.
        /// </summary>
        static CurrentPackage()
        {
            Package = Package.Load();
            if (Package == null)
                throw new Exception("Failed to load product information for software '" + CurrentComponentId.Id + "')");

            InstalledPackage = InstalledPackageAnalizer.GetInstalledPackage(Package, System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (InstalledPackage == null)
                throw new Exception("Failed to load installed product information for software '" + CurrentComponentId.Id + "')");
        }
    }
}
