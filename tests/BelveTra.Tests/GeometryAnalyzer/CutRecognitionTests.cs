using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseShoulderCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using Xunit;

namespace BelveTra.Tests.GeometryAnalyzer
{
    public class CutRecognitionTests
    {
        // A 10 ft beam (0.15 x 0.64) along world Y, made as its side profile extruded across the width:
        // the end at x = 10 is cut on a slope (0.3 back at the top) and the bottom carries the given notch.
        private static List<ICut> Cuts(params XYZ[] notch) =>
            Parse(Loop(new[] { new XYZ(0, -0.075, -0.64) }.Concat(notch).Concat(new[] { new XYZ(10, -0.075, -0.64), new XYZ(9.7, -0.075, 0), new XYZ(0, -0.075, 0) }).ToList()));

        private static CurveLoop Loop(List<XYZ> pts) => CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Count])).ToList());

        private static List<ICut> Parse(params CurveLoop[] loops) => Parse(new Document(), loops).Cuts;

        private static IParsedBeamWithCuts Parse(Document doc, params CurveLoop[] loops)
        {
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195");
            type.AddParameter(new Parameter("b", StorageType.Double, 0.15));
            type.AddParameter(new Parameter("h", StorageType.Double, 0.64));
            type.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisY, 0.15));
            var beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(2, 1, 3), new XYZ(2, 11, 3)), type, Level.Create(doc, 0), StructuralType.Beam);
            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });
            return new BeamParserForCutsHundegerProvider(docH).Provide().Parse(beam, Transform.Identity);
        }

        [Fact]
        public void EndCutAndNotchAreRecognised()
        {
            var cuts = Cuts(new XYZ(4, -0.075, -0.64), new XYZ(4, -0.075, -0.44), new XYZ(5, -0.075, -0.44), new XYZ(5, -0.075, -0.64));

            Assert.Equal(3, cuts.Count);
            var start = Assert.IsType<MachineOperation>(cuts.Single(c => c.Position == CutPosition.Left));
            Assert.Equal(Math.PI / 2, start.Angle, 6);
            var end = Assert.IsType<MachineOperation>(cuts.Single(c => c.Position == CutPosition.Right));
            Assert.Equal(CutType.Cut, end.Type);
            Assert.Equal(9.7, end.DistanceFromStart1, 6);
            Assert.Equal(Math.PI - Math.Atan2(0.64, 0.3), end.Angle, 6);
            var notch = Assert.IsType<SeatCut>(cuts.Single(c => c.Position == CutPosition.FenceOpSide));
            Assert.Equal(4.5, notch.DistanceFromStart1, 6);
            Assert.Equal(1, notch.CutLenght, 6);
            Assert.Equal(0.2, notch.CutDepth, 6);
        }

        [Fact]
        public void RightAngledVeeNotchIsABirdsMouth()
        {
            var cuts = Cuts(new XYZ(3.8, -0.075, -0.64), new XYZ(4, -0.075, -0.44), new XYZ(4.2, -0.075, -0.64));

            var notch = Assert.IsType<BirdMouthSimple>(cuts.Single(c => c.Position == CutPosition.FenceOpSide));
            Assert.Equal(CutType.BirdsMouth, notch.Type);
            Assert.Equal(4, notch.DistanceFromStart1, 6);
            Assert.Equal(0.15, notch.CutWidth, 6);
        }

        [Fact]
        public void HoleWithChamferedCornersIsAMortiseWithTheirRadius()
        {
            // A 1 x 0.2 hole through the width, centred 4.5 along, each corner cut off by a chord 0.05 from it:
            // the rounding tangent to both sides at those chord ends has radius 0.05.
            var xz = new[] { 4.05, -0.42, 4, -0.37, 4, -0.27, 4.05, -0.22, 4.95, -0.22, 5, -0.27, 5, -0.37, 4.95, -0.42 };
            var hole = Loop(Enumerable.Range(0, 8).Select(i => new XYZ(xz[2 * i], -0.075, xz[2 * i + 1])).ToList());
            var cuts = Parse(Loop(new List<XYZ> { new XYZ(0, -0.075, -0.64), new XYZ(10, -0.075, -0.64), new XYZ(10, -0.075, 0), new XYZ(0, -0.075, 0) }), hole);

            var mortise = Assert.IsType<MortiseCut>(cuts.Single(c => c.Type == CutType.MortiseRadius));
            Assert.Equal(4.5, mortise.DistanceFromStart1, 6);
            Assert.Equal(0.05, mortise.CornerRadius, 6);
        }

        [Fact]
        public void MortiseShoulderCheckerRunsFromItsFaceAlongTheFaceNormalToThePocketSide()
        {
            // The detail's point lies 0.1 under the top of the beam; its other face rises at 45 degrees from the pocket's end.
            var doc = new Document();
            var parsed = Parse(doc, Loop(new List<XYZ> { new XYZ(0, -0.075, -0.64), new XYZ(10, -0.075, -0.64), new XYZ(10, -0.075, 0), new XYZ(0, -0.075, 0) })).ParsedBeam;
            var type = new FamilySymbol(new Family(doc, "Mortise Shoulder", BuiltInCategory.OST_GenericModel), "Shoulder");
            type.AddParameter(new Parameter("CNC Command", StorageType.String, "Mortise Shoulder"));
            foreach (var (name, value) in new[] { ("CNC Length", 0.5), ("CNC Width", 0.1), ("CNC Depth", 0.1), ("CNC Rotation", 0.3) })
                type.AddParameter(new Parameter(name, StorageType.Double, value));
            var detail = CreateFamilyInstanceUtils.NewFamilyInstance(doc, new XYZ(2, 5, 2.9), type, StructuralType.NonStructural);
            var face = new FaceInfo(PlaneUtils.NewPlane(new XYZ(0, 1, 1).Normalize(), new XYZ(2, 5.25, 2.9)).ConvertToPlanarFace(), detail, Transform.Identity);
            // The pockets made write their own type into the cut info, so each parse takes a new one.
            CutInfo Shoulder() => new CutInfo { Type = CutType.MortiseShoulder, CuttingElement = detail, CutFaces = new List<FaceInfo> { face } };

            var cuts = new MortiseShoulderCutByDetailParserBTL(null).Calculate(parsed, Shoulder());

            Assert.Equal(2, cuts.Count);
            Assert.Equal(0.1 * Math.Sqrt(2), ((HousingCut)cuts[1]).CutLenght, 6);

            // The tilted pocket starts half a length from the main pocket's corner (2 +- 0.05, 5.25, 2.9) along the
            // perpendicular to the tilted edge (+-0.05, t, 0.1), t = 0.1 tan(0.3), which meets the middle section at (+-0.125, -0.25, 2.5 t).
            var tilted = new MortiseShoulderCutByDetailParserBTL(null).CalculateWithTiltedFacePocket(parsed, Shoulder());
            double t = 0.1 * Math.Tan(0.3);
            Assert.Equal(0.1 - 0.25 * 2.5 * t / Math.Sqrt(0.125 * 0.125 + 0.25 * 0.25 + 6.25 * t * t), ((HousingCut)tilted[1]).CutDepth, 6);
        }
    }
}
