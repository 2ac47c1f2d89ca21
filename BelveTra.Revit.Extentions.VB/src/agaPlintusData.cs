using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// One skirting piece placed along a room boundary line: the piece, its line and numbering,
    /// and the room it belongs to.
    /// </summary>
    internal class agaPlintusData
    {
        public Line Line;
        public FamilyInstance FamilyInstance;
        public int Number;
        public string RoomNumber;
        public string RoomName;
        public double Offset;
    }
}
