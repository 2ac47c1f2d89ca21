/*
 * Checks two element-extension features against small plans built in memory. ElementInfoCS should
 * gather a door's host wall, family, type, level and room into one snapshot. SpatialElementExt
 * should find the family instances of the requested categories that stand inside the given rooms.
 * The two helpers build rectangular rooms with name and number parameters, and family types with
 * simple solid geometry so instances have a shape to test.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementExtentions;
using Xunit;

namespace BelveTra.Tests.ElementExtentions
{
    /// <summary>A small plan: a 20 ft wall along X with a door in it, and rooms on both sides.</summary>
    public class ElementSnapshotAndRoomTests
    {
        /// <summary>
        /// The four corners go counter-clockwise. The room runs from height 0 to 10, and name and
        /// number are stored as the built-in parameters that snapshots read.
        /// </summary>
        private static Room NewRoom(Document doc, double x0, double y0, double x1, double y1, string name, string number)
        {
            var p = new[] { new XYZ(x0, y0, 0), new XYZ(x1, y0, 0), new XYZ(x1, y1, 0), new XYZ(x0, y1, 0) };
            // The (i + 1) % 4 index joins the last corner back to the first, so the boundary is
            // closed.
            var room = new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])), 0, 10);
            room.AddParameter(new Parameter(BuiltInParameter.ROOM_NAME, "Name", StorageType.String, name));
            room.AddParameter(new Parameter(BuiltInParameter.ROOM_NUMBER, "Number", StorageType.String, number));
            return room;
        }

        /// <summary>
        /// Each type gets a unit square extruded one unit up, which gives its instances a solid
        /// footprint centred on the insertion point.
        /// </summary>
        private static FamilySymbol NewSymbol(Document doc, string family, string type, BuiltInCategory category)
        {
            var symbol = new FamilySymbol(new Family(doc, family, category), type);
            var square = new[] { new XYZ(-0.5, -0.5, 0), new XYZ(0.5, -0.5, 0), new XYZ(0.5, 0.5, 0), new XYZ(-0.5, 0.5, 0) };
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(square[i], square[(i + 1) % 4])).ToList());
            symbol.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 1));
            return symbol;
        }

        [Fact]
        public void SnapshotOfADoorNamesItsWallItsRoomAndItsType()
        {
            var doc = new Document("House");
            Level level = Level.Create(doc, 0);
            level.Name = "Level 1";
            var wallType = new WallType(doc) { Name = "Stud 145", Width = 0.5 };
            Wall wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), wallType.Id, level.Id, 10, 0, false, false);
            wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
            // The room begins at y 0.25, half of the 0.5 wall width. It therefore sits against the
            // wall's face on that side, which is where the door is expected to find it.
            NewRoom(doc, 0, 0.25, 20, 10, "Kitchen", "101");
            FamilyInstance door = doc.Create.NewFamilyInstance(new XYZ(5, 0, 0), NewSymbol(doc, "Single Door", "900x2100", BuiltInCategory.OST_Doors), wall, level, StructuralType.NonStructural);

            var info = new ElementInfoCS(door, true);

            // HostID holds the wall's integer id as text, and HostMark is the wall's Mark
            // parameter.
            Assert.Equal(wall.Id.IntegerValue.ToString(), info.HostID);
            Assert.Equal("Walls", info.HostCategory);
            Assert.Equal("W1", info.HostMark);
            Assert.Equal("Single Door", info.Family);
            Assert.Equal("900x2100", info.Type);
            Assert.Equal("Kitchen", info.RoomName);
            Assert.Equal("101", info.RoomNumber);
            Assert.Equal("Level 1", info.Level);
        }

        [Fact]
        public void InstancesOfTheCategoryInsideTheRoomAreFound()
        {
            var doc = new Document("House");
            Level level = Level.Create(doc, 0);
            Room a = NewRoom(doc, 0, 0, 10, 10, "A", "1");
            NewRoom(doc, 10, 0, 20, 10, "B", "2");
            FamilySymbol chair = NewSymbol(doc, "Chair", "Oak", BuiltInCategory.OST_GenericModel);
            FamilySymbol column = NewSymbol(doc, "Column", "C1", BuiltInCategory.OST_StructuralColumns);
            FamilyInstance inA = doc.Create.NewFamilyInstance(new XYZ(2, 2, 0), chair, level, StructuralType.NonStructural);
            doc.Create.NewFamilyInstance(new XYZ(12, 3, 0), chair, level, StructuralType.NonStructural);
            // The column stands inside room A but has another category. The second chair, at x 12,
            // is in room B. So only the chair in A should be returned.
            doc.Create.NewFamilyInstance(new XYZ(3, 3, 0), column, level, StructuralType.Column);

            // Categories are passed as the integer values of BuiltInCategory.
            List<FamilyInstance> found = SpatialElementExt.GetAllFamilyInstancesInSpatialElements(new List<SpatialElement> { a }, new[] { (int)BuiltInCategory.OST_GenericModel });

            Assert.Equal(new[] { inA.Id }, found.Select(x => x.Id));
        }
    }
}
