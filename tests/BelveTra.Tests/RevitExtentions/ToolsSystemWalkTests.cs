/*
 * Builds a small MEP network in the constructor and walks it with SystemManager.BuildLineTree in
 * the supply direction. The tests check the tree of SystemTreeElement nodes and the pressure-drop
 * values the walk fills in. xUnit creates a new instance of the class for each test, so parameters
 * that one test adds to _pipe1 are not seen by the others. Flow direction is set on every
 * connector by hand: In on the side the flow enters and Out where it leaves.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.MEP;
using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// A small supply run: pipe 1, an elbow, pipe 2, flowing from pipe 1 to pipe 2, and a pipe of
    /// another system touching pipe 2's end without being connected.
    /// </summary>
    public class ToolsSystemWalkTests
    {
        /// <summary>
        /// Each test gets a fresh document, because xUnit constructs the class again for every
        /// test.
        /// </summary>
        private readonly Document _doc = new Document();
        private readonly Pipe _pipe1, _pipe2, _other;
        private readonly FamilyInstance _elbow;

        public ToolsSystemWalkTests()
        {
            var pipeType = new PipeType(_doc);
            var elbow = new FamilySymbol(new Family(_doc, "Elbow", BuiltInCategory.OST_PipeFitting), "Standard");
            // The elbow rule on the pipe type's routing preferences gives NewElbowFitting a family
            // symbol to place.
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(elbow.Id, ""));
            var none = ElementId.InvalidElementId;
            _pipe1 = Pipe.Create(_doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            // Pipe 1 ends at (10, 0, 0) and pipe 2 starts at (11, 1, 0), so the elbow bridges a
            // 90° turn from X to Y.
            _pipe2 = Pipe.Create(_doc, none, pipeType.Id, none, new XYZ(11, 1, 0), new XYZ(11, 6, 0));
            // _other starts exactly at pipe 2's end point (11, 6, 0), but no fitting connects
            // them, and the first test expects the walk to stop at pipe 2.
            _other = Pipe.Create(_doc, none, pipeType.Id, none, new XYZ(11, 6, 0), new XYZ(11, 9, 0));
            // Connector 1 is pipe 1's end and connector 0 is pipe 2's start.
            _elbow = FittingUtils.NewElbowFitting(_doc, _pipe1.ConnectorManager.Lookup(1), _pipe2.ConnectorManager.Lookup(0));
            foreach (Element e in new Element[] { _pipe1, _pipe2, _other, _elbow })
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Supply Hydronic"));
            foreach (MEPCurve pipe in new MEPCurve[] { _pipe1, _pipe2, _other })
            {
                // Connector 0 is In and connector 1 is Out on every pipe, so flow runs from each
                // pipe's start to its end.
                pipe.ConnectorManager.Lookup(0).Direction = FlowDirectionType.In;
                pipe.ConnectorManager.Lookup(1).Direction = FlowDirectionType.Out;
            }
            foreach (Connector c in _elbow.MEPModel.ConnectorManager.Connectors)
            {
                c.Domain = Domain.DomainPiping;
                // The elbow connector joined to pipe 1's end receives the flow and the other
                // passes it on, so the chain is pipe 1, elbow, pipe 2.
                c.Direction = c.IsConnectedTo(_pipe1.ConnectorManager.Lookup(1)) ? FlowDirectionType.In : FlowDirectionType.Out;
            }
        }

        [Fact]
        public void TheSupplyWalkFollowsTheFlowThroughTheElbow()
        {
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
            SystemTreeElement root = new SystemManager(uiApp).BuildLineTree(_pipe1, TreeWalkDirection.Direction.Supply, false);

            Assert.Equal(_pipe1.Id, root.Id);
            // Assert.Single returns the only child and fails unless there is exactly one.
            SystemTreeElement fitting = Assert.Single(root.Childs);
            Assert.Equal(_elbow.Id, fitting.Id);
            Assert.Equal(_pipe2.Id, Assert.Single(fitting.Childs).Id);
            // Pipe 2 has no children, so _other is not reached even though it touches pipe 2's
            // end.
            Assert.Empty(fitting.Childs.Single().Childs);
        }

        [Fact]
        public void TheWalkTakesAPipesDropFromItsPressureDropNotFromItsFlow()
        {
            // Pipe 1 gets both a flow of 0.02 and a pressure drop of 0.5; the root's PressureDrop
            // must equal 0.5 exactly, which is the stored drop and not a value derived from the
            // flow.
            _pipe1.AddParameter(new Parameter(BuiltInParameter.RBS_PIPE_FLOW_PARAM, "Flow", StorageType.Double, 0.02));
            _pipe1.AddParameter(new Parameter(BuiltInParameter.RBS_PIPE_PRESSUREDROP_PARAM, "Pressure Drop", StorageType.Double, 0.5));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
            SystemTreeElement root = new SystemManager(uiApp).BuildLineTree(_pipe1, TreeWalkDirection.Direction.Supply, false);

            Assert.Equal(0.5, root.PressureDrop);
        }

        [Fact]
        public void AnElbowThatTurnsADuctUpAddsItsEstimatedDropToTheRiserLine()
        {
            // A supply duct along X into an elbow of radius 1 and up a riser; only the riser knows
            // its velocity, so the elbow's drop is estimated from it.
            var ductType = new DuctType(_doc);
            ductType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(new FamilySymbol(new Family(_doc, "Elbow", BuiltInCategory.OST_DuctFitting), "Standard").Id, ""));
            var none = ElementId.InvalidElementId;
            // The duct runs along X at z = 10 and ends at (10, 0, 10); the riser rises from (11,
            // 0, 11) to (11, 0, 16).
            Duct duct = Duct.Create(_doc, none, ductType.Id, none, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
            Duct riser = Duct.Create(_doc, none, ductType.Id, none, new XYZ(11, 0, 11), new XYZ(11, 0, 16));
            foreach (Duct d in new[] { duct, riser })
            {
                d.ConnectorManager.Lookup(0).Direction = FlowDirectionType.In;
                d.ConnectorManager.Lookup(1).Direction = FlowDirectionType.Out;
                // Every connector of both ducts gets a radius of 0.5.
                foreach (Connector c in d.ConnectorManager.Connectors)
                    c.Radius = 0.5;
            }
            FamilyInstance elbow = FittingUtils.NewElbowFitting(_doc, duct.ConnectorManager.Lookup(1), riser.ConnectorManager.Lookup(0));
            foreach (Connector c in elbow.MEPModel.ConnectorManager.Connectors)
            {
                c.Domain = Domain.DomainHvac;
                c.Direction = c.IsConnectedTo(duct.ConnectorManager.Lookup(1)) ? FlowDirectionType.In : FlowDirectionType.Out;
                // Each elbow connector gets an angle of π/2, a 90° turn from horizontal to
                // vertical.
                c.Angle = Math.PI / 2;
            }
            foreach (Element e in new Element[] { duct, riser, elbow })
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, SystemGlobalParameters.supplyDirection + " Air"));
            // Only the riser has a velocity (10.0); the duct and the elbow have none.
            riser.AddParameter(new Parameter(BuiltInParameter.RBS_VELOCITY, "Velocity", StorageType.Double, 10.0));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };

            SystemTreeElement root = new SystemManager(uiApp).BuildLineTree(duct, TreeWalkDirection.Direction.Supply, false);

            // The tree is duct, then its single child the elbow, then the elbow's single child the
            // riser.
            SystemTreeElement toRiser = Assert.Single(Assert.Single(root.Childs).Childs);
            Assert.Equal(riser.Id, toRiser.Id);
            // Only a positive total is required, not a particular value.
            Assert.True(toRiser.TotalLineDrop > 0);
        }
    }
}
