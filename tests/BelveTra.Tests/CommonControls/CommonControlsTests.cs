/*
 * Exercises the common-control pieces of the program: path settings view models and their XML
 * repositories, filtering rows that round-trip through XmlSerializer and become element filters,
 * tab commands, offline help pages and a type combo box. xUnit builds a new instance for each
 * test, so each test gets its own temporary folder from the constructor, and Dispose deletes it
 * with everything the test wrote. The Revit-side tests build marked elements in a fresh Document
 * through the Marked and Rule helpers, so a row's filter, criterion and value line up with the
 * element's Mark parameter.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Model;
using BelveTra.CommonControls.DTO;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers;
using BelveTra.Common.Filtering.Interfaces;
using System.Collections.Generic;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.ModelView;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.CommonControls.UI.ToolTipModlessWindow;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using Xunit;

namespace BelveTra.Tests.CommonControls
{
    public class CommonControlsTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form adds 32 hex digits without hyphens, so separate runs never share a
        /// folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bt005_" + Guid.NewGuid().ToString("N"));

        public CommonControlsTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// The delete is recursive because the tests leave XML files and subfolders behind.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void FolderSettingsStartPersonalAndSaveTheChosenSharedFolder()
        {
            // The shared folder is created first, since GetPath passes over locations whose folder
            // is missing.
            string file = Path.Combine(_dir, "paths.xml"), shared = Directory.CreateDirectory(Path.Combine(_dir, "shared")).FullName;
            var vm = new ConfigurePathsViewModel(ConfigurationPathConfig.ConstructRepository(file, _dir), null);
            // Nothing has been written to the file yet, so the path comes from the second
            // argument, the personal default.
            Assert.Equal(_dir, vm.Config.GetPath());

            // Switching Personal off lets the third shared slot, which points at an existing
            // folder, become the path.
            vm.Config.Personal = false;
            vm.Config.Shared3 = true;
            vm.Config.SharedPath3 = shared;
            Assert.True(vm.Save());
            // A new repository reading the same file shows that Save wrote to disk and did not
            // only update the view model.
            Assert.Equal(shared, ConfigurationPathConfig.ConstructRepository(file, _dir).Load().GetPath());
        }

        [Fact]
        public void LocationListStartsWithPersonalAndCompanyAndSavesTheSelectedOne()
        {
            string file = Path.Combine(_dir, "PathConfigurationNew.xml");
            var vm = new ConfigurationPathsViewModel(ConfigPaths.ConstructRepository(file));
            Assert.Equal(new[] { PathType.Personal, PathType.Company }, vm.Configs.Select(c => c.Type).ToArray());
            // A freshly loaded file has nothing selected, so GetSelected returns null rather than
            // a default entry.
            Assert.Null(ConfigPaths.ConstructRepository(file).Load().GetSelected());

            // Index 1 is the Company entry, as the order asserted above shows.
            vm.Configs[1].IsSelected = true;
            vm.Configs[1].PathText = _dir;
            Assert.True(vm.Save());
            var selected = ConfigPaths.ConstructRepository(file).Load().GetSelected();
            Assert.Equal(PathType.Company, selected.Type);
            Assert.Equal(_dir, selected.PathText);
        }

        [Fact]
        public void FolderPathSkipsSwitchedOffAndMissingLocations()
        {
            // Personal is never switched on, and the first shared slot is on but points at a
            // folder that does not exist, so neither counts and GetPath returns null.
            var config = new ConfigurationPathConfig { PersonalPath = _dir, Shared = true, SharedPath = Path.Combine(_dir, "missing") };
            Assert.Null(config.GetPath());
            // The sixth slot is found even though an earlier switched-on slot failed, so the
            // search continues past a missing location.
            config.Shared6 = true;
            config.SharedPath6 = _dir;
            Assert.Equal(_dir, config.GetPath());
        }

        [Fact]
        public void FilteringRulesSurviveXmlAndReportSetFilters()
        {
            var rules = new FilteringRules();
            // A new set of rows counts as having no filters, even though it already holds rows.
            Assert.False(rules.HasFilters());
            rules.Filters[1].FilterByGuid = "Mark";
            rules.Filters[1].Criteria = "A1";
            rules.Filters[1].BooleanOperation = FilterBooleanOperation.Or;

            var serializer = new XmlSerializer(typeof(FilteringRules));
            var writer = new StringWriter();
            serializer.Serialize(writer, rules);
            // The round trip goes through a string, so any member that XmlSerializer skips would
            // show up as a lost value below.
            var read = (FilteringRules)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.True(read.HasFilters());
            Assert.Equal(3, read.Filters.Count);
            // Comparing the uids in order checks that the three rows return to their original
            // positions.
            Assert.Equal(rules.Filters.Select(f => f.GetUid()), read.Filters.Select(f => f.GetUid()));
            Assert.Equal(FilterByConstants.EmptyFilterByGuid, read.Filters[0].FilterByGuid);
        }

        [Fact]
        public void TabAddAndRemoveCommandsHandTheTabToTheirActions()
        {
            TreeViewTabProviderWithAddRemove added = null, removed = null;
            var tab = new TreeViewTabProviderWithAddRemove(new WeakAction<TreeViewTabProviderWithAddRemove>(t => added = t, true),
                new WeakAction<TreeViewTabProviderWithAddRemove>(t => removed = t, true));
            // The command parameter is null, yet the action receives the tab, so the command
            // passes its own tab rather than its parameter.
            tab.AddTabCommand.Execute(null);
            Assert.Same(tab, added);
            Assert.Null(removed);
            tab.RemoveTabCommand.Execute(null);
            Assert.Same(tab, removed);
        }

        [Fact]
        public void OfflineHelpFindsItsPageByKeyAndFallsBackToTheDefaultPage()
        {
            var list = new HelpItemsList { Items = new[] { new HelpItem { Key = "SplitWall", Content = "<p>split</p>" } }.ToList() };
            var provider = new HelpProvider();
            // The stored key "SplitWall" is found when asked for as "splitwall", so the lookup
            // ignores case.
            Assert.Equal("<p>split</p>", provider.GetHelpOfflinePageSource(list, "splitwall", _dir, "img.png"));
            Assert.Equal(HelpProvider.GetDefaultPageContent("img.png"), provider.GetHelpOfflinePageSource(list, "other", _dir, "img.png"));
        }

        [Fact]
        public void OfflineImagesKeepARelativeImageAndStillSaveTheOthers()
        {
            // The online image is a real file reached through a file URI, so it can be copied into
            // the offline folder without a network.
            var online = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "online")).FullName, "pic.png");
            File.WriteAllText(online, "png");
            var link = new Uri(online).AbsoluteUri;
            var page = "<p><img src=\"img/logo.png\" /><img src=\"" + link + "\" /></p>";

            var offline = new HelpProvider().ChangeToOfflineImages(page, _dir);

            // The absolute link becomes the offline folder joined with the image's file name, and
            // the relative src stays as written.
            Assert.Equal(page.Replace(link, Path.Combine(_dir, "pic.png")), offline);
            Assert.True(File.Exists(Path.Combine(_dir, "pic.png")));
        }

        private static Element Marked(Document doc, string mark)
        {
            var e = new Element(doc);
            e.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, mark));
            return e;
        }

        private static PersistedFilterWithBooleanOperation Rule(IFilterBy<Element, Parameter, object> by, string value, FilterBooleanOperation op) =>
            new PersistedFilterWithBooleanOperation { FilterByGuid = by.Guid, FilterCriteriaGuid = new IsStringEqual<Element, Parameter>().Guid, CriteriaApi = value, BooleanOperation = op };

        [Fact]
        public void PersistedRulesBecomeOneFilterJoinedByTheirOperation()
        {
            var doc = new Document();
            var mark = ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_MARK, doc, StorageType.String);
            // The available list holds both filters the rows name: the empty one for the untouched
            // row and the Mark filter.
            var available = new List<IFilterBy<Element, Parameter, object>> { new EmptyFilterBy<Element, Parameter>(), mark };
            var rules = new FilteringRules();
            // Row 0 is A1 joined by Or, row 1 is B2 joined by And, and row 2 stays empty; the
            // result passes A1 or B2, so the first row's Or joins it to the second.
            rules.Filters[0] = Rule(mark, "A1", FilterBooleanOperation.Or);
            rules.Filters[1] = Rule(mark, "B2", FilterBooleanOperation.And);

            var filter = FilteringRulesConverterToFilter<Element, Parameter>.ConstructFilter(rules, available);
            Assert.True(filter.Belongs(Marked(doc, "A1")));
            Assert.True(filter.Belongs(Marked(doc, "B2")));
            Assert.False(filter.Belongs(Marked(doc, "C3")));
        }

        [Fact]
        public void TypesFilterWithAnEmptyFirstRowJoinedByOrKeepsOnlyWhatTheOtherRowsAllow()
        {
            var doc = new Document();
            var empty = new EmptyFilterBy<Element, Parameter>();
            var mark = ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ALL_MODEL_MARK, doc, StorageType.String);
            var types = new TypesFilter();
            // The first row stays empty but is joined by Or; the asserts below show that this does
            // not let every element through.
            types.Filters[0].BooleanOperation = FilterBooleanOperation.Or;
            types.Filters[1] = Rule(mark, "B2", FilterBooleanOperation.And);

            var instance = TypesFilterInstance.GetTypesFilterInstance(types, doc, new List<IFilterBy<Element, Parameter, object>> { empty, mark });
            Assert.Equal(3, instance.Filters.Count);
            Assert.True(instance.AllowElement(Marked(doc, "B2")));
            // A1 fails the only real row, and the empty Or row does not let it pass.
            Assert.False(instance.AllowElement(Marked(doc, "A1")));
        }

        [Fact]
        public void TypeComboListsEachTypeOnceAndCopiesKeepTheChosenType()
        {
            var doc = new Document();
            var family = new Family(doc, "Stud", BuiltInCategory.OST_StructuralFraming);
            var wood = new List<FamilySymbol> { new FamilySymbol(family, "45x95"), new FamilySymbol(family, "45x145") };
            var combo = new ComboBoxRevitVM();
            combo.SetItems(wood, doc);
            // The second call repeats the 45x145 symbol and adds C100.
            combo.SetItems(new List<FamilySymbol> { wood[1], new FamilySymbol(family, "C100") }, doc);
            // Items keep the order in which they first arrived, and the repeated symbol appears
            // only once.
            Assert.Equal(new[] { "45x95", "45x145", "C100" }, combo.Items.Select(x => x.Name));
            Assert.True(combo.CanBeLoaded);

            // A copy built from the items and a UniqueId selects the matching item and keeps all
            // three items.
            var copy = new ComboBoxRevitVM(combo.Items, wood[1].UniqueId);
            Assert.Equal("45x145", copy.SelectedItem.Name);
            Assert.Equal(3, copy.Items.Count);
        }
    }
}
