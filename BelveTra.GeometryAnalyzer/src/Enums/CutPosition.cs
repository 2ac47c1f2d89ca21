using System;

namespace BelveTra.GeometryAnalyzer.Enums
{
    /// <summary>
    /// Flags can be combined. For example, Left | TopSide gives 5, and None (0) means no position.
    /// </summary>
    [Flags]
    public enum CutPosition
    {
        None = 0,
        Left = 1,
        Right = 2,
        TopSide = 4,
        TableSide = 8,
        FenceSide = 16,
        FenceOpSide = 32,
        /// <summary>
        /// Other names of None: no position found or set yet.
        /// </summary>
        Unset = None, Undefined = None, Unknown = None, NotInitialized = None
    }
}
