/*
 * Runs the IFC-to-pipe conversion end to end on an in-memory document. It builds a level, a pipe
 * type, a supply hydronic system type and an imported pipe-category instance whose only geometry
 * is a 0.2 ft square profile swept 10 ft along X. The instance is queued as the user's pick, and
 * InsertMepCurves runs while an idle handler presses the default button of every visible form. The
 * assertions require exactly one new pipe, on the level, running along the sweep through the
 * profile centre with the profile width as its diameter, and the imported instance gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.IFC;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// IFC objects to pipes: an imported 10 ft long object of the pipe category, 0.2 ft across, is
    /// picked (nothing preselected: the batch path shows Ac's WPF progress window, which does not load
    /// under Mono) and the delete question is answered with its default button, Yes.
    /// </summary>
    public class ToolsIfcImportTests
    {
        [Fact]
        public void APickedImportedObjectBecomesAPipeAlongItsLongestSide()
        {
            var doc = new Document();
            Level level = Level.Create(doc, 0);
            // These are the only pipe type and piping system type in the document, so the
            // conversion has exactly one candidate of each for the new pipe.
            new PipeType(doc).AddParameter(new Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, "Family", StorageType.String, "Pipe Types"));
            new PipingSystemType(doc, MEPSystemClassification.SupplyHydronic) { Category = Category.GetCategory(doc, BuiltInCategory.OST_PipingSystem) };
            var symbol = new FamilySymbol(new Family(doc, "Imported", BuiltInCategory.OST_PipeCurves), "IFC");
            FamilyInstance imported = doc.Create.NewFamilyInstance(XYZ.Zero, symbol, level, StructuralType.NonStructural);
            // The profile lies in the plane x = 0, spanning y from -0.1 to 0.1 and z from 1 to
            // 1.2, so its centre is (0, 0, 1.1) and each side is 0.2 ft.
            XYZ[] corners = { new XYZ(0, -0.1, 1), new XYZ(0, 0.1, 1), new XYZ(0, 0.1, 1.2), new XYZ(0, -0.1, 1.2) };
            var profile = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList());
            // Sweeping 10 ft along X makes X the longest side, so the expected axis runs from (0,
            // 0, 1.1) to (10, 0, 1.1).
            imported.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, XYZ.BasisX, 10));
            var uiDoc = new UIDocument(doc);
            // The queued reference is what the selection prompt returns, so nothing has to be
            // preselected.
            uiDoc.Selection.Picks.Enqueue(new Reference(imported));
            // Idle fires whenever the message loop goes quiet, including inside a modal message
            // box, so the question is answered while InsertMepCurves is still blocked on it.
            EventHandler answer = (s, e) =>
            {
                // ToList snapshots OpenForms first, because clicking a button can close a form and
                // change the collection while it is being enumerated.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    form.AcceptButton?.PerformClick();
            };
            // The handler is attached only around the call, so it cannot click dialogs opened
            // later on the same thread.
            Application.Idle += answer;
            try
            {
                Assert.Equal(Result.Succeeded, new IfcInsertElements(new UIApplication { ActiveUIDocument = uiDoc }).InsertMepCurves(BuiltInCategory.OST_PipeCurves, "IFC"));
            }
            finally { Application.Idle -= answer; }

            // Assert.Single fails on zero pipes as well as on a duplicate.
            Pipe pipe = Assert.Single(doc.Elements.OfType<Pipe>());
            Curve axis = ((LocationCurve)pipe.Location).Curve;
            // Both endpoints are compared with a tolerance, so small floating-point error in the
            // computed centre still passes.
            Assert.True(axis.GetEndPoint(0).IsAlmostEqualTo(new XYZ(0, 0, 1.1)) && axis.GetEndPoint(1).IsAlmostEqualTo(new XYZ(10, 0, 1.1)));
            // The third argument compares to six decimal places.
            Assert.Equal(0.2, pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble(), 6);
            Assert.Equal(level.Id, pipe.LevelId);
            // An invalid object means the imported instance was deleted, which is what answering
            // Yes produces.
            Assert.False(imported.IsValidObject);
        }
    }
}
