/*
 * Checks that writing swing-direction marks gives each door the side it opens to, and that a hand
 * flip reverses that side. XDG_CONFIG_HOME is pointed at a fresh, unique temp folder for the
 * duration, so configuration looked up under it starts out empty. The environment variable is
 * restored afterwards. The setup is a wall with two doors of one type whose operation type is
 * "SingleSwingLeft"; one door is hand-flipped, and each gets a blank "Swing" text parameter. A
 * WinForms timer answers the settings dialog with "L" and "R". Write must then succeed and set the
 * two doors to opposite marks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Forms;
using Xunit;
using SwingDirection = BelveTra.Revit.Extentions.Common.Controls.SwingDirection.SwingDirection;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Two doors of a type that swings to the left (IFC "SingleSwingLeft"), one of them flipped
    /// by hand; the user confirms the settings dialog with "L" and "R" as the texts.
    /// </summary>
    public class ToolsSwingDirectionTests
    {
        [Fact]
        public void EachDoorGetsTheSideItOpensToAndAFlipSwapsIt()
        {
            // The previous value, possibly null, is kept so the finally block can restore it for
            // later tests.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            try
            {
                var doc = new Document();
                Level level = Level.Create(doc, 0);
                var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc) { Name = "W", Width = 1 }.Id, level.Id, 10, 0, false, false);
                var symbol = new FamilySymbol(new Family(doc, "Door", BuiltInCategory.OST_Doors), "900");
                symbol.AddParameter(new Parameter(BuiltInParameter.DOOR_OPERATION_TYPE, "Operation", StorageType.String, "SingleSwingLeft"));
                var plain = doc.Create.NewFamilyInstance(new XYZ(2, 0, 0), symbol, wall, level, StructuralType.NonStructural);
                var flipped = doc.Create.NewFamilyInstance(new XYZ(6, 0, 0), symbol, wall, level, StructuralType.NonStructural);
                flipped.flipHand();
                foreach (var door in new[] { plain, flipped })
                    door.AddParameter(new Parameter("Swing", StorageType.String, ""));

                // A WinForms timer ticks only while a message loop runs on this thread, so it
                // fires inside the dialog's modal loop. It polls every 50 ms until FormSDConfig is
                // open.
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<FormSDConfig>().FirstOrDefault();
                    if (form == null) return;
                    // The timer stops before the click, so a later tick cannot act a second time.
                    timer.Stop();
                    form.TextBoxMarkLeft.Text = "L";
                    form.TextBoxMarkRight.Text = "R";
                    ((Button)form.AcceptButton).PerformClick();
                };
                timer.Start();
                // Write takes the list by ref. The assertions therefore read the doors through
                // their own variables, not through the list.
                var elements = new List<Element> { plain, flipped };

                Assert.True(SwingDirection.Write(doc, symbol.Category, "Swing", ref elements));

                // The unflipped door gets the right-hand text and the flipped one the left-hand
                // text, so one hand flip swaps the written side.
                Assert.Equal("R", plain.LookupParameter("Swing").AsString());
                Assert.Equal("L", flipped.LookupParameter("Swing").AsString());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
        }
    }
}
