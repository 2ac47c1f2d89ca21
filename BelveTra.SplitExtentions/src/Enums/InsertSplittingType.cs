namespace BelveTra.SplitExtentions.Enums
{
    /// <summary>
    /// How an insert opening affects the split; the XML comments describe each member.
    /// </summary>
    public enum InsertSplittingType
    {
        /// <summary>
        /// от края до края проема (если -После-)
        /// </summary>
        Arround,

        /// <summary>  
        /// от края до края
        /// </summary>
        Throught,

        /// <summary>
        /// не распиливать
        /// </summary>
        DoNotSplit
    }
}
