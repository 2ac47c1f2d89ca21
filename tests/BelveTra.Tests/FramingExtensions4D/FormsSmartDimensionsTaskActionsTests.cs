/*
 * Builds the smart dimensions panel view model through its provider and checks that it lists 11
 * task actions grouped by their "Group" property. Running "Dimension Element" only queues the
 * work, which happens on the next Idling raise. A personal configuration folder and a custom items
 * provider factory are set up for the run. The factory is static, so it is reset in the finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingDimensioning.Plugin;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Tests.FramingDimensioning;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsSmartDimensionsTaskActionsTests
    {
        [Fact]
        public void ThePanelsViewModelListsTheTaskActionsAndRunsOneWhenRevitIsIdle()
        {
            // The personal configuration path points at this folder, so settings are read from and
            // written to it only.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sdim" + Guid.NewGuid().ToString("N"))).FullName;
            new ConfigurationPathConfig { Personal = true, PersonalPath = folder }.Persist(folder);
            ItemsProviderFactory.ExternalItemsProviderFactory = a => new ItemsProvider(a, folder, folder);
            try
            {
                var model = new DimensionElementsTests.Model();
                var uiDoc = new UIDocument(model.Doc) { ActiveView = model.View };
                // The pick is queued for the selection prompt that the task makes when it runs.
                uiDoc.Selection.Picks.Enqueue(new Reference(model.Elements[0]));
                var uiApp = new UIApplication { ActiveUIDocument = uiDoc };

                // As OpenAsyncView does: the panel's entries handed to the view model through the provider.
                var viewModel = new AsyncMainViewModelProvider(new SmartDimensionsAsyncMainViewVM(null, true)).Provide(uiApp);

                var tasks = viewModel.Tasks.Cast<TaskAction>().ToList();
                Assert.Equal(11, tasks.Count);
                Assert.Equal("Group", ((PropertyGroupDescription)Assert.Single(viewModel.Tasks.GroupDescriptions)).PropertyName);
                viewModel.TaskCommand.Execute(tasks.Single(t => t.Name == "Dimension Element"));
                // Right after Execute the model is still executing and no dimension exists, so the
                // work waits for Idling.
                Assert.True(viewModel.IsExecuting);
                Assert.Empty(model.Doc.Elements.OfType<Dimension>());

                // Raising Idling runs the queued task, which ends execution and creates the
                // dimensions.
                uiApp.RaiseIdling();

                Assert.False(viewModel.IsExecuting);
                // Values are rounded to 6 places and sorted, so the order of creation and
                // floating-point noise do not matter; expected 0.5 and 10.
                Assert.Equal(new[] { 0.5, 10 }, model.Doc.Elements.OfType<Dimension>().Select(d => Math.Round(d.Value.Value, 6)).OrderBy(v => v));
            }
            finally
            {
                ItemsProviderFactory.ExternalItemsProviderFactory = null;
                Directory.Delete(folder, true);
            }
        }
    }
}
