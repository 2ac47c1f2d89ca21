/*
 * Where totals are added; Unspecified, the first member, is the default value.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public enum AddTotalMeasurementMode
    {
        Unspecified,
        None,
        First,
        Last,
        FirstAndLast,
        AddBoth
    }
}
