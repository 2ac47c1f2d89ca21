using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions;
using Xunit;
using Category = BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions.Category;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The parameter definitions of the library (an XML file): the check finds a definition not yet
    /// created, the creation binds each one as a shared parameter to its categories, and the check
    /// then passes.
    /// </summary>
    public class ParameterDefinitionsTests
    {
        [Fact]
        public void DefinitionsOfTheLibraryAreCreatedAndThenFoundByTheCheck()
        {
            string library = Path.Combine(Path.GetTempPath(), "ParameterDefinitionsLibrary");
            Directory.CreateDirectory(library);
            var definitions = new ParameterDefinitions
            {
                Parameters = new List<ParameterDefinition>
                {
                    new ParameterDefinition { Name = "Heat loss", Categories = new List<Category> { new Category { Id = BuiltInCategory.OST_Walls }, new Category { Id = BuiltInCategory.OST_Windows } } }
                }
            };
            using (var stream = File.Create(Path.Combine(library, "iModelParameters.xml")))
                new XmlSerializer(typeof(ParameterDefinitions)).Serialize(stream, definitions);
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            var parameters = ParameterDefinitions.DeserializeXml(uiApp, library, "iModelParameters.xml", "T4R_SharedParameters.txt");
            string message = null;
            Assert.False(parameters.CheckParameters(out DataTable missing, ref message));
            Assert.Equal("0_NotCreated", missing.Rows.Cast<DataRow>().Single()["NotFoundType"]);

            parameters.CreateParametersFromXml(uiApp);

            Assert.True(parameters.CheckParameters(out missing, ref message));
            BelveTra.ElementUtils.SharedParameterUtils.GetParametersDefinition(doc.ParameterBindings, "Heat loss", out CategorySet categories);
            Assert.Equal(new[] { "Walls", "Windows" }, categories.Cast<Autodesk.Revit.DB.Category>().Select(c => c.Name).OrderBy(n => n));
        }
    }
}
