using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using BelveTra.MepUtils.TraverseMep;
using BelveTra.MepUtils.TraverseMep.Calculation;
using Xunit;

namespace BelveTra.Tests.MepUtils
{
    public class MepTreeTests
    {
        [Fact]
        public void RunLengthCountsPipesAndTheGapAcrossAFittingOnTheFirstBranchOnly()
        {
            var doc = new Document();
            var pipeType = new PipeType(doc);
            var elbow = new FamilySymbol(new Family(doc, "Elbow", BuiltInCategory.OST_PipeFitting), "Standard");
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(elbow.Id, ""));
            var invalid = ElementId.InvalidElementId;
            var pipe1 = Pipe.Create(doc, invalid, pipeType.Id, invalid, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            var pipe2 = Pipe.Create(doc, invalid, pipeType.Id, invalid, new XYZ(11, 1, 0), new XYZ(11, 6, 0));
            var branch = Pipe.Create(doc, invalid, pipeType.Id, invalid, new XYZ(10, 0, 0), new XYZ(10, -7, 0));
            var fitting = doc.Create.NewElbowFitting(pipe1.ConnectorManager.Lookup(1), pipe2.ConnectorManager.Lookup(0));

            var root = new MepTreeNode(pipe1.Id);
            var fittingNode = new MepTreeNode(fitting.Id, root);
            new MepTreeNode(pipe2.Id, fittingNode);
            new MepTreeNode(branch.Id, fittingNode);

            Assert.Equal(10 + Math.Sqrt(2) + 5, new LengthOfMepTreeCalculator(root, doc).CalculateLength(), 9);
            Assert.Equal(10, new LengthOfMepTreeCalculator(new MepTreeNode(pipe1.Id, new MepTreeNode(fitting.Id)), doc).CalculateLength(), 9);
            Assert.Equal(0, new LengthOfMepTreeCalculator(null, doc).CalculateLength());
        }
    }
}
