/*
 * Lists left and right sides, or sides chosen by element or by measure.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations
{
    public enum HorizontalDirection
    {
        Left,
        Right,
        ByElement,
        ByMeasure,
        LeftByMeasure,
        RightByMeasure
    }
}
