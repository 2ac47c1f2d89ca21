/*
 * Classifies HorizontalDirection values. IsByMeasure is true for ByMeasure, LeftByMeasure and
 * RightByMeasure, while IsToSideByMeasure accepts only the two sided ones, so it implies
 * IsByMeasure.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations
{
    public static class HorizontalDirectionExtensions
    {
        public static bool IsByMeasure(this HorizontalDirection enu)
        {
            return
                enu == HorizontalDirection.ByMeasure ||
                enu == HorizontalDirection.LeftByMeasure ||
                enu == HorizontalDirection.RightByMeasure;
        }

        public static bool IsToSideByMeasure(this HorizontalDirection enu)
        {
            return
                enu == HorizontalDirection.LeftByMeasure ||
                enu == HorizontalDirection.RightByMeasure;
        }
    }
}
