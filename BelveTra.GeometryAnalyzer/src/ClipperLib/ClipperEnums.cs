namespace BelveTra.GeometryAnalyzer.ClipperLib
{
    /// <summary>
    /// Subject paths are the ones operated on, and clip paths are the ones applied to them.
    /// </summary>
    public enum PolyType { ptSubject, ptClip };

    //By far the most widely used winding rules for polygon filling are
    //EvenOdd & NonZero (GDI, GDI+, XLib, OpenGL, Cairo, AGG, Quartz, SVG, Gr32)
    //Others rules include Positive, Negative and ABS_GTR_EQ_TWO (only in OpenGL)
    //see http://glprogramming.com/red/chapter11.html
    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative };

    /// <summary>
    /// The clip operation applied between subject and clip paths.
    /// </summary>
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor };

    public enum JoinType
    {
        /// <summary>Joins are 'squared' where offsetting ceases at 1 * delta.
        /// </summary>
        jtSquare,
        /// <summary>Joins are rounded where offsetting ceases at 1 * delta.
        /// </summary>
        jtRound,
        /// <summary>There's a necessary limit to mitered joins since offsetting 
        /// some paths (eg gear shaped) would otherwise extend too far.
        /// </summary>
        jtMiter
    };
    public enum EndType
    {
        /// <summary>Offsets both sides of a path, with joined ends.
        /// </summary>
        etClosedPolygon,
        /// <summary>Offsets both sides of a path, with square, unjoined ends.
        /// </summary>
        etClosedLine,
        /// <summary>Offsets only one side of a path, with square, unjoined ends.
        /// </summary>
        etOpenButt,
        /// <summary>Offsets only one side of a path, with square, unjoined
        /// ends, that extend by 1 * delta. Useful for separating areas.
        /// </summary>
        etOpenSquare,
        /// <summary>Offsets only one side of a path, with round, unjoined ends.
        /// </summary>
        etOpenRound
    };

    /// <summary>
    /// Internal to the clipping code and not exposed outside the assembly.
    /// </summary>
    enum EdgeSide { esLeft, esRight };
    enum Direction { dRightToLeft, dLeftToRight };
}
