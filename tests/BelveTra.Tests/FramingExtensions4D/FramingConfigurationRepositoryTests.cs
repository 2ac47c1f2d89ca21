/*
 * Writes two serialized configurations and one malformed file into a fresh temp folder, and stores
 * a default name there. It then checks that a repository built on that folder lists both
 * configurations, looks one up by name and picks the named default. The malformed file must be
 * skipped without failing the listing.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FramingConfigurationRepositoryTests
    {
        [Fact]
        public void ConfigurationsAreReadFromTheFolderAndTheNamedDefaultIsChosen()
        {
            // Each run uses its own folder, so no file from an earlier run is read.
            var dir = Path.Combine(Path.GetTempPath(), "f4d-configs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var outer = new XmlConfigurationBase("Outer wall");
                foreach (var c in new[] { outer, new XmlConfigurationBase("Inner wall") })
                    using (var w = File.Create(Path.Combine(dir, c.ConfigurationName + ".xml")))
                        new XmlSerializer(typeof(XmlConfigurationBase)).Serialize(w, c);
                // This file cannot be deserialized, and it must not appear in the names listed
                // below.
                File.WriteAllText(Path.Combine(dir, "broken.xml"), "<not a configuration");
                new DefaultConfigurationNameProvider(dir) { ConfigurationName = "Inner wall" }.Persist();

                var repository = new XmlConfigurationRepositoryBase<XmlConfigurationBase>(dir);

                Assert.Equal(new[] { "Inner wall", "Outer wall" },
                    repository.GetConfigBaseInfo().Select(x => x.ConfigurationName).OrderBy(x => x).ToArray());
                Assert.Equal(outer.GUID, repository.GetConfiguration("Outer wall").GUID);
                // An unknown name gives null rather than an exception.
                Assert.Null(repository.GetConfiguration("Missing"));
                Assert.Equal("Inner wall", repository.GetDefaultConfig().Item.ConfigurationName);
            }
            finally
            {
                // Removes the folder and every file in it, even when an assertion failed.
                Directory.Delete(dir, true);
            }
        }
    }
}
