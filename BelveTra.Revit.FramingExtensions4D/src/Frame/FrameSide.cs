namespace BelveTra.Revit.FramingExtensions4D.Frame
{
    /// <summary>
    /// Side of a frame on which a member or segment lies.
    /// </summary>
    public enum FrameSide
    {
        Undefined,
        Left,
        Right,
        Top,
        Bottom,
        Center,
        LeftAndRight,
        Distance
    }
}
