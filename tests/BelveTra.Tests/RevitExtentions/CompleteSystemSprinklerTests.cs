/*
 * Checks sprinkler counts and design point marking in the newer walker's modeless tree. The test
 * builds a main pipe with two range pipes tapped on its body at x 5 and x 12. Each range has one
 * sprinkler at its far end and one on a drop tapped on its body. Every tap starts with its design
 * point parameter set to 1. A design point rule table with a single row is handed to
 * SystemElementsWalkerManager, and a queued pick stands for the user's click on the main. The tree
 * returned by GetRoot is then checked for counts, fitting types and design points. Finally the
 * taps' parameters are checked for the values written back.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker;
using Xunit;
using SystemGlobalParameters = BelveTra.Revit.Extentions.MEP.SystemElementsWalker.SystemGlobalParameters;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// A sprinkler system: a main pipe with two range pipes tapped on its body (at x 5 and 12), each
    /// with a sprinkler at its far end and one on a drop tapped on its body; the newer walker's
    /// modeless tree is started on the main pipe with a design point rule of 2 sprinklers.
    /// </summary>
    public class CompleteSystemSprinklerTests
    {
        [Fact]
        public void TheModelessTreeCountsTheSprinklersAndSetsTheDesignPoints()
        {
            var doc = new Document();
            var pipeType = new PipeType(doc);
            // Without a junction rule the pipe type offers no fitting family for NewTakeoffFitting
            // below.
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Junctions, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, "Tap", BuiltInCategory.OST_PipeFitting), "Standard").Id, ""));
            var sprinklerType = new FamilySymbol(new Family(doc, "Sprinkler", BuiltInCategory.OST_Sprinklers), "K80");
            var none = ElementId.InvalidElementId;
            Pipe main = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
            var elements = new System.Collections.Generic.List<Element> { main };
            var taps = new System.Collections.Generic.List<FamilyInstance>();
            foreach (double x in new[] { 5.0, 12.0 })
            {
                // The range runs from y 8 toward the main and stops at y 0.5. Connector 0 is its
                // far end, which takes a sprinkler, and connector 1 faces the main, which takes
                // the tap.
                Pipe range = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(x, 8, 0), new XYZ(x, 0.5, 0));
                // The "Range Pipe" yes/no parameter set to 1 marks this pipe as a range.
                range.AddParameter(new Parameter(new InternalDefinition { Name = "Range Pipe", DataType = SpecTypeId.Boolean.YesNo }, StorageType.Integer, 1));
                // The drop runs from x + 1 to x + 0.5 at y 4, so its connector 1 faces the range
                // at x and is tapped onto it.
                Pipe drop = Pipe.Create(doc, none, pipeType.Id, none, new XYZ(x + 1, 4, 0), new XYZ(x + 0.5, 4, 0));
                foreach (Pipe fed in new[] { range, drop })
                {
                    // Each sprinkler is placed at and connected to connector 0, the far end of the
                    // pipe that feeds it.
                    FamilyInstance sprinkler = doc.Create.NewFamilyInstance(fed.ConnectorManager.Lookup(0).Origin, sprinklerType, null, StructuralType.NonStructural);
                    sprinkler.MEPModel.ConnectorManager.Lookup(0).ConnectTo(fed.ConnectorManager.Lookup(0));
                    elements.AddRange(new Element[] { fed, sprinkler });
                }
                taps.Add(doc.Create.NewTakeoffFitting(range.ConnectorManager.Lookup(1), main));
                taps.Add(doc.Create.NewTakeoffFitting(drop.ConnectorManager.Lookup(1), range));
            }
            // Every pipe, sprinkler and tap gets the same "Wet Fire Protection" classification, so
            // the whole model belongs to one system.
            foreach (Element e in elements.Concat(taps))
                e.AddParameter(new Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification", StorageType.String, "Wet Fire Protection"));
            foreach (FamilyInstance tap in taps)
            {
                // All four taps start as design points (1), so any 0 found at the end was written
                // by the walker.
                tap.AddParameter(new Parameter(new InternalDefinition { Name = SystemGlobalParameters.DesignPoint_ParameterName, DataType = SpecTypeId.Boolean.YesNo }, StorageType.Integer, 1));
                foreach (Connector c in tap.MEPModel.ConnectorManager.Connectors)
                    c.Domain = Domain.DomainPiping;
            }
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            // The rule table has columns SprinklerCount, JunctionType and MaxSprinklerCount. Its
            // one row holds −1, Centerd and 2.
            var manager = new SystemElementsWalkerManager(false, uiApp) { DesignPointRulesSetDT = new DataTable() };
            manager.DesignPointRulesSetDT.Columns.Add("SprinklerCount", typeof(int));
            manager.DesignPointRulesSetDT.Columns.Add("JunctionType", typeof(RangeConnectionType));
            manager.DesignPointRulesSetDT.Columns.Add("MaxSprinklerCount", typeof(int));
            manager.DesignPointRulesSetDT.Rows.Add(-1, RangeConnectionType.Centerd, 2);
            // The pick is queued before the form is started and lies on the main at x 1, near its
            // start.
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(main) { GlobalPoint = new XYZ(1, 0, 0) });

            Assert.Equal(DialogResult.OK, manager.ShowFormWithJustTreeModless());

            // main > point at x 5 > (tap > range 1 ..., point at x 12 > (tap > range 2 ..., main))
            SystemTreeElement root = manager.GetRoot();
            // Each range feeds 2 sprinklers, its end one and its drop's, so the main's total is 2
            // × 2 = 4.
            Assert.Equal(4, root.PipeFixtureInformation.SK);
            SystemTreeElement point1 = Assert.Single(root.Childs);
            // The first invisible point at x 5 has two children: the tap of range 1, which is not
            // invisible, and the next invisible point at x 12.
            SystemTreeElement tap1 = point1.Childs.Single(c => !c.InvisiblePoint), point2 = point1.Childs.Single(c => c.InvisiblePoint);
            Assert.Equal(FittingType.Range, point1.SystemTreeElementAdditionalInfo.FittingType);
            // Range 1 feeds 2 sprinklers, the one at its end and the one on its drop.
            Assert.Equal(2, point1.SystemTreeElementAdditionalInfo.RangeSprinklerCount);
            Assert.Equal(PipeAssignedType.Range, Assert.Single(tap1.Childs).SystemTreeElementAdditionalInfo.PipeAssignedType);
            // Both branches below the first point carry 2 sprinklers: the tap toward range 1 and
            // the point that leads to range 2.
            Assert.Equal(new[] { 2, 2 }, new[] { tap1.PipeFixtureInformation.SK, point2.PipeFixtureInformation.SK });
            // The design points are the first nodes fed by 2 sprinklers: the tap of range 1 and the point at x 12.
            Assert.Equal(new[] { false, true, true }, new[] { point1.DesignPoint, tap1.DesignPoint, point2.DesignPoint });
            Assert.Equal(new[] { 1, 0, 0, 0 }, taps.Select(t => t.LookupParameter(SystemGlobalParameters.DesignPoint_ParameterName).AsInteger()));
        }
    }
}
