namespace BelveTra.Revit.FramingExtensions4D.BlockedAreasLogic
{
    /// <summary>
    /// Where a trim curve of a sheathing part lies: on its bottom, top, left or right edge, on a
    /// loop inside it (touching a side, closed, or round), or on an inner edge between parts.
    /// </summary>
    public enum TrimCategoryEnum
    {
        Bottom,
        Top,
        Left,
        Right,
        InnerSideLoop,
        InnerLoop,
        RoundLoop,
        InternalPartCurves
    }
}
