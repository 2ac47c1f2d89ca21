/*
 * Declares a two-value enumeration, All and OnlyFront, with no behaviour of its own.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations
{
    public enum MeasureFrontBackElements
    {
        All,
        OnlyFront
    }
}
