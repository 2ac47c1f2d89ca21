/*
 * Opens the insertion rules form on a temporary library folder whose default rules file is empty,
 * adds one rule in its grid, groups the tree by rule name through the grouping dialog and saves.
 * RulesConfiguration.Deserialize then reads the saved rules back, and GetRules returns the rule
 * only for windows hosted by walls. The grouping dialog is modal, so a timer answers it while the
 * button click is blocked.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.VB;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.RevitExtentionsVB
{
    /// <summary>
    /// The insertion rules editor: a rule added in the rules form's grid is saved, and the insertion
    /// reads it back for the family types it fits; the grouping chosen in its dialog regroups the tree.
    /// </summary>
    public class ConfigureRulesTests
    {
        [Fact]
        public void ARuleSavedInTheRulesFormIsGivenForItsCategoryAndHostOnly()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            // The library folder has a fixed name under the temp path, and CreateDirectory does
            // nothing if it already exists.
            string library = Path.Combine(Path.GetTempPath(), "RulesLibrary");
            Directory.CreateDirectory(library);
            // The library's default holds no rules; the rules saved before are dropped.
            new RulesConfiguration().Serialize(new DataGridView(), Path.Combine(library, RulesConfiguration.FileName));
            ApplicationData.GetFileName("_" + RulesConfiguration.FileName, true);

            using (var form = new ConfigureRulesForm(uiApp, "Insertion rules", library))
            {
                // Show is modeless, so the test can keep working the form's controls.
                form.Show();
                var grid = (DataGridView)form.Controls.Find("dgData", true).Single();
                // The grid's new-row placeholder is left out of the count.
                Assert.Equal(0, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
                // Rows.Add returns the index of the added row.
                var row = grid.Rows[grid.Rows.Add()];
                row.Cells["Name"].Value = "Socket under window";
                // Category, host type and rule are stored as the enum values' integers.
                row.Cells["Category"].Value = (int)BuiltInCategory.OST_Windows;
                row.Cells["HostType"].Value = (int)HostType.Wall;
                row.Cells["Rule"].Value = (int)ElementInserRulesType.ElementsUnderWindow;
                // The elevation is kept as text and comes back unchanged as the parameter's
                // ValueString.
                row.Cells["Elevation"].Value = "300";
                // Grouping by the rule's name alone: the tree under the root lists the rule names.
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // The dialog is found by its type name, among the visible forms.
                    var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "FormConfgirueFilter");
                    if (dialog == null) return;
                    // The timer stops before acting so the dialog is answered only once.
                    timer.Stop();
                    foreach (ListViewItem field in ((ListView)dialog.Controls.Find("listViewFields", true).Single()).Items)
                        field.Checked = (string)field.Tag == "Name";
                    ((Button)dialog.Controls.Find("buttonOK", true).Single()).PerformClick();
                };
                timer.Start();
                ((Button)form.Controls.Find("buttonConfigureGrouping", true).Single()).PerformClick();
                // The root node is expanded before its children are read.
                var root = ((TreeView)form.Controls.Find("tvFilterData", true).Single()).Nodes[0];
                root.Expand();
                Assert.Equal(new[] { "Socket under window" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                ((Button)form.Controls.Find("buttonSave", true).Single()).PerformClick();
            }

            var rules = RulesConfiguration.Deserialize();
            var windows = Category.GetCategory(doc, BuiltInCategory.OST_Windows);
            // Single fails unless exactly one rule fits the Windows category with wall hosting.
            var rule = rules.GetRules(windows, FamilyHostingBehavior.Wall).Single();
            Assert.Equal(ElementInserRulesType.ElementsUnderWindow, rule.Rule);
            Assert.Equal("Socket under window", rule.RuleParameters.Name);
            Assert.Equal("300", rule.RuleParameters.GetRuleParameter("Elevation").ValueString);
            // The same category with floor hosting and doors with wall hosting both get no rule.
            Assert.Empty(rules.GetRules(windows, FamilyHostingBehavior.Floor));
            Assert.Empty(rules.GetRules(Category.GetCategory(doc, BuiltInCategory.OST_Doors), FamilyHostingBehavior.Wall));
        }
    }
}
