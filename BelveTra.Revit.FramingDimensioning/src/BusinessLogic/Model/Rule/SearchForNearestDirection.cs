/*
 * Declares seven named choices for SearchForNearestDirection; the enumeration itself holds no
 * logic.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public enum SearchForNearestDirection
    {
        Nearest,
        OnLeft,
        OnRight,
        OnLeftSide,
        OnRightSide,
        OnNearestSide,
        OnBothSides
    }
}
