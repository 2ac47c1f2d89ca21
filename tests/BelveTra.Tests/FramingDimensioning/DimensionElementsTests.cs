/*
 * Dimensions framing in a plan view: Model builds two parallel walls with a beam between them,
 * then runs the generic measurer with providers built from a measure configuration. The other
 * tests probe single parts of that pipeline: the measurer a category rule picks for one wall, the
 * model-line strategy for a point-based element with a nested one, the crop-aware side provider,
 * and the Shape that decides whether an edge is hidden. Model is internal, so other test classes
 * in the assembly can rebuild the same scene.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Shapes;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.WorkshopDrawings.TextNote;
using Xunit;

namespace BelveTra.Tests.FramingDimensioning
{
    public class DimensionElementsTests
    {
        internal class Model
        {
            /// <summary>
            /// Each Model owns a fresh document, so tests never share elements.
            /// </summary>
            public Document Doc = new Document();
            public View View;
            public Level Level;
            public List<Element> Elements = new List<Element>();

            public Model()
            {
                Level = Level.Create(Doc, 0);
                View = ViewPlan.Create(Doc, new ViewFamilyType(Doc, ViewFamily.FloorPlan).Id, Level.Id);
                // The walls are 0.5 wide on centerlines y = 0 and y = 6, and each is 10 long and 8
                // high.
                var wallType = new WallType(Doc) { Width = 0.5 };
                Elements.Add(Wall.Create(Doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0)), wallType.Id, Level.Id, 8, 0, false, false));
                Elements.Add(Wall.Create(Doc, Line.CreateBound(new XYZ(0, 6, 0), new XYZ(10, 6, 0)), wallType.Id, Level.Id, 8, 0, false, false));
                var beamType = new FamilySymbol(new Family(Doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195");
                // The beam profile is 0.15 wide (y ±0.075) and hangs 0.64 below its top, extruded
                // 6 along X.
                var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(new XYZ(0, -0.075, -0.64), new XYZ(0, 0.075, -0.64)), Line.CreateBound(new XYZ(0, 0.075, -0.64), new XYZ(0, 0.075, 0)),
                    Line.CreateBound(new XYZ(0, 0.075, 0), new XYZ(0, -0.075, 0)), Line.CreateBound(new XYZ(0, -0.075, 0), new XYZ(0, -0.075, -0.64)) });
                beamType.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisX, 6));
                // The beam is placed at x = 5 from y = 0 to y = 6, spanning between the two wall
                // centerlines at height 3.
                Elements.Add(CreateFamilyInstanceUtils.NewFamilyInstance(Doc, Line.CreateBound(new XYZ(5, 0, 3), new XYZ(5, 6, 3)), beamType, Level, StructuralType.Beam));
                // Every dimension this model produces is later expected to carry the type named
                // "Linear 2.5".
                ConfigurationAndLookupTests.LinearDimensionType(Doc);
            }

            public IList<Dimension> Dimension(out IList<TextNote> notes, out IList<DimensionAndTag> tags) =>
                Dimension(new DefaultMeasureConfigurationFactory().Create("Default"), out notes, out tags);

            public IList<Dimension> Dimension(MeasureConfiguration configuration, out IList<TextNote> notes, out IList<DimensionAndTag> tags)
            {
                var viewProvider = new QuickProvider<View>(View);
                var docProvider = new QuickProvider<Document>(Doc);
                // One parameters object feeds both the measurement info factory and the measurer,
                // so both read the same set.
                var parameters = SmartDimensionsAvailableParametersProvider.Create(Doc);
                var measurer = new ElementMeasurerGeneric(new Measurer(View), new Dimensioner(Doc.Create), viewProvider, docProvider);
                // Each element is wrapped together with its own document as a non-linked element.
                return measurer.MeasureElements(Elements.Select(e => new ElementOrLinkedElement(e, Doc)),
                    new SystemMeasurementInfoFactoryByConfiguration(configuration, docProvider, viewProvider, parameters),
                    new MeasurementManagerFactoryByConfig(viewProvider).Create(configuration.Settings),
                    parameters, out notes, out tags);
            }
        }

        [Fact]
        public void TwoWallsAndABeamAreDimensionedInAPlanByTheConfiguration()
        {
            var model = new Model();

            var dimensions = model.Dimension(out var notes, out var tags);

            Assert.All(dimensions, d => Assert.Equal(model.View.Id, d.OwnerViewId));
            // The totals run over the outer faces: the walls' length and the distance from one wall's outer face to the other's.
            Assert.Equal(10, dimensions.Single(d => ((Line)d.Curve).Direction.IsAlmostEqualTo(XYZ.BasisX)).Value.Value, 6);
            // This is 6 between the centerlines plus half of the 0.5 width on each side: 6 + 0.25
            // + 0.25 = 6.5.
            Assert.Equal(6.5, dimensions.Single(d => ((Line)d.Curve).Direction.IsAlmostEqualTo(XYZ.BasisY)).Value.Value, 6);
            Assert.All(dimensions, d => Assert.Equal("Linear 2.5", d.DimensionType.Name));
        }

        [Fact]
        public void OneWallIsDimensionedByTheRuleOfItsCategory()
        {
            var model = new Model();
            var wall = model.Elements[0];
            // The container reaches the document through the UIApplication's active UI document.
            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(model.Doc) });

            // With a default rule, the provider picks the measurer from the wall's built-in
            // category.
            var measurer = new ElementMeasurerProviderByBuiltInCategoryAndRules(docH, new ElementMeasureRule(), model.View).Provide(wall);
            var dimensions = measurer.Measure(wall).ToList();

            Assert.IsType<SingleElementMeasurerGeneric>(measurer);
            Assert.NotEmpty(dimensions);
            // 0.5 is the wall's thickness and 10 is its length, rounded to six places to absorb
            // floating-point error.
            Assert.Equal(new[] { 0.5, 10 }, dimensions.Select(d => System.Math.Round(d.Value.Value, 6)).OrderBy(v => v));
        }

        [Fact]
        public void APointBasedNestedElementIsMeasuredByItsOwnLine()
        {
            var model = new Model();
            FamilyInstance Post(string name, XYZ at)
            {
                var type = new FamilySymbol(new Family(model.Doc, "Post", BuiltInCategory.OST_GenericModel), name);
                // Each post's geometry is a single line along Y through its origin, and the face
                // function passed below returns no faces.
                type.GeometryObjects.Add(Line.CreateBound(new XYZ(0, -1, 0), new XYZ(0, 1, 0)));
                return model.Doc.Create.NewFamilyInstance(at, type, model.Level, StructuralType.NonStructural);
            }
            var main = Post("A", new XYZ(0, 0, 0));
            var nested = Post("B", new XYZ(5, 0, 0));
            // The main post carries the nested one in its list, so both end up in the same
            // measurement.
            var measurable = new ElementWithFaceMeasure(new ElementOrLinkedElement(main, model.Doc), e => new List<FaceAndTransfom>(), XYZ.BasisX, XYZ.BasisY, model.View,
                true, new List<ElementOrLinkedElement> { new ElementOrLinkedElement(nested, model.Doc) });

            var measurement = new ModelLineMeasurementStrategy(XYZ.BasisY, XYZ.BasisX, model.View).Measure(new[] { measurable }).Single();

            // The references come in order: the main element first, then the nested one.
            Assert.Equal(new[] { main.Id, nested.Id }, measurement.MeasureReferencecalDisret.Select(r => r.ElementId));
        }

        [Fact]
        public void AnActiveCropWhoseShapeCannotBeReadKeepsTheSide()
        {
            var view = new Model().View;
            view.CropBoxActive = true;
            // The crop is active but its box is null, so the crop's shape cannot be read.
            view.CropBox = null;
            var side = new XYZ(3, 4, 0);

            var provider = DimensionNotFartherThanCropOfViewFactory.Create(view)(new StandardSideProvider(side), false);

            // With no readable crop, the wrapper returns the inner provider's side object
            // unchanged.
            Assert.Same(side, provider.Provide(new Measurement(XYZ.BasisX, XYZ.BasisY)));
        }

        [Fact]
        public void ARectangleBesideAnEdgeDoesNotHideIt()
        {
            // Each box spans x0 to x1 and y from 0 to 2.
            Rect Box(double x0, double x1) => new Rect(new XYZ(x0, 0, 0), new XYZ(x1, 0, 0), new XYZ(x1, 2, 0), new XYZ(x0, 2, 0));
            var shape = new Shape(new[] { Box(0, 5) });

            // The rectangle's corners project onto the ends of this edge, yet the edge lies past its side.
            Assert.False(shape.IsHiding(Line.CreateBound(new XYZ(10, 0, 0), new XYZ(10, 1, 0))));
            // With the second box, the shape covers x from 0 to 10; the edge from x = 2 to x = 8
            // at y = 1 crosses the overlap at 4 to 5 and lies in neither box alone.
            shape.Add(Box(4, 10));
            Assert.True(shape.IsHiding(Line.CreateBound(new XYZ(2, 1, 0), new XYZ(8, 1, 0))));
        }
    }
}
