/*
 * Positions a frame side can take. Undefined comes first, so it is the zero default of any
 * FrameSide.
 */
namespace BelveTra.SplitExtentions.Enums
{
    public enum FrameSide
    {
        Undefined,
        Left,
        Right,
        Bottom,
        Center,
        Sided,
        Automatic,
        ExternalAutomatic,
        Distance,
        LeftAndRight,
        Top,
        AutomaticSideAndExternalHorizontalCenter,
    }
}
