/*
 * These tests check the trees that SystemManager builds over two networks: a fire-protection pipe
 * main with takeoffs, and a supply duct turning up a riser through an elbow. Each test builds its
 * Document from scratch and tags every element, fittings included, with a system classification.
 * It also sets a domain on each fitting connector before wrapping the document in a UIApplication
 * for the manager. The first test checks the shape of the tree, including the invisible point
 * nodes placed on the main's body. The second checks only that a pressure drop is carried onto the
 * line past the elbow.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.MEP;
using BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using SystemGlobalParameters = BelveTra.Revit.Extentions.MEP.SystemElementsWalker.SystemGlobalParameters;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// A main pipe with two branches tapped on its body (at x 5 and 12) that runs on through an elbow
    /// into a last pipe; the walk starts from a point near the main pipe's start.
    /// </summary>
    public class CompleteSystemWalkTests
    {
        [Fact]
        public void TheWalkPutsAnInvisiblePointAtEachTapAndGoesOnAfterTheLast()
        {
            var doc = new Document();
            var pipeType = new PipeType(doc);
            // Elbow and junction families are registered so that both NewElbowFitting and
            // NewTakeoffFitting can pick a fitting for this pipe type.
            foreach (var g in new[] { RoutingPreferenceRuleGroupType.Elbows, RoutingPreferenceRuleGroupType.Junctions })
                pipeType.RoutingPreferenceManager.AddRule(g, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, g.ToString(), BuiltInCategory.OST_PipeFitting), "Standard").Id, ""));
            var none = ElementId.InvalidElementId;
            Pipe main = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
            Pipe last = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(21, 1, 0), new XYZ(21, 6, 0));
            // Each branch ends 0.5 ft short of the main's axis at y = 0.5, and that end, connector
            // 1, is the one tapped.
            Pipe branch1 = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(5, 4, 0), new XYZ(5, 0.5, 0));
            Pipe branch2 = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(12, 4, 0), new XYZ(12, 0.5, 0));
            FamilyInstance elbow = FittingUtils.NewElbowFitting(doc, main.ConnectorManager.Lookup(1), last.ConnectorManager.Lookup(0));
            // A takeoff fits onto the main's body and does not split it, which is why the main
            // shows up again after the second point.
            FamilyInstance tap1 = doc.Create.NewTakeoffFitting(branch1.ConnectorManager.Lookup(1), main);
            FamilyInstance tap2 = doc.Create.NewTakeoffFitting(branch2.ConnectorManager.Lookup(1), main);
            // The same classification goes on every element, the fittings included.
            foreach (Element e in new Element[] { main, last, branch1, branch2, elbow, tap1, tap2 })
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Wet Fire Protection"));
            // The fitting connectors are put in the piping domain, matching the pipes they join.
            foreach (FamilyInstance fitting in new[] { elbow, tap1, tap2 })
                foreach (Connector c in fitting.MEPModel.ConnectorManager.Connectors)
                    c.Domain = Domain.DomainPiping;
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            // The walk starts from (1, 0.2, 0), which lies near the main's start and slightly off
            // its axis.
            SystemTreeElement root = new SystemManager(uiApp).BuildLineTreeWithInvisiblePoints(main, null, new XYZ(1, 0.2, 0));

            Assert.Equal(main.Id, root.Id);
            // The main's only child is the first invisible point, at the projection of tap 1 onto
            // the main, (5,0,0).
            SystemTreeElement point1 = Assert.Single(root.Childs);
            Assert.True(point1.InvisiblePoint);
            Assert.True(point1.InvisiblePointLocation.IsAlmostEqualTo(new XYZ(5, 0, 0)));
            // The point splits into the tap toward branch 1 and the next invisible point further
            // along the main.
            Assert.Equal(2, point1.Childs.Count);
            SystemTreeElement toBranch1 = point1.Childs.Single(c => !c.InvisiblePoint);
            Assert.Equal(tap1.Id, toBranch1.Id);
            Assert.Equal(branch1.Id, Assert.Single(toBranch1.Childs).Id);
            SystemTreeElement point2 = point1.Childs.Single(c => c.InvisiblePoint);
            Assert.True(point2.InvisiblePointLocation.IsAlmostEqualTo(new XYZ(12, 0, 0)));
            // The tap comes before the main's continuation among the second point's children.
            Assert.Equal(new[] { tap2.Id, main.Id }, point2.Childs.Select(c => c.Id));
            Assert.Equal(branch2.Id, Assert.Single(point2.Childs[0].Childs).Id);
            // After the last tap, the main goes on through the elbow into the last pipe.
            SystemTreeElement toElbow = Assert.Single(point2.Childs[1].Childs);
            Assert.Equal(elbow.Id, toElbow.Id);
            Assert.Equal(last.Id, Assert.Single(toElbow.Childs).Id);
        }

        [Fact]
        public void AnElbowThatTurnsADuctUpAddsItsEstimatedDropToTheRiserLine()
        {
            // A supply duct along X into an elbow of radius 1 and up a riser; only the riser knows
            // its velocity, so the elbow's drop is estimated from it.
            var doc = new Document();
            var ductType = new DuctType(doc);
            ductType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, "Elbow", BuiltInCategory.OST_DuctFitting), "Standard").Id, ""));
            var none = ElementId.InvalidElementId;
            Duct duct = Duct.Create(doc, none, ductType.Id, none, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            // The riser stands vertically at x = 11, from z = 1 to z = 6.
            Duct riser = Duct.Create(doc, none, ductType.Id, none, new XYZ(11, 0, 1), new XYZ(11, 0, 6));
            foreach (Duct d in new[] { duct, riser })
            {
                // With In at the start and Out at the end, each duct's flow runs from its first
                // point to its second, so a supply walk moves from the duct into the riser.
                d.ConnectorManager.Lookup(0).Direction = FlowDirectionType.In;
                d.ConnectorManager.Lookup(1).Direction = FlowDirectionType.Out;
                foreach (Connector c in d.ConnectorManager.Connectors)
                    c.Radius = 0.5;
            }
            FamilyInstance elbow = FittingUtils.NewElbowFitting(doc, duct.ConnectorManager.Lookup(1), riser.ConnectorManager.Lookup(0));
            foreach (Connector c in elbow.MEPModel.ConnectorManager.Connectors)
            {
                c.Domain = Domain.DomainHvac;
                // The elbow connector that meets the duct's end takes the flow In, and the other
                // passes it Out to the riser.
                c.Direction = c.IsConnectedTo(duct.ConnectorManager.Lookup(1)) ? FlowDirectionType.In : FlowDirectionType.Out;
                // An angle of π/2 marks each elbow connector as a 90° turn.
                c.Angle = Math.PI / 2;
            }
            foreach (Element e in new Element[] { duct, riser, elbow })
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, SystemGlobalParameters.supplyDirection + " Air"));
            // Only the riser gets a velocity of 10, so any drop for the elbow has to come from
            // that value.
            riser.AddParameter(new Parameter(BuiltInParameter.RBS_VELOCITY, "Velocity", StorageType.Double, 10.0));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            SystemTreeElement root = new SystemManager(uiApp).BuildLineTree(duct, TreeWalkDirection.Direction.Supply, false);

            // The root duct's single child is the elbow, and the elbow's single child is the
            // riser.
            SystemTreeElement toRiser = Assert.Single(Assert.Single(root.Childs).Childs);
            Assert.Equal(riser.Id, toRiser.Id);
            // Only the sign of the drop is checked, not its size.
            Assert.True(toRiser.TotalLineDrop > 0);
        }
    }
}
