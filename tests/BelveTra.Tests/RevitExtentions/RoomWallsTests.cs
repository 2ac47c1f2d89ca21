/*
 * Checks how room walls are gathered into data tables. For a rectangular room bounded by the
 * finish faces of four walls, each wall yields a row with its room and the length of its face. For
 * a room passed in as a selection, boundary runs on one wall are joined and lengths come out in
 * millimetres. The distinct-row helper is also checked on a Walls table holding a segment without
 * a wall.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    public class RoomWallsTests
    {
        [Fact]
        public void EachWallAroundTheRoomGivesARowWithTheLengthOfItsFinishFace()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            Level level = Level.Create(doc, 0);
            var type = new WallType(doc) { Name = "Wall 1ft", Width = 1 };
            // Wall axes half a foot outside a 10 × 8 ft room, so the finish faces bound it.
            var corners = new[] { new XYZ(-0.5, -0.5, 0), new XYZ(10.5, -0.5, 0), new XYZ(10.5, 8.5, 0), new XYZ(-0.5, 8.5, 0) };
            // Wall i runs from corner i to corner i+1, wrapping back to the first corner, so the
            // walls come in the order bottom, right, top, left.
            var walls = Enumerable.Range(0, 4).Select(i => Wall.Create(doc, Line.CreateBound(corners[i], corners[(i + 1) % 4]), type.Id, level.Id, 10, 0, false, false)).ToList();
            var faces = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 8, 0), new XYZ(0, 8, 0) };
            var room = new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(faces[i], faces[(i + 1) % 4])), 0, 9);
            var rooms = new List<Room> { room };

            // The rooms list is passed by reference alongside the document's UI application.
            DataSet data = RoomWalls.GetRoomsWalls(uiApp, ref rooms);

            DataTable rows = data.Tables["Walls"];
            Assert.Equal(walls.Select(w => w.Id.IntegerValue), rows.Rows.Cast<DataRow>().Select(r => (int)r["WallId"]));
            // Face lengths, not axis lengths: the bottom axis is 11 ft long, but its inner face
            // along the room is 10 ft.
            Assert.Equal(new[] { 10.0, 8, 10, 8 }, rows.Rows.Cast<DataRow>().Select(r => System.Math.Round((double)r["Length"], 6)));
            Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal(room.Id.IntegerValue, (int)r["RoomId"]));

            // The room data shown for a selection joins the two runs of the first wall's face into one.
            var points = new[] { XYZ.Zero, new XYZ(4, 0, 0) }.Concat(faces.Skip(1)).ToList();
            // Five boundary curves: the bottom side is split at x=4 into a 4 ft and a 6 ft run,
            // both on the same wall face.
            var split = new Room(doc, Enumerable.Range(0, 5).Select(i => (Curve)Line.CreateBound(points[i], points[(i + 1) % 5])), 0, 9);
            var selection = new DataTable();
            selection.Columns.Add("ElementObject", typeof(object));
            selection.Rows.Add(split);
            var shown = new DataSet();
            // The selection table carries the room in its ElementObject column; RoomCurves then
            // has one row per wall, the split runs joined into 10 ft = 3048 mm (10 × 304.8) and 8
            // ft = 2438.4 mm.
            Assert.True(RoomWalls.GetRoomsWalls(uiApp, ref shown, ref selection, WallCalculationMetod.Room));
            // Shown in the project's millimetres.
            Assert.Equal(new[] { 3048, 2438.4, 3048, 2438.4 }, shown.Tables["RoomCurves"].Rows.Cast<DataRow>().Select(r => System.Math.Round((double)r["Length"], 6)));
        }

        [Fact]
        public void TheDistinctWallsKeepABoundarySegmentWithoutAWall()
        {
            var walls = new DataTable("Walls");
            walls.Columns.Add("WallId", typeof(int));
            walls.Columns.Add("WallElement", typeof(object));
            walls.Rows.Add(7, "wall 7");
            walls.Rows.Add(7, "wall 7");
            // A boundary segment with no wall has DBNull in both columns.
            walls.Rows.Add(System.DBNull.Value, System.DBNull.Value);

            DataTable distinct = BelveTra.Revit.Extentions.MyDataSet.GetDistinct(walls, "WallId", new[] { "WallElement" });

            // The two rows with WallId 7 collapse into one, while the DBNull row is kept as a row
            // of its own.
            Assert.Equal(new object[] { 7, System.DBNull.Value }, distinct.Rows.Cast<DataRow>().Select(r => r["WallId"]));
            // The extra column is carried over from the row that was kept.
            Assert.Equal("wall 7", distinct.Rows[0]["WallElement"]);
        }
    }
}
