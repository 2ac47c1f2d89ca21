/*
 * Result codes of a split operation. OK is first, so it is the zero default.
 */
namespace BelveTra.SplitExtentions.Enums
{
    public enum SplitResultEnum
    {
        OK,
        Invalid,
        LayoutCurveEqualOrLessThanSpacing,
        SplitPartToShort,
        IntersectingProfileOpenings,
        SpacingToShort,
        CouldNotCalculateSplitPoints
    }
}
