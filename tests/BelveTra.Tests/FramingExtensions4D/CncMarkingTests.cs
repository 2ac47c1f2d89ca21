/*
 * Tests the CNC part position marking of a framed wall's plates. FramedMembers frames the wall and
 * gives each stud-symbol instance a box solid and an empty "CNC Part Position" parameter. The test
 * builds a FrameModelNew from a bounding-plane beam parser and its collectors, runs GenerateFrame
 * and then the three collect steps, and writes the parameter. Each horizontal member counts as a
 * plate and must receive a leading value and its studs' positions in millimetres; the studs
 * receive nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.GeometryAnalyzer.FrameModel;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection;
using BelveTra.GeometryAnalyzer.Utils;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class CncMarkingTests
    {
        /// <summary>
        /// The framed wall's members as 45 x 145 mm timber boxes along their axes (the 145 mm across
        /// the wall), cut back by half their bottom and top flanges as the family is, each with the
        /// tool's "CNC Part Position" parameter.
        /// </summary>
        private static List<FamilyInstance> FramedMembers(FramedWallModel model)
        {
            new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
            var members = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
            foreach (var member in members)
            {
                var axis = ((LocationCurve)member.Location).Curve;
                // Both flange values are halved and used as cut-backs at the axis start and end.
                double cut0 = member.LookupParameter("Bottom Flange").AsDouble() / 2, cut1 = member.LookupParameter("Top Flange").AsDouble() / 2;
                // Example: for an 8 ft axis with both flanges at 0.2 ft, the box starts 0.1 ft in
                // from the axis start and is extruded 7.8 ft.
                XYZ along = (axis.GetEndPoint(1) - axis.GetEndPoint(0)).Normalize(), start = axis.GetEndPoint(0) + along * cut0;
                // Dividing by 304.8 turns mm into feet; the half-widths lie along Y (across the
                // wall) and along the side direction, which is perpendicular to both the axis and
                // Y.
                XYZ across = XYZ.BasisY * (145 / 304.8 / 2), side = along.CrossProduct(XYZ.BasisY).Normalize() * (45 / 304.8 / 2);
                // The corners run around the rectangle, so consecutive pairs, wrapping with (i +
                // 1) % 4, close the loop.
                var corners = new[] { start - across - side, start + across - side, start + across + side, start - across + side };
                var loop = CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
                // Extruded along the axis for its length less both cuts.
                member.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, along, axis.Length - cut0 - cut1));
                // Added with no value, so any member the marking does not write reads back null.
                member.AddParameter(new Parameter("CNC Part Position", StorageType.String));
            }
            return members;
        }

        [Fact]
        public void EachPlateOfAFramedWallGetsThePositionsWhereTheStudsMeetIt()
        {
            using (var model = new FramedWallModel("Marked wall", 1.5))
            {
                var members = FramedMembers(model);
                // The frame model of the wall, as the CNC marking builds it with the wall tool's
                // parser and collectors.
                var fv = new FrameVectors(new FramingHost(model.Wall));
                var parser = new BeamParserOnlyBoundigPlanesProvider().Construct(new IBeamParserWithMarkingCollectorProviderArgs(fv,
                    ElementsBoundaryByFrameVectorsUtils.DefineBoundingPlanesByMainFrame(members, fv), new BeamPositionVectorsByFrameRightAdjuster()));
                var frame = new FrameModelNew(parser, new BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.ConnectedParsedBeamsCollectorByLocationCurveAndBoundingPlanes(),
                    new BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.IntersectingBeamsCollectors.IntersectingBeamsCollectorByBoundingPlanesV2(),
                    new BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors.MarkingInfoCollectorByHostedDetailItem(), model.Wall);
                // GenerateFrame must succeed before the collect steps run on the parsed beams.
                Assert.True(frame.GenerateFrame(members));
                frame.CollectConnectedFrameBeams();
                frame.CollectIntersectingFrameBeams();
                frame.CollectMarkingInfo();

                Assert.True(FramingCncMarking.WriteCncPartPositionParameter(frame));

                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                // Plates are the members whose axis ends are at the same height (within 1e-9 ft),
                // ordered so the lowest comes first; every other member is a stud.
                var plates = members.Where(m => Math.Abs(axis(m).GetEndPoint(0).Z - axis(m).GetEndPoint(1).Z) < 1e-9).OrderBy(m => axis(m).GetEndPoint(0).Z).ToList();
                var studs = members.Except(plates).ToList();
                // Each stud once (its connection and its crossing give the same mark), in mm from the
                // plate's start, nearest first, after the side of the plate the studs stand on.
                string positions = string.Join(";", studs.Select(s => Math.Round(Math.Abs(axis(plates[0]).GetEndPoint(0).X - axis(s).GetEndPoint(0).X) * 304.8)).OrderBy(x => x));
                // Both plates must carry the same positions after a leading value, 4 on the lower
                // plate and 2 on the upper.
                Assert.Equal("4;" + positions, plates[0].LookupParameter("CNC Part Position").AsString());
                Assert.Equal("2;" + positions, plates[1].LookupParameter("CNC Part Position").AsString());
                // Studs keep the unset parameter: only plates are written.
                Assert.All(studs, s => Assert.Null(s.LookupParameter("CNC Part Position").AsString()));
            }
        }
    }
}
