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
    /// body; the newer walker's range pipe tree is started on the range pipe.
    /// </summary>
    public class CompleteSystemRangePipeTests
    {
        private static IEnumerable<SystemTreeElement> All(SystemTreeElement node) =>
            new[] { node }.Concat((node.Childs ?? new List<SystemTreeElement>()).SelectMany(All));

        [Fact]
        public void TheRangePipeTreeHoldsTheSprinklersOfTheRange()
        {
            var doc = new Document();
            var pipeType = new PipeType(doc);
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Junctions, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, "Tap", BuiltInCategory.OST_PipeFitting), "Standard").Id, ""));
            var sprinklerType = new FamilySymbol(new Family(doc, "Sprinkler", BuiltInCategory.OST_Sprinklers), "K80");
            var none = ElementId.InvalidElementId;
            Pipe main = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
            Pipe range = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(5, 8, 0), new XYZ(5, 0.5, 0));
            range.AddParameter(new Parameter(new InternalDefinition { Name = "Range Pipe", DataType = SpecTypeId.Boolean.YesNo }, StorageType.Integer, 1));
            Pipe drop = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(6, 4, 0), new XYZ(5.5, 4, 0));
            var sprinklers = new List<FamilyInstance>();
            foreach (Pipe fed in new[] { range, drop })
            {
                FamilyInstance sprinkler = doc.Create.NewFamilyInstance(fed.ConnectorManager.Lookup(0).Origin, sprinklerType, null, StructuralType.NonStructural);
                sprinkler.MEPModel.ConnectorManager.Lookup(0).ConnectTo(fed.ConnectorManager.Lookup(0));
                sprinklers.Add(sprinkler);
            }
            var taps = new[] { doc.Create.NewTakeoffFitting(range.ConnectorManager.Lookup(1), main), doc.Create.NewTakeoffFitting(drop.ConnectorManager.Lookup(1), range) };
            foreach (Element e in new Element[] { main, range, drop }.Concat(sprinklers).Concat(taps))
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Wet Fire Protection"));
            foreach (FamilyInstance tap in taps)
                foreach (Connector c in tap.MEPModel.ConnectorManager.Connectors)
                    c.Domain = Domain.DomainPiping;
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            var manager = new SystemElementsWalkerManager(false, uiApp);
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(range) { GlobalPoint = new XYZ(5, 6, 0) });

            Assert.Equal(DialogResult.OK, manager.ShowFormWithJustTreeModlessForRangePipe());

            SystemTreeElement root = manager.GetRoot();
            // The range is walked from its tap on the main (the main itself is left out): the range pipe, the
            // drop's tap on its body and the two sprinklers it feeds.
            Assert.Same(taps[0], root.Element);
            Assert.Equal(2, root.PipeFixtureInformation.SK);
            List<Element> walked = All(root).Select(n => n.Element).Where(e => e != null).ToList();
            Assert.Equal(sprinklers.Select(e => e.Id).OrderBy(id => id.IntegerValue), walked.OfType<FamilyInstance>().Where(e => e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers).Select(e => e.Id).OrderBy(id => id.IntegerValue));
            Assert.Contains(range, walked);
            Assert.Contains(taps[1], walked);
            Assert.DoesNotContain(main, walked);
        }
    }
}
