using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Services.SortingByGrouping;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Implementations;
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
    }
}
