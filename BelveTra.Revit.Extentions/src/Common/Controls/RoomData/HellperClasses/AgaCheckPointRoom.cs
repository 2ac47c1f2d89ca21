using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    /// <summary>
    /// A room found at a check point beside an element.
    /// </summary>
    public class AgaCheckPointRoom
    {
        public Room Room;
        public XYZ CheckPoint;

        public AgaCheckPointRoom(Room room, XYZ checkPoint)
        {
            Room = room;
            CheckPoint = checkPoint;
        }
    }
}
