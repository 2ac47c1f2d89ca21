/*
 * Checks that a straight beam parses to its section and length. It builds a 0.15 × 0.64 timber
 * type with an extruded solid, places a 10-long beam along world Y, and wires a BeamParser by hand
 * from its collaborators. The asserts read the length, width and height, and the centre line
 * direction, from the solids.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using Xunit;

namespace BelveTra.Tests.GeometryAnalyzer
{
    public class BeamParserTests
    {
        [Fact]
        public void StraightBeamIsParsedToItsProfileAndLength()
        {
            var doc = new Document();
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195");
            type.AddParameter(new Parameter("b", StorageType.Double, 0.15));
            type.AddParameter(new Parameter("h", StorageType.Double, 0.64));
            // The profile is 0.15 across Y, centred, and hangs 0.64 below the location line. It is
            // extruded 10 along X in family coordinates.
            var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(new XYZ(0, -0.075, -0.64), new XYZ(0, 0.075, -0.64)), Line.CreateBound(new XYZ(0, 0.075, -0.64), new XYZ(0, 0.075, 0)),
                Line.CreateBound(new XYZ(0, 0.075, 0), new XYZ(0, -0.075, 0)), Line.CreateBound(new XYZ(0, -0.075, 0), new XYZ(0, -0.075, -0.64)) });
            type.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisX, 10));
            // The location line runs from y = 1 to y = 11 at x = 2, z = 3, so the placed beam is
            // 10 long along world Y.
            var beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(2, 1, 3), new XYZ(2, 11, 3)), type, Level.Create(doc, 0), StructuralType.Beam);

            // The constructor gets null. Every collaborator is set through its property before
            // Parse is called, and the bounding-faces provider starts with an empty dictionary of
            // parsers.
            var parser = new BeamParser(null)
            {
                PositionVectorsCalculatorProvider = new PositionVectorsCalculatorProviderFactory().Provide(),
                SolidsExtractor = new JoinedSolidExtractor(),
                BeamFacesCollector = new SimpleFaceInfoCollectorFromSolids(),
                BoundaryPlanesParser = new BoundingPlanesParser(),
                BoundaryFacesParserProvider = new BoundingFacesParserProvider(new Dictionary<int, IBoundingFacesParser>()),
            };
            IParsedBeam parsed = parser.Parse(beam, Transform.Identity);

            // The sizes from the solids match the instance: length 10, width 0.15 = b, height 0.64
            // = h.
            Assert.Equal(10, parsed.L_by_Solids, 6);
            Assert.Equal(0.15, parsed.W_by_Solids, 6);
            Assert.Equal(0.64, parsed.H_by_Solids, 6);
            // The centre line must run along world Y, but the test accepts either sign.
            var dir = parsed.LC_by_Solids.GetEndPoint(1) - parsed.LC_by_Solids.GetEndPoint(0);
            Assert.True(dir.Normalize().IsAlmostEqualTo(XYZ.BasisY) || dir.Normalize().IsAlmostEqualTo(-XYZ.BasisY));
        }
    }
}
