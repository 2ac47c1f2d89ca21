namespace BelveTra.ElementUtils.WallUtils
{
    public enum WallEndType
    {
        /// <summary>
        /// Invalid is -1, so Start is 0 and the default value.
        /// </summary>
        Invalid = -1,
        Start,
        End,
        Midlle,
        // Other names of the same ends, as the wall-join tools call them.
        Neither = Invalid,
        Begin = Start,
        StartingEnd = Start,
        BottomEnd = Start,
        WallStart = Start,
        EndEnd = End,
        TopEnd = End,
        WallEnd = End,
        Middle = Midlle,
        WallsMidlePoint = Midlle,
    }
}
