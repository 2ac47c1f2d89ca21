namespace BelveTra.WorkshopDrawings.TextNote
{
    /// <summary>
    /// Side of the measured elements that a dimension and its text note are placed on. The
    /// position strategies map the six simple sides to bounding planes; the other members are
    /// choices the dimensioning tools resolve before a note is placed.
    /// </summary>
    public enum PositionType
    {
        None,
        Left,
        Right,
        /// <summary>
        /// The same side as Right, under the spelling some callers use.
        /// </summary>
        Rigth = Right,
        Top,
        Bottom,
        MiddleVertical,
        MiddleHorizontal,
        VerticalByMeasure,
        HorizontalByMeasure,
        TopMiddle,
        Outside,
        Any
    }
}
