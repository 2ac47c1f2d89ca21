/*
 * Runs sort-mark numbering on family instances in a bare document and checks the marks written to
 * each element's Mark parameter. A configuration says which values share a number, how elements
 * are ordered along X and how the mark text is formed, here a D- prefix and two digits. The tests
 * cover numbers shared by type, non-compact numbering that keeps numbers already stored on the
 * elements, and the configured element filter, including blank filter rows.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    public class SortMarkTests
    {
        /// <summary>
        /// Each test gets a new document, its container, a level and a furniture family to place
        /// instances of.
        /// </summary>
        private static (Document doc, DocumentContainer docH, Level level, Family family) Model()
        {
            var doc = new Document();
            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });
            return (doc, docH, Level.Create(doc, 0), new Family(doc, "Desk", BuiltInCategory.OST_Furniture));
        }

        /// <summary>
        /// Each instance gets an empty Mark and the parameter named by
        /// SMConfig.ElementDataParameterName; marks are later read back from Mark.
        /// </summary>
        private static FamilyInstance Place(Document doc, FamilySymbol type, double x, Level level)
        {
            var fi = doc.Create.NewFamilyInstance(new XYZ(x, 0, 0), type, level, StructuralType.NonStructural);
            fi.AddParameter(new Parameter("Mark", StorageType.String));
            fi.AddParameter(new Parameter(SMConfig.ElementDataParameterName, StorageType.String));
            return fi;
        }

        /// <summary>
        /// Elements sharing a type name share a number, numbers follow position X, and the mark is
        /// the sort mark number after the D- prefix, e.g. D-01.
        /// </summary>
        private static SMConfig Config(bool nonCompact, List<SMFilter> filters = null)
        {
            var config = new SMConfig { NonCompactSorting = nonCompact, ElementsFilter = filters };
            config.ParamsNumberBy.Add(config.PredefinedParameters.ParameterTypeName);
            config.ParamsSortBy.Add(config.PredefinedParameters.ParameterPositionX);
            config.Mark.Add(new SMMarkPart(config.PredefinedParameters.ParameterSortMarkNumber, 2, 1, "D-", "", false, "", 0, 0, 0));
            // The configuration goes through its XML form, as it is read from its file.
            return SMConfig.DeSerialize(config.Serialize(), "Mark");
        }

        [Fact]
        public void ElementsOfOneTypeShareAMarkNumberedInTheOrderAlongX()
        {
            var (doc, docH, level, family) = Model();
            var a = new FamilySymbol(family, "A");
            var b = new FamilySymbol(family, "B");
            // Along X the order is B at 1, A at 2, A at 3, B at 5.
            var placed = new[] { Place(doc, a, 3, level), Place(doc, b, 1, level), Place(doc, a, 2, level), Place(doc, b, 5, level) };

            SMNumbering.SortMarkElements(docH, placed.Cast<Element>().ToList(), Config(false), out List<Element> sorted);

            // The sorted list follows X: placed[1] at 1, placed[2] at 2, placed[0] at 3, placed[3]
            // at 5.
            Assert.Equal(new[] { placed[1], placed[2], placed[0], placed[3] }, sorted);
            // Type B is met first along X, so both B instances get D-01 and both A instances get
            // D-02.
            Assert.Equal(new[] { "D-02", "D-01", "D-02", "D-01" }, placed.Select(x => x.LookupParameter("Mark").AsString()));
        }

        [Fact]
        public void NonCompactNumberingKeepsTheNumbersStoredOnTheElementsAndGivesANewKeyTheNext()
        {
            var (doc, docH, level, family) = Model();
            var a = new FamilySymbol(family, "A");
            var b = new FamilySymbol(family, "B");
            var first = new[] { Place(doc, b, 1, level), Place(doc, a, 2, level) };
            // In this first non-compact run, B at x=1 gets 01 and A at x=2 gets 02.
            SMNumbering.SortMarkElements(docH, first.Cast<Element>().ToList(), Config(true), out _);
            // A new type placed first along X.
            var c = Place(doc, new FamilySymbol(family, "C"), 0, level);

            SMNumbering.SortMarkElements(docH, new List<Element> { first[0], first[1], c }, Config(true), out _);
            // Although C now comes first along X, B and A keep 01 and 02, and the new type C takes
            // the next number, 03.
            Assert.Equal(new[] { "D-01", "D-02", "D-03" }, new[] { first[0], first[1], c }.Select(x => x.LookupParameter("Mark").AsString()));

            // Compact numbering renumbers all in order along X.
            SMNumbering.SortMarkElements(docH, new List<Element> { first[0], first[1], c }, Config(false), out _);
            // Along X the order is C at 0, B at 1, A at 2, giving C 01, B 02, A 03.
            Assert.Equal(new[] { "D-02", "D-03", "D-01" }, new[] { first[0], first[1], c }.Select(x => x.LookupParameter("Mark").AsString()));
        }

        [Fact]
        public void ElementsTheConfiguredFilterRejectsAreNeitherMarkedNorCounted()
        {
            var (doc, docH, level, family) = Model();
            var a = new FamilySymbol(family, "A");
            var placed = new[] { Place(doc, a, 1, level), Place(doc, a, 2, level), Place(doc, a, 3, level) };
            var zones = new[] { "Z1", "Z2", "Z1" };
            for (int i = 0; i < placed.Length; i++)
                placed[i].AddParameter(new Parameter("Zone", StorageType.String, zones[i]));
            // The dialog stores three filter rows; unused ones hold the empty filter and criteria.
            var empty = new SMFilter { FilterByGuid = FilterByConstants.EmptyFilterByGuid, FilterCriteriaGuid = CriteriaComparersConstants.EmptyCriteriaComparerGuid };
            // Keeps elements whose Zone instance parameter equals Z1.
            var zone = new SMFilter { FilterByGuid = "Zone-Instance-Parameter", FilterCriteriaGuid = new IsStringEqual<Element, Parameter>().Guid, Criteria = "Z1" };
            var config = Config(false, new List<SMFilter> { zone, empty, empty });
            // Numbering by element id gives each element a number of its own, so the marks show
            // exactly which elements were counted.
            config.ParamsNumberBy.Clear();
            config.ParamsNumberBy.Add(config.PredefinedParameters.ParameterElementId);

            SMNumbering.SortMarkElements(docH, placed.Cast<Element>().ToList(), config, out List<Element> sorted);

            // Only the two Z1 elements come back in the sorted list.
            Assert.Equal(new[] { placed[0], placed[2] }, sorted);
            // The Z2 element at x=2 gets no mark and takes no number, so the Z1 elements at x=1
            // and x=3 get D-01 and D-02.
            Assert.Equal(new[] { "D-01", null, "D-02" }, placed.Select(x => x.LookupParameter("Mark").AsString()));
        }

        [Fact]
        public void AFilterInTheFirstRowWithTheOtherRowsBlankStillRejectsElements()
        {
            var (doc, docH, level, family) = Model();
            var a = new FamilySymbol(family, "A");
            var placed = new[] { Place(doc, a, 1, level), Place(doc, a, 2, level), Place(doc, a, 3, level) };
            var zones = new[] { "Z1", "Z2", "Z1" };
            for (int i = 0; i < placed.Length; i++)
                placed[i].AddParameter(new Parameter("Zone", StorageType.String, zones[i]));
            var zone = new SMFilter { FilterByGuid = "Zone-Instance-Parameter", FilterCriteriaGuid = new IsStringEqual<Element, Parameter>().Guid, Criteria = "Z1" };
            // The second and third rows are default-constructed filters rather than the
            // empty-filter markers, and the Z1 filter in the first row must still reject the Z2
            // element.
            var config = Config(false, new List<SMFilter> { zone, new SMFilter(), new SMFilter() });

            SMNumbering.SortMarkElements(docH, placed.Cast<Element>().ToList(), config, out List<Element> sorted);

            Assert.Equal(new[] { placed[0], placed[2] }, sorted);
        }
    }
}
