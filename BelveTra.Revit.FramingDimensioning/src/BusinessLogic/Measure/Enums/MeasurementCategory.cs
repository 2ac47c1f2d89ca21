/*
 * Lists the kinds of measurement, from Standard and Sloped to cuts and vertical or horizontal
 * totals.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Enums
{
    public enum MeasurementCategory
    {
        Standard,
        Sloped,
        Opening,
        CutMeasurement,
        TotalHorizontal,
        TotalVertical
    }
}
