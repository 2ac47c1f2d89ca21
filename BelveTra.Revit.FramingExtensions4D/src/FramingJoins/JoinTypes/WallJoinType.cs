namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes
{
    /// <summary>
    /// Kind of join at a frame end or between framed walls (F: free end, L: corner, T: T-join, V: vertical).
    /// </summary>
    public enum WallJoinType
    {
        NotSet,
        ALL,
        F,
        FS,
        FE,
        FSplitted,
        FLE,
        FLI,
        FTS,
        FTI,
        FWS,
        FWE,
        FFS,
        FFE,
        L,
        LI,
        T,
        V,
        VI,
        VFE,
        VFI,
        Interval,
        Cross
    }
}
