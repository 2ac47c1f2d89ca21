namespace BelveTra.Utilities.InMemoryProperties
{
    /// <summary>
    /// Values kept in memory for the session; the Modify elements browser imports them (using
    /// static) and calls none yet.
    /// </summary>
    public static class InMemoryProperties
    {
    }
}
