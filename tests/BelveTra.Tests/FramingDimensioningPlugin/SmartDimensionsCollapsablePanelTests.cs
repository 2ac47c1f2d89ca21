using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingDimensioning.Plugin;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Tests.FramingDimensioning;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.FramingDimensioningPlugin
{
    /// <summary>
    /// The collapsable Smart Dimensions panel that cOpenAsyncCollapsableSubView opens, and the composite root that a tool
    /// embedding Smart Dimensions calls. Their windows do not load under Mono: the panel is followed through its view model.
    /// </summary>
    public class SmartDimensionsCollapsablePanelTests : IDisposable
    {
        private const string ToolFolderKey = "ApplicationData_SubProductD47_HACK";
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sdim" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly DimensionElementsTests.Model _model = new DimensionElementsTests.Model();

        public void Dispose()
        {
            ItemsProviderFactory.ExternalItemsProviderFactory = null;
            ConfigAppDomain.SetValue(ToolFolderKey, null);
            Directory.Delete(_folder, true);
        }

        private UIApplication Session(params Element[] picks)
        {
            var uiDoc = new UIDocument(_model.Doc) { ActiveView = _model.View };
            foreach (Element e in picks) uiDoc.Selection.Picks.Enqueue(new Reference(e));
            return new UIApplication { ActiveUIDocument = uiDoc };
        }

        [Fact]
        public void TheCollapsablePanelOffersTheTasksOfItsCommandAndRunsOneWhenRevitIsIdle()
        {
            new ConfigurationPathConfig { Personal = true, PersonalPath = _folder }.Persist(_folder);
            ItemsProviderFactory.ExternalItemsProviderFactory = a => new ItemsProvider(a, _folder, _folder);
            var uiApp = Session(_model.Elements[0]);

            // As OpenAsyncCollapsableSubView.Start builds it, with the executor of its UIApplication and the vm that
            // cOpenAsyncCollapsableSubView hands it.
            IMovableMenuViewMainVM vm = new SmartDimensionsAsyncMainViewVM(null, false);
            var viewModel = new AsyncMainViewModel(new AsyncExecutor(uiApp), new TaskActionsProvider(vm.CreateTaskActions()));

            var tasks = viewModel.Tasks.Cast<TaskAction>().ToList();
            Assert.Equal(10, tasks.Count);
            Assert.DoesNotContain(tasks, t => t.Name == "Configuration Locations");
            viewModel.TaskCommand.Execute(tasks.Single(t => t.Name == "Dimension Element"));
            Assert.Empty(_model.Doc.Elements.OfType<Dimension>());

            uiApp.RaiseIdling();

            Assert.False(viewModel.IsExecuting);
            Assert.Equal(new[] { 0.5, 10 }, _model.Doc.Elements.OfType<Dimension>().Select(d => Math.Round(d.Value.Value, 6)).OrderBy(v => v));
        }

        [Fact]
        public void TheCompositeRootsHookGivesTheConfigurationTreeOfTheFolderItsCallerNames()
        {
            // The tool's own settings folder (where the root saves the locations) is a temporary one.
            ConfigAppDomain.SetValue(ToolFolderKey, Directory.CreateDirectory(Path.Combine(_folder, "tool")).FullName);
            string configurations = Path.Combine(_folder, "Configurations");
            string settings = Path.Combine(_folder, "Settings");
            // As the user confirmed the locations on the first run.
            new ConfigurationPathConfig { Personal = true, PersonalPath = configurations }.Persist(settings);

            SmartDimensionsCompositeRoot.InitSmartDimensions(Session(), configurations, settings);

            // Each call of the hook gives a new provider of the configuration tree, whose window (WPF) does not load under
            // Mono, nor the provider with it; the tree is built over the one ItemsProvider the root made for the caller.
            var hook = FramingAssemblyDimensionConfigurationsShower.GetDimensioningViewModel;
            Assert.NotNull(hook);
            var items = (ItemsProvider)hook.Target.GetType().GetField("itemsProvider").GetValue(hook.Target);
            Assert.Equal(Path.Combine(configurations, "Metric"), items.ConfigurationsLocationProvider.Provide());
            Assert.Equal(new[] { "Default Configuration" }, items.MeasureConfigRepository.Get().Select(c => c.Name));
            var saved = ConfigurationPathConfig.GetSettings(false, null);
            Assert.True(saved.Personal);
            Assert.Equal(configurations, saved.PersonalPath);
        }
    }
}
