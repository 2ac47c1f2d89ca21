/*
 * Writes room information into data table rows. For each row it takes the Revit room element
 * stored in a given column and fills the requested fields. Columns are added to the table the
 * first time a field needs one.
 */
using System.Collections.Generic;
using System.Data;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    /// <summary>Fills room values (department, name, level, area in m², volume in m³) into data rows.</summary>
    public static class RoomsDataUtil
    {
        /// <summary>The settings of the room data table.</summary>
        public static RoomsData GetRoomDataConfiguration()
        {
            return RoomsData.init(true, "RoomDataConfiguration.xml");
        }

        public static void SetDataTableWithRoomData(List<Document> allDocuments, ref DataTable table, string roomColumn, string[] fields)
        {
            foreach (DataRow row in table.Rows)
                SetDataRowWithRoomData(allDocuments, row[roomColumn] as Element, row, fields);
        }

        public static void SetDataRowWithRoomData(List<Document> allDocuments, Element room, DataRow row, string[] fields)
        {
            if (room == null)
                return;
            foreach (string field in fields)
            {
                if (!row.Table.Columns.Contains(field))
                    row.Table.Columns.Add(field, field == "RoomArea" || field == "RoomVolume" ? typeof(double) : typeof(string));
                switch (field)
                {
                    case "RoomDepartment": row[field] = room.get_Parameter(BuiltInParameter.ROOM_DEPARTMENT)?.AsString() ?? ""; break;
                    // Falls back to the element's Name when the room name parameter is absent.
                    case "RoomName": row[field] = room.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? room.Name; break;
                    // The level is looked up in the room's own document.
                    case "RoomLevel": row[field] = room.Document.GetElement(room.LevelId)?.Name ?? ""; break;
                    // Converts from Revit's internal units; for example, an internal area of 100
                    // square feet becomes about 9.29 m².
                    case "RoomArea": row[field] = UnitUtils.ConvertFromInternalUnits(room.get_Parameter(BuiltInParameter.ROOM_AREA)?.AsDouble() ?? 0, UnitTypeId.SquareMeters); break;
                    case "RoomVolume": row[field] = UnitUtils.ConvertFromInternalUnits(room.get_Parameter(BuiltInParameter.ROOM_VOLUME)?.AsDouble() ?? 0, UnitTypeId.CubicMeters); break;
                }
            }
        }
    }
}
