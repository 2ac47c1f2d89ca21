/*
 * Builds the same hip roof from two prisms and queues a pick on its south-facing sloped face. It
 * then runs the sleeper inserter, assembled from the same providers the command uses, with a fixed
 * configuration. One sleeper must be inserted, using the configured ridge symbol and spanning the
 * top edge of that face, from x = 3 to x = 7.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.RafterSymbolProviderByCinfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class RoofSleeperTests
    {
        /// <summary>
        /// The hip roof of RoofHipValleyTests, its south face picked: cInsertSleepers' inserter, as its provider
        /// makes it, with the configuration its dialog hands over (ridge type, sleeper number 1).
        /// </summary>
        [Fact]
        public void ASleeperOfTheConfiguredRidgeTypeIsInsertedAlongTheTopEdgeOfThePickedRoofFace()
        {
            var doc = new Document();
            Level.Create(doc, 0);
            var roof = new RoofBase(doc);
            var alongX = RoofHipValleyTests.Prism(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(0, 6, 0), new XYZ(0, 6, 0.3), new XYZ(0, 3, 3.3), new XYZ(0, 0, 0.3) }, XYZ.BasisX, 10);
            var alongY = RoofHipValleyTests.Prism(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 0, 0.3), new XYZ(5, 0, 5.3), new XYZ(0, 0, 0.3) }, XYZ.BasisY, 6);
            var solid = BooleanOperationsUtils.ExecuteBooleanOperation(alongX, alongY, BooleanOperationsType.Intersect);
            roof.GeometryObjects.Add(solid);
            var ridgeType = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x245 ridge");
            // The south face is the one whose normal points up and has a Y component below −0.1;
            // Single throws if the roof has none or more than one such face.
            var south = solid.Faces.OfType<PlanarFace>().Single(f => f.FaceNormal.Z > 0 && f.FaceNormal.Y < -0.1);
            var uiDoc = new UIDocument(doc);
            // The point (5, 1, 1.3) lies on that face, since at y = 1 the slope's height is 0.3 +
            // 1; the queued reference is what the selection returns when the inserter asks for a
            // pick.
            uiDoc.Selection.Picks.Enqueue(new Reference(roof, south) { GlobalPoint = new XYZ(5, 1, 1.3) });
            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = uiDoc });
            // Index 1 is the sleeper number, and only the ridge type is set, because the symbol
            // provider below looks up the RidgeBeam type.
            var config = new RafterInsertionConfig { Index = 1, Config = new HipValleyConfigVm { RidgeType = new SerializedType(ridgeType) } };

            // QuickProvider hands the fixed configuration to the inserter, so no dialog is needed;
            // the other providers take the host, parameters, insertion info and stored schema.
            var inserted = new SleeperInserter(docH, new SleeperHostProvider(docH), new QuickProvider<RafterInsertionConfig>(config), new RafterSymbolProvider(docH, RoofBeamType.RidgeBeam),
                new SleeperParametersProvider(docH), new SleeperInsertionInfoFromDataProvider(), new SleeperPersistanceSchemaProvider()).Insert();

            var sleeper = (FamilyInstance)Assert.Single(inserted);
            Assert.Same(ridgeType, sleeper.Symbol);
            var axis = ((LocationCurve)sleeper.Location).Curve;
            // The ends are rounded to six places and sorted, so the check depends neither on the
            // curve's direction nor on tiny rounding errors.
            Assert.Equal(new[] { 3.0, 7.0 }, new[] { axis.GetEndPoint(0).X, axis.GetEndPoint(1).X }.Select(x => System.Math.Round(x, 6)).OrderBy(x => x));
        }
    }
}
