/*
 * The test shows that FrameAssemblyConfigurationSystem picks a workshop configuration by name from
 * the saved files instead of prompting. Save writes each DefaultWorkShopmanager as XML into the
 * workshop drawing configuration folder, named after the configuration. The test saves two
 * configurations, records the second one's GUID and name on an assembly, and expects that one
 * back. A string parameter on the wall naming the first configuration must resolve to it, while a
 * blank value must resolve to none. The finally block deletes both files, so other tests never
 * find them.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The workshop configuration an assembly is created or updated with (FrameAssemblyConfigurationSystem):
    /// the one the assembly or its host names is taken without asking, even when several are saved.
    /// </summary>
    public class AssemblyConfigurationResolutionTests
    {
        /// <summary>
        /// Creates the folder if it is missing and names the file after the configuration plus
        /// ".xml". The configuration is returned so its GUID can be recorded on an assembly.
        /// </summary>
        private static DefaultWorkShopmanager Save(string name)
        {
            var config = new DefaultWorkShopmanager { ConfigurationName = name };
            string folder = GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath();
            Directory.CreateDirectory(folder);
            using (var writer = File.CreateText(Path.Combine(folder, name + ".xml")))
                new XmlSerializer(typeof(DefaultWorkShopmanager)).Serialize(writer, config);
            return config;
        }

        [Fact]
        public void TheConfigurationTheAssemblyOrItsHostTypeNamesIsTakenWithoutAPrompt()
        {
            using (var model = new FramedWallModel("Configured wall", 2))
            {
                var doc = model.Doc;
                // A second saved configuration means the assembly's choice is not the only
                // candidate, so a lookup that just took the sole file would fail.
                Save("Shop A");
                var shopB = Save("Shop B");
                try
                {
                var assembly = AssemblyInstance.Create(doc, new List<ElementId> { model.Wall.Id }, model.Wall.Category.Id);
                // Stores the configuration's GUID and name on the assembly; the system reads them
                // back from there when it resolves the assembly's configuration.
                new FrameAssemblyInfo(new GuidAndName(shopB.GUID, "Shop B")).Perist(assembly);
                var system = new FrameAssemblyConfigurationSystem(doc);

                Assert.Equal("Shop B", system.GetAssemblyConfigFramingTools(assembly).ConfigurationName);

                // The host's "Smart Assembly Configuration" parameter names one; blank names none.
                var parameter = new Parameter("Smart Assembly Configuration", StorageType.String, "Shop A");
                model.Wall.AddParameter(parameter);
                Assert.Equal("Shop A", system.GetPredefinedAssemblyConfigurationFromTypeParameter(model.Wall).ConfigurationName);
                // A value holding only a space counts as blank, so no configuration is named.
                parameter.Set(" ");
                Assert.Null(system.GetPredefinedAssemblyConfigurationFromTypeParameter(model.Wall));
                }
                finally
                {
                    // The files are deleted even when an assertion throws, so a failed run leaves
                    // no configurations behind.
                    File.Delete(Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "Shop A.xml"));
                    File.Delete(Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "Shop B.xml"));
                }
            }
        }
    }
}
