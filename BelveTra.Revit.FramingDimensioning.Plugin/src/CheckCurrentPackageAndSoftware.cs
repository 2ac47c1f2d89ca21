/*
 * Checks that the product's package and software component information loads, and exposes it to
 * the plugin through static members. CurrentPackage's static constructor loads the package
 * definition and finds the installed package from this assembly's location. CurrentComponent's
 * static constructor then looks up the component for CurrentComponentId.Id in both and derives
 * ProgramDataFolder. Reading any static member runs these constructors, so Check is the guarded
 * first access: any load failure surfaces there as a message instead of failing later.
 */
using Ac.Gui.Forms;
using Ac.Products;
using System;
using System.Windows;

namespace BelveTra.Revit.FramingDimensioning.Plugin
{
    class CheckCurrentPackageAndSoftware
    {
        /// <summary>
        /// Reading the four ids forces both static constructors to run, so a true result means
        /// every lookup succeeded and all the static fields are set.
        /// </summary>
        public static bool Check()
        {
            try
            {
                string packageId = CurrentPackage.Package.Definition.Id;
                string installedPackageId = CurrentPackage.InstalledPackage.Id;
                string componentId = CurrentComponent.Component.Definition.Id;
                string installedComponId = CurrentComponent.InstalledComponent.Id;
                return true;
            }
            catch(Exception e)
            {
                // An exception thrown in a static constructor reaches this catch wrapped in
                // TypeInitializationException, and the type stays unusable for the rest of the
                // process, so the message asks for a reinstall rather than a retry.
                MessageBox.Show("Unable to load product information." + Environment.NewLine + "Please try to reinstall this product.");
                ExceptionHandler.Show(e);
                return false;
            }
        }
    }

    class CurrentComponent
    {
        public static Component Component = null;
        public static InstalledComponent InstalledComponent = null;
        public static string ProgramDataFolder = null;

        /// <summary>
        /// The steps run in order, and each one throws if its lookup returned null.
        /// ProgramDataFolder is therefore only set once both the component and the installed
        /// component are found, and it is the "Data" subfolder of the installed ProgramLocation.
        /// </summary>
        static CurrentComponent()
        {
            if (CurrentPackage.Package == null)
                throw new Exception("Failed to load product information for software '" + CurrentComponentId.Id + "')");
            else
                Component = CurrentPackage.Package.Components.GetComponent(CurrentComponentId.Id);

            if (Component == null)
                throw new Exception("Software '" + CurrentComponentId.Id + "' not found in product '" + CurrentPackage.Package.Definition.Id + "')");

            if (CurrentPackage.InstalledPackage == null)
                throw new Exception("Failed to load installed product information for software '" + CurrentComponentId.Id + "')");
            else
                InstalledComponent = CurrentPackage.InstalledPackage.InstalledComponents.GetInstalledComponent(CurrentComponentId.Id);

            if (InstalledComponent == null)
                throw new Exception("Installed Software '" + CurrentComponentId.Id + "' not found in product '" + CurrentPackage.InstalledPackage.Id + "')");

            //init data
            ProgramDataFolder = System.IO.Path.Combine(InstalledComponent.ProgramLocation, "Data");
        }

        internal static void SetBitmapForMainButton(BelveTra.Revit.MenuBuilder.DropDownButton mainButton, bool update)
        {
        }
    }

    class CurrentComponentId
    {
        public static string Id = "CCC";
    }

    class CurrentPackage
    {
        public static Package Package;
        public static InstalledPackageBase InstalledPackage;

        /// <summary>
        /// Throwing here leaves both fields unusable, since any later access to CurrentPackage
        /// rethrows the type-initialization failure.
        /// </summary>
        static CurrentPackage()
        {
            Package = Package.Load();

            if (Package == null)
                throw new Exception("Failed to load product information for software '" + CurrentComponentId.Id + "')");

            // The installed package is matched from the package definition and the location of
            // this executing assembly.
            InstalledPackage = InstalledPackageAnalizer.GetInstalledPackage(Package, System.Reflection.Assembly.GetExecutingAssembly().Location);

            if (InstalledPackage == null)
                throw new Exception("Failed to load installed product information for software '" + CurrentComponentId.Id + "')");
        }

        /// <summary>
        /// Asks the licence manager about this component, using the loaded package and the
        /// installed package.
        /// </summary>
        public static bool CheckLicence()
        {
            return Ac.Products.Licence.Manager.CheckLicence(Package, InstalledPackage, CurrentComponentId.Id);
        }
    }
}
