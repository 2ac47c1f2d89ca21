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
    public class RoofHipValleyTests
    {
        private class XyzComparer : IEqualityComparer<XYZ>
        {
            public bool Equals(XYZ a, XYZ b) => a.IsAlmostEqualTo(b);
            public int GetHashCode(XYZ p) => 0;
        }

        /// <summary>A solid prism of the polygon through the points, pushed along dir by len.</summary>
        internal static Solid Prism(List<XYZ> pts, XYZ dir, double len) =>
            GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Count])).ToList()) }, dir, len);

        /// <summary>
        /// A 10 x 6 ft hip roof pitched at 45°: the common part of a gable along X and a gable along Y. Its top faces meet
        /// in a ridge from (3,3,3) to (7,3,3) and in four hips from the eaves' corners up to the ridge's ends.
        /// </summary>
        [Fact]
        public void HipBeamsAreInsertedAlongTheHipsOfARoofAndRecordedOnIt()
        {
            var doc = new Document();
            Level.Create(doc, 0);
            var roof = new RoofBase(doc);
            var alongX = Prism(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(0, 6, 0), new XYZ(0, 6, 0.3), new XYZ(0, 3, 3.3), new XYZ(0, 0, 0.3) }, XYZ.BasisX, 10);
            var alongY = Prism(new List<XYZ> { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 0, 0.3), new XYZ(5, 0, 5.3), new XYZ(0, 0, 0.3) }, XYZ.BasisY, 6);
            roof.GeometryObjects.Add(BooleanOperationsUtils.ExecuteBooleanOperation(alongX, alongY, BooleanOperationsType.Intersect));
            var hipType = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195 hip");
            var analyzer = new RoofAnalyzer(HostM.Create(new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) }), roof, null));
            Assert.True(analyzer.AnalyzeLayerFacesForBeamTypes());
            var config = new RafterInsertionConfig { Config = new HipValleyConfigVm { HipType = new SerializedType(hipType), ValleyType = new SerializedType(hipType) } };

            var inserter = new HipValleyInserter(doc, config, analyzer, null, x => x == RoofBeamType.HipValleyRafter || x == RoofBeamType.ValleyBeamOnMultilayerRoof, FrameLayerType.Frame, "Hip/valley");

            var inserted = inserter.InsertRoofBeams();

            // One beam of the hip type on each hip (not on the ridge): in plan from an eaves corner to an end of the ridge.
            Assert.Equal(4, inserted.Count);
            Assert.All(inserted, b =>
            {
                Assert.Equal(RoofBeamType.Hip, b.BeamInfo.RoofbeamType);
                var beam = (FamilyInstance)b.Beam;
                Assert.Same(hipType, beam.Symbol);
                var axis = ((LocationCurve)beam.Location).Curve;
                var ends = new[] { axis.GetEndPoint(0), axis.GetEndPoint(1) }.Select(p => new XYZ(p.X, p.Y, 0)).OrderBy(p => System.Math.Abs(p.Y - 3)).ToList();
                Assert.Contains(ends[0], new[] { new XYZ(3, 3, 0), new XYZ(7, 3, 0) }, new XyzComparer());
                Assert.Contains(ends[1], new[] { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(0, 6, 0), new XYZ(10, 6, 0) }, new XyzComparer());
            });
            // The beams are recorded with the roof, so a second run replaces them instead of adding four more.
            var record = Assert.Single(HipValleyPeristance.GetAllDataStoragesWithEntities<HipValleyInsertedData>(doc));
            Assert.Equal(roof.UniqueId, record.Value.HostGuid);
            Assert.Equal(4, record.Value.InsertedHipValleyBeams.Count);
            inserter.InsertRoofBeams();
            Assert.Equal(4, doc.Elements.OfType<FamilyInstance>().Count(f => f.Symbol == hipType));
        }
    }
}
