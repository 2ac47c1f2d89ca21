namespace BelveTra.Geometry
{
    /// <summary>
    /// End of a line to connect at.
    /// </summary>
    public enum LineConection
    {
        Undefined = 0,
        Start = 1,
        End = 2,
    }
}
