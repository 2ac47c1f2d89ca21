/*
 * Lists top and bottom sides, or sides chosen by element or by measure.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations
{
    public enum VerticalDirection
    {
        Top,
        Bottom,
        ByElement,
        ByMeasure,
        TopByMeasure,
        BottomByMeasure
    }
}
