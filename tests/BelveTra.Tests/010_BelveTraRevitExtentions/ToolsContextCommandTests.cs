using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Context commands of the element grid: "copy host mark" (a door in a marked wall gets the
    /// wall's Mark in its text parameter) and "calculate orientation".
    /// </summary>
    public class ToolsContextCommandTests
    {
        private readonly Document _doc = new Document();
        private readonly Wall _wall;
        private readonly FamilyInstance _door;

        public ToolsContextCommandTests()
        {
            Level level = Level.Create(_doc, 0);
            var type = new WallType(_doc) { Name = "Wall", Width = 1 };
            _wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, false);
            var symbol = new FamilySymbol(new Family(_doc, "Door", BuiltInCategory.OST_Doors), "900");
            _door = _doc.Create.NewFamilyInstance(new XYZ(5, 0, 0), symbol, _wall, level, StructuralType.NonStructural);
            _door.AddParameter(new Parameter("Host Mark", StorageType.String, "old"));
        }

        [Fact]
        public void TheHostMarkIsCopiedAndAnEmptyMarkLeavesTheValue()
        {
            Assert.False(CopyHostElementMarkCommand.CopyHostElementMark("Host Mark", new List<Element> { _door }));
            Assert.Equal("old", _door.LookupParameter("Host Mark").AsString());

            _wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W-7"));
            Assert.True(CopyHostElementMarkCommand.CopyHostElementMark("Host Mark", new List<Element> { _door, _wall }));
            Assert.Equal("W-7", _door.LookupParameter("Host Mark").AsString());
        }

        [Fact]
        public void AWallFacingNorthWestHasItsOrientationWrittenAsNW()
        {
            var wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 10, 0)), _wall.WallType.Id, _wall.LevelId, 10, 0, false, false);
            wall.AddParameter(new Parameter("Orientation", StorageType.String, ""));
            Assert.True(wall.Orientation.IsAlmostEqualTo(new XYZ(-1, 1, 0).Normalize()), wall.Orientation.ToString());

            Assert.True(OrientationServices.SaveElementOrientation(wall, "Orientation"));

            Assert.Equal("NW", wall.LookupParameter("Orientation").AsString());
        }
    }
}
