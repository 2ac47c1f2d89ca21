/*
 * Tests tagging driven by a TaggingConfiguration that is saved in a temp user folder. Covered are
 * the panel's tag and update commands in the active view, tagging an assembly view through
 * ISmartTags, the editor's tag-type list, and the naming of a new configuration. The constructor
 * registers the folder under the app-domain key and in PathConfigurationNew.xml and persists a
 * personal path. It then builds a plan with two walls plus wall and column tag types, and saves a
 * configuration named "Walls" whose wall and column rules name those types by element id.
 * AssertEachWallTaggedOnceAndRecorded is the shared check that the placed tags match both the
 * walls and the view's record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CommonControls.DTO;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.Plugin;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.MessageViewModels;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.SmartTags;
using BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule;
using BelveTra.Revit.SmartTags.QuickMenu;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.SmartTags
{
    /// <summary>Tagging by the configuration in the user's folder: the panel's tag and update in the active view, and an assembly view tagged through ISmartTags.</summary>
    public class TaggingTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance; Dispose deletes it recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "stagt" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<string> _errors = new List<string>();
        private readonly Document _doc = new Document();
        private readonly View _plan;
        private readonly List<Wall> _walls = new List<Wall>();
        /// <summary>
        /// The saved configuration refers to these tag types by their element ids, written as
        /// strings into TaggingGUID.
        /// </summary>
        private readonly FamilySymbol _wallTag, _columnTag;

        public TaggingTests()
        {
            // The user's configuration folder, as the path settings name it.
            ConfigAppDomain.SetValue("PelreLiaRevitBidExtentionsD47.SpecialFolderForUserSpecificFiles", _folder);
            // The path list has the temp folder as its only, selected entry, so configuration
            // lookups resolve to it.
            ApplicationData.SerializeXmlWithPath(new ConfigPaths { Configs = { new ConfigPath { IsSelected = true, PathText = _folder } } }, Path.Combine(_folder, "PathConfigurationNew.xml"));
            new ConfigurationPathConfig { Personal = true, PersonalPath = _folder }.Persist(_folder);
            // Each provider the commands create uses the temp folder and reports into _errors;
            // Dispose resets this static.
            ItemsProviderFactory.ExternalItemsProviderFactory = a => new ItemsProvider(a, _folder, _folder) { Messenger = new RecordingMessenger(_errors) };

            var level = Level.Create(_doc, 0);
            _plan = ViewPlan.Create(_doc, new ViewFamilyType(_doc, ViewFamily.FloorPlan).Id, level.Id);
            _plan.AddParameter(new Parameter("SmartViewTags", StorageType.String));
            var wallType = new WallType(_doc) { Width = 0.5 };
            // y = 0 and y = 6: two walls from x 0 to 10, so each wall's middle lies at x 5.
            for (int y = 0; y <= 6; y += 6)
                _walls.Add(Wall.Create(_doc, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), wallType.Id, level.Id, 8, 0, false, false));
            _wallTag = new FamilySymbol(new Family(_doc, "Wall Tag", BuiltInCategory.OST_WallTags), "Standard");

            // A configuration whose wall rule tags with the wall tag type and whose column rule with the column tag type.
            var configuration = TaggingConfiguration.CreateDefault("Walls");
            // Every detail of the wall rule gets the wall tag type's id; First throws if the
            // default configuration has no wall rule.
            foreach (var details in configuration.TaggingRules.First(r => r.Category == (int)BuiltInCategory.OST_Walls).TaggingDetails)
                details.TaggingTemplate.TaggingGUID = new GuidAndName(_wallTag.Id.IntegerValue.ToString(), "Wall Tag : Standard");
            _columnTag = new FamilySymbol(new Family(_doc, "Column Tag", BuiltInCategory.OST_StructuralColumnTags), "Standard");
            // The column rule is found by its group id rather than by category, and gets the
            // column tag type the same way.
            foreach (var details in configuration.TaggingRules.First(r => r.GroupId == (int)GroupId.ColumnBased).TaggingDetails)
                details.TaggingTemplate.TaggingGUID = new GuidAndName(_columnTag.Id.IntegerValue.ToString(), "Column Tag : Standard");
            // Saved under Tags/Metric; one test deletes the Tags folder to remove it, and the
            // renaming test lists this directory's files.
            new ConfigurationFileRepository<TaggingConfiguration>(Path.Combine(_folder, "Tags", "Metric")).Save(configuration);
        }

        public void Dispose()
        {
            ItemsProviderFactory.ExternalItemsProviderFactory = null;
            // The key is cleared along with the factory before the folder it names is deleted.
            ConfigAppDomain.SetValue("PelreLiaRevitBidExtentionsD47.SpecialFolderForUserSpecificFiles", "");
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Records messages and errors into _errors and answers every question with no.
        /// </summary>
        private class RecordingMessenger : IMessenger
        {
            private readonly List<string> _messages;
            public RecordingMessenger(List<string> messages) { _messages = messages; }
            public void ShowMessage(string text, string caption) => _messages.Add(text);
            public void ShowError(string text, string caption) => _messages.Add(text);
            public bool AskQuestion(string text, string caption) => false;
        }

        private List<IndependentTag> Tags() => new FilteredElementCollector(_doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>().ToList();

        /// <summary>
        /// The commands read the document and view from the active UI document, so the view under
        /// test is made active there.
        /// </summary>
        private UIApplication ActiveIn(View view) => new UIApplication { ActiveUIDocument = new UIDocument(_doc) { ActiveView = view } };

        /// <summary>
        /// Checks for exactly two tags, both of the configured wall tag type, one per wall, and
        /// that the view's SmartViewTags record lists exactly those tag ids.
        /// </summary>
        private void AssertEachWallTaggedOnceAndRecorded(View view)
        {
            var tags = Tags();
            Assert.Equal(2, tags.Count);
            Assert.All(tags, t => Assert.Equal(_wallTag.Id, t.GetTypeId()));
            // Each wall is tagged once: the sorted ids of the tagged elements must equal the wall
            // ids in list order.
            Assert.Equal(_walls.Select(w => w.Id.IntegerValue), tags.Select(t => t.TaggedReference.ElementId.IntegerValue).OrderBy(i => i));
            // The record on the view must hold the same ids as the tags in the document, neither
            // fewer nor extra.
            Assert.Equal(tags.Select(t => t.Id.IntegerValue).OrderBy(i => i),
                ViewTags.GetViewTags(view, "SmartViewTags").GetTagElements(_doc).Select(t => t.Id.IntegerValue).OrderBy(i => i));
        }

        [Fact]
        public void EachWallGetsATagOfTheConfiguredTypeAndTheViewRecordsThem()
        {
            // Reads the configuration from the user folder and tags the active plan.
            SmartTagsAsyncMainViewVM.TagElementsInView(ActiveIn(_plan));

            AssertEachWallTaggedOnceAndRecorded(_plan);
            // Centered on the wall's middle, as the default position asks.
            Assert.Contains(Tags(), t => Math.Abs(t.TagHeadPosition.X - 5) < 1e-9 && Math.Abs(t.TagHeadPosition.Y - 6) < 1e-9);
            Assert.Empty(_errors);
        }

        [Fact]
        public void UpdatingReplacesTheRecordedTagsInsteadOfAddingMore()
        {
            SmartTagsAsyncMainViewVM.TagElementsInView(ActiveIn(_plan));
            // The first run's tag ids, kept to show that none of them survive the update.
            var first = Tags().Select(t => t.Id).ToList();

            // Updating deletes the recorded tags and tags again, so the count stays two and every
            // id is new.
            SmartTagsAsyncMainViewVM.UpdateTagElementsInView(ActiveIn(_plan));

            AssertEachWallTaggedOnceAndRecorded(_plan);
            Assert.DoesNotContain(Tags(), t => first.Contains(t.Id));
        }

        [Fact]
        public void In3DViewNothingIsTaggedAndTheUserIsTold()
        {
            var view3D = View3D.CreateIsometric(_doc, new ViewFamilyType(_doc, ViewFamily.ThreeDimensional).Id);

            // Nothing is placed in a 3D view, and exactly one message reaches the user.
            SmartTagsAsyncMainViewVM.TagElementsInView(ActiveIn(view3D));

            Assert.Empty(Tags());
            Assert.Single(_errors);
        }

        [Fact]
        public void WithNoConfigurationSavedNothingIsTagged()
        {
            // With the Tags folder gone no configuration can be loaded, so no tag is placed;
            // messages are not checked here.
            Directory.Delete(Path.Combine(_folder, "Tags"), true);

            SmartTagsAsyncMainViewVM.TagElementsInView(ActiveIn(_plan));

            Assert.Empty(Tags());
        }

        [Fact]
        public void AnAssemblyViewIsTaggedByTheConfigurationItsViewConfigurationNames()
        {
            var uiApp = ActiveIn(_plan);
            // The config manager is initialised with the active application before the repository
            // is queried.
            SmartTagsConfigManager.TryInitialize(uiApp);
            var item = new AssemblyViewConfigItem { AssemblieViewType = RevitAssemblyViewType.ELEVATION };
            // The saved configuration named "Walls"; Single throws if there is none or more than
            // one.
            item.TaggingTemplate.TaggingGUID = TaggingRepository.GetAllTaggingConfigs(false).Single(c => c.Name == "Walls");
            var viewConfig = new AssemblyViewConfig { AssemblyViewConfigItems = { item } };
            ISmartTags smartTags = new SmartTagsConfigManager();
            using (var t = new Transaction(_doc, "workshop drawing"))
            {
                t.Start();
                // The assembly view info is written on the plan inside the caller's transaction,
                // before tagging reads it.
                new AssemblyViewInfo(item).PersistOn(_plan);
                // Tags inside the caller's open transaction, which the test commits afterwards.
                smartTags.AddSmartTagsFromViewConfig(new List<View> { _plan }, viewConfig, t, _doc);
                t.Commit();
            }

            AssertEachWallTaggedOnceAndRecorded(_plan);
        }

        [Fact]
        public void TheEditorsTagTypeChoiceListsTheDocumentsWallTagsAfterNoneAndFindsASavedTypeByNameInAnotherDocument()
        {
            SmartTagsConfigManager.TryInitialize(ActiveIn(_plan), forceFullReload: true);
            var rule = TaggingConfiguration.CreateDefault("x").TaggingRules.First(r => r.Category == (int)BuiltInCategory.OST_Walls);
            // A saved id, 999, that is no tag type in this document, paired with the name of one
            // that is.
            rule.TaggingDetails[0].TaggingTemplate.TaggingGUID = new GuidAndName("999", "Wall Tag : Standard");

            // Fills the rule's choice list from the document's tag types and resolves the saved
            // choice against it.
            rule.SetTagTypes();

            // "-1", the none entry, comes first and the one wall tag type follows; the column tag
            // type is not offered for a wall rule.
            Assert.Equal(new[] { "-1", _wallTag.Id.IntegerValue.ToString() }, rule.TaggingDetails[0].TaggingTemplate.AllTemplates.Select(t => t.GUID));
            // The unknown id 999 has been replaced by the id of the type whose name matched.
            Assert.Equal(_wallTag.Id.IntegerValue.ToString(), rule.TaggingDetails[0].TaggingTemplate.TaggingGUID.GUID);
            Assert.True(rule.HasAnyTagFamilySet());
        }

        [Fact]
        public void AColumnIsTaggedByTheColumnGroupRule()
        {
            var columnType = new FamilySymbol(new Family(_doc, "Column", BuiltInCategory.OST_StructuralColumns), "200x200");
            var square = CurveLoop.Create(new List<Curve> { Line.CreateBound(new XYZ(-0.3, -0.3, 0), new XYZ(0.3, -0.3, 0)), Line.CreateBound(new XYZ(0.3, -0.3, 0), new XYZ(0.3, 0.3, 0)),
                Line.CreateBound(new XYZ(0.3, 0.3, 0), new XYZ(-0.3, 0.3, 0)), Line.CreateBound(new XYZ(-0.3, 0.3, 0), new XYZ(-0.3, -0.3, 0)) });
            // A 0.6-square extrusion 8 high, centred on the placement point, gives the column its
            // geometry.
            columnType.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { square }, XYZ.BasisZ, 8));
            // Placed at x 20, clear of both walls, on the plan's level.
            var column = _doc.Create.NewFamilyInstance(new XYZ(20, 3, 0), columnType, _plan.GenLevel, Autodesk.Revit.DB.Structure.StructuralType.Column);

            SmartTagsAsyncMainViewVM.TagElementsInView(ActiveIn(_plan));

            // Single requires exactly one tag on the column, and its type must be the one set on
            // the column group rule.
            Assert.Equal(_columnTag.Id, Tags().Single(t => t.TaggedReference.ElementId == column.Id).GetTypeId());
        }

        // The editor (ShowStags) is a WPF window; its tree view models take it in their constructors and derive from a base bound to
        // WPF's FrameworkElement, so Mono cannot load them: their new, rename and save commands are followed through what they hand
        // on to, in the order they call it ("New Config" is the name GetNonExestingName gives where no configuration holds it).
        [Fact]
        public void TheEditorsNewConfigurationIsRenamedAndSavedInTheTaggingFolderButNotUnderAnEmptyOrTakenName()
        {
            SmartTagsConfigManager.TryInitialize(ActiveIn(_plan), forceFullReload: true);
            var repository = SmartTagsConfigManager.GetRepository(false);
            // Wraps every configuration the repository returns, which includes the saved "Walls".
            var configurations = repository.Get().Select(c => new TaggingConfigurationWrapper(c)).ToList();

            // Created and saved under "New Config", as the editor's new command does, before any
            // rename.
            var created = new TaggingConfigurationWrapper(TaggingConfiguration.CreateDefault("New Config"));
            repository.Save(created.Model);
            configurations.Add(created);

            var name = new GetValueViewModel(created.Name);
            // All existing names, "Walls" and "New Config" among them, are reserved, so OK refuses
            // them.
            name.SetReservedValues(configurations.Select(c => c.Name).ToArray());
            // An empty name cannot be confirmed.
            name.Value = "";
            Assert.False(name.OkCommand.CanExecute(null));
            // A taken name cannot be confirmed either.
            name.Value = "Walls";
            Assert.False(name.OkCommand.CanExecute(null));
            // A free name is accepted.
            name.Value = "Roofs";
            Assert.True(name.OkCommand.CanExecute(null));
            // Delete is given Model.Name, so it has to run while the model still holds the old
            // name; renaming first would leave the "New Config" file behind.
            repository.Delete(created.Model.Name);
            created.Name = name.Value;
            repository.Save(created.Model);

            // Only the Roofs and Walls files remain in Tags/Metric: the "New Config" file is gone.
            Assert.Equal(new[] { "Roofs", "Walls" }, Directory.GetFiles(Path.Combine(_folder, "Tags", "Metric")).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
            // The renamed configuration keeps the ID the model had when it was created.
            Assert.Equal(created.Model.ID, TaggingRepository.GetTaggingConfigs(false).Single(c => c.Name == "Roofs").ID);
        }
    }
}
