/*
 * Checks element filters on a test document. The category filter matches by category id numbers.
 * The And and Or composite filters are built from a category filter and a name predicate.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.Common.Filtering.Interfaces;
using Xunit;

namespace BelveTra.Tests.Common
{
    public class FilteringTests
    {
        /// <summary>
        /// Creates an element of the given category and name in doc. FilteredElementCollector later
        /// returns it with the others in creation order.
        /// </summary>
        private static Element Make(Document doc, BuiltInCategory bic, string name) =>
            new Element(doc) { Category = Category.GetCategory(doc, bic), Name = name };

        [Fact]
        public void CategoryFilterKeepsElementsOfTheListedCategories()
        {
            var doc = new Document();
            var wall = Make(doc, BuiltInCategory.OST_Walls, "W1");
            var beam = Make(doc, BuiltInCategory.OST_StructuralFraming, "B1");
            Make(doc, BuiltInCategory.OST_Roofs, "R1");
            var noCategory = new Element(doc);

            // Category ids are given as ints, so the roof and the element without a category fail
            // the filter.
            var filter = new ElementsCategoryFilter(new List<int> { (int)BuiltInCategory.OST_Walls, (int)BuiltInCategory.OST_StructuralFraming });
            var kept = new FilteredElementCollector(doc).Where(filter.Belongs).ToList();

            Assert.Equal(new[] { wall, beam }, kept);
            // An element without a category is expected to match the id -1, so a list holding -1
            // selects uncategorised elements.
            Assert.True(new ElementsCategoryFilter(new List<int> { -1 }).Belongs(noCategory));
        }

        [Fact]
        public void AndNeedsEveryChildOrNeedsOneAndEmptyOnesAcceptAllOrNothing()
        {
            var doc = new Document();
            var wallA = Make(doc, BuiltInCategory.OST_Walls, "A-wall");
            var wallB = Make(doc, BuiltInCategory.OST_Walls, "B-wall");
            var beamA = Make(doc, BuiltInCategory.OST_StructuralFraming, "A-beam");
            IFilter<Element> walls = new ElementsCategoryFilter(new List<int> { (int)BuiltInCategory.OST_Walls });
            IFilter<Element> startsWithA = new ElementPredicateFilter(e => e.Name.StartsWith("A"));
            var all = new[] { wallA, wallB, beamA };

            // Filters is filled by a collection initializer, so the list already exists on
            // construction.
            ICompositionFilter<Element> and = new CompositeElementAndFilter<Element> { Filters = { walls, startsWithA } };
            ICompositionFilter<Element> or = new CompositeElementOrFilter<Element> { Filters = { walls, startsWithA } };

            // And needs both conditions: wallA is a wall whose name starts with A, while wallB
            // fails the name and beamA the category. Or needs only one: wallB passes as a wall and
            // beamA by its name, so all three remain.
            Assert.Equal(new[] { wallA }, all.Where(and.Belongs));
            Assert.Equal(all, all.Where(or.Belongs));
            // With no child filters, And accepts every element and Or rejects every element.
            Assert.True(new CompositeElementAndFilter<Element>().Belongs(wallB));
            Assert.False(new CompositeElementOrFilter<Element>().Belongs(wallB));
        }
    }
}
