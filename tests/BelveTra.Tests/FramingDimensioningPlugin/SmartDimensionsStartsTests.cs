/*
 * Runs the starts of the Smart Dimensions plug-in against one model document. It covers StartUp's
 * ribbon and dockable pane, the licence check of a ribbon command, dimensioning one picked
 * element, and updating and deleting stored groups. It also covers the floating panel's task
 * actions and the configuration, location and rule dialogs through their view models. The
 * constructor points the static ExternalItemsProviderFactory at an ItemsProvider over a per-test
 * folder with a recording messenger, and Dispose clears it and removes the folder. Session builds
 * a UIApplication with a chosen active view and a queue of picks that the starts consume in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Application;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.Common.Pickers.Filters;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingDimensioning.Plugin;
using BelveTra.Revit.FramingDimensioning.Plugin.Applications;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Tests.FramingDimensioning;
using BelveTra.WorkshopDrawings.TextNote;
using Xunit;

namespace BelveTra.Tests.FramingDimensioningPlugin
{
    /// <summary>
    /// The starts of the Smart Dimensions plug-in, as the ribbon and the floating panel reach them. One class: the
    /// starts take their services from the static ItemsProviderFactory.
    /// </summary>
    public class SmartDimensionsStartsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and its
        /// own model.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sdim" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly DimensionElementsTests.Model _model = new DimensionElementsTests.Model();
        private readonly RecordingMessenger _messenger = new RecordingMessenger();

        public SmartDimensionsStartsTests()
        {
            // The configurations and settings of the starts live in a folder of their own, as the user chose it in
            // ConfigurePaths; messages are recorded.
            new ConfigurationPathConfig { Personal = true, PersonalPath = _folder }.Persist(_folder);
            // The same folder is passed for both ItemsProvider paths. Because the factory is
            // static, every start run in the test reaches this provider and messenger.
            ItemsProviderFactory.ExternalItemsProviderFactory = a => new ItemsProvider(a, _folder, _folder) { Messenger = _messenger };
        }

        public void Dispose()
        {
            // Cleared before the folder goes, so the static factory keeps nothing of this test
            // once it ends.
            ItemsProviderFactory.ExternalItemsProviderFactory = null;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Unlike the group tests' messenger, this keeps every message in order. AskQuestion always
        /// answers false.
        /// </summary>
        private class RecordingMessenger : IMessenger
        {
            public List<string> Messages = new List<string>();
            public void ShowMessage(string text, string caption) => Messages.Add(caption + ": " + text);
            public void ShowError(string text, string caption) => Messages.Add(caption + ": " + text);
            public bool AskQuestion(string text, string caption) => false;
        }

        /// <summary>The session with the model's plan active; the elements are what the user picks next.</summary>
        private UIApplication Session(params Element[] picks) => Session(_model.View, picks);

        /// <summary>
        /// Each element becomes a Reference queued on the selection, and a start that picks takes
        /// them in that order. An empty queue is what the start expected to cancel meets.
        /// </summary>
        private UIApplication Session(View view, params Element[] picks)
        {
            var uiDoc = new UIDocument(_model.Doc) { ActiveView = view };
            foreach (Element e in picks) uiDoc.Selection.Picks.Enqueue(new Reference(e));
            return new UIApplication { ActiveUIDocument = uiDoc };
        }

        /// <summary>
        /// Every Dimension element now in the document, whichever start made it.
        /// </summary>
        private List<Dimension> Dimensions() => new FilteredElementCollector(_model.Doc).OfClass(typeof(Dimension)).Cast<Dimension>().ToList();

        /// <summary>As DimensionElements does once a configuration is chosen in its dialog: the folder's default configuration.</summary>
        private IList<Dimension> DimensionByTheDefaultConfiguration(UIApplication uiApp)
        {
            // The provider is created from the given session, so it sees the same folder and view
            // as the starts.
            var items = ItemsProviderFactory.Create(uiApp);
            // Called for its side effect of writing the default configuration into the location
            // the provider reports, so it can be read by name next.
            SmartDimensionConfigurationRepository.GetRepository(_model.Doc, items.ConfigurationsLocationProvider.Provide());
            var config = items.MeasureConfigRepository.Get("Default Configuration").Value;
            using (var transaction = new Transaction(_model.Doc, "dimension"))
            {
                transaction.Start();
                // The model's elements are measured with builders made from the chosen
                // configuration, inside one transaction. They are saved as one group bound to that
                // configuration before commit.
                var dimensions = items.ElementMeasurerGeneric.MeasureElements(_model.Elements.Select(e => new BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers.ElementOrLinkedElement(e, _model.Doc)),
                    items.ElementMeasureBuilderByConfigFactory.Create(config), new MeasurementManagerFactoryByConfig(items.ViewProvider).Create(config.Settings),
                    items.ParametersProvider, out IList<TextNote> notes, out IList<DimensionAndTag> tags);
                new DimensionPersister(config, items.DimensionGroupRepository).SaveDimensions(dimensions);
                transaction.Commit();
                return dimensions;
            }
        }

        [Fact]
        public void StartUpBuildsTheRibbonAndThePaneThatItsCommandToggles()
        {
            var application = new UIControlledApplication();

            // OnStartup must succeed before the panel and pane exist to be inspected.
            Assert.Equal(Result.Succeeded, new StartUp().OnStartup(application));

            // The BelveTra tab's SmartDimensions panel holds one pulldown with 14 buttons.
            var buttons = application.GetRibbonPanels("BelveTra").Single(p => p.Name == "SmartDimensions").GetItems().OfType<PulldownButton>().Single().GetItems();
            Assert.Equal(14, buttons.Count);
            // Each button's assembly path and class name must load to a type that implements
            // IExternalCommand.
            Assert.All(buttons, b => Assert.True(typeof(IExternalCommand).IsAssignableFrom(Assembly.LoadFrom(b.AssemblyName).GetType(b.ClassName, true))));
            // The pane is registered under StartUp.dockGuid with a DockViewProvider.
            var pane = DockablePane.Registered.Single(p => p.Id.Guid == StartUp.dockGuid);
            Assert.IsType<DockViewProvider>(pane.Provider);
            // ShowCloseDockView toggles the pane: the first start shows it and the second hides
            // it.
            Assert.Equal(Result.Succeeded, new ShowCloseDockView().Start(Session()));
            Assert.True(pane.IsShown());
            new ShowCloseDockView().Start(Session());
            Assert.False(pane.IsShown());
        }

        [Fact]
        public void RibbonCommandsAreRefusedWithoutALicence()
        {
            string message = null;
            // cDimensionElement runs with a wall queued as its pick. Without a licence it fails,
            // sets the ref message and creates no dimension.
            var result = new BelveTra.Revit.FramingDimensioning.Plugin.Commands.cDimensionElement().Execute(new ExternalCommandData(Session(_model.Elements[0])), ref message, new ElementSet());

            Assert.Equal(Result.Failed, result);
            Assert.Equal("No licence for Smart Dimensions", message);
            Assert.Empty(Dimensions());
        }

        [Fact]
        public void OnePickedElementIsDimensionedByItsRuleAndKeptInAGroupWithoutConfiguration()
        {
            var wall = _model.Elements[0];

            // DimensionElement dimensions the picked wall by its element rule, giving its width
            // 0.5 and length 10.
            Assert.Equal(Result.Succeeded, new DimensionElement(_folder).Start(Session(wall)));

            Assert.Equal(new[] { 0.5, 10 }, Dimensions().Select(d => Math.Round(d.Value.Value, 6)).OrderBy(v => v));
            var group = ItemsProviderFactory.Create(Session()).DimensionGroupRepository.Get().Single();
            // A group made this way stores "none" and an empty guid in place of a configuration.
            Assert.Equal("none", group.ConfigName);
            Assert.Equal(Guid.Empty, group.ConfigID);
            // With no pick queued, the start returns Cancelled.
            Assert.Equal(Result.Cancelled, new DimensionElement(_folder).Start(Session()));
        }

        [Fact]
        public void DimensionsOfAPickedGroupAndOfTheViewAreRebuiltByTheirConfiguration()
        {
            var first = DimensionByTheDefaultConfiguration(Session());

            // UpdateDimensions rebuilds the group of the picked dimension; the old dimensions are
            // gone and the values match as sorted sets.
            Assert.Equal(Result.Succeeded, new UpdateDimensions(_folder).Start(Session(first[0])));

            Assert.All(first, d => Assert.Null(_model.Doc.GetElement(d.Id)));
            var rebuilt = Dimensions();
            Assert.Equal(first.Select(d => d.Value).OrderBy(v => v), rebuilt.Select(d => d.Value).OrderBy(v => v));

            // UpdateDimensionsInView rebuilds every group in the active view. It replaces the
            // dimensions rebuilt a step earlier, keeps the count and keeps one group under
            // "Default Configuration".
            Assert.Equal(Result.Succeeded, new UpdateDimensionsInView(_folder).Start(Session()));

            Assert.All(rebuilt, d => Assert.Null(_model.Doc.GetElement(d.Id)));
            Assert.Equal(first.Count, Dimensions().Count);
            Assert.Equal("Default Configuration", ItemsProviderFactory.Create(Session()).DimensionGroupRepository.Get().Single().ConfigName);
        }

        [Fact]
        public void PickedGroupAndThenAllGroupsOfTheViewAreDeletedFromTheFloatingPanel()
        {
            var first = DimensionByTheDefaultConfiguration(Session());
            var second = DimensionByTheDefaultConfiguration(Session());

            // Deleting through a dimension of the first group leaves the second group's dimensions
            // in place.
            Assert.Equal(Result.Succeeded, new DeleteDimensions().Start(Session(first[0])));

            Assert.All(first, d => Assert.Null(_model.Doc.GetElement(d.Id)));
            Assert.Equal(second.Count, Dimensions().Count);

            // The view model is made with a null first argument and true; the panel's action is
            // then run with a session, as a start is.
            var actions = ((IMovableMenuViewMainVM)new SmartDimensionsAsyncMainViewVM(null, true)).CreateTaskActions().ToList();
            actions.Single(a => a.Name == "Delete Dimensions in View").Execute(Session());

            Assert.Empty(Dimensions());
            Assert.Empty(ItemsProviderFactory.Create(Session()).DimensionGroupRepository.Get());
        }

        [Fact]
        public void FloatingPanelListsItsTaskActionsInGroups()
        {
            var actions = ((IMovableMenuViewMainVM)new SmartDimensionsAsyncMainViewVM(null, true)).CreateTaskActions().ToList();
            var withoutLocations = ((IMovableMenuViewMainVM)new SmartDimensionsAsyncMainViewVM(null, false)).CreateTaskActions().ToList();

            Assert.Equal(new[] { "Configurations", "Dimension Elements in View", "Update Dimensions in View", "Delete Dimensions in View", "Modify Dimensions",
                "Dimension Selected Elements", "Update Dimensions", "Delete Dimensions", "Dimension Element", "Dimension Configuration", "Configuration Locations" },
                actions.Select(a => a.Name));
            // Group keys are strings that set actions side by side: three view-wide actions share
            // "2" and three selection actions share "4".
            Assert.Equal(new[] { "1", "2", "2", "2", "3", "4", "4", "4", "5", "5", "6" }, actions.Select(a => a.Group));
            // Passing false yields exactly one action fewer.
            Assert.Equal(actions.Count - 1, withoutLocations.Count);
            Assert.Equal("Dimensions the elements of the active view by a configuration.", actions[1].CustomTooltip.LongTooltip);
        }

        [Fact]
        public void TheDialogOfDimensionElementsOffersTheStoredConfigurationsTheLastUsedFirst()
        {
            var items = ItemsProviderFactory.Create(Session());
            SmartDimensionConfigurationRepository.GetRepository(_model.Doc, items.ConfigurationsLocationProvider.Provide())
                .Save(new DefaultMeasureConfigurationFactory().Create("Walls"));
            // Only the last-used name is saved here, and the dialog preselects that configuration.
            items.AppSettingsRepository.Save(new AppSettings { LastUsedConfigurationName = "Walls" });

            var viewModel = new ConfigurationSelectionMainViewModel(items.AvailableConfigurationRepository, null, items.LastConfigProvider);
            bool? closedWith = null;
            // Close reports the dialog's result; OK closes it with true.
            viewModel.Close += result => closedWith = result;

            Assert.Equal(new[] { "Default Configuration", "Walls" }, viewModel.Configurations.OrderBy(n => n));
            Assert.Equal("Walls", viewModel.SelectedConfiguration);
            viewModel.OkCommand.Execute(null);
            Assert.True(closedWith);
        }

        [Fact]
        public void LocationsSavedInTheLocationsDialogAreWhereTheConfigurationsAreRead()
        {
            var paths = ItemsProviderFactory.Create(Session()).ConfigurationPathsProvider.Provide();
            string shared = Directory.CreateDirectory(Path.Combine(_folder, "shared")).FullName;

            // All location flags are cleared before Shared is chosen, and Save persists them. A
            // provider created afterwards reads configurations under the shared path.
            paths.SetAllPathToFalse();
            paths.Shared = true;
            paths.SharedPath = shared;
            paths.Save.Execute(null);

            Assert.StartsWith(shared, ItemsProviderFactory.Create(Session()).ConfigurationsLocationProvider.Provide());
        }

        [Fact]
        public void TheElementRuleSavedInItsWindowIsTheRuleOfDimensionElement()
        {
            var viewModel = new DimensionConfigurationMainViewModelProvider(ItemsProviderFactory.Create(Session())).Provide();
            viewModel.Load();

            // The BaseOffset set in the window's rule is saved, and a fresh provider then reads it
            // back as the element rule.
            viewModel.DimensionConfigurationViewModel.Rule.BaseOffset = 3;
            viewModel.SaveCommand.Execute(null);

            Assert.Equal(3, ItemsProviderFactory.Create(Session()).ElementMeasureConfigProvider.Provide().BaseOffset);
        }

        // ModifyDimensions and OpenConfigurations open the configuration tree, whose view models derive from its WPF window;
        // Mono cannot load that type, and so neither start. Their steps are followed through the classes they hand on to.
        [Fact]
        public void ModifyDimensionsOffersOnlyThePickedGroupsConfigurationAndRebuildsTheGroupByItsEdit()
        {
            var first = DimensionByTheDefaultConfiguration(Session());
            var items = ItemsProviderFactory.Create(Session());
            items.MeasureConfigRepository.Save(new DefaultMeasureConfigurationFactory().Create("Walls"));

            // The picker takes the queued dimension through a filter for Dimension elements. The
            // group id stored on it then finds the stored group.
            var picked = new ElementPicker(Session(first[0]).ActiveUIDocument, new TypeSelectionFilter<Dimension>()).PickElement();
            var group = items.DimensionGroupRepository.Get(new EntityRepository<string>(new ElementProvider<Element>(picked), o => Guid.Parse(o)).Get().First()).Value;
            // OneItemRepository offers only the configuration named by the picked group.
            var offered = new OneItemRepository<MeasureConfiguration>(items.MeasureConfigRepository, group.ConfigName);
            var selected = new MeasureConfigurationWrapper(offered.Get().Single(), true);
            // Switching off the vertical total leaves only the 10 ft horizontal total after the
            // rebuild. Saving through OneItemRepository writes the change back to the stored
            // "Default Configuration".
            selected.Model.Settings.TotalMeasureDetails.MeasureVerticalTotal = false;
            offered.Save(selected.Model);
            using (var transaction = new Transaction(_model.Doc, "modify"))
            {
                transaction.Start();
                new DimensionManager(new EntityRepository<string>(new ElementProvider<Element>(picked), o => Guid.Parse(o)), items.DimensionGroupRepository, items.TextNoteGroupEntityRepository,
                    items.TagEntityRepository, _messenger).Update(selected.Model, items.ElementMeasurerGeneric, items.ElementMeasureBuilderByConfigFactory, items.ParametersProvider);
                transaction.Commit();
            }

            Assert.Equal("Default Configuration", selected.Name);
            Assert.Equal(new[] { 10.0 }, Dimensions().Select(d => Math.Round(d.Value.Value, 6)));
            Assert.False(ItemsProviderFactory.Create(Session()).MeasureConfigRepository.Get("Default Configuration").Value.Settings.TotalMeasureDetails.MeasureVerticalTotal);
        }

        [Fact]
        public void TheConfigurationChosenInOpenConfigurationsIsTheTreesFirstChoiceNextTime()
        {
            var items = ItemsProviderFactory.Create(Session());
            SmartDimensionConfigurationRepository.GetRepository(_model.Doc, items.ConfigurationsLocationProvider.Provide())
                .Save(new DefaultMeasureConfigurationFactory().Create("Walls"));
            var listed = items.MeasureConfigRepository.Get().Select(c => new MeasureConfigurationWrapper(c, true)).ToList();
            // With no last-used configuration saved yet, the provider returns null.
            Assert.Null(items.MeasureConfigCollectionProvider.Provide(listed));

            var walls = listed.Single(w => w.Name == "Walls").Model;
            // Both the id and the name of the last-used configuration are saved, under the
            // settings name "AppSettings".
            items.AppSettingsRepository.Save(new AppSettings { Name = "AppSettings", LastUsedConfiguration = walls.ID, LastUsedConfigurationName = walls.Name });

            // A fresh provider now picks the Walls entry from the same list.
            Assert.Equal("Walls", ItemsProviderFactory.Create(Session()).MeasureConfigCollectionProvider.Provide(listed).Name);
        }
    }
}
