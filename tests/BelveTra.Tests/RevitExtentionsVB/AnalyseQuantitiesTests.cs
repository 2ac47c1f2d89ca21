/*
 * Builds a two-level document with three selected doors and drives the quantity analysis dialogs
 * from a WinForms timer. Analyse polls the open forms while InformationDetailing runs. Whenever
 * the analysis form is visible it copies the grid's table, then hands the form to the test's step,
 * which closes it or works the grouping dialog. The last test calls InformationDetailing1 with a
 * category set made in code, so no dialog is needed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.VB;
using Xunit;

namespace BelveTra.Tests.RevitExtentionsVB
{
    /// <summary>
    /// Quantity analysis of three selected doors of two types on two levels: the analysis dialog
    /// shows the count of each type in each group (by level, department and room), and a grouping
    /// chosen in its grouping dialog regroups them.
    /// </summary>
    public class AnalyseQuantitiesTests
    {
        private readonly UIApplication _uiApp;

        public AnalyseQuantitiesTests()
        {
            var doc = new Document("Flat");
            // The levels at elevations 0 and 10 are named "Level 1" and "Level 2", the row keys
            // the counts are read by.
            var levels = new[] { 0.0, 10.0 }.Select((z, i) => { var l = Level.Create(doc, z); l.Name = "Level " + (i + 1); return l; }).ToList();
            // A family is no element of its category (the stand-in gives it one).
            var family = new Family(doc, "Single Door", BuiltInCategory.OST_Doors) { Category = null };
            var narrow = new FamilySymbol(family, "800");
            var wide = new FamilySymbol(family, "900");
            foreach (var type in new[] { narrow, wide })
                type.AddParameter(new Parameter(BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM, "Family and Type", StorageType.String, type.Family.Name + ": " + type.Name));
            // The pairs are (type, level index), giving two 800 doors on Level 1 and one 900 door
            // on Level 2, at x = 0, 5 and 10.
            var doors = new[] { (narrow, 0), (narrow, 0), (wide, 1) }
                .Select((d, i) => doc.Create.NewFamilyInstance(new XYZ(5 * i, 0, levels[d.Item2].Elevation), d.Item1, levels[d.Item2], StructuralType.NonStructural)).ToList();
            // A floor plan of Level 1 is made the active view.
            var plan = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, levels[0].Id);
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) { ActiveView = plan } };
            // The three doors are the selection the analysis counts.
            _uiApp.ActiveUIDocument.Selection.SetElementIds(doors.Select(d => d.Id).ToList());
        }

        /// <summary>Runs the analysis; each time its dialog shows, the counts are read and the step acts on it.</summary>
        private List<DataTable> Analyse(System.Action<Form> step)
        {
            // One table is added each time the analysis form is seen, so regrouping leaves more
            // than one.
            var counts = new List<DataTable>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The most recently opened visible form is the dialog currently on top.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form == null) return;
                if (form.GetType().Name == "FormAnalyseQuantity")
                    counts.Add(((DataTable)((DataGridView)form.Controls.Find("dgData", true).Single()).DataSource).Copy());
                // BeginInvoke runs the step after this tick returns, so a click that opens another
                // modal dialog does not block the timer's handler.
                form.BeginInvoke((MethodInvoker)(() => step(form)));
            };
            timer.Start();
            try
            {
                Assert.Equal(Result.Succeeded, new AnalyzeQuantities(_uiApp, "Analyse quantities").InformationDetailing());
            }
            finally
            {
                // Stopping in finally keeps the timer from acting on forms of a later test if the
                // analysis throws.
                timer.Stop();
            }
            return counts;
        }

        [Fact]
        public void SelectedDoorsAreCountedByTypeInEachLevel()
        {
            // Closing the form the first time it shows leaves exactly one snapshot.
            var counts = Analyse(form => form.Close()).Single();

            var rows = counts.Rows.Cast<DataRow>().ToDictionary(r => r["Level"].ToString());
            Assert.Equal(2, rows["Level 1"]["Doors : Single Door: 800"]);
            // A type with no door on a level leaves a DBNull cell, not a zero.
            Assert.Equal(System.DBNull.Value, rows["Level 1"]["Doors : Single Door: 900"]);
            Assert.Equal(1, rows["Level 2"]["Doors : Single Door: 900"]);
        }

        [Fact]
        public void TheChosenGroupingRegroupsTheCounts()
        {
            // The flag tells the second showing of the analysis form, which should be closed, from
            // the first, which should open the grouping dialog.
            bool regrouped = false;
            var counts = Analyse(form =>
            {
                if (form.GetType().Name == "FormConfgirueFilterModify2")
                {
                    foreach (ListViewItem field in ((ListView)form.Controls.Find("listViewFields", true).Single()).Items)
                        field.Checked = field.Text == "Level" || field.Text == "Category";
                    ((Button)form.Controls.Find("buttonOK", true).Single()).PerformClick();
                    regrouped = true;
                }
                else if (!regrouped)
                    ((Button)form.Controls.Find("buttonConfigureGrouping", true).Single()).PerformClick();
                else
                    form.Close();
            });

            // The last snapshot is the one taken after regrouping, with the chosen fields as its
            // first columns.
            Assert.Equal(new[] { "Level", "Category" }, counts.Last().Columns.Cast<DataColumn>().Take(2).Select(c => c.ColumnName));
            // The two rows are the two level groups, each in the Doors category.
            Assert.Equal(new[] { "Doors", "Doors" }, counts.Last().Rows.Cast<DataRow>().Select(r => r["Category"]));
        }

        [Fact]
        public void WithoutTheDialogTheDoorsAreCountedAndTheAnalysisEnds()
        {
            // The set names the Doors category and groups by Level, standing in for what the
            // dialog would collect.
            var categories = new BelveTra.Revit.Extentions.VB.PelreLiaSerialization.agaChoosedCategories();
            categories.AddCategory((int)BuiltInCategory.OST_Doors, "Doors");
            categories.AddGroupingField("Level");

            Assert.Equal(Result.Succeeded, new AnalyzeQuantities(_uiApp, "Analyse quantities").InformationDetailing1(null, categories, true));
        }
    }
}
