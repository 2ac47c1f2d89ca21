/*
 * Checks that plates in a wall get position vectors from the wall's frame, whichever way each
 * plate was drawn. It builds a wall 10 long along X and a 0.5 × 0.15 plate type, then places one
 * plate drawn from x = 10 back to 0 at height 0.15 and one drawn from 0 to 10 at height 10. It
 * parses them first with the plain bounding-planes parser, then with the one that adjusts by the
 * frame, and compares Right, FenceSide and TableSide with the frame's axes.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection;
using BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders;
using BelveTra.GeometryAnalyzer.Utils;
using Xunit;

namespace BelveTra.Tests.GeometryAnalyzer
{
    public class BeamInWallPositionTests
    {
        [Fact]
        public void PlatesDrawnEitherWayGetTheWallFramesPositionVectors()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc).Id, level.Id, 10, 0, false, false);
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "150x45");
            type.AddParameter(new Parameter("b", StorageType.Double, 0.5));
            type.AddParameter(new Parameter("h", StorageType.Double, 0.15));
            // The profile lies in the YZ plane: 0.5 across Y, centred on the location line, and
            // 0.15 below it. It is extruded 10 along X in family coordinates.
            var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(new XYZ(0, -0.25, -0.15), new XYZ(0, 0.25, -0.15)), Line.CreateBound(new XYZ(0, 0.25, -0.15), new XYZ(0, 0.25, 0)),
                Line.CreateBound(new XYZ(0, 0.25, 0), new XYZ(0, -0.25, 0)), Line.CreateBound(new XYZ(0, -0.25, 0), new XYZ(0, -0.25, -0.15)) });
            type.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisX, 10));
            // One plate runs against the wall's direction and one runs with it, so both drawing
            // directions are covered.
            var plates = new List<FamilyInstance> {
                CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(10, 0, 0.15), new XYZ(0, 0, 0.15)), type, level, StructuralType.Beam),
                CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(0, 0, 10), new XYZ(10, 0, 10)), type, level, StructuralType.Beam) };

            // As the CNC marking joins it: the wall's frame vectors, the planes around the frame's members,
            // and a parser that turns each beam's vectors by them.
            var frame = new HostObjectFrameVectorsProviderChainedFactory().Construct().Provide(wall);
            var frameBp = ElementsBoundaryByFrameVectorsUtils.DefineBoundingPlanesByMainFrame(plates, frame);
            var parser = new BeamParserOnlyBoundigPlanesProvider().Construct(new IBeamParserWithMarkingCollectorProviderArgs(frame, frameBp, new BeamPositionVectorsByFrameRightAdjuster()));

            // With no arguments the parser gives the forward-drawn top plate a Right opposite to
            // the frame's LeftToRight. This is the result the frame-right adjuster has to change.
            Assert.True(new BeamParserOnlyBoundigPlanesProvider().Construct(null).Parse(plates[1], Transform.Identity).PV.Right.IsAlmostEqualTo(frame.LeftToRight.Negate()));
            foreach (var plate in plates)
            {
                // Parsing with the frame-based parser must give both plates the same vectors:
                // Right along LeftToRight, FenceSide up the wall, and TableSide against the wall
                // normal.
                var pv = parser.Parse(plate, Transform.Identity).PV;
                Assert.True(pv.Right.IsAlmostEqualTo(frame.LeftToRight));
                Assert.True(pv.FenceSide.IsAlmostEqualTo(frame.BottomToTop));
                Assert.True(pv.TableSide.IsAlmostEqualTo(frame.Normal.Negate()));
            }
        }
    }
}
