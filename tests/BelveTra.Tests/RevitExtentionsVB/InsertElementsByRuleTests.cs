/*
 * Places a socket family type by insertion rules in a metric project, where rule lengths are in
 * millimetres and model lengths in feet. Rule builds a rule item from name/value pairs, and Insert
 * gives InsertElements one component with that rule and a related element (the 20 ft wall unless
 * another is passed), then returns the placed instances. RoomWithin and Door add the room and door
 * that the room-boundary, in-wall and light-switch rules measure from. The tests check each rule's
 * positions against values worked out by hand.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using Xunit;
using InsertElements = BelveTra.Revit.Extentions.VB.InsertElements.InsertElements;

namespace BelveTra.Tests.RevitExtentionsVB
{
    /// <summary>
    /// A 20 ft wall along X on Level 1 (metric project: rule lengths in mm) and a socket family;
    /// the socket is placed along the wall by the "along the location line" rule.
    /// </summary>
    public class InsertElementsByRuleTests
    {
        private readonly Document _doc = new Document("Flat");
        private readonly UIApplication _uiApp;
        private readonly Wall _wall;
        private readonly FamilySymbol _socket;

        public InsertElementsByRuleTests()
        {
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
            Level level = Level.Create(_doc, 0);
            level.Name = "Level 1";
            // A width of 0.66 ft puts the wall's faces 0.33 ft either side of its centre line,
            // where the rooms below are drawn.
            var wallType = new WallType(_doc) { Name = "Brick 200", Width = 0.66 };
            _wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), wallType.Id, level.Id, 10, 0, false, false);
            _socket = new FamilySymbol(new Family(_doc, "Socket", BuiltInCategory.OST_ElectricalFixtures), "Double");
        }

        private static RulesConfigurationItem Rule(ElementInserRulesType type, params (string name, string value)[] parameters) =>
            new RulesConfigurationItem
            {
                Rule = type,
                RuleParameters = new RuleParameterSet
                {
                    RuleParameters = parameters.Select(p => new RuleParameter { Name = p.name, ValueString = p.value }).ToList()
                }
            };

        private List<FamilyInstance> Insert(RulesConfigurationItem rule, Element related = null)
        {
            var insert = new InsertElements(_uiApp, "Insert components", "");
            // The key "Along the wall" is the rule's name for this component.
            insert.AddComponent(_socket, new[] { new KeyValuePair<string, RulesConfigurationItem>("Along the wall", rule) });
            insert.SetRelatedElements(new[] { related ?? _wall });
            var data = insert.InsertComponents();
            // Each inserted item's element is cast, so the rules here are expected to place family
            // instances only.
            return data.Items.Select(i => (FamilyInstance)i.InsertedElement).ToList();
        }

        /// <summary>A room bounded by the given corners, 10 ft high.</summary>
        private void RoomWithin(params XYZ[] p) =>
            new Room(_doc, Enumerable.Range(0, p.Length).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % p.Length])), 0, 10);

        /// <summary>A 3 ft wide door 5 ft along the wall.</summary>
        private FamilyInstance Door(Level level = null)
        {
            var doorType = new FamilySymbol(new Family(_doc, "Single Door", BuiltInCategory.OST_Doors), "900");
            doorType.AddParameter(new Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM, "Width", StorageType.Double, 3.0));
            // The door is hosted by the first wall, and its level stays null unless one is passed.
            return _doc.Create.NewFamilyInstance(new XYZ(5, 0, 0), doorType, _wall, level, StructuralType.NonStructural);
        }

        [Fact]
        public void SocketsAreSpreadAlongTheWallOffsetAndRaised()
        {
            // 304.8 mm is 1 ft and 609.6 mm is 2 ft, so the sockets should stand 1 ft off the
            // centre line and 2 ft up.
            var sockets = Insert(Rule(ElementInserRulesType.FaceLocationCurve,
                ("LayoutRule", "1"), ("LayoutRuleValue", "3"), ("SEExtensionOption", "3"),
                ("Offset", "304.8"), ("Elevation", "609.6"), ("Justification", "0")));

            // Three points with both ends kept split the 20 ft wall into 10 ft steps, at 0, 10 and
            // 20.
            Assert.Equal(new[] { 0.0, 10.0, 20.0 }, sockets.Select(s => ((LocationPoint)s.Location).Point.X).OrderBy(x => x).Select(x => System.Math.Round(x, 6)));
            Assert.All(sockets, s => Assert.Equal(_wall.Id, s.Host.Id));
            // The 1 ft offset lands at Y = -1 with this justification.
            Assert.All(sockets, s => Assert.Equal(-1.0, ((LocationPoint)s.Location).Point.Y, 6));
            Assert.All(sockets, s => Assert.Equal(2.0, s.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble(), 6));
            // Exactly three family instances show that nothing else was placed.
            Assert.Equal(3, new FilteredElementCollector(_doc).OfClass(typeof(FamilyInstance)).GetElementCount());
        }

        [Fact]
        public void AtAFixedDistanceTheSocketsRunFromTheWallsStartTheDistanceApart()
        {
            var sockets = Insert(Rule(ElementInserRulesType.FaceLocationCurve,
                ("LayoutRule", "0"), ("LayoutRuleValue", "2438.4"), ("SEExtensionOption", "3"), ("Justification", "0")));

            // 2438.4 mm is 8 ft, giving steps at 0, 8 and 16, and the kept end point adds 20.
            Assert.Equal(new[] { 0.0, 8.0, 16.0, 20.0 }, sockets.Select(s => System.Math.Round(((LocationPoint)s.Location).Point.X, 6)).OrderBy(x => x));
        }

        [Fact]
        public void WithoutEndExtensionOnlyTheInnerPointsGetASocket()
        {
            var sockets = Insert(Rule(ElementInserRulesType.FaceLocationCurve,
                ("LayoutRule", "1"), ("LayoutRuleValue", "3"), ("SEExtensionOption", "0"), ("Justification", "0")));

            // With extension option 0 the end points 0 and 20 are dropped, and only the middle of
            // the three points remains.
            Assert.Equal(new[] { 10.0 }, sockets.Select(s => System.Math.Round(((LocationPoint)s.Location).Point.X, 6)));
        }

        /// <summary>
        /// A 19.34 by 9.34 ft room inside four walls: from the door (5 ft along the first wall) the
        /// sockets run 10 ft apart around it, 0.1 ft inside, and the last one stops short of the door.
        /// </summary>
        [Theory]
        [InlineData("0", new[] { 5, 0.43, 15, 0.43, 19.57, 5.66, 13.68, 9.57, 3.68, 9.57, 0.43, 3.02 })]
        [InlineData("1", new[] { 5, 0.43, 0.43, 5.66, 6.32, 9.57, 16.32, 9.57, 19.57, 3.02, 12.36, 0.43 })]
        public void SocketsRunAroundTheRoomFromBesideTheDoorTheRuleDistanceApart(string layoutDirection, double[] xy)
        {
            // The three added walls are placed on the same level as the first wall.
            var level = _doc.GetElement(_wall.LevelId) as Level;
            var c = new[] { new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0), XYZ.Zero };
            // The loop adds the walls from (20,0) to (20,10), to (0,10) and back to the origin,
            // closing a rectangle with the first wall.
            for (int i = 0; i < 3; i++)
                Wall.Create(_doc, Line.CreateBound(c[i], c[i + 1]), _wall.WallType.Id, level.Id, 10, 0, false, false);
            // The room's edges lie on the walls' inner faces, 0.33 ft in from each centre line.
            RoomWithin(new XYZ(0.33, 0.33, 0), new XYZ(19.67, 0.33, 0), new XYZ(19.67, 9.67, 0), new XYZ(0.33, 9.67, 0));
            var door = Door();

            // 3048 mm is 10 ft, and the door is the related element the run starts from.
            var sockets = Insert(Rule(ElementInserRulesType.RoomBoundary, ("LayoutRuleValue", "3048"), ("Justification", "1"), ("LayoutDirection", layoutDirection)), door);

            // Positions are compared in placement order, which the layout direction decides. In
            // direction 0, after (15,0.43) the next socket is 4.67 ft along the room's bottom edge
            // to its corner plus 5.33 ft up it (10 ft), set 0.1 ft inside at (19.57,5.66).
            Assert.Equal(xy, sockets.Select(s => ((LocationPoint)s.Location).Point).SelectMany(x => new[] { System.Math.Round(x.X, 6), System.Math.Round(x.Y, 6) }));
        }

        /// <summary>
        /// The in-wall rule by room on the room's boundary line: the elements run across the door,
        /// the rule distance apart, inside its two sides.
        /// </summary>
        [Fact]
        public void InTheRoomTheWallElementsRunAcrossTheDoorTheRuleDistanceApart()
        {
            var level = _doc.GetElement(_wall.LevelId) as Level;
            RoomWithin(new XYZ(0, 0.33, 0), new XYZ(20, 0.33, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0));
            var door = Door(level);
            // 304.8 mm is 1 ft. The 3 ft door about x = 5 has its sides at 3.5 and 6.5, and 1 ft
            // steps strictly between them give 4.5 and 5.5.
            var rule = Rule(ElementInserRulesType.ElementsInWall, ("DistributionBy", "1"), ("DistributionOn", "2"), ("LayoutRule", "0"), ("LayoutRuleValue", "304.8"), ("Justification", "0"), ("LayoutDirection", "0"));
            // HostType.ChildWall_3 is set directly on the item, because the Rule helper sets only
            // the rule type and parameters.
            rule.InsertFamilyType = HostType.ChildWall_3;
            var sockets = Insert(rule, door);
            Assert.Equal(new[] { 4.5, 5.5 }, sockets.Select(s => System.Math.Round(((LocationPoint)s.Location).Point.X, 6)).OrderBy(x => x));
        }

        [Fact]
        public void ALightSwitchGoesBesideTheDoorOnTheRoomSideOfItsWall()
        {
            RoomWithin(new XYZ(0, 0.33, 0), new XYZ(20, 0.33, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0));
            var door = Door();

            // The 304.8 mm (1 ft) offset is measured from the door.
            var switches = Insert(Rule(ElementInserRulesType.LightSwitch, ("Offset", "304.8"), ("Elevation", "1100")), door);

            var point = ((LocationPoint)switches.Single().Location).Point;
            // The door's near side at 3.5 less the 1 ft offset gives x = 2.5.
            Assert.Equal(2.5, point.X, 6);
            Assert.Equal(_wall.Id, switches.Single().Host.Id);
        }
    }
}
