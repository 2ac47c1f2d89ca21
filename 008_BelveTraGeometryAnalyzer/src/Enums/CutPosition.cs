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
        FenceOpSide = 32
    }
}
