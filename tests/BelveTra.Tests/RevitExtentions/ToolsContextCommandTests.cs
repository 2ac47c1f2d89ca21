/*
 * Exercises three element-grid context commands on a wall with a hosted door. One copies the
 * host's Mark into the door's Host Mark parameter. Another explodes a layered wall into one wall
 * per layer. The third writes a wall's compass orientation into a text parameter. Every test
 * starts from the document the constructor builds.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Context commands of the element grid: "copy host mark" (a door in a marked wall gets the
    /// wall's Mark in its text parameter), "explode wall" and "calculate orientation".
    /// </summary>
    public class ToolsContextCommandTests
    {
        private readonly Document _doc = new Document();
        private readonly Wall _wall;
        private readonly FamilyInstance _door;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own document, wall and
        /// door.
        /// </summary>
        public ToolsContextCommandTests()
        {
            Level level = Level.Create(_doc, 0);
            var type = new WallType(_doc) { Name = "Wall", Width = 1 };
            _wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, false);
            var symbol = new FamilySymbol(new Family(_doc, "Door", BuiltInCategory.OST_Doors), "900");
            // The door is hosted in the wall, 5 ft along it, with Host Mark holding old.
            _door = _doc.Create.NewFamilyInstance(new XYZ(5, 0, 0), symbol, _wall, level, StructuralType.NonStructural);
            _door.AddParameter(new Parameter("Host Mark", StorageType.String, "old"));
        }

        [Fact]
        public void TheHostMarkIsCopiedAndAnEmptyMarkLeavesTheValue()
        {
            // The wall has no Mark yet, so the copy reports false and old stays in place.
            Assert.False(CopyHostElementMarkCommand.CopyHostElementMark("Host Mark", new List<Element> { _door }));
            Assert.Equal("old", _door.LookupParameter("Host Mark").AsString());

            _wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W-7"));
            // With the wall marked W-7 the copy succeeds; the wall itself is also in the list and
            // the call still returns true.
            Assert.True(CopyHostElementMarkCommand.CopyHostElementMark("Host Mark", new List<Element> { _door, _wall }));
            Assert.Equal("W-7", _door.LookupParameter("Host Mark").AsString());
        }

        [Fact]
        public void AnExplodedWallLeavesAWallPerLayerAtItsHeightAndBaseOffset()
        {
            var type = new WallType(_doc) { Name = "Brick and block" };
            // Two layers: a 0.3 ft brick finish and a 0.5 ft block structure.
            type.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new[]
                { new CompoundStructureLayer(0.3, MaterialFunctionAssignment.Finish1, Material.Create(_doc, "Brick")), new CompoundStructureLayer(0.5, MaterialFunctionAssignment.Structure, Material.Create(_doc, "Block")) }));
            // Height 9 ft and base offset 0.5 ft, placed 20 ft from the fixture wall.
            var wall = Wall.Create(_doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), type.Id, _wall.LevelId, 9, 0.5, false, false);

            new BelveTra.Revit.Extentions.ExplodeWall.CommandRunner(new Autodesk.Revit.UI.UIApplication { ActiveUIDocument = new Autodesk.Revit.UI.UIDocument(_doc) }).Explode(new List<Element> { wall });

            // Every wall except the fixture wall, counted after the explode.
            var layers = _doc.Elements.OfType<Wall>().Where(w => w.Id != _wall.Id).ToList();
            // The original wall is deleted, so its object is no longer valid.
            Assert.False(wall.IsValidObject);
            // One new wall per layer of the compound structure.
            Assert.Equal(2, layers.Count);
            // Each layer wall keeps the original 0.5 ft base offset and 9 ft height, compared to 9
            // decimal places.
            Assert.All(layers, w => Assert.Equal(0.5, w.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble(), 9));
            Assert.All(layers, w => Assert.Equal(9, w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), 9));
        }

        [Fact]
        public void AWallFacingNorthWestHasItsOrientationWrittenAsNW()
        {
            var wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 10, 0)), _wall.WallType.Id, _wall.LevelId, 10, 0, false, false);
            wall.AddParameter(new Parameter("Orientation", StorageType.String, ""));
            // A wall drawn from the origin towards (10,10) faces (-1,1,0) normalised, the
            // direction written as NW below.
            Assert.True(wall.Orientation.IsAlmostEqualTo(new XYZ(-1, 1, 0).Normalize()), wall.Orientation.ToString());

            // The orientation is written into the empty Orientation text parameter added above.
            Assert.True(OrientationServices.SaveElementOrientation(wall, "Orientation"));

            // The written value is the compass abbreviation NW.
            Assert.Equal("NW", wall.LookupParameter("Orientation").AsString());
        }
    }
}
