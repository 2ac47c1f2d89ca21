/*
 * Frames a wall from FramedWallModel, adds a second wall as the element isolation should hide, and
 * takes the assemblies window's tools from SaCore.AssembliesTools. The test checks the command
 * names and order, runs isolate and unhide through their callbacks with the framed wall selected,
 * then starts cUpdateAssembly. A timer closes the licence message box, whose caption proves it was
 * shown, and the element count must not change. Tests in the "Modal dialogs" collection are not
 * run in parallel with each other by xUnit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Tests.FramingExtensions4D;
using Xunit;
using SaCore = BelveTra.Revit.SmartAssemblies.Core.Core;

namespace BelveTra.Tests.SmartAssemblies
{
    /// <summary>
    /// The tools of the assemblies window (cShowAssemblies), as Core hands them to it.
    /// </summary>
    [Collection("Modal dialogs")]
    public class AssembliesWindowToolsTests
    {
        [Fact]
        public void TheWindowsToolsIsolateThePickedFramedWallWithItsFrameUnhideItAndStartTheAssemblyCommandsThroughTheLicenceCheck()
        {
            using (var model = new FramedWallModel("Isolated wall", 2))
            {
                var doc = model.Doc;
                // The other wall is unframed and 20 ft away, so isolation must hide it.
                var other = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), model.Wall.WallType.Id, model.Level.Id, 8, 0, false, false);
                var view = View3D.CreateIsometric(doc, ElementId.InvalidElementId);
                var uiDoc = new UIDocument(doc) { ActiveView = view };
                var uiApp = new UIApplication { ActiveUIDocument = uiDoc };
                // Framing the model wall is what creates the stud instances checked below.
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // Studs are collected by the model's stud symbol once framing has run.
                var studs = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();

                var tools = SaCore.AssembliesTools(uiApp);

                Assert.Equal(new[] { "cIsolateSelectedAssemblies", "cUnhideAssemblies", "cUpdateAssembly", "cWorkShopDrawing", "cUpdateRecalculate", "cSetCurrentWorkshopConfigByAssembly", "cOpenAssInstanceConfig" },
                    tools.Commands.Select(c => c.Name));
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                // Command 0 is cIsolateSelectedAssemblies, run on the wall selected just above.
                tools.Commands[0].CommandActionCallback(uiDoc);
                Assert.True(other.IsHidden(view));
                Assert.NotEmpty(studs);
                // The wall and every stud stay visible, so isolation keeps the frame with its
                // wall.
                Assert.All(studs.Cast<Element>().Append(model.Wall), e => Assert.False(e.IsHidden(view)));
                // Command 1 is cUnhideAssemblies, which brings the other wall back.
                tools.Commands[1].CommandActionCallback(uiDoc);
                Assert.False(other.IsHidden(view));

                // A Smart Assemblies command starts as from its button: the licence check refuses it (a
                // message box) and the model stays as it was.
                int count = doc.Elements.Count();
                string shown = null;
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // The first visible form is taken to be the licence box; shown stays null if
                    // no form appears.
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                    if (box == null) return;
                    shown = box.Text;
                    box.Close();
                };
                timer.Start();
                try
                {
                    tools.Commands.Single(c => c.Name == "cUpdateAssembly").CommandActionCallback(uiDoc);
                }
                finally
                {
                    // Stopping in finally keeps the timer from closing forms of a later test if
                    // the command throws.
                    timer.Stop();
                }
                Assert.NotNull(shown);
                Assert.Equal(count, doc.Elements.Count());
            }
        }
    }
}
