using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements.ByCategory;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.Rules;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Insertion by category: with a rule "socket under window" for windows saved, the wall-hosted
    /// socket type gets that rule, and Insert places a socket under the window, on the room side of
    /// its wall, at the rule's elevation.
    /// </summary>
    public class InsertByCategoryTests
    {
        [Fact]
        public void InsertPlacesTheSocketTypeUnderTheWindow()
        {
            var doc = new Document("Flat");
            Level level = Level.Create(doc, 0);
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), new WallType(doc) { Name = "Brick", Width = 0.66 }.Id, level.Id, 10, 0, false, false);
            var p = new[] { new XYZ(0, -0.33, 0), new XYZ(20, -0.33, 0), new XYZ(20, -10, 0), new XYZ(0, -10, 0) };
            new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])), 0, 10);
            var window = doc.Create.NewFamilyInstance(new XYZ(5, 0, 3), new FamilySymbol(new Family(doc, "Window", BuiltInCategory.OST_Windows), "1200"), wall, level, StructuralType.NonStructural);
            var sockets = new Family(doc, "Socket", BuiltInCategory.OST_ElectricalFixtures);
            sockets.AddParameter(new Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, "Host", StorageType.Integer, (int)FamilyHostingBehavior.Wall));
            var socket = new FamilySymbol(sockets, "Double");

            var rules = new DataGridView();
            var configuration = new RulesConfiguration { Rules = new System.Data.DataTable() };
            configuration.SetDataSource(ref rules);
            var rule = rules.Rows[rules.Rows.Add()];
            rule.Cells["Name"].Value = "Socket under window";
            rule.Cells["Category"].Value = (int)BuiltInCategory.OST_Windows;
            rule.Cells["HostType"].Value = (int)HostType.Wall;
            rule.Cells["Rule"].Value = (int)ElementInserRulesType.UnderWindowsPower;
            rule.Cells["Elevation"].Value = "1";
            configuration.Serialize(rules, null);

            // What Insert runs for a type row: its rules for the related category and host, the
            // first one chosen, placed by RulesMain at the related elements. (The insert form itself
            // shows Ac's WPF progress window first, which does not load under Mono.)
            var typeInfo = new ElementInfoCS(socket);
            var controller = new FamilySymbolController { RelatedCategory = window.Category };
            controller.SetRulesConfiguration(ref typeInfo, socket.GetFamilyHostingBehavior());
            var typeRules = (List<RulesConfigurationItem>)typeInfo.AdditionalProperties.GetValue(FamilySymbolController.ConfigurationRulesList_ParameterName);
            Assert.Equal("Socket under window", typeRules.Single().RuleName);
            typeInfo.AddOrRefreshAdditionalProperty(FamilySymbolController.SelectedConfigurationRule_ParameterName, typeRules[0]);
            Assert.True(new RulesMain(typeInfo, new List<ElementInfoCS> { new ElementInfoCS(window) }).InsertElements());

            var placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(f => f.Symbol.Id == socket.Id);
            Assert.Equal(wall.Id, placed.Host.Id);
            Assert.Equal(5, ((LocationPoint)placed.Location).Point.X, 6);
            Assert.Equal(1, placed.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), 6);
        }
    }
}
