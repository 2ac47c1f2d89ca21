namespace BelveTra.Geometry
{
    /// <summary>
    /// Side, right or left, that a vector points to.
    /// </summary>
    public enum VectorDirection
    {
        Undefined = 0,
        Right = 1,
        Left = 2,
    }
}
