using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    public class SortMarkTests
    {
        [Fact]
        public void ElementsOfOneTypeShareAMarkNumberedInTheOrderAlongX()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            Level level = Level.Create(doc, 0);
            var family = new Family(doc, "Desk", BuiltInCategory.OST_Furniture);
            var a = new FamilySymbol(family, "A");
            var b = new FamilySymbol(family, "B");
            // Types along X: A at 3, B at 1, A at 2, B at 5.
            var placed = new[] { (a, 3.0), (b, 1.0), (a, 2.0), (b, 5.0) }
                .Select(p => doc.Create.NewFamilyInstance(new XYZ(p.Item2, 0, 0), p.Item1, level, StructuralType.NonStructural)).ToList();
            foreach (var fi in placed)
                fi.AddParameter(new Parameter("Mark", StorageType.String));

            // The configuration goes through its XML form, as it is read from its file.
            var config = new SMConfig();
            config.ParamsNumberBy.Add(config.PredefinedParameters.ParameterTypeName);
            config.ParamsSortBy.Add(config.PredefinedParameters.ParameterPositionX);
            config.Mark.Add(new SMMarkPart(config.PredefinedParameters.ParameterSortMarkNumber, 2, 1, "D-", "", false, "", 0, 0, 0));
            config = SMConfig.DeSerialize(config.Serialize(), "Mark");

            SMNumbering.SortMarkElements(new DocumentContainer(uiApp), placed.Cast<Element>().ToList(), config, out List<Element> sorted);

            Assert.Equal(new[] { placed[1], placed[2], placed[0], placed[3] }, sorted);
            Assert.Equal(new[] { "D-02", "D-01", "D-02", "D-01" }, placed.Select(x => x.LookupParameter("Mark").AsString()));
        }
    }
}
