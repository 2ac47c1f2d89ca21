/*
 * Measures all elements, only intersecting ones or only non-intersecting ones; All is the default.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations
{
    public enum IncludeElementsForMeasure
    {
        All,
        Intersecting,
        NotIntersecting
    }
}
