/*
 * Runs the sprinkler interference check for one picked sprinkler and compares its clash rows with
 * the pipes whose boxes overlap the sprinkler's two solids. Four pipes run along X at height 8.
 * Two Wet pipes touch a solid, one Wet pipe is far away, and one Dry pipe overlaps the sprinkler's
 * cube but has another classification.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The sprinkler interference check: a picked sprinkler in a 20 × 20 ft space is checked against
    /// the pipes of its system in that space; the clash list shows the pipes its solids touch only.
    /// </summary>
    public class InterferenceCheckTests
    {
        /// <summary>
        /// Extrudes the rectangle at min.Z upward by max.Z − min.Z, closing the loop with index (i
        /// + 1) % 4.
        /// </summary>
        private static Solid Box(XYZ min, XYZ max)
        {
            var p = new[] { new XYZ(min.X, min.Y, min.Z), new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) };
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])).ToList());
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, max.Z - min.Z);
        }

        private static Element Classified(Element element, string classification)
        {
            element.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, classification));
            return element;
        }

        /// <summary>
        /// The pipe's box is 0.2 ft across in Y and Z around Y = y, Z = 8, and runs from X = 1 to
        /// 19, inside the 20 × 20 ft space.
        /// </summary>
        private static Pipe PipeAlongX(Document doc, PipeType type, double y, string classification)
        {
            var pipe = Pipe.Create(doc, ElementId.InvalidElementId, type.Id, ElementId.InvalidElementId, new XYZ(1, y, 8), new XYZ(19, y, 8));
            pipe.GeometryObjects.Add(Box(new XYZ(1, y - 0.1, 7.9), new XYZ(19, y + 0.1, 8.1)));
            Classified(pipe, classification);
            return pipe;
        }

        [Fact]
        public void ThePickedSprinklerClashesWithThePipeOfItsSystemThatItTouches()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            var p = new[] { XYZ.Zero, new XYZ(20, 0, 0), new XYZ(20, 20, 0), new XYZ(0, 20, 0) };
            new Space(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])), 0, 10);
            var sprinklerType = new FamilySymbol(new Family(doc, "Sprinkler", BuiltInCategory.OST_Sprinklers), "K80");
            // At (5, 5, 8) this cube spans Y 4.75 to 5.25 and Z 7.75 to 8.25, overlapping the pipe
            // at Y = 5, whose box spans 4.9 to 5.1.
            sprinklerType.GeometryObjects.Add(Box(new XYZ(-0.25, -0.25, -0.25), new XYZ(0.25, 0.25, 0.25)));
            // A second solid, a frame 1 ft to the side, touches a pipe of its own.
            sprinklerType.GeometryObjects.Add(Box(new XYZ(-0.25, 0.75, -0.25), new XYZ(0.25, 1.25, 0.25)));
            var sprinkler = doc.Create.NewFamilyInstance(new XYZ(5, 5, 8), sprinklerType, (Level)null, StructuralType.NonStructural);
            Classified(sprinkler, "Wet");
            var pipeType = new PipeType(doc);
            var touched = PipeAlongX(doc, pipeType, 5, "Wet");
            PipeAlongX(doc, pipeType, 15, "Wet");
            // The frame spans Y 5.75 to 6.25 and meets this pipe's box at 5.9 to 6.1.
            var touchedByTheFrame = PipeAlongX(doc, pipeType, 6, "Wet");
            // Its box, Y 5.0 to 5.2, overlaps the cube, so only the Dry classification keeps it
            // out of the result.
            PipeAlongX(doc, pipeType, 5.1, "Dry");
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(sprinkler));

            // RunInterferenceCheck1 leaves its result form open, so the form is found by name
            // among the open forms, read and closed.
            Assert.Equal(Result.Succeeded, new MEPSystemElementsInterferenceCheck(uiApp).RunInterferenceCheck1());

            var form = Application.OpenForms.Cast<Form>().Single(f => f.Name == "InterferenceCheckForm");
            var rows = ((DataTable)((InterferenceCheckForm)form).dgData.DataSource).Rows.Cast<DataRow>().ToList();
            form.Close();
            // Rows are sorted by interfering id so that only membership is compared; the pipe at Y
            // = 15 must not appear.
            Assert.Equal(new[] { (sprinkler.Id.IntegerValue, touched.Id.IntegerValue), (sprinkler.Id.IntegerValue, touchedByTheFrame.Id.IntegerValue) },
                rows.Select(r => ((int)r["ElementId"], (int)r["InterferingElementId"])).OrderBy(x => x.Item2));
        }
    }
}
