/*
 * Builds a hip roof as the intersection of two prisms that each have a gable cross-section. The
 * roof's faces are analysed for beam types, and then only ridge beams are inserted, with a filter
 * that accepts every ridge. Exactly one beam must result, using the configured ridge symbol and
 * running from x = 3 to x = 7 at y = 3.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class RoofRidgeTests
    {
        /// <summary>
        /// The hip roof of RoofHipValleyTests (ridge from (3,3) to (7,3), 3 ft up at the roof's top), its ridges
        /// inserted as cInsertRidge does once its configuration is chosen (the ridge filter, every ridge allowed).
        /// </summary>
        [Fact]
        public void ARidgeBeamOfTheConfiguredTypeIsInsertedAlongTheRidgeOfAHipRoof()
        {
            var doc = new Document();
            Level.Create(doc, 0);
            var roof = new RoofBase(doc);
            // This cross-section lies in the YZ plane and is extruded 10 along X; its top rises
            // from 0.3 at y = 0 and y = 6 to 3.3 at y = 3.
            var alongX = RoofHipValleyTests.Prism(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(0, 6, 0), new XYZ(0, 6, 0.3), new XYZ(0, 3, 3.3), new XYZ(0, 0, 0.3) }, XYZ.BasisX, 10);
            // This one lies in the XZ plane and is extruded 6 along Y; its top is 5.3 − |x − 5|.
            // That height is at least 3.3 only where 3 ≤ x ≤ 7, which gives the ridge from x = 3
            // to x = 7.
            var alongY = RoofHipValleyTests.Prism(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 0, 0.3), new XYZ(5, 0, 5.3), new XYZ(0, 0, 0.3) }, XYZ.BasisY, 6);
            roof.GeometryObjects.Add(BooleanOperationsUtils.ExecuteBooleanOperation(alongX, alongY, BooleanOperationsType.Intersect));
            var family = new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming);
            var hipType = new FamilySymbol(family, "45x195 hip");
            var ridgeType = new FamilySymbol(family, "45x245 ridge");
            var analyzer = new RoofAnalyzer(HostM.Create(new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) }), roof, null));
            // Hip and valley share the hip symbol, and only the ridge has its own symbol, so the
            // symbol check below tells the ridge beam apart.
            var config = new RafterInsertionConfig { Config = new HipValleyConfigVm { HipType = new SerializedType(hipType), ValleyType = new SerializedType(hipType), RidgeType = new SerializedType(ridgeType) } };
            // Face analysis must succeed before InsertRoofBeams is called.
            Assert.True(analyzer.AnalyzeLayerFacesForBeamTypes());

            // The first predicate keeps only RidgeBeam and the second accepts every candidate, so
            // only ridges are inserted and none are filtered out.
            var inserted = new HipValleyInserter(doc, config, analyzer, null, x => x == RoofBeamType.RidgeBeam, (b, a) => true, FrameLayerType.Frame, "Ridge").InsertRoofBeams();

            var ridge = (FamilyInstance)Assert.Single(inserted).Beam;
            Assert.Same(ridgeType, ridge.Symbol);
            var axis = ((LocationCurve)ridge.Location).Curve;
            // The ends are sorted by X because the test does not fix the direction of the beam's
            // location curve.
            var ends = new[] { axis.GetEndPoint(0), axis.GetEndPoint(1) }.OrderBy(p => p.X).ToList();
            Assert.Equal(3, ends[0].X, 6);
            Assert.Equal(7, ends[1].X, 6);
            Assert.All(ends, p => Assert.Equal(3, p.Y, 6));
        }
    }
}
