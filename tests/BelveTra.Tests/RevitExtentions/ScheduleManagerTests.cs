/*
 * Builds a wall schedule through ScheduleManager. A WinForms timer, ticking inside the modal
 * loops, accepts the name prompt as offered and closes the confirmation box. The asserts read back
 * the schedule's name, field order, single filter, sort field and totals display.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    [Collection("Modal dialogs")]
    public class ScheduleManagerTests
    {
        [Fact]
        public void AWallScheduleGetsTheChosenFieldsFilteredBySortedAndTotalledByTheSampleWall()
        {
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            var type = new WallType(doc) { Name = "Wall 1ft", Width = 1 };
            Wall sample = null;
            foreach (string value in new[] { "W1", "W2" })
            {
                // Both walls are created alike; after the loop, sample is the second one, with
                // Mark W2.
                sample = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, false);
                sample.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, value));
            }
            var mark = new ElementId(BuiltInParameter.ALL_MODEL_MARK);
            var height = new ElementId(BuiltInParameter.WALL_USER_HEIGHT_PARAM);

            // The name prompt is accepted as offered and the confirmation closed, as the user would.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // OpenForms is copied to a list first, since closing a form changes the collection
                // being walked.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (form is FormGetValue prompt) ((Button)prompt.AcceptButton).PerformClick();
                    else if (form.GetType().Name.Contains("MessageBox")) form.Close();
            };
            timer.Start();
            ViewSchedule schedule;
            try
            {
                // Fields are Mark then height; the filter comes from the sample's Mark; the last
                // list names the fields to total.
                schedule = new ScheduleManager().CreateShedule(doc, new ElementId(BuiltInCategory.OST_Walls), new List<ElementId> { mark, height },
                    new List<ElementAndParameter> { new ElementAndParameter(sample, mark, false) }, "Wall list", true, new List<ElementId> { height });
            }
            finally
            {
                timer.Stop();
            }

            Assert.Equal("Wall list", schedule.Name);
            ScheduleDefinition definition = schedule.Definition;
            Assert.Equal(new[] { mark, height }, definition.GetFieldOrder().Select(id => definition.GetField(id).ParameterId));
            ScheduleFilter filter = Assert.Single(definition.GetFilters());
            // The filter takes its value from the sample wall, W2, not from the first wall
            // created.
            Assert.Equal("W2", filter.Value);
            // The single sort field is the first field, Mark.
            Assert.Equal(definition.GetFieldOrder()[0], Assert.Single(definition.GetSortGroupFields()).FieldId);
            // Height, named in the totals list, is displayed with totals.
            Assert.Equal(ScheduleFieldDisplayType.Totals, definition.GetField(definition.GetFieldOrder()[1]).DisplayType);
        }
    }
}
