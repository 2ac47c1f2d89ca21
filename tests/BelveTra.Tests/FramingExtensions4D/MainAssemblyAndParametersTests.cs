/*
 * Covers three parts of the framing assembly tooling: the assemblies window model, the dimension
 * parameter calculator and the stud info virtual parameters. The window model is built over
 * assemblies with and without Smart Assemblies data. Its selection is routed through
 * MainAndCopiesShowManager's queue by installing the manager's enqueue method as the task executor
 * of its modeless domain. The executor is reset in finally. The calculator must write six matching
 * extents onto an assembly and its wall. The provider must report nothing for an element that has
 * no stud info.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection.Commands;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class MainAssemblyAndParametersTests
    {
        [Fact]
        public void TheAssembliesWindowListsEachMainAssemblyWithItsCopiesAndSelectsThemThroughTheManagersQueue()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var type = new WallType(doc) { Width = 0.5 };
            // Each call builds a 10 long wall at the given y and puts it alone in a new assembly
            // of the walls category.
            AssemblyInstance Assembly(double y) => AssemblyInstance.Create(doc,
                new List<ElementId> { Wall.Create(doc, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), type.Id, level.Id, 8, 0, false, false).Id },
                new ElementId(BuiltInCategory.OST_Walls));
            var copy = Assembly(0);
            var main = Assembly(20);
            // Giving main the type of copy makes them two assemblies of one type, which the window
            // lists as one row of 2. single stays a row of 1.
            main.ChangeTypeId(copy.GetTypeId());
            var single = Assembly(40);
            Assembly(60); // no Smart Assemblies data: not listed
            foreach (var assembly in new[] { copy, main, single })
                new AssemblyInfo { ConfigurationName = "Shop" }.Persist(assembly);
            // The main assembly is the one that owns the assembly views.
            AssemblyViewUtils.Create3DOrthographic(doc, main.Id);
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            var tools = new FramingAssembliesCommandProvider();
            UIApplication started = null;
            // The action only records the UIApplication it is started with, so the command run
            // below can be checked against the active document.
            tools.AddToolCommandAction(app => { started = app; return Result.Succeeded; }, "cTool", "Tool", "");
            var vm = new ShowAssembliesVM(uiApp, tools);

            // The counts are sorted so the check does not depend on row order: one row for single,
            // one for main with its copy.
            Assert.Equal(new[] { 1, 2 }, vm.MainAssembliesAndCopies.Select(x => x.AllAssembliesOfMainType.Count).OrderBy(n => n));
            var row = vm.MainAssembliesAndCopies.Single(x => x.AllAssembliesOfMainType.Count == 2);
            Assert.Equal(main.Id, row.MainAssemblie.Id);
            try
            {
                // With the manager's enqueue installed for its domain, selecting a row only queues
                // the work. That is why the selection is still empty straight afterwards.
                TaskExecutor.SetModellesTaskExecutor(MainAndCopiesShowManager.EnqueueTask, MainAndCopiesShowManager.ModelessDomainName);
                vm.ModelessDomainName = MainAndCopiesShowManager.ModelessDomainName;
                vm.SelectMainAndCopies(row);
                Assert.Empty(uiApp.ActiveUIDocument.Selection.GetElementIds());
                // The manager's Idling handler runs the queue (it names the window, which Mono
                // cannot load, so the test takes the task from the queue).
                Assert.Single(MainAndCopiesShowManager.Tasks);
                MainAndCopiesShowManager.Tasks.Dequeue()();
            }
            finally
            {
                // Setting the executor for the domain back to null keeps the installed queue from
                // outliving this check, even when an assertion fails.
                TaskExecutor.SetModellesTaskExecutor(null, MainAndCopiesShowManager.ModelessDomainName);
            }
            // Running the dequeued task selects both assemblies of the main type. The ids are
            // sorted because selection order is not checked.
            Assert.Equal(new[] { copy.Id, main.Id }, uiApp.ActiveUIDocument.Selection.GetElementIds().OrderBy(id => id.IntegerValue));
            // A registered tool command is started with the session of the document.
            vm.RunCommand(vm.Commands.Single());
            Assert.Same(doc, started.ActiveUIDocument.Document);
            // Before another document becomes active the rows are dropped.
            vm.DocumentIsAboutToChange(true);
            Assert.Empty(vm.MainAssembliesAndCopies);
        }

        [Fact]
        public void RecalculationWritesTheFramedAssemblysExtentsOntoItAndItsWall()
        {
            using (var model = new FramedWallModel("Measured wall", 1.5))
            {
                var doc = model.Doc;
                var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
                var assembly = model.FrameAndAssemble(uiApp);
                // values[0] to values[5] below are read in this order, so the order of the names
                // matters.
                var names = new[] { "Assembly Length", "Assembly Height", "Assembly Depth", "Assembly Width", "Assembly Volume", "Assembly Area" };
                // The project's shared parameters, on assemblies and walls.
                foreach (var element in new Element[] { assembly, model.Wall })
                    foreach (var name in names)
                        element.AddParameter(new Parameter(name, StorageType.Double, 0.0));

                // What the service runs once its prompt is accepted with its defaults.
                new AssemblyDimensionParametersCalculator().CalculateAssemblyDimensionParameters(assembly, null, x => true);

                // Both elements must get the same values. Length is 10 and height is 8. Depth is
                // 145 mm in feet (145 / 304.8, about 0.4757). Volume is 10 × 8 × depth, about
                // 38.06. Area is 10 × 8 = 80, with no depth in it. Each check uses 6 decimal
                // places.
                foreach (var element in new Element[] { assembly, model.Wall })
                {
                    var values = names.Select(n => element.LookupParameter(n).AsDouble()).ToArray();
                    Assert.Equal(10, values[0], 6);
                    Assert.Equal(8, values[1], 6);
                    Assert.Equal(145 / 304.8, values[2], 6);
                    // Width is compared to depth exactly, with no tolerance, so both must be the
                    // same computed value.
                    Assert.Equal(values[2], values[3]);
                    Assert.Equal(10 * 8 * 145 / 304.8, values[4], 6);
                    Assert.Equal(80, values[5], 6);
                }
            }
        }

        [Fact]
        public void AnElementWithoutStudInfoReportsItsStudInfoParametersMissing()
        {
            var level = Level.Create(new Document(), 0);
            // The provider is built around the level and then asked about the level itself, which
            // carries no stud info.
            var provider = new BelveTra.Revit.FramingExtensions4D.Classes.Utils.StudInfoVirtualParametersProvider(level);

            // A missing parameter comes back as null with exists set to false, not as a default
            // value.
            Assert.Null(provider.GetCachedParameterValue(level, "Left", null, out bool exists));
            Assert.False(exists);
        }
    }
}
