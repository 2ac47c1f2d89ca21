/*
 * Checks the configuration and lookup services of framing dimensioning. The default measure
 * configuration is written to an XML file in a fresh folder, then read, copied and deleted through
 * its repository. Further tests cover the repositories that list dimension types, tag types and
 * value filters, and the evaluator that turns a text-note formula into a dimension comment.
 * LinearDimensionType builds the dimension type that read configurations and the dimensioning
 * model in other tests take from the document.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.Model;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.Features.TextNoteFormula;
using BelveTra.WorkshopDrawings.TextNote.TextNoteFormula;
using Xunit;
using Formula = BelveTra.WorkshopDrawings.TextNote.TextNoteFormula.TextNoteFormula;

namespace BelveTra.Tests.FramingDimensioning
{
    public class ConfigurationAndLookupTests
    {
        [Fact]
        public void DefaultConfigurationIsWrittenToItsFileAndReadBack()
        {
            var doc = new Document();
            var dimensionType = LinearDimensionType(doc);
            // A unique folder per run keeps runs apart; the finally block removes it even when an
            // assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "sdim" + Guid.NewGuid().ToString("N"));
            try
            {
                // Nothing is in the folder yet. GetRepository then writes the default
                // configuration file, whose presence the next assertion checks.
                Assert.False(SmartDimensionConfigurationRepository.HasConfigurations(folder));
                var repository = SmartDimensionConfigurationRepository.GetRepository(doc, folder);

                Assert.True(File.Exists(Path.Combine(folder, "Default Configuration.xml")));
                var read = repository.Get("Default Configuration").Value;
                var created = new DefaultMeasureConfigurationFactory().Create("Default Configuration");
                // The read configuration must match a freshly created default one in rule count
                // and in category order.
                Assert.Equal(created.Rules.Count, read.Rules.Count);
                Assert.Equal(created.Rules.Select(r => r.Category), read.Rules.Select(r => r.Category));
                // Walls must keep as many measure details as the factory gives them, so the file
                // holds the nested details and not only the rule list.
                Assert.Contains(read.Rules, r => r.Category == (int)BuiltInCategory.OST_Walls && r.MeasureDetails.Length == created.Rules.First(c => c.Category == r.Category).MeasureDetails.Length);
                // Reading fills the rules' dimension type from the document's types.
                Assert.Equal(dimensionType.UniqueId, read.Rules[0].CommonDetails.DimensionType.Id);

                // Saving under a new name adds a second configuration rather than replacing the
                // first, since both names are listed next.
                read.Name = "Copy";
                repository.Save(read);
                Assert.Equal(new[] { "Copy", "Default Configuration" }, repository.Get().Select(c => c.Name).OrderBy(n => n));
                repository.Delete("Copy");
                // After Delete, Get by that name returns an empty result rather than failing.
                Assert.False(repository.Get("Copy").HasValue);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Creates a DimensionType named "Linear 2.5" whose DIM_LINEAR_DIM_TYPE parameter is the
        /// integer 0. The dimension-type listing keeps this type and leaves out a
        /// SpotDimensionType. DimensionElementsTests.Model also calls this so its dimensions have a
        /// type to use.
        /// </summary>
        internal static DimensionType LinearDimensionType(Document doc)
        {
            var type = new DimensionType(doc) { Name = "Linear 2.5" };
            type.AddParameter(new Parameter(BuiltInParameter.DIM_LINEAR_DIM_TYPE, "Dimension String Type", StorageType.Integer, 0));
            return type;
        }

        [Fact]
        public void LookupListsGiveDimensionTypesTagTypesAndFilters()
        {
            var doc = new Document();
            var linear = LinearDimensionType(doc);
            // The spot type is made only to be left out of the listing below.
            new SpotDimensionType(doc) { Name = "Spot" };
            var tag = new FamilySymbol(new Family(doc, "Rebar Tag", BuiltInCategory.OST_RebarTags), "Standard");

            var dimensionTypes = new DimensionTypesRepository(new QuickProvider<Document>(doc));
            Assert.Equal(new[] { "Linear 2.5" }, dimensionTypes.Get().Select(d => d.Name));
            Assert.Same(linear, dimensionTypes.GetDimensionType(linear.UniqueId));

            var tagTypes = new TagTypesRepository(new QuickProvider<Document>(doc)).Get();
            // The tag list starts with DisplayModel's None entry, followed by the rebar-tag family
            // symbol.
            Assert.Equal(DisplayModel.GetNone().Id, tagTypes[0].Id);
            Assert.Equal(tag.UniqueId, tagTypes[1].Id);

            // Filter id "1" is Equals; id "2" is unknown and yields no value.
            var equals = new FiltersRepository().Get("1").Value;
            Assert.Equal("Equals", equals.Name);
            Assert.True(equals.Value.Provide("45x95").Belongs("45x95"));
            Assert.False(equals.Value.Provide("45x95").Belongs("45x145"));
            // Provide builds a check from a given value. An empty value accepts any input, while
            // "45x95" accepts only the identical string.
            Assert.True(equals.Value.Provide("").Belongs("anything"));
            Assert.False(new FiltersRepository().Get("2").HasValue);
        }

        [Fact]
        public void TextNoteFormulaCountsTheDimensionedElementsAndReadsTheirParameter()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var view = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, level.Id);
            var symbol = new FamilySymbol(new Family(doc, "Stud", BuiltInCategory.OST_StructuralFraming), "45x95");
            var references = new ReferenceArray();
            foreach (var name in new[] { "A", "B", "C" })
            {
                // references.Size is 0, 1 and 2 as the studs are added, so they stand at x 0, 1
                // and 2, within the dimension line from x 0 to 2.
                var stud = doc.Create.NewFamilyInstance(new XYZ(references.Size, 0, 0), symbol, level, StructuralType.NonStructural);
                stud.Name = name;
                references.Append(new Reference(stud));
            }
            var dimension = doc.Create.NewDimension(view, Line.CreateBound(new XYZ(0, 1, 0), new XYZ(2, 1, 0)), references);

            var evaluator = new TextNoteFormuleEvaluatorFactory(doc, SmartDimensionsAvailableParametersProvider.Create(doc)).Create();
            var formula = new Formula();
            // Quantity counts the elements the dimension references, 3, and appends its suffix "x
            // ". DimensionName then contributes the text note's "Studs", giving "3x Studs".
            formula.SelectedItems.Add(new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.Quantity, Suffix = "x " });
            formula.SelectedItems.Add(new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.DimensionName });
            var text = new TextNoteText { Text = "Studs" };

            // DimensionUtils.GetElements is passed as the function that finds the dimensioned
            // elements.
            Assert.Equal("3x Studs", evaluator.GetDimensionComment(dimension, formula, text, DimensionUtils.GetElements, -1, -1));
        }
    }
}
