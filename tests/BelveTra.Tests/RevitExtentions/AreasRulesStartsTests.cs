using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Calculate.Areas;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The areas rules dialog and the two updates as their starts run them, on a 10 × 8 ft room with a door and
    /// a window in its wall and a slab under it: the room's parameters and the floor material chosen in the
    /// dialog are saved with the rules, and the updates write the room's openings area and floor levels.
    /// </summary>
    [Collection("Modal dialogs")]
    public class AreasRulesStartsTests
    {
        /// <summary>A door or window type of the given size whose body reaches into the room from its wall.</summary>
        private static FamilyInstance Opening(Document doc, Wall wall, BuiltInCategory category, double x, double width, double height)
        {
            var type = new FamilySymbol(new Family(doc, category.ToString(), category), width + "x" + height);
            type.AddParameter(new Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM, "Width", StorageType.Double, width));
            type.AddParameter(new Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM, "Height", StorageType.Double, height));
            var c = new[] { new XYZ(-width / 2, -0.6, 0), new XYZ(width / 2, -0.6, 0), new XYZ(width / 2, 0.6, 0), new XYZ(-width / 2, 0.6, 0) };
            type.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(c[i], c[(i + 1) % 4])).ToList()) }, XYZ.BasisZ, height));
            return doc.Create.NewFamilyInstance(new XYZ(x, -0.5, 0), type, wall, null, StructuralType.NonStructural);
        }

        [Fact]
        public void TheRulesChosenInTheDialogAreUsedByTheUpdatesOfAreasAndFloorLevels()
        {
            var (doc, uiApp, _, wall, room) = AreasCalculatorTests.RoomWithWall();
            foreach (string name in new[] { "Openings Area", "Floor Level", "Floor Rough Level" })
                room.AddParameter(new Parameter(new InternalDefinition { Name = name, DataType = name == "Openings Area" ? SpecTypeId.Area : SpecTypeId.Length }, StorageType.Double, 0.0));

            // A 1 ft slab under the room, its top 0.5 ft above the room's level, 0.1 ft of screed on concrete.
            var floorType = new FloorType(doc) { Name = "Slab" };
            floorType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
            {
                new CompoundStructureLayer(0.1, MaterialFunctionAssignment.Finish1, Material.Create(doc, "Screed")),
                new CompoundStructureLayer(0.9, MaterialFunctionAssignment.Structure, Material.Create(doc, "Concrete")),
            }));
            var floor = new Floor(doc);
            floor.ChangeTypeId(floorType.Id);
            var f = new[] { new XYZ(-1, -1, -0.5), new XYZ(11, -1, -0.5), new XYZ(11, 9, -0.5), new XYZ(-1, 9, -0.5) };
            floor.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(f[i], f[(i + 1) % 4])).ToList()) }, XYZ.BasisZ, 1));
            Opening(doc, wall, BuiltInCategory.OST_Doors, 3, 3, 7);
            Opening(doc, wall, BuiltInCategory.OST_Windows, 7, 4, 4);

            // The rules saved earlier are dropped first.
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("_AreasCalculator5.xml", true);
            string[] rules = null;
            EventHandler choose = null;
            choose = (s, e) =>
            {
                FormExtendedRuleParameters form = Application.OpenForms.OfType<FormExtendedRuleParameters>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= choose;
                RuleParameter Rule(string name) => form.dgData.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["RuleParameter"].Value as RuleParameter).Single(r => r?.Name == name);
                rules = form.dgData.Rows.Cast<DataGridViewRow>().Select(r => (r.Cells["RuleParameter"].Value as RuleParameter)?.Name).ToArray();
                // What the value's pick list sets for each of the room's parameters.
                Rule(AreasCalculator.RoomParameter_RuleParameterName).DataSource.SelectedDisplayName = "Openings Area";
                Rule(AreasCalculator.RoomParameter4FloorAltitudeTop_RuleParameterName).DataSource.SelectedDisplayName = "Floor Level";
                Rule(AreasCalculator.RoomParameter4FloorAltitudeRough_RuleParameterName).DataSource.SelectedDisplayName = "Floor Rough Level";
                Rule(AreasCalculator.FloorsMaterial_RuleParameterName).DataSource.ValueStrings = new List<string> { "Concrete" };
                ((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
            };
            Application.Idle += choose;
            Result configured = new AreasCalculator(uiApp, "Areas rules").Configuration();
            Application.Idle -= choose;

            Assert.Equal(Result.Succeeded, configured);
            Assert.Contains(AreasCalculator.IncludedDoors_RuleParameterName, rules);
            // The updates read the saved rules: the door (3 × 7) and window (4 × 4) of the room are summed into its
            // openings area; its floor level is the slab's top, its rough level the top of the concrete.
            Assert.Equal(Result.Succeeded, new AreasCalculator(uiApp, "Update areas").CommandUpdateArea());
            Assert.Equal(37.0, room.LookupParameter("Openings Area").AsDouble(), 6);
            Assert.Equal(Result.Succeeded, new AreasCalculator(uiApp, "Update floor elevations").CommandUpdateFloorElevations());
            Assert.Equal(0.5, room.LookupParameter("Floor Level").AsDouble(), 6);
            Assert.Equal(0.4, room.LookupParameter("Floor Rough Level").AsDouble(), 6);
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("_AreasCalculator5.xml", true);
        }
    }
}
