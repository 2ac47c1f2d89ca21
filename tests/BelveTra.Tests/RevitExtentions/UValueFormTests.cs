/*
 * Opens the U-value ModifyForm on a single wall and checks how its grid lists and colours that
 * wall. The wall carries a Type parameter pointing at its type, and the type carries family and
 * type name parameters, so the row can show them. After the form is shown, a deferred step finds
 * the ElementBrowser and the first row whose hidden cell holds an ElementInfoCS. It records the
 * grid's row count and the back colour of that row's last cell, then closes the form so ShowDialog
 * returns.
 */
using System.Collections.Generic;
using Color = System.Drawing.Color;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.UValue;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The U-value form opened on a wall: its grid lists the wall and highlights the row, whose
    /// category, family and type stand in the model.
    /// </summary>
    public class UValueFormTests
    {
        [Fact]
        public void TheWallOfTheModelIsListedAndHighlighted()
        {
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var type = new WallType(doc) { Name = "Sandwich", FamilyName = "Basic Wall" };
            Wall wall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, false);
            wall.AddParameter(new Parameter(BuiltInParameter.ELEM_TYPE_PARAM, "Type", StorageType.ElementId, type.Id));
            type.AddParameter(new Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, "Family Name", StorageType.String, "Basic Wall"));
            type.AddParameter(new Parameter(BuiltInParameter.SYMBOL_NAME_PARAM, "Type Name", StorageType.String, "Sandwich"));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            var elements = new List<ElementInfoCS> { new ElementInfoCS(wall, true) };
            var docs = new List<Document> { doc };

            var form = new ModifyForm(uiApp, docs, elements, new HashSet<ElementInfoCS>(elements), "uvalue_parameters.xml");
            int rows = -1;
            // Color.Empty stays in place if the deferred step never runs, and the colour assertion
            // then fails.
            Color colour = Color.Empty;
            form.Shown += (s, e) => form.BeginInvoke((MethodInvoker)delegate
            {
                // The ElementBrowser is searched for only among the form's top-level controls and
                // their direct children.
                DataGridViewRow row = form.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>()))
                    .OfType<ElementBrowser>().First().bidBrowser.DataGridView.Rows.Cast<DataGridViewRow>().First(r => r.Cells["AGAElementHid"].Value is ElementInfoCS);
                rows = row.DataGridView.Rows.Count;
                colour = row.Cells.Cast<DataGridViewCell>().Last().Style.BackColor;
                form.Close();
            });
            // This ShowDialog overload receives the same documents and elements, plus a controller
            // built from the grouping and parameter XML names.
            form.ShowDialog(uiApp, docs, elements, new HashSet<ElementInfoCS>(elements), new ElementInfoControlerModify2("grouping_uvalue.xml", "uvalue_parameters.xml"));

            // One row means the wall is the only element listed.
            Assert.Equal(1, rows);
            // The highlight is checked against an exact ARGB value.
            Assert.Equal(Color.FromArgb(255, 220, 231, 163), colour);
        }
    }
}
