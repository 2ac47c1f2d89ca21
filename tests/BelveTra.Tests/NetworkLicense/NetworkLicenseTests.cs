/*
 * Tests the network licence manager: a licence check with no licence files, the pause of idle
 * release while a modeless tool is registered, and how PackageComparer matches a licence package
 * to the product. The first test points XDG_DATA_HOME at a new, empty temporary folder, so the
 * local application data folder holds no licence data. It restores the old value in finally so
 * other tests see the environment unchanged.
 */
using System;
using System.IO;
using Ac.Products;
using BelveTra.Revit.NetworkLicense;
using BelveTra.Revit.NetworkLicense.Classes;
using Xunit;

namespace BelveTra.Tests.NetworkLicense
{
    public class NetworkLicenseTests
    {
        [Fact]
        public void WithoutLicenceFilesTheCheckRefusesAndAsksForTheLicencePath()
        {
            string localData = Path.Combine(Path.GetTempPath(), "nl-" + Guid.NewGuid().ToString("N"));
            string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localData);
            try
            {
                bool licensed = new NetworkLicenseManager().CheckLicense(CurrentPackage.Package, CurrentComponent.Component, out string message);

                Assert.False(licensed);
                // The message is still an unresolved string key in $(...) form.
                Assert.Equal("$(messageConfigureLicencePath)", message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
            }
        }

        [Fact]
        public void IdleReleaseIsPausedWhileAModelessToolIsRegisteredOnce()
        {
            NetworkLicenseManager_Runner.AddModlessForm("NL.Tool");
            // Registering the same name twice counts once, so a single remove afterwards ends the
            // running state.
            NetworkLicenseManager_Runner.AddModlessForm("NL.Tool");
            Assert.True(NetworkLicenseManager_Runner.ModlessToolIsRunning);

            NetworkLicenseManager_Runner.RemoveModlessForm("NL.Tool");

            Assert.False(NetworkLicenseManager_Runner.ModlessToolIsRunning);
        }

        /// <summary>
        /// Builds a package with id P and solution Revit fixed, varying only the owner and the
        /// component ids, so each assertion below changes one thing.
        /// </summary>
        private static Package Product(string owner, params string[] componentIds)
        {
            var package = new Package { Definition = new PackageDefinition { Id = "P", Owner = owner, Solution = "Revit" } };
            foreach (string id in componentIds)
                package.Components.Add(new Component { Definition = new ComponentDefinition { Id = id, Name = id + "Name" } });
            return package;
        }

        [Fact]
        public void LicenceFileIsForTheProductOnlyWhenDefinitionAndComponentsMatch()
        {
            Package product = Product("BelveTra", "A", "B");

            // The list overload is true when any entry matches. Component order does not matter,
            // since B,A matches A,B.
            Assert.True(PackageComparer.IsEqual(new System.Collections.Generic.List<Package> { Product("Other", "A", "B"), Product("BelveTra", "B", "A") }, product));
            Assert.False(PackageComparer.IsEqual(Product("Other", "A", "B"), product));
            // A missing component, a different component id or a null package each give a
            // mismatch.
            Assert.False(PackageComparer.IsEqual(Product("BelveTra", "A"), product));
            Assert.False(PackageComparer.IsEqual(Product("BelveTra", "A", "C"), product));
            Assert.False(PackageComparer.IsEqual((Package)null, product));
        }
    }
}
