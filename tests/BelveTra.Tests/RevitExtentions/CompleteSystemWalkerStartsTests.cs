/*
 * Starts the newer and older system walkers from different entry points and checks what each one
 * lists. Model builds a shared fixture: a main pipe, a range pipe tapped onto it, and a drop
 * tapped onto the range, each feeding one sprinkler. One test reads the range pipe tree directly
 * from the manager. The window tests hook Application.Idle to find the visible walker form, read
 * its "treeViewIn" texts in tree order and close it. Closing the window this way makes the call
 * return Cancel. The last test builds its own supply run with explicit flow directions for the
 * older walker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// A range pipe tapped on a main pipe, with a sprinkler at its far end and one on a drop tapped on its
    /// body; the newer walker's range pipe tree is started on the range pipe, and its window on the main. The
    /// older walker's window is opened on a supply run.
    /// </summary>
    [Collection("Modal dialogs")]
    public class CompleteSystemWalkerStartsTests
    {
        /// <summary>
        /// Lists a node and all its descendants depth-first, parent before children. A null Childs
        /// is treated as an empty list, so leaves need no special case.
        /// </summary>
        private static IEnumerable<SystemTreeElement> All(SystemTreeElement node) =>
            new[] { node }.Concat((node.Childs ?? new List<SystemTreeElement>()).SelectMany(All));

        /// <summary>
        /// Each test builds a new Model, so no element or parameter state carries from one test to
        /// the next.
        /// </summary>
        private class Model
        {
            public readonly Document Doc = new Document();
            public readonly Pipe Main, Range;
            public readonly List<FamilyInstance> Sprinklers = new List<FamilyInstance>();
            public readonly FamilyInstance[] Taps;

            public Model()
            {
                Document doc = Doc;
                var pipeType = new PipeType(doc);
                pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Junctions, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, "Tap", BuiltInCategory.OST_PipeFitting), "Standard").Id, ""));
                var sprinklerType = new FamilySymbol(new Family(doc, "Sprinkler", BuiltInCategory.OST_Sprinklers), "K80");
                var none = ElementId.InvalidElementId;
                Main = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
                // The range runs from (5, 8) down to (5, 0.5). Connector 0 at the far end takes a
                // sprinkler, and connector 1 near the main takes the tap.
                Range = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(5, 8, 0), new XYZ(5, 0.5, 0));
                Range.AddParameter(new Parameter(new InternalDefinition { Name = "Range Pipe", DataType = SpecTypeId.Boolean.YesNo }, StorageType.Integer, 1));
                // The drop runs from x 6 to x 5.5 at y 4, so its connector 1 faces the range at x
                // 5.
                Pipe drop = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(6, 4, 0), new XYZ(5.5, 4, 0));
                foreach (Pipe fed in new[] { Range, drop })
                {
                    FamilyInstance sprinkler = doc.Create.NewFamilyInstance(fed.ConnectorManager.Lookup(0).Origin, sprinklerType, null, StructuralType.NonStructural);
                    sprinkler.MEPModel.ConnectorManager.Lookup(0).ConnectTo(fed.ConnectorManager.Lookup(0));
                    Sprinklers.Add(sprinkler);
                }
                // Taps[0] joins the range onto the main and Taps[1] joins the drop onto the range.
                // The assertions refer to them by these indexes.
                Taps = new[] { doc.Create.NewTakeoffFitting(Range.ConnectorManager.Lookup(1), Main), doc.Create.NewTakeoffFitting(drop.ConnectorManager.Lookup(1), Range) };
                foreach (Element e in new Element[] { Main, Range, drop }.Concat(Sprinklers).Concat(Taps))
                    e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Wet Fire Protection"));
                // Only the taps' connectors get the piping domain set here.
                foreach (FamilyInstance tap in Taps)
                    foreach (Connector c in tap.MEPModel.ConnectorManager.Connectors)
                        c.Domain = Domain.DomainPiping;
            }
        }

        [Fact]
        public void TheRangePipeTreeHoldsTheSprinklersOfTheRange()
        {
            var m = new Model();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(m.Doc) };
            Pipe range = m.Range, main = m.Main;
            List<FamilyInstance> sprinklers = m.Sprinklers;
            FamilyInstance[] taps = m.Taps;
            var manager = new SystemElementsWalkerManager(false, uiApp);
            // The queued pick lies on the range pipe at (5, 6, 0), between its tap and its far
            // end.
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(range) { GlobalPoint = new XYZ(5, 6, 0) });

            Assert.Equal(DialogResult.OK, manager.ShowFormWithJustTreeModlessForRangePipe());

            SystemTreeElement root = manager.GetRoot();
            // The range is walked from its tap on the main (the main itself is left out): the range pipe, the
            // drop's tap on its body and the two sprinklers it feeds.
            Assert.Same(taps[0], root.Element);
            Assert.Equal(2, root.PipeFixtureInformation.SK);
            // Nodes without an element are dropped before the walked elements are compared.
            List<Element> walked = All(root).Select(n => n.Element).Where(e => e != null).ToList();
            // Both sides are sorted by id, so only the set of sprinklers is checked, not the order
            // in which they were walked. Sprinklers are told apart from the taps by category.
            Assert.Equal(sprinklers.Select(e => e.Id).OrderBy(id => id.IntegerValue), walked.OfType<FamilyInstance>().Where(e => e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers).Select(e => e.Id).OrderBy(id => id.IntegerValue));
            Assert.Contains(range, walked);
            Assert.Contains(taps[1], walked);
            Assert.DoesNotContain(main, walked);
        }

        [Fact]
        public void TheSelectedSystemIsListedInTheWalkerWindow()
        {
            var m = new Model();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(m.Doc) };
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(m.Main) { GlobalPoint = new XYZ(1, 0, 0) });
            List<string> listed = null;
            EventHandler read = null;
            // The handler runs on every idle tick until a visible SystemElementsForm appears. It
            // unsubscribes before doing anything else so it acts only once.
            read = (s, e) =>
            {
                Form form = Application.OpenForms.OfType<SystemElementsForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= read;
                // Nodes flattens every tree named "treeViewIn" in tree order, so listed follows
                // the walk from the root.
                listed = form.Controls.Find("treeViewIn", true).OfType<TreeView>().SelectMany(t => Nodes(t.Nodes)).ToList();
                form.Close();
            };
            Application.Idle += read;
            DialogResult result = new SystemElementsWalkerManager(false, uiApp).ShowSelectedElementsSystem(uiApp, "System Element Walker");
            // The handler is removed again in case no form was ever shown.
            Application.Idle -= read;

            // main > tap > range > sprinkler, tap of the drop > drop > sprinkler; the main feeds 2 sprinklers.
            Assert.Equal(DialogResult.Cancel, result);
            // The text before the first ':' is the element's category. The order follows the walk
            // from the main into its range and then into the drop.
            Assert.Equal(new[] { "PipeCurves", "PipeFitting", "PipeCurves", "Sprinklers", "PipeFitting", "PipeCurves", "Sprinklers" }, listed.Select(t => t.Split(':')[0]));
            // The main's own node text carries "NPF=2;", the 2 sprinklers it feeds.
            Assert.Contains("NPF=2;", listed[0]);
        }

        [Fact]
        public void TheOlderWalkerListsAPipeSystemWithoutADuctFlowDirectionInItsWindow()
        {
            var m = new Model();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(m.Doc) };
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(m.Main) { GlobalPoint = new XYZ(1, 0, 0) });
            List<string> listed = null;
            EventHandler read = null;
            read = (s, e) =>
            {
                // The older walker's form type lives in the SystemElementsWalker namespace, so the
                // newer walker's form of the same name would not match here.
                Form form = Application.OpenForms.OfType<BelveTra.Revit.Extentions.MEP.SystemElementsWalker.SystemElementsForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= read;
                listed = form.Controls.Find("treeViewIn", true).OfType<TreeView>().SelectMany(t => Nodes(t.Nodes)).ToList();
                form.Close();
            };
            Application.Idle += read;
            new BelveTra.Revit.Extentions.MEP.SystemElementsWalker.SystemElementsWalkerManager(false, uiApp).ShowSelectedElementsSystem(uiApp, "System Element Walker");
            Application.Idle -= read;

            // Pipes carry no duct flow direction parameter; the main is walked along its connectors' flow and listed first.
            Assert.NotNull(listed);
            Assert.Equal("PipeCurves", listed[0].Split(':')[0]);
        }

        /// <summary>
        /// Returns each node's text followed by its children's texts, depth-first, parent first.
        /// </summary>
        private static IEnumerable<string> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n.Text }.Concat(Nodes(n.Nodes)));

        [Fact]
        public void TheOlderWalkerListsTheSelectedSystemInItsWindow()
        {
            // A supply run: pipe 1 > elbow > pipe 2, flowing from pipe 1 to pipe 2.
            var doc = new Document();
            var pipeType = new PipeType(doc);
            var elbow = new FamilySymbol(new Family(doc, "Elbow", BuiltInCategory.OST_PipeFitting), "Standard");
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Elbows, new RoutingPreferenceRule(elbow.Id, ""));
            var none = ElementId.InvalidElementId;
            // Pipe 1 runs along x from 0 to 10. Pipe 2 starts at (11, 1) and rises in y, so the
            // elbow joins pipe 1's end to pipe 2's start.
            Pipe pipe1 = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            Pipe pipe2 = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(11, 1, 0), new XYZ(11, 6, 0));
            FamilyInstance fitting = BelveTra.MepUtils.FittingUtils.NewElbowFitting(doc, pipe1.ConnectorManager.Lookup(1), pipe2.ConnectorManager.Lookup(0));
            foreach (Element e in new Element[] { pipe1, pipe2, fitting })
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Supply Hydronic"));
            foreach (MEPCurve pipe in new MEPCurve[] { pipe1, pipe2 })
            {
                // Each pipe takes flow in at its start (connector 0) and lets it out at its end
                // (connector 1).
                pipe.ConnectorManager.Lookup(0).Direction = FlowDirectionType.In;
                pipe.ConnectorManager.Lookup(1).Direction = FlowDirectionType.Out;
            }
            foreach (Connector c in fitting.MEPModel.ConnectorManager.Connectors)
            {
                c.Domain = Domain.DomainPiping;
                // The elbow's connector joined to pipe 1's outlet takes flow in; its other
                // connector lets flow out toward pipe 2.
                c.Direction = c.IsConnectedTo(pipe1.ConnectorManager.Lookup(1)) ? FlowDirectionType.In : FlowDirectionType.Out;
            }
            // Only pipe 1 gets a flow direction parameter, valued "Supply".
            pipe1.AddParameter(new Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, "Flow Direction", StorageType.String, "Supply"));
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(pipe1) { GlobalPoint = new XYZ(1, 0, 0) });
            List<string> listed = null;
            EventHandler read = null;
            read = (s, e) =>
            {
                Form form = Application.OpenForms.OfType<BelveTra.Revit.Extentions.MEP.SystemElementsWalker.SystemElementsForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= read;
                listed = form.Controls.Find("treeViewIn", true).OfType<TreeView>().SelectMany(t => Nodes(t.Nodes)).ToList();
                form.Close();
            };
            Application.Idle += read;
            DialogResult result = new BelveTra.Revit.Extentions.MEP.SystemElementsWalker.SystemElementsWalkerManager(false, uiApp).ShowSelectedElementsSystem(uiApp, "System Element Walker");
            Application.Idle -= read;

            // The walk follows the flow: pipe 1 > elbow > pipe 2.
            Assert.Equal(DialogResult.Cancel, result);
            // Three categories in flow order show that the walk went from pipe 1 through the elbow
            // to pipe 2 and stopped there.
            Assert.Equal(new[] { "PipeCurves", "PipeFitting", "PipeCurves" }, listed.Select(t => t.Split(':')[0]));
        }
    }
}
