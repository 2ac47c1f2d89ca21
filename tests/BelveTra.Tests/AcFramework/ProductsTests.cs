/*
 * Tests the plugin's product set-up through reflection: CurrentComponent and CurrentPackage are
 * reached by name rather than referenced. The first test runs CurrentComponent's static
 * initialisation and reads its public static Component and ProgramDataFolder fields. It then looks
 * for an installed package in an empty folder. The second test invokes a static parameterless
 * method and checks its boxed result.
 */
using System;
using System.IO;
using System.Reflection;
using Ac.Products;
using Xunit;

namespace BelveTra.Tests.AcProducts
{
    /// <summary>Product information and the licence check, through 012's CurrentPackage and CurrentComponent.</summary>
    public class ProductsTests
    {
        private static readonly Assembly Plugin = typeof(BelveTra.Revit.FramingDimensioning.Plugin.LocalizationManager).Assembly;

        /// <summary>
        /// Finds a public static parameterless method on a type of the plugin namespace and invokes
        /// it without arguments. GetType with true throws if the type is missing, and the result
        /// comes back boxed.
        /// </summary>
        private static object Call(string type, string method) =>
            Plugin.GetType("BelveTra.Revit.FramingDimensioning.Plugin." + type, true).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, null);

        [Fact]
        public void ShippedProductFileLoadsTheComponentAndAMissingOneGivesNoInstallation()
        {
            // As StartUp.OnStartup does (Check() itself shows WPF messages, which Mono lacks).
            Type current = Plugin.GetType("BelveTra.Revit.FramingDimensioning.Plugin.CurrentComponent", true);
            // Forces the type initialiser to run before the fields are read. A later call does not
            // run it again.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(current.TypeHandle);
            Assert.Equal("CCC", ((Component)current.GetField("Component").GetValue(null)).Definition.Id);
            var dataFolder = (string)current.GetField("ProgramDataFolder").GetValue(null);
            // The data folder is expected to be the Data subfolder beside the plugin assembly
            // file.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(Plugin.Location), "Data"), dataFolder);

            // A new folder named by a GUID holds no files, so an assembly path inside it points at
            // nothing installed and GetInstalledPackage is expected to give null.
            string empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            Assert.Null(InstalledPackageAnalizer.GetInstalledPackage(Package.Load(), Path.Combine(empty, Path.GetFileName(Plugin.Location))));
        }

        [Fact]
        public void LicenceCheckIsRefused()
        {
            // The boxed result is compared with false, so the call must return a bool false rather
            // than null.
            Assert.Equal(false, Call("CurrentPackage", "CheckLicence"));
        }
    }
}
