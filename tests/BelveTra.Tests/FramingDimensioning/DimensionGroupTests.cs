/*
 * Follows a dimension group through storage. Dimensions made by the plan model are saved as a
 * group in the view's extensible storage, rebuilt by DimensionManager.Update from their
 * configuration, and removed by Delete. A group whose configuration cannot be found is reported
 * and left untouched, and an older XML form of a group still yields its element ids. The entity
 * repositories are keyed by group ID, each with its own schema name. A DimensionManager reaches a
 * group through the group id stored on the picked dimension.
 */
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using Xunit;

namespace BelveTra.Tests.FramingDimensioning
{
    public class DimensionGroupTests
    {
        [Fact]
        public void StoredGroupIsRebuiltByUpdateAndRemovedByDelete()
        {
            var model = new DimensionElementsTests.Model();
            var configuration = new DefaultMeasureConfigurationFactory().Create("Default");
            var viewProvider = new QuickProvider<View>(model.View);
            var docProvider = new QuickProvider<Document>(model.Doc);
            // Each repository gets a SchemaFactory with its own name and takes the group's ID as
            // its key.
            var dimensionGroups = new DimensionGroupEntityRepository(viewProvider, new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), dg => dg.ID);
            var textNoteGroups = new TextNotesGroupEntityRepository(viewProvider, new TextNoteSchemaProvider(new SchemaFactory("TextNoteRepository")), dg => dg.ID);
            var tagGroups = new TagEntityRepository(viewProvider, new TagsSchemaProvider(new SchemaFactory("TagRepository")), dg => dg.ID);

            var first = model.Dimension(out _, out _);
            // SaveDimensions returns the new group's id. The group records the configuration name
            // and the integer ids of the saved dimensions.
            var groupId = new DimensionPersister(configuration, dimensionGroups).SaveDimensions(first);
            var stored = dimensionGroups.Get(groupId.ToString()).Value;
            Assert.Equal("Default", stored.ConfigName);
            Assert.Equal(first.Select(d => d.Id.IntegerValue).OrderBy(i => i), stored.Dimensions.OrderBy(i => i));

            // The manager reads the group id off the given element through a string entity
            // repository whose entries parse as Guids, so any dimension of a group leads to the
            // whole group.
            DimensionManager ManagerOf(Element dimension) => new DimensionManager(
                new EntityRepository<string>(new ElementProvider<Element>(dimension), o => System.Guid.Parse(o)),
                dimensionGroups, textNoteGroups, tagGroups, new EmptyMessenger());

            var parameters = SmartDimensionsAvailableParametersProvider.Create(model.Doc);
            var measurer = new ElementMeasurerGeneric(new Measurer(model.View), new Dimensioner(model.Doc.Create), viewProvider, docProvider);
            var builders = new ElementMeasureBuilderByConfigurationFactory(new MeasureGroupRepository(parameters), new FiltersRepository(),
                new AvailableParameterFiltersRepository(parameters, model.Doc), docProvider, viewProvider);
            // Update deletes the group's dimensions and dimensions the same elements again by the
            // configuration. The checks below show the old elements gone and a single group stored
            // under a new id.
            ManagerOf(first[0]).Update(configuration, measurer, builders, parameters);

            Assert.All(first, d => Assert.Null(model.Doc.GetElement(d.Id)));
            var rebuilt = dimensionGroups.Get().Single();
            Assert.NotEqual(groupId, rebuilt.ID);
            var dimensions = rebuilt.Dimensions.Select(i => model.Doc.GetElement(new ElementId(i))).OfType<Dimension>().ToList();
            // Values are compared after sorting, since the rebuild may order the dimensions
            // differently.
            Assert.Equal(first.Select(d => d.Value).OrderBy(v => v), dimensions.Select(d => d.Value).OrderBy(v => v));

            // Deleting through one rebuilt dimension removes the group record and every dimension
            // in the document.
            ManagerOf(dimensions[0]).Delete();

            Assert.Empty(dimensionGroups.Get());
            Assert.Empty(new FilteredElementCollector(model.Doc).OfClass(typeof(Dimension)));
        }

        /// <summary>
        /// Keeps only the last message, caption first. AskQuestion always answers false.
        /// </summary>
        private class RecordingMessenger : IMessenger
        {
            public string Last;
            public void ShowMessage(string text, string caption) => Last = caption + ": " + text;
            public void ShowError(string text, string caption) => Last = caption + ": " + text;
            public bool AskQuestion(string text, string caption) => false;
        }

        [Fact]
        public void GroupsWithoutAKnownConfigurationAreLeftAsTheyAre()
        {
            var model = new DimensionElementsTests.Model();
            var viewProvider = new QuickProvider<View>(model.View);
            var docProvider = new QuickProvider<Document>(model.Doc);
            var dimensionGroups = new DimensionGroupEntityRepository(viewProvider, new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), dg => dg.ID);
            var dimensions = model.Dimension(out _, out _);
            // Guid.Empty and the name "Lost" tie the group to a configuration the repository below
            // does not return.
            new DimensionPersister(System.Guid.Empty, "Lost", dimensionGroups).SaveDimensions(dimensions);
            var messenger = new RecordingMessenger();
            // The same dimension-group repository also fills the text-note and tag parameters.
            var manager = new DimensionManager(new EntityRepository<string>(new ElementProvider<Element>(dimensions[0]), o => System.Guid.Parse(o)),
                dimensionGroups, dimensionGroups, dimensionGroups, messenger);
            var parameters = SmartDimensionsAvailableParametersProvider.Create(model.Doc);
            var measurer = new ElementMeasurerGeneric(new Measurer(model.View), new Dimensioner(model.Doc.Create), viewProvider, docProvider);
            var builders = new ElementMeasureBuilderByConfigurationFactory(new MeasureGroupRepository(parameters), new FiltersRepository(),
                new AvailableParameterFiltersRepository(parameters, model.Doc), docProvider, viewProvider);
            var configurations = new BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories.ConfigurationFileRepository<BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.MeasureConfiguration>(System.IO.Path.GetTempPath());

            // Update is given the configuration repository, not a single configuration, so it must
            // look up the group's configuration itself.
            manager.Update(configurations, measurer, builders, parameters);

            // The message reads caption "Not found", then its text, and every dimension of the
            // group remains in the document.
            Assert.Equal("Not found: Dimension doesn't have any configuration.", messenger.Last);
            Assert.All(dimensions, d => Assert.NotNull(model.Doc.GetElement(d.Id)));
        }

        [Fact]
        public void AGroupStoredWithTheOlderElementIdListKeepsItsElements()
        {
            // The stored XML lists element ids as plain int entries under Elements.
            var stored = "<DimensionGroup><ConfigName>Default</ConfigName><Dimensions><int>5</int></Dimensions><Elements><int>7</int><int>8</int></Elements></DimensionGroup>";

            var group = (BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.DimensionGroup)BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(stored,
                typeof(BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.DimensionGroup));

            // Deserializing turns them into ElementsInDocument entries and keeps 7 and 8 in order.
            Assert.Equal(new[] { 7, 8 }, group.ElementsInDocument.Select(e => e.ElementId));
        }
    }
}
