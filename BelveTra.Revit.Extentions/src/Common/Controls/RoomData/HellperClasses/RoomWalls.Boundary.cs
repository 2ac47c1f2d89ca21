using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    /// <summary>
    /// The room's boundary as the insertion rules and the room analysis walk it (its loops, its
    /// outer loop, the part along one wall), the rooms beside an element that no wall hosts, and
    /// the floor and ceiling faces and wall data written to the room tables.
    /// </summary>
    public partial class RoomWalls
    {
        /// <summary>The segments of the room's outer boundary loop, in order; empty when it has none.</summary>
        public static List<BoundarySegment> GetBoundarySegments(SpatialElement spatialElement)
        {
            var loops = spatialElement?.GetBoundarySegments(new SpatialElementBoundaryOptions());
            return loops == null || loops.Count == 0 ? new List<BoundarySegment>() : loops[0].ToList();
        }

        /// <summary>The room's boundary curves that the wall makes (all of them without a wall).</summary>
        public static List<Curve> GetBoundaryCurves(SpatialElement spatialElement, Wall wall = null)
        {
            return GetBoundarySegments(spatialElement).Where(s => wall == null || s.ElementId == wall.Id)
                .Select(s => s.GetCurve()).ToList();
        }

        /// <summary>
        /// One line over all the room's boundary pieces along the wall, from the first end to the
        /// last along the first piece's direction; null when the wall does not bound the room.
        /// </summary>
        public static Line GetBoundaryLineFull(SpatialElement spatialElement, Wall wall)
        {
            var lines = GetBoundaryCurves(spatialElement, wall).OfType<Line>().ToList();
            if (lines.Count == 0)
                return null;
            var origin = lines[0].GetEndPoint(0);
            var direction = lines[0].Direction;
            var ends = lines.SelectMany(l => new[] { l.GetEndPoint(0), l.GetEndPoint(1) })
                .OrderBy(p => (p - origin).DotProduct(direction)).ToList();
            return Line.CreateBound(ends.First(), ends.Last());
        }
        /// <summary>The room's boundary loops, each as its list of segments.</summary>
        public static List<List<BoundarySegment>> GetBoundarySegmentArrayArray(SpatialElement spatialElement)
        {
            var loops = spatialElement?.GetBoundarySegments(new SpatialElementBoundaryOptions());
            return loops == null ? new List<List<BoundarySegment>>() : loops.Select(l => l.ToList()).ToList();
        }

        /// <summary>
        /// Sets the wall data of the walls table (SetWallData), then fills the empty cells of the
        /// display rows of the same agaId with it; the display rows keep their own values, which
        /// are in the project's units.
        /// </summary>
        public static void SetWallData(UIApplication app, DataTable dtRoomsWalls, DataTable dtDisplyData)
        {
            // The column SetWallData groups family instance segments by, as GetRoomsWalls adds it
            // when the wall table structure lacks it.
            if (!dtRoomsWalls.Columns.Contains("BoundarySegmentElementTypeName"))
            {
                dtRoomsWalls.Columns.Add("BoundarySegmentElementTypeName");
            }

            SetWallData(app, dtRoomsWalls);
            if (dtDisplyData == null || !dtDisplyData.Columns.Contains("agaId"))
                return;
            foreach (DataRow wall in dtRoomsWalls.Rows)
                foreach (DataRow shown in dtDisplyData.Select("agaId = " + wall["agaId"]))
                    foreach (DataColumn column in dtDisplyData.Columns)
                        if (column.ColumnName != "agaId" && dtRoomsWalls.Columns.Contains(column.ColumnName) && wall[column.ColumnName] != DBNull.Value && shown[column] == DBNull.Value)
                            shown[column] = wall[column.ColumnName];
        }

        /// <summary>
        /// The rooms found half a foot beyond the element's box in the direction, just above its
        /// bottom: in front of its middle and of both its ends.
        /// </summary>
        private static Dictionary<int, AgaCheckPointRoom> CalculateNotHosted(UIApplication uiApp, Element element, BoundingBoxXYZ box, XYZ direction)
        {
            var rooms = new Dictionary<int, AgaCheckPointRoom>();
            direction = new XYZ(direction.X, direction.Y, 0).Normalize();
            var across = XYZ.BasisZ.CrossProduct(direction);
            var half = (box.Max - box.Min) / 2;
            var middle = (box.Min + box.Max) / 2;
            double depth = Math.Abs(half.X * direction.X) + Math.Abs(half.Y * direction.Y) + 0.5;
            double width = Math.Abs(half.X * across.X) + Math.Abs(half.Y * across.Y);
            foreach (var shift in new[] { 0.0, -0.9 * width, 0.9 * width })
            {
                var point = new XYZ(middle.X, middle.Y, box.Min.Z + 0.1) + direction * depth + across * shift;
                var room = element.Document.GetRoomAtPoint(point);
                if (room != null && !rooms.ContainsKey(room.Id.IntegerValue))
                    rooms.Add(room.Id.IntegerValue, new AgaCheckPointRoom(room, point));
            }
            return rooms;
        }

        /// <summary>
        /// A floor or ceiling face of the room as a row of the walls table (its element, area and
        /// material), shown in the display table too.
        /// </summary>
        private static void AddRoomsWallsRowFloor(UIApplication uiApp, ElementFace elementFace, ref DataTable dtDisplyData, ref DataTable dtRoomsWalls, ref int agaId, ref Room room)
        {
            DataRow row = dtRoomsWalls.NewRow();
            row["agaId"] = agaId;
            row["RoomId"] = room.Id.IntegerValue;
            row["RoomElement"] = room;
            row["WallId"] = elementFace.element.Id.IntegerValue;
            row["WallElement"] = elementFace.element;
            row["AreaBrutto"] = elementFace.face.Area;
            row["AreaNetto"] = elementFace.face.Area;
            // The display area the table takes over by agaId, as CalculateArea gives the walls.
            row["AreaNettoDisplay"] = elementFace.face.Area.Document_Area_DUT_FromApi(uiApp.ActiveUIDocument.Document);
            row["Material"] = elementFace.materialName;
            dtRoomsWalls.Rows.Add(row);
            dtDisplyData?.ImportRow(row);
            agaId = agaId + 1;
        }
    }
}
