/*
 * Drives the element filter command end to end: a document gets two doors and one window, and a
 * timer clicks the dialog's accept button while the command waits in its modal loop. The command's
 * selection is then compared with the doors' ids.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.ElementsFilter;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;
using ElementsFilterCommand = BelveTra.Revit.Extentions.ElementsFilter.ElementsFilter;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Filtering elements: with no saved filter the dialog offers the doors of the document, and
    /// accepting it selects them.
    /// </summary>
    public class ElementsFilterTests
    {
        [Fact]
        public void AcceptingTheDefaultFilterSelectsTheDoors()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            var doorType = new FamilySymbol(new Family(doc, "Door", BuiltInCategory.OST_Doors), "900");
            var windowType = new FamilySymbol(new Family(doc, "Window", BuiltInCategory.OST_Windows), "1200");
            var doors = new[] { 0.0, 5 }.Select(x => doc.Create.NewFamilyInstance(new XYZ(x, 0, 0), doorType, (Level)null, StructuralType.NonStructural)).ToList();
            doc.Create.NewFamilyInstance(new XYZ(10, 0, 0), windowType, (Level)null, StructuralType.NonStructural);
            // Called before the command so that no filter saved by an earlier run replaces the
            // default the test expects.
            ApplicationData.GetFileName(Revit.Extentions.ElementsFilter.GlobalConstants.File_FilterFile, true);

            // The timer ticks on the UI thread through the dialog's own message loop, so it can
            // reach the form that FilterElements shows modally; every 200 ms it accepts any open
            // filtering form.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.OfType<FormElementFiltering>().ToList())
                    ((Button)form.AcceptButton).PerformClick();
            };
            timer.Start();
            try
            {
                Assert.Equal(Result.Cancelled, ElementsFilterCommand.FilterElements(uiApp));
            }
            finally
            {
                // Stopped in finally so that a failed assertion doesn't leave it clicking dialogs
                // opened by later tests.
                timer.Stop();
            }

            // Both sides are ordered by id because only membership is checked; the window at x =
            // 10 must be absent.
            Assert.Equal(doors.Select(d => d.Id).OrderBy(i => i.IntegerValue), uiApp.ActiveUIDocument.Selection.GetElementIds().OrderBy(i => i.IntegerValue));
        }
    }
}
