namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    // Moved down from 029 (MyBid) so that RoomWalls and MyBid share it without a reference cycle.
    public enum WallCalculationMetod : int
    {
        Room = 1,
        LessWall = 2,
        CeilingHeight = 3,
    }
}
