/*
 * Checks how roofs are found and analysed using box and extruded solids. One test gives a rafter
 * the roof that holds it whole, and gives none when two roofs hold it. The other runs RoofAnalyzer
 * on a gable roof and finds a single ridge beam. Box and Roof add solids directly to new RoofBase
 * objects in the test document, and the roof provider then finds them there.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.RafterBeamsHostLookup.RafterHostLookup;
using Xunit;

namespace BelveTra.Tests.GeometryAnalyzer
{
    public class RoofTests
    {
        /// <summary>
        /// The rectangle is drawn at min.Z and extruded up by max.Z − min.Z, so min must be below
        /// max on every axis.
        /// </summary>
        private static Solid Box(XYZ min, XYZ max)
        {
            var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(min, new XYZ(max.X, min.Y, min.Z)), Line.CreateBound(new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z)),
                Line.CreateBound(new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z)), Line.CreateBound(new XYZ(min.X, max.Y, min.Z), min) });
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, max.Z - min.Z);
        }

        private static RoofBase Roof(Document doc, XYZ min, XYZ max)
        {
            var roof = new RoofBase(doc);
            roof.GeometryObjects.Add(Box(min, max));
            return roof;
        }

        /// <summary>A rafter's roof is the one roof holding the whole rafter; a roof at one end only does not count, two holding roofs give none.</summary>
        [Fact]
        public void RafterGetsTheSingleRoofItLiesIn()
        {
            var doc = new Document();
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195");
            type.AddParameter(new Parameter("b", StorageType.Double, 0.15));
            type.AddParameter(new Parameter("h", StorageType.Double, 0.64));
            // The rafter's section runs 0.15 across Y and from 0.64 below its location line up to
            // the line. Placed at z = 3, it fills z 2.36 to 3 and x 0 to 10.
            type.GeometryObjects.Add(Box(new XYZ(0, -0.075, -0.64), new XYZ(10, 0.075, 0)));
            var rafter = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(0, 0, 3), new XYZ(10, 0, 3)), type, Level.Create(doc, 0), StructuralType.Beam);
            // This roof covers x −1 to 11 and z 2 to 3.2, which holds the whole rafter.
            var holding = Roof(doc, new XYZ(-1, -2, 2), new XYZ(11, 2, 3.2));
            // This roof covers only the last 0.5 of the rafter, from x = 9.5, so it does not
            // count.
            Roof(doc, new XYZ(9.5, -2, 2), new XYZ(20, 2, 3.2));
            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });

            Assert.Same(holding, new BeamRoofProviderFactory(docH).Construct().Provide(rafter));

            // A larger roof also holds the whole rafter, which leaves two roofs holding it.
            Roof(doc, new XYZ(-2, -3, 1.5), new XYZ(12, 3, 3.5));
            Assert.Null(new BeamRoofProviderFactory(docH).Construct().Provide(rafter));
        }

        /// <summary>The edge a gable roof's two top faces share is its ridge (its other edges meet the end and eaves faces).</summary>
        [Fact]
        public void GableRoofTopFacesMeetInARidge()
        {
            var doc = new Document();
            var roof = new RoofBase(doc);
            // The gable section lies in the XZ plane. Its underside rises from 0 to an apex of 3
            // at x = 5 and falls back, and its top runs 0.3 higher, to 3.3 at the apex. It is
            // extruded 8 along Y.
            var pts = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(5, 0, 3), new XYZ(10, 0, 0), new XYZ(10, 0, 0.3), new XYZ(5, 0, 3.3), new XYZ(0, 0, 0.3) };
            var loop = CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Count])).ToList());
            roof.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisY, 8));
            var analyzer = new RoofAnalyzer(HostM.Create(new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) }), roof, null));

            // The face analysis must succeed before RoofEdgeBeams is read.
            Assert.True(analyzer.AnalyzeLayerFacesForBeamTypes());
            var beam = Assert.Single(analyzer.RoofEdgeBeams, b => b.RoofbeamType == RoofBeamType.Ridge);
            // The ridge follows the top apex line at x = 5, z = 3.3, along the full 8 of the
            // extrusion.
            Assert.True(beam.LC.GetEndPoint(0).IsAlmostEqualTo(new XYZ(5, 0, 3.3)) && beam.LC.GetEndPoint(1).IsAlmostEqualTo(new XYZ(5, 8, 3.3)));
        }
    }
}
