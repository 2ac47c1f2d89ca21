using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions;
using Xunit;
using Category = BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions.Category;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The parameter definitions of the library (an XML file): the check finds a definition not yet
    /// created, the creation binds each one as a shared parameter to its categories, and the check
    /// then passes; the creation from the library's text files (the parameter creator form in its
    /// auto-run mode) binds the value columns of an "SP_A_" table as shared parameters to the
    /// category its name holds.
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
    
        [Fact]
        public void ValueColumnsOfTheLibraryTextTablesAreCreatedForTheirCategory()
        {
            string file = Path.Combine(Path.GetTempPath(), "SP_A_Walls.-2000011.txt");
            File.WriteAllLines(file, new[] { "Guid\tType ID\tFire class\tU value", "g1\t1\tEI60\t0.2" });
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            // What CreateParametersFromTxt runs for each "SP_A_" file of the library, behind its
            // progress window (Ac's WPF window, whose members do not load under Mono); the project
            // has no walls yet.
            var form = new GeneralParameterCreatorForm(uiApp, "", true, 0) { DisableButtons = true, InsertOnlyYellowFieldsToConfigure = true, dataReader = { UseProjectInfoFilter = true }, CreateParametersToolTips = true, AutoRun = true };
            form._elementsList = new List<Element>();
            form.dataReader.OpenFileFromString(file);
            Assert.Equal(System.Windows.Forms.DialogResult.OK, form.ShowDialog());

            var created = new List<string>();
            var bindings = doc.ParameterBindings.ForwardIterator();
            while (bindings.MoveNext())
                created.Add(bindings.Key.Name + ": " + string.Join(",", ((ElementBinding)bindings.Current).Categories.Cast<Autodesk.Revit.DB.Category>().Select(c => c.Name)));
            Assert.Equal(new[] { "Fire class: Walls", "U value: Walls" }, created.OrderBy(n => n));
            Assert.True(form.CreateProjectParametersRun);
        }
    }
}
