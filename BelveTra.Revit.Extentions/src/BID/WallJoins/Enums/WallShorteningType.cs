namespace BelveTra.Revit.Extentions.BID.WallJoins.Enums
{
    /// <summary>
    /// Where a wall is shortened (or lengthened) to leave a gap at a join.
    /// </summary>
    public enum WallShorteningType
    {
        AtStartPoint,
        AtEndPoint,
        AtBothEnds,
        ShorthenOneEnd,
        LenthenOneEnd,
    }
}
