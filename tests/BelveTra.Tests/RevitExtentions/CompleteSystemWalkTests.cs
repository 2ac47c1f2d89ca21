/*
 * Checks that SystemManager.BuildLineTreeWithInvisiblePoints splits a main pipe at each tap on its
 * body. The model is a main pipe along x from 0 to 20 with branches tapped at x 5 and x 12, and an
 * elbow joining its end to a last pipe. The walk starts next to the main's start. At each tap the
 * tree gets an invisible point with the tap branch beside a further node. After the last tap, the
 * main goes on through the elbow into the last pipe.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker;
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
            // The pipe type needs both an elbow and a junction rule, because the model uses
            // FittingUtils.NewElbowFitting and NewTakeoffFitting.
            foreach (var g in new[] { RoutingPreferenceRuleGroupType.Elbows, RoutingPreferenceRuleGroupType.Junctions })
                pipeType.RoutingPreferenceManager.AddRule(g, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, g.ToString(), BuiltInCategory.OST_PipeFitting), "Standard").Id, ""));
            var none = ElementId.InvalidElementId;
            Pipe main = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
            // The last pipe starts at (21, 1), off the main's end at (20, 0), so the elbow has to
            // turn the run from x into y.
            Pipe last = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(21, 1, 0), new XYZ(21, 6, 0));
            // Each branch ends at y 0.5, short of the main. Its connector 1 is the end that gets
            // tapped onto the main's body.
            Pipe branch1 = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(5, 4, 0), new XYZ(5, 0.5, 0));
            Pipe branch2 = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(12, 4, 0), new XYZ(12, 0.5, 0));
            FamilyInstance elbow = FittingUtils.NewElbowFitting(doc, main.ConnectorManager.Lookup(1), last.ConnectorManager.Lookup(0));
            FamilyInstance tap1 = doc.Create.NewTakeoffFitting(branch1.ConnectorManager.Lookup(1), main);
            FamilyInstance tap2 = doc.Create.NewTakeoffFitting(branch2.ConnectorManager.Lookup(1), main);
            foreach (Element e in new Element[] { main, last, branch1, branch2, elbow, tap1, tap2 })
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Wet Fire Protection"));
            // Only the fittings' connectors get the piping domain here; the pipes' connectors are
            // left as created.
            foreach (FamilyInstance fitting in new[] { elbow, tap1, tap2 })
                foreach (Connector c in fitting.MEPModel.ConnectorManager.Connectors)
                    c.Domain = Domain.DomainPiping;
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };

            // The start point (1, 0.2, 0) lies beside the main near x 0, so the walk runs along
            // the main toward x 20. The second argument is passed as null.
            SystemTreeElement root = new SystemManager(uiApp).BuildLineTreeWithInvisiblePoints(main, null, new XYZ(1, 0.2, 0));

            Assert.Equal(main.Id, root.Id);
            SystemTreeElement point1 = Assert.Single(root.Childs);
            Assert.True(point1.InvisiblePoint);
            // Each invisible point lies on the main's axis at its tap's x, here (5, 0, 0).
            Assert.True(point1.InvisiblePointLocation.IsAlmostEqualTo(new XYZ(5, 0, 0)));
            Assert.Equal(2, point1.Childs.Count);
            SystemTreeElement toBranch1 = point1.Childs.Single(c => !c.InvisiblePoint);
            Assert.Equal(tap1.Id, toBranch1.Id);
            Assert.Equal(branch1.Id, Assert.Single(toBranch1.Childs).Id);
            SystemTreeElement point2 = point1.Childs.Single(c => c.InvisiblePoint);
            Assert.True(point2.InvisiblePointLocation.IsAlmostEqualTo(new XYZ(12, 0, 0)));
            // After the last tap the point holds the tap first and then the main itself, which
            // carries the walk on past x 12.
            Assert.Equal(new[] { tap2.Id, main.Id }, point2.Childs.Select(c => c.Id));
            Assert.Equal(branch2.Id, Assert.Single(point2.Childs[0].Childs).Id);
            // The main's continuation has a single child, the elbow, whose single child is the
            // last pipe.
            SystemTreeElement toElbow = Assert.Single(point2.Childs[1].Childs);
            Assert.Equal(elbow.Id, toElbow.Id);
            Assert.Equal(last.Id, Assert.Single(toElbow.Childs).Id);
        }
    }
}
