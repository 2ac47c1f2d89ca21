/*
 * Declares four named choices for SearchForNearestSide; no behaviour lives in this enumeration.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public enum SearchForNearestSide
    {
        NearestSide,
        Side,
        Center,
        ClosestFromOutline
    }
}
