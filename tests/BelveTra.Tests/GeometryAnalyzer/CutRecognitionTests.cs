/*
 * Checks cut recognition on timber beams whose geometry is a side profile extruded 0.15 across the
 * beam. Cuts builds an outline with a sloped end and a given bottom notch, Loop closes a point
 * list into lines, and Parse places the beam along world Y. Parse then runs the parser supplied by
 * BeamParserForCutsHundegerProvider and returns its cuts. Each test then picks cuts by position or
 * type and checks their distances and angles.
 */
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
using Xunit;

namespace BelveTra.Tests.GeometryAnalyzer
{
    public class CutRecognitionTests
    {
        // A 10 ft beam (0.15 x 0.64) along world Y, made as its side profile extruded across the width:
        // the end at x = 10 is cut on a slope (0.3 back at the top) and the bottom carries the given notch.
        private static List<ICut> Cuts(params XYZ[] notch) =>
            Parse(Loop(new[] { new XYZ(0, -0.075, -0.64) }.Concat(notch).Concat(new[] { new XYZ(10, -0.075, -0.64), new XYZ(9.7, -0.075, 0), new XYZ(0, -0.075, 0) }).ToList()));

        /// <summary>
        /// Each point is joined to the next one, and the last wraps back to the first through the
        /// modulo, so the loop is always closed.
        /// </summary>
        private static CurveLoop Loop(List<XYZ> pts) => CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Count])).ToList());

        /// <summary>
        /// Every loop goes into one extrusion 0.15 along Y. The first loop is the outline and any
        /// later loop cuts a hole. The parser reaches the test document through a DocumentContainer
        /// around a UIApplication whose active document is that document.
        /// </summary>
        private static List<ICut> Parse(params CurveLoop[] loops)
        {
            var doc = new Document();
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195");
            type.AddParameter(new Parameter("b", StorageType.Double, 0.15));
            type.AddParameter(new Parameter("h", StorageType.Double, 0.64));
            type.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisY, 0.15));
            var beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(2, 1, 3), new XYZ(2, 11, 3)), type, Level.Create(doc, 0), StructuralType.Beam);
            var docH = new DocumentContainer(new UIApplication { ActiveUIDocument = new UIDocument(doc) });
            return new BeamParserForCutsHundegerProvider(docH).Provide().Parse(beam, Transform.Identity).Cuts;
        }

        [Fact]
        public void EndCutAndNotchAreRecognised()
        {
            // A rectangular notch from x = 4 to 5 rises from the bottom at z = -0.64 to -0.44,
            // which makes it 0.2 deep.
            var cuts = Cuts(new XYZ(4, -0.075, -0.64), new XYZ(4, -0.075, -0.44), new XYZ(5, -0.075, -0.44), new XYZ(5, -0.075, -0.64));

            // Three cuts: the square start, the sloped end, and the notch.
            Assert.Equal(3, cuts.Count);
            var start = Assert.IsType<MachineOperation>(cuts.Single(c => c.Position == CutPosition.Left));
            // The start end at x = 0 is square, so its angle is PI/2.
            Assert.Equal(Math.PI / 2, start.Angle, 6);
            var end = Assert.IsType<MachineOperation>(cuts.Single(c => c.Position == CutPosition.Right));
            Assert.Equal(CutType.Cut, end.Type);
            // The top of the sloped end sits 0.3 back from the bottom at 10, which puts it at 9.7.
            Assert.Equal(9.7, end.DistanceFromStart1, 6);
            // The slope rises 0.64 over a run of 0.3. atan2(0.64, 0.3) ≈ 1.132, so the angle is PI
            // − 1.132 ≈ 2.009 rad.
            Assert.Equal(Math.PI - Math.Atan2(0.64, 0.3), end.Angle, 6);
            var notch = Assert.IsType<SeatCut>(cuts.Single(c => c.Position == CutPosition.FenceOpSide));
            // The notch centre is (4 + 5) / 2 = 4.5, its length is 5 − 4 = 1, and its depth is
            // −0.44 − (−0.64) = 0.2.
            Assert.Equal(4.5, notch.DistanceFromStart1, 6);
            Assert.Equal(1, notch.CutLenght, 6);
            Assert.Equal(0.2, notch.CutDepth, 6);
        }

        [Fact]
        public void RightAngledVeeNotchIsABirdsMouth()
        {
            // The vee runs from 3.8 up to its apex at 4, 0.2 high, and back down at 4.2. Each side
            // rises 0.2 over 0.2, which is 45°, so the two sides meet at a right angle.
            var cuts = Cuts(new XYZ(3.8, -0.075, -0.64), new XYZ(4, -0.075, -0.44), new XYZ(4.2, -0.075, -0.64));

            var notch = Assert.IsType<BirdMouthSimple>(cuts.Single(c => c.Position == CutPosition.FenceOpSide));
            Assert.Equal(CutType.BirdsMouth, notch.Type);
            // The distance is the x of the apex, and the width is the whole beam width of 0.15.
            Assert.Equal(4, notch.DistanceFromStart1, 6);
            Assert.Equal(0.15, notch.CutWidth, 6);
        }

        [Fact]
        public void HoleWithChamferedCornersIsAMortiseWithTheirRadius()
        {
            // A 1 x 0.2 hole through the width, centred 4.5 along, each corner cut off by a chord 0.05 from it:
            // the rounding tangent to both sides at those chord ends has radius 0.05.
            var xz = new[] { 4.05, -0.42, 4, -0.37, 4, -0.27, 4.05, -0.22, 4.95, -0.22, 5, -0.27, 5, -0.37, 4.95, -0.42 };
            // xz holds pairs of values: point i takes x from xz[2i] and z from xz[2i+1]. The hole
            // spans x 4 to 5 and z −0.42 to −0.22.
            var hole = Loop(Enumerable.Range(0, 8).Select(i => new XYZ(xz[2 * i], -0.075, xz[2 * i + 1])).ToList());
            // The outline is a plain 10 × 0.64 rectangle with square ends. The hole is passed as a
            // second loop.
            var cuts = Parse(Loop(new List<XYZ> { new XYZ(0, -0.075, -0.64), new XYZ(10, -0.075, -0.64), new XYZ(10, -0.075, 0), new XYZ(0, -0.075, 0) }), hole);

            var mortise = Assert.IsType<MortiseCut>(cuts.Single(c => c.Type == CutType.MortiseRadius));
            Assert.Equal(4.5, mortise.DistanceFromStart1, 6);
            Assert.Equal(0.05, mortise.CornerRadius, 6);
        }
    }
}
