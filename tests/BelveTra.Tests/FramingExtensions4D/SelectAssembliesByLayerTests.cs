/*
 * Frames two walls of the same type after adding an OSB layer outside their core. Each wall's core
 * part becomes its own part assembly. With the first assembly selected, the select-by-layer tool
 * must leave only that assembly selected. A workshop configuration is saved to a file beforehand,
 * and the finally block deletes that file even if an assertion fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Select;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class SelectAssembliesByLayerTests
    {
        /// <summary>
        /// Two framed walls of the model's type, an OSB layer outside the core, each core part made a part assembly
        /// (as PartAssemblyTests does); with the first selected, cSelectAssembliesByLayer's tool selects the part
        /// assemblies of the same host layer: the first one, not the other wall's.
        /// </summary>
        [Fact]
        public void ThePartAssembliesOfTheSelectedAssemblysHostLayerAreSelected()
        {
            using (var model = new FramedWallModel("Layer assemblies wall", 2))
            {
                var doc = model.Doc;
                var wallType = model.Wall.WallType;
                PartAssemblyTests.AddOsbLayerOutsideTheCore(model, false);
                // The second wall lies 20 ft along Y and uses the same type and level, so its core
                // part belongs to the same kind of layer as the first wall's.
                var second = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), wallType.Id, model.Level.Id, 8, 0, false, false);
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                // Framing the two walls creates their parts, one per layer, which the filter below
                // chooses from.
                new MultiHostFramingService(uiApp.ActiveUIDocument).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall), new FramingHost(second) }, FrameLayerType.Frame);
                // The workshop configuration saved here is written to "Layer workshop.xml", the
                // file deleted in the finally block.
                new DefaultWorkShopmanager(doc) { ConfigurationName = "Layer workshop" }.Persist("");
                try
                {
                    // The filter keeps only main layer parts that are not framed, one per wall;
                    // ordering by element id makes the list order the same on every run.
                    var cores = doc.Elements.OfType<Part>().Where(p => new NonFramedMainLayerPartSelectionFilter().AllowElement(p)).OrderBy(p => p.Id.IntegerValue).ToList();
                    Assert.Equal(2, cores.Count);
                    // Each core part gets its own assembly, so there are two assemblies, one per
                    // wall.
                    foreach (var core in cores)
                        new PartAssmeblyCreator(uiApp, (ISmartDimensionsAvailableParameterFilters)null).CreateAssembly(new List<WallAndFrames> { WallAndFrames.Get(new FramingHost(core)) });
                    // Ordering by id makes assemblies[0] the first one created, which is the one
                    // selected next.
                    var assemblies = doc.Elements.OfType<AssemblyInstance>().OrderBy(a => a.Id.IntegerValue).ToList();
                    Assert.Equal(2, assemblies.Count);
                    uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { assemblies[0].Id });

                    // Select reads the current selection and replaces it with the assemblies it
                    // finds.
                    Assert.Equal(Result.Succeeded, new SelectAssembliesByLayer(uiApp.ActiveUIDocument).Select());

                    // The selection ends up holding only the first assembly, so the other wall's
                    // assembly is not added even though its layer is the same kind.
                    Assert.Equal(new[] { assemblies[0].Id }, uiApp.ActiveUIDocument.Selection.GetElementIds());
                }
                finally
                {
                    // The path is the workshop drawing configuration folder plus the configuration
                    // name with .xml added.
                    File.Delete(Path.Combine(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), "Layer workshop.xml"));
                }
            }
        }
    }
}
