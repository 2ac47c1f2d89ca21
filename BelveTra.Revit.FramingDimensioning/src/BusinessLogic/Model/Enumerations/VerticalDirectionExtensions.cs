/*
 * Classifies VerticalDirection values. IsByMeasure is true for ByMeasure, BottomByMeasure and
 * TopByMeasure, while IsToSideByMeasure accepts only the two sided ones, so it implies
 * IsByMeasure.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations
{
    public static class VerticalDirectionExtensions
    {
        public static bool IsByMeasure(this VerticalDirection enu)
        {
            return
                enu == VerticalDirection.ByMeasure ||
                enu == VerticalDirection.BottomByMeasure ||
                enu == VerticalDirection.TopByMeasure;
        }

        public static bool IsToSideByMeasure(this VerticalDirection enu)
        {
            return
                enu == VerticalDirection.BottomByMeasure ||
                enu == VerticalDirection.TopByMeasure;
        }
    }
}
