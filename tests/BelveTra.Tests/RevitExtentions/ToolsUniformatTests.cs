/*
 * Opens the Modify elements window modally on two casework instances and uses its grid menu to
 * classify them. The classification file in a temp library folder lists four codes, and only E2010
 * carries the casework category number. When the hub is shown, a deferred step selects a Mark cell
 * and clicks the flat Uniformat menu item. That click blocks in the classification form's own
 * modal loop, where an Idle handler selects the E2010 row and presses OK. Once the menu call
 * returns, both Marks are read and the hub is closed from code, so ModifyElementsModal reports
 * Cancelled even though the writes have already happened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls;
using BelveTra.Revit.Extentions.UniformatClasificationReader.Forms;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Uniformat classification from the Modify elements grid: with a Mark cell of one cabinet
    /// selected, the grid's "Uniformat" menu item opens the classification file of the library
    /// folder (only the rows of the cabinets' category shown); the row picked there writes its code
    /// to the Mark of every cabinet of the grid.
    /// </summary>
    public class ToolsUniformatTests
    {
        [Fact]
        public void ThePickedCodeIsWrittenToTheCabinets()
        {
            string library = Path.Combine(Path.GetTempPath(), "h21uniformat");
            Directory.CreateDirectory(library);
            // Each tab-separated line holds a code, a description, a number and a category value.
            // Only E2010's last column holds the casework category, so it is the row the form
            // should list for the cabinets.
            File.WriteAllLines(Path.Combine(library, "UniformatClassifications.txt"), new[]
            {
                "E\tEquipment and Furnishings\t1\t", "E20\tFurnishings\t2\t", "E2010\tFixed Furnishings\t3\t" + (int)BuiltInCategory.OST_Casework, "C\tInteriors\t1\t",
            });
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var symbol = new FamilySymbol(new Family(doc, "Cabinet", BuiltInCategory.OST_Casework), "600");
            var cabinets = new[] { 0.0, 5.0 }.Select(x => doc.Create.NewFamilyInstance(new XYZ(x, 0, 0), symbol, level, StructuralType.NonStructural)).ToList();
            foreach (FamilyInstance cabinet in cabinets)
                cabinet.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, ""));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            // Both cabinets are selected, so the grid holds two rows and the code can reach both.
            uiApp.ActiveUIDocument.Selection.SetElementIds(cabinets.Select(c => c.Id).ToList());

            var runner = new Runner(uiApp, "Modify elements");
            // Marking the Mark parameter as a default column gives the grid the "Mark" column
            // whose cell is selected below.
            runner.FormDefaultParameters = new List<ParameterInfo> { new ParameterInfo(cabinets[0].get_Parameter(BuiltInParameter.ALL_MODEL_MARK), true) };
            string[] written = null;
            // The handler acts only on visible classification forms. If the E2010 row is not there
            // yet, FirstOrDefault returns null and the next Idle tries again.
            EventHandler pick = (s, e) =>
            {
                foreach (UniformatClassificationForm form in Application.OpenForms.OfType<UniformatClassificationForm>().Where(f => f.Visible).ToList())
                {
                    DataGridView grid = form.Controls.Find("dataGridView", true).OfType<DataGridView>().First();
                    DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => "E2010".Equals(r.Cells[form.Column_Code].Value));
                    if (row == null) continue;
                    grid.ClearSelection();
                    row.Cells[form.Column_Code].Selected = true;
                    form.Controls.Find("buttonOK", true).OfType<Button>().Single().PerformClick();
                }
            };
            // BeforeShowModal hands over the hub before it is shown. BeginInvoke then defers the
            // clicks until its modal loop is running.
            runner.BeforeShowModal = hub => hub.Shown += (s, e) => hub.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    DataGridView grid = hub.elementBrowser.bidBrowser.DataGridView;
                    grid.ClearSelection();
                    grid.Rows[0].Cells["Mark"].Selected = true;
                    // The handler is attached just before the click, because the classification
                    // form's modal loop, where Idle fires, starts inside that call.
                    Application.Idle += pick;
                    hub.elementBrowser.bidBrowser.GridContextMenu.Items.Find("menuItemUniformatClassificationFlat", true).Single().PerformClick();
                    // The Marks are read right after the menu call returns, while the hub is still
                    // open.
                    written = cabinets.Select(c => c.LookupParameter("Mark").AsString()).ToArray();
                }
                finally
                {
                    // The handler is removed before closing, so it cannot act on dialogs of later
                    // tests.
                    Application.Idle -= pick;
                    hub.Close();
                }
            });
            // Cancelled reflects the hub being closed by code rather than by OK.
            Assert.Equal(Result.Cancelled, runner.ModifyElementsModal(new Modify2CommonCommandsCntroller { createClassificationMenu = true }, library));

            // Only the first cabinet's cell was selected, yet both Marks must hold the code.
            Assert.Equal(new[] { "E2010", "E2010" }, written);
        }
    }
}
