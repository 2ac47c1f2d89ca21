/*
 * Measures a timber beam and a precast concrete beam with the default "Beams" configuration, first
 * with no material filter and then after a structural material is chosen for the framing rule. The
 * local Beam builds a family type with a 0.6 by 1.3 extruded body and places an 8 ft beam along Y,
 * at height 3 and at the given X. Measured rebuilds the whole measuring pipeline from the
 * configuration on each call. It returns the distinct ids of the elements that any dimension it
 * made refers to, so a change written into the rule between calls shows up in the second result.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class SmartDimensionsRuleFilterTests
    {
        [Fact]
        public void AStructuralMaterialChosenForARuleKeepsTheMembersOfOtherMaterialsUnmeasured()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var view = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, level.Id);
            var dimensionType = new DimensionType(doc) { Name = "Linear 2.5" };
            dimensionType.AddParameter(new Parameter(BuiltInParameter.DIM_LINEAR_DIM_TYPE, "Dimension String Type", StorageType.Integer, 0));
            FamilyInstance Beam(string family, StructuralMaterialType material, double x)
            {
                // Each call makes its own family, so the material set on it belongs to that beam
                // alone, although both types share the name "200x400".
                var type = new FamilySymbol(new Family(doc, family, BuiltInCategory.OST_StructuralFraming) { StructuralMaterialType = material }, "200x400");
                var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(new XYZ(0, -0.3, -1.3), new XYZ(0, 0.3, -1.3)), Line.CreateBound(new XYZ(0, 0.3, -1.3), new XYZ(0, 0.3, 0)),
                    Line.CreateBound(new XYZ(0, 0.3, 0), new XYZ(0, -0.3, 0)), Line.CreateBound(new XYZ(0, -0.3, 0), new XYZ(0, -0.3, -1.3)) });
                type.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisX, 8));
                var beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(x, 0, 3), new XYZ(x, 8, 3)), type, level, StructuralType.Beam);
                // The stand-in does not take an instance's material from its family.
                beam.StructuralMaterialType = material;
                return beam;
            }
            var timber = Beam("Timber", StructuralMaterialType.Wood, 2);
            var concrete = Beam("Precast", StructuralMaterialType.Concrete, 6);
            var configuration = new DefaultMeasureConfigurationFactory().Create("Beams");
            // First throws if the default configuration has no rule for structural framing; the
            // material filter is later set on this same rule object.
            var rule = configuration.Rules.First(r => r.Category == (int)BuiltInCategory.OST_StructuralFraming);
            // Every horizontal, vertical and length detail is switched on so that, with no filter,
            // both beams get dimensions whose references can be collected.
            foreach (var details in rule.MeasureDetails)
                details.HorizontalDetails.Measure = details.VerticalDetails.Measure = details.LengthDetails.Measure = true;
            // No overall dimensions: they run over the members of every rule.
            var totals = configuration.Settings.TotalMeasureDetails;
            totals.MeasureHorizontalTotal = totals.MeasureVerticalTotal = totals.MeasureDiagonalTotal = false;
            List<ElementId> Measured()
            {
                var viewProvider = new QuickProvider<View>(view);
                var docProvider = new QuickProvider<Document>(doc);
                var parameters = SmartDimensionsAvailableParametersProvider.Create(doc);
                var dimensions = new ElementMeasurerGeneric(new Measurer(view), new Dimensioner(doc.Create), viewProvider, docProvider)
                    .MeasureElements(new Element[] { timber, concrete }.Select(e => new ElementOrLinkedElement(e, doc)),
                        new SystemMeasurementInfoFactoryByConfiguration(configuration, docProvider, viewProvider, parameters),
                        new MeasurementManagerFactoryByConfig(viewProvider).Create(configuration.Settings), parameters, out _, out _);
                // Each dimension's references are flattened to element ids and deduplicated, so a
                // beam counts once however many dimensions touch it.
                return dimensions.SelectMany(d => d.References.Cast<Reference>()).Select(r => r.ElementId).Distinct().ToList();
            }
            // Baseline: with no material chosen the concrete beam is measured, so its absence
            // later comes from the filter and not from the setup.
            Assert.Contains(concrete.Id, Measured());

            // The rule window's material box writes the choice into the rule's filter.
            var materials = new RevitStructuralMaterialWithNoneComboboxVm(rule.CommonDetails.FilterElementsConfig);
            materials.CurrentItem = (int)StructuralMaterialType.Wood;
            var measured = Measured();

            // The timber beam is still measured, which shows the filter did not simply drop every
            // member.
            Assert.Contains(timber.Id, measured);
            Assert.DoesNotContain(concrete.Id, measured);
        }
    }
}
