/*
 * Declares three choices for TotalDiagonalDimensionMode: TopToBottom, BottomToTop or Both.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public enum TotalDiagonalDimensionMode
    {
        TopToBottom,
        BottomToTop,
        Both
    }
}
