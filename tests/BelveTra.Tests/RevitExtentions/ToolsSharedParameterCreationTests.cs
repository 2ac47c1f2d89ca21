/*
 * Writes a shared-parameter file to the temp folder and opens the creation dialog on it modally.
 * From inside the dialog's own message loop, the test ticks the "Net Area" row and clicks OK.
 * After ShowDialog returns, it checks that the grid showed one row per parameter. It also checks
 * that the selection reports the name, the group found through the group ID, the GUID written into
 * the file and the file's path.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Forms.SharedParameterCreationManager;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Shared-parameter creation: the dialog lists the parameters of a shared-parameter file, and
    /// the row ticked before OK comes back as the parameter to create, with its file, group and GUID.
    /// </summary>
    public class ToolsSharedParameterCreationTests
    {
        [Fact]
        public void TheTickedParameterOfTheFileIsReturned()
        {
            string file = Path.Combine(Path.GetTempPath(), "h21_shared_parameters.txt");
            Guid area = Guid.NewGuid();
            // The file is tab separated. The GROUP column of a PARAM line refers to an ID on a
            // GROUP line, so "Net Area" with group 2 belongs to "Walls". Only its GUID is kept for
            // the assertion.
            File.WriteAllLines(file, new[]
            {
                "*GROUP\tID\tNAME", "GROUP\t1\tRooms", "GROUP\t2\tWalls",
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE",
                "PARAM\t" + Guid.NewGuid() + "\tFinish\t" + SpecTypeId.String.Text.TypeId + "\t\t1\t1",
                "PARAM\t" + area + "\tNet Area\t" + SpecTypeId.Area.TypeId + "\t\t2\t1",
            });
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(new Document()) };
            var form = new SharedParameterCreationManagerForm(uiApp, false) { InitialSharedParameterFiles = new[] { file }.ToList() };
            int rows = 0;
            // Shown runs before the modal loop starts, so BeginInvoke posts the clicks to run once
            // the loop is pumping.
            form.Shown += (s, e) => form.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    DataGridView grid = form.BidBrowser.dataGridView;
                    rows = grid.Rows.Count;
                    // Single throws unless exactly one row carries that name, which ends the test
                    // with an error inside the dialog.
                    DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => "Net Area".Equals(r.Cells[SharedCreationManagerConstants.column_ParameterName].Value));
                    row.Cells[SharedCreationManagerConstants.column_Selected].Value = true;
                    form.Controls.Find("buttonOK", true).OfType<Button>().Single().PerformClick();
                }
                finally
                {
                    // Closing in finally makes sure ShowDialog returns even if a lookup throws, so
                    // the test fails rather than hangs. The assertion below expects the OK result
                    // to survive this Close.
                    form.Close();
                }
            });
            Assert.Equal(DialogResult.OK, form.ShowDialog());

            // The row count is taken inside the dialog, while the grid still exists.
            Assert.Equal(2, rows);
            ParameterInfoBase chosen = Assert.Single(form.GetSelectedParamasForCreation());
            Assert.Equal("Net Area", chosen.Name);
            // "Walls" can only come from resolving group ID 2 against the GROUP lines.
            Assert.Equal("Walls", chosen.SharedGroupOwner);
            Assert.Equal(area.ToString(), chosen.SharedGUID);
            Assert.Equal(file, chosen.SharedParametersFilePath);
        }
    }
}
