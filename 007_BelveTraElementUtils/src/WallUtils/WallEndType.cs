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
    }
}
