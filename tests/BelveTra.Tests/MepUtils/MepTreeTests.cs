/*
 * These tests check four things on a small pipe network: connector-following, reconnecting a
 * branch, collecting pipe sizes, and measuring runs over hand-built MepTreeNode trees. The
 * constructor builds pipe 1 and pipe 2 joined by an elbow, plus a branch pipe that touches pipe
 * 1's end without being connected to it. xUnit makes a new instance for each test, so every test
 * starts from its own Document. The tree tests choose each node's parent themselves, passed as the
 * second constructor argument, so the tree's shape need not match the model's connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using BelveTra.MepUtils;
using BelveTra.MepUtils.TraverseMep;
using BelveTra.MepUtils.TraverseMep.Calculation;
using Xunit;

namespace BelveTra.Tests.MepUtils
{
    public class MepTreeTests
    {
        private readonly Document _doc = new Document();
        private readonly Pipe _pipe1, _pipe2, _branch;
        private readonly FamilyInstance _elbow;

        // Pipe 1 runs 10 along X, an elbow joins its end to pipe 2 (5 along Y, starting 1 off in X and Y);
        // a branch pipe starts where pipe 1 ends but is not connected.
        public MepTreeTests()
        {
            var pipeType = new PipeType(_doc);
            var elbow = new FamilySymbol(new Family(_doc, "Elbow", BuiltInCategory.OST_PipeFitting), "Standard");
            // The elbow family goes under the pipe type's Elbows rule group so that an elbow
            // fitting can be chosen when pipes 1 and 2 are joined.
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(elbow.Id, ""));
            var none = ElementId.InvalidElementId;
            _pipe1 = Pipe.Create(_doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            _pipe2 = Pipe.Create(_doc, none, pipeType.Id, none, new XYZ(11, 1, 0), new XYZ(11, 6, 0));
            _branch = Pipe.Create(_doc, none, pipeType.Id, none, new XYZ(10, 0, 0), new XYZ(10, -7, 0));
            // Joins connector 1 of pipe 1, its end at (10,0,0), to connector 0 of pipe 2, its
            // start at (11,1,0).
            _elbow = FittingUtils.NewElbowFitting(_doc, _pipe1.ConnectorManager.Lookup(1), _pipe2.ConnectorManager.Lookup(0));
        }

        [Fact]
        public void ConnectedElementsFollowTheConnectors()
        {
            Assert.Equal(new[] { _elbow.Id }, ConnectorUtils.GetConnectedElements(_pipe1).Select(e => e.Id).ToArray());
            Assert.Equal(new[] { _pipe1.Id, _pipe2.Id }, ConnectorUtils.GetConnectedElements(_elbow).Select(e => e.Id).ToArray());
            // Sharing the point (10,0,0) with pipe 1 does not count, so the branch has no
            // connected elements.
            Assert.Empty(ConnectorUtils.GetConnectedElements(_branch));
            // Only connector 1, the end at the elbow, is in use; connector 0 at the origin is
            // free.
            Assert.Equal(new[] { 1 }, ConnectorUtils.GetUsedConnectors(_pipe1).Select(c => c.Id).ToArray());
        }

        [Fact]
        public void ABranchPipeRejoinedToTheSplitPipeByATakeoffIsKept()
        {
            ((PipeType)_doc.GetElement(_branch.GetTypeId())).RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Junctions, new RoutingPreferenceRule(_elbow.Symbol.Id, ""));
            // Describes the branch's connector 0, which sits at (10,0,0), as hanging off pipe 1 at
            // that same point.
            var branch = new ConnectorConnectedToElementConnector { Child = _branch.ConnectorManager.Lookup(0), ChildElement = _branch, OriginOnParentLocation = new XYZ(10, 0, 0) };

            ConnectorConnectedToElementConnector.Reconnect(new List<ConnectorConnectedToElementConnector> { branch }, new List<Element> { _pipe1 });

            Assert.NotNull(_doc.GetElement(_branch.Id));
            Assert.True(_branch.ConnectorManager.Lookup(0).IsConnected);
        }

        [Fact]
        public void PipeSizesComeFromAllSegmentRulesOnceEachInAscendingOrder()
        {
            var pipeType = new PipeType(_doc);
            foreach (var diameters in new[] { new[] { 0.1, 0.05 }, new[] { 0.05, 0.2 } })
            {
                var segment = new PipeSegment(_doc);
                foreach (var d in diameters) segment.AddSize(new MEPSize(d, d * 0.9, d * 1.1, true, true));
                pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Segments, new RoutingPreferenceRule(segment.Id, ""));
            }

            // The two segments give 0.1, 0.05, 0.05 and 0.2; the shared 0.05 appears once and the
            // result is sorted.
            Assert.Equal(new[] { 0.05, 0.1, 0.2 }, MepCurveUtils.GetMepSizes(pipeType).Select(s => s.NominalDiameter).ToArray());
            // A Segments rule that points at a pipe instead of a pipe segment makes the whole
            // lookup return null.
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Segments, new RoutingPreferenceRule(_pipe1.Id, ""));
            Assert.Null(MepCurveUtils.GetMepSizes(pipeType));
        }

        [Fact]
        public void RunLengthCountsPipesAndTheGapAcrossAFittingOnTheFirstBranchOnly()
        {
            var root = new MepTreeNode(_pipe1.Id);
            var fittingNode = new MepTreeNode(_elbow.Id, root);
            new MepTreeNode(_pipe2.Id, fittingNode);
            new MepTreeNode(_branch.Id, fittingNode);

            // 10 for pipe 1, plus √2 ≈ 1.414 for the gap from (10,0,0) to (11,1,0), plus 5 for
            // pipe 2, giving about 16.414; the branch's 7 is left out.
            Assert.Equal(10 + Math.Sqrt(2) + 5, new LengthOfMepTreeCalculator(root, _doc).CalculateLength(), 9);
            // Here the root is the elbow and pipe 1 is its only child, so there is no pipe on the
            // far side to measure a gap to, and only 10 is counted.
            Assert.Equal(10, new LengthOfMepTreeCalculator(new MepTreeNode(_pipe1.Id, new MepTreeNode(_elbow.Id)), _doc).CalculateLength(), 9);
            Assert.Equal(0, new LengthOfMepTreeCalculator(null, _doc).CalculateLength());
        }

        [Fact]
        public void TwoFittingsInARowCountTheGapBetweenTheirPipesOnce()
        {
            // This second fitting stands at (11,0,0) and is connected to nothing; only its place
            // in the tree matters.
            var valve = _doc.Create.NewFamilyInstance(new XYZ(11, 0, 0), _elbow.Symbol, (Level)null, StructuralType.NonStructural);
            var root = new MepTreeNode(_pipe1.Id);
            new MepTreeNode(_pipe2.Id, new MepTreeNode(valve.Id, new MepTreeNode(_elbow.Id, root)));

            // Even with two fittings between the pipes, the total stays 10 + √2 + 5, so the gap
            // from pipe 1's end to pipe 2's start is added once.
            Assert.Equal(10 + Math.Sqrt(2) + 5, new LengthOfMepTreeCalculator(root, _doc).CalculateLength(), 9);
        }
    }
}
