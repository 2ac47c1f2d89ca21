using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.BimCore.Enums;
using BelveTra.BimCore.Filtering;
using BelveTra.BimCore.Services.GroupingKeys;
using BelveTra.BimCore.Services.Parameters;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.BimCore.Services.ElementFilterProviders;
using BelveTra.BimCore.Services.ElementProviders;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.ElementExtentions;
using BelveTra.BimCore.Services.SortingByGrouping;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using Xunit;

namespace BelveTra.Tests.BimCore
{
    public class BimCoreTests
    {
        private static IBimElement Wall(Document doc, string mark, double length)
        {
            var e = new Element(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls), Name = mark };
            e.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, mark));
            e.AddParameter(new Parameter("Length", StorageType.Double, length));
            return new ElementAndDocInstance { E = e };
        }

        private static ISortingKeyProvider<IBimElement> Key(string name, SortOrder order) =>
            new ParamInfoSortingKeyProvider(name, name, new FucValueProvider<Element, object>(e =>
            {
                var p = e.LookupParameter(name);
                return p.StorageType == StorageType.Double ? (object)p.AsDouble() : p.AsString();
            }), order);

        [Fact]
        public void ElementsAreSortedByMarkAlphanumericallyThenByLengthDescending()
        {
            var doc = new Document();
            var a10 = Wall(doc, "A10", 2.0);
            var a2Short = Wall(doc, "A2", 1.0);
            var b1 = Wall(doc, "B1", 1.0);
            var a2Long = Wall(doc, "A2", 3.0);

            var sorter = new SorterByGrouping(new List<ISortingKeyProvider<IBimElement>>
            {
                Key("Mark", SortOrder.Ascending), Key("Length", SortOrder.Descending)
            });

            Assert.Equal(new[] { a2Long, a2Short, a10, b1 }, sorter.Provide(new[] { a10, a2Short, b1, a2Long }).ToArray());
        }

        [Fact]
        public void ElementsKeepTheirOrderWhenALaterGroupCannotBeSorted()
        {
            var doc = new Document();
            var a2 = Wall(doc, "A2", 1.0);
            var noLength = new Element(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls), Name = "B1" };
            noLength.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "B1"));
            var b1 = new ElementAndDocInstance { E = noLength };

            var sorter = new SorterByGrouping(new List<ISortingKeyProvider<IBimElement>>
            {
                Key("Mark", SortOrder.Ascending), Key("Length", SortOrder.Descending)
            });

            Assert.Equal(new IBimElement[] { b1, a2 }, sorter.Provide(new IBimElement[] { b1, a2 }).ToArray());
        }

        [Fact]
        public void ElementsOfCategoriesAreInstancesOfThoseCategoriesPassingTheFilter()
        {
            var doc = new Document();
            var wallA = Wall(doc, "A", 1).E;
            var wallB = Wall(doc, "B", 1).E;
            new WallType(doc);
            new Element(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Doors) };

            var byCategories = new ElementsProviderByCategories(new List<DocumentInfo> { new DocumentInfo(doc, null) },
                new CategoryNotTypeElementsFilterProvider());
            var walls = new BimElementsByCategoriesProvider(new List<BuiltInCategory> { BuiltInCategory.OST_Walls }, byCategories);
            Assert.Equal(new[] { wallA, wallB }, walls.Provide().Select(x => x.E));

            var named = new IBimElementsProviderWithFilter(walls, new ElementPredicateFilter(e => e.Name == "B"));
            Assert.Equal(new[] { wallB }, named.Provide().Select(x => x.E));
        }

        [Fact]
        public void ElementsOfAViewLeaveOutTypesAndElementsOwnedByOtherViews()
        {
            var doc = new Document();
            var view = ViewDrafting.Create(doc, ElementId.InvalidElementId);
            var other = ViewDrafting.Create(doc, ElementId.InvalidElementId);
            var wall = Wall(doc, "A", 1).E;
            var note = new Element(doc) { OwnerViewId = view.Id };
            new Element(doc) { OwnerViewId = other.Id };
            new WallType(doc);

            var items = new ElementsProviderByView(view).Provide().Select(x => x.E).ToList();
            Assert.Contains(wall, items);
            Assert.Contains(note, items);
            Assert.Equal(2, items.Count(e => !(e is View)));
        }

        [Fact]
        public void GroupingKeysRoundLengthsAndCutMarksToTheChosenPart()
        {
            var doc = new Document();
            var wall = Wall(doc, "W-A10-3", 1.234567);
            var length = new ParamInfo { Name = "Length", Guid = "L", P = wall.E.LookupParameter("Length"),
                ParameterProvider = new DoubleByParamValueProvider(new ParameterByParameterNameProvider("Length")) };
            var mark = new ParamInfo { Name = "Mark", Guid = "M", P = wall.E.LookupParameter("Mark"),
                ParameterProvider = new StringByParamValueProvider(new ParameterByParameterNameProvider("Mark")) };

            var keys = new GroupingKeyProvidersByParamInfoProvider<IBimElement>(new KeyValueFormatterProvider()).Provide(new[] { length, mark }).ToList();
            Assert.Equal(1.2346, keys[0].Provide(wall));
            Assert.Equal("W-A10-3", keys[1].Provide(wall));

            var markPart = (ParamInfoKeyProvider<IBimElement>)keys[1];
            markPart.SplitValueCharacter = "-";
            markPart.TakeSplitMember = 2;
            markPart.NumberOfLetters = 2;
            Assert.Equal("A1", markPart.Provide(wall));
        }

        [Fact]
        public void ParametersOfElementsAreListedOnceInstanceBeforeTypeAndReadTheirValues()
        {
            var doc = new Document();
            var type = new WallType(doc) { Name = "Generic" };
            type.AddParameter(new Parameter("Fire Rating", StorageType.String, "EI60"));
            var first = Wall(doc, "A2", 4.5);
            var second = Wall(doc, "A10", 2.0);
            first.E.TypeId = second.E.TypeId = type.Id;

            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });
            var infos = new ParamInfosByElementsProvider(docH).Provide(new[] { first, second }).ToList();

            // A wall type also has its Function.
            Assert.Equal(new[] { "Length", "Mark", "Fire Rating", "Function" }, infos.Select(p => p.Name));
            Assert.Equal(new[] { ParameterSource.Instance, ParameterSource.Instance, ParameterSource.Type, ParameterSource.Type }, infos.Select(p => p.Source).ToArray());
            Assert.Equal(2.0, infos[0][second.E]);
            Assert.Equal("A10", second[infos[1]]);
        }

        [Fact]
        public void ParametersAskedWithHostParametersStillListTheElementsParameters()
        {
            var doc = new Document();
            var wall = Wall(doc, "A2", 4.5);
            var paramInfoProvider = new ParamInfoProvider(doc, new ParameterValueProviderFactory(), new ParameterValueEqaulityComparerFactory());
            ElementsParametersInfoProviderLazy Provider(bool addHostParameters) => new ElementsParametersInfoProviderLazy(paramInfoProvider,
                new ElementInstanceParametersProvider(), new ElementTypeParametersProvider(), new FamilyParametersProvider(), addHostParameters);

            var infos = Provider(true).Provide(new[] { wall }).Select(p => p.Name).ToList();

            Assert.Contains("Mark", infos);
            Assert.Equal(Provider(false).Provide(new[] { wall }).Select(p => p.Name), infos);
        }

        [Fact]
        public void FilterChoicesOfTheParametersFilterElementsByTheChosenValue()
        {
            var doc = new Document();
            var a2 = Wall(doc, "A2", 4.5);
            var a10 = Wall(doc, "A10", 2.0);
            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });
            var infos = new ParamInfosByElementsProvider(docH).Provide(new[] { a2, a10 }).ToList();

            var choices = new AvailableFiltersByParamInfoProvider(docH).Provide(infos).ToList();
            Assert.Equal(new[] { "", "Length : Instance", "Mark : Instance" }, choices.Select(c => c.Name));

            var mark = choices[2];
            var filter = new ParameterValueIBimElemFilter { ValueProvider = mark.ValueProvider, CriteriaComparer = mark.Criterias[0],
                Criteria = "A10", CriteriaValueConverterToApi = mark.CriteriaValueConverterToApi };
            Assert.True(filter.Belongs(a10));
            Assert.False(filter.Belongs(a2));
        }

        [Fact]
        public void ScheduleElementsComeInTheScheduleSortOrder()
        {
            var doc = new Document();
            var b1 = Wall(doc, "B1", 1).E;
            var a10 = Wall(doc, "A10", 1).E;
            var a2 = Wall(doc, "A2", 1).E;
            var schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Walls));
            var field = schedule.Definition.AddField(new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ALL_MODEL_MARK)));
            schedule.Definition.AddSortGroupField(new ScheduleSortGroupField(field.FieldId, ScheduleSortOrder.Descending));

            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });
            var walls = new ScheduleElementsProvider(docH).Provide(schedule).Select(x => x.E).Where(e => !(e is View)).ToList();
            Assert.Equal(new[] { b1, a10, a2 }, walls);
        }
    }
}
