using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Calculate.Areas;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The areas rules dialog as its start opens it, on a model with a room:
    /// the room's parameters chosen for the areas and floor levels are saved with the rules, where the
    /// update commands read them.
    /// </summary>
    [Collection("Modal dialogs")]
    public class AreasRulesStartsTests
    {
        [Fact]
        public void TheRoomParametersChosenInTheRulesDialogAreSaved()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            var p = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 8, 0), new XYZ(0, 8, 0) };
            var room = new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])), 0, 9);
            foreach (string name in new[] { "Openings Area", "Floor Level", "Floor Rough Level" })
                room.AddParameter(new Parameter(new InternalDefinition { Name = name, DataType = name == "Openings Area" ? SpecTypeId.Area : SpecTypeId.Length }, StorageType.Double, 0.0));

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
                ((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
            };
            Application.Idle += choose;
            Result configured = new AreasCalculator(uiApp, "Areas rules").Configuration();
            Application.Idle -= choose;

            Assert.Equal(Result.Succeeded, configured);
            Assert.Contains(AreasCalculator.IncludedDoors_RuleParameterName, rules);
            RuleParameterSet saved = RuleParameterSet.Deserialize("_AreasCalculator5.xml");
            Assert.Equal("Openings Area", saved.GetRuleParameter(AreasCalculator.RoomParameter_RuleParameterName).DataSource.SelectedDisplayName);
            Assert.Equal("Floor Rough Level", saved.GetRuleParameter(AreasCalculator.RoomParameter4FloorAltitudeRough_RuleParameterName).DataSource.SelectedDisplayName);
            BelveTra.Utilities.AppDomainUtils.ApplicationData.GetFileName("_AreasCalculator5.xml", true);
        }
    }
}
