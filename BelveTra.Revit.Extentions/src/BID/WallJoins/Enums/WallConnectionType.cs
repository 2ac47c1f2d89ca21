namespace BelveTra.Revit.Extentions.BID.WallJoins.Enums
{
    /// <summary>
    /// How two walls meet: the kind of join found between them.
    /// </summary>
    public enum WallConnectionType
    {
        NoConnection,
        Free,
        Joined,
        UnjoinedEnd,
        FirstEnd,
        Butt,
        EndToEnd,
        L,
        T,
        TT,
        TType,
        T_OnFaceWithGap,
        TypeT_HardConnection,
        Line_To_Line,
        Wall_End_To_End,
        Wall_End_To_Offset,
        Wall_End_To_Split,
        Wall_End_To_Surface,
    }
}
