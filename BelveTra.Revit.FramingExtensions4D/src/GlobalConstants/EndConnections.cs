namespace BelveTra.GlobalConstants
{
    /// <summary>
    /// The kinds of wall end connection a smart detail rule can be limited to: L join inner and
    /// outer side, L butt join inner and outer side, T join, T butt join, V join and a free end.
    /// </summary>
    public enum EndConnections
    {
        LI,
        LO,
        LBI,
        LBO,
        T,
        TB,
        V,
        Free,
    }
}
