/*
 * Declares how measurements are sorted by orientation. The horizontal sort takes a vertical
 * direction and the vertical total, the vertical sort the reverse, and the diagonal sort neither.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SortRules
{
    public interface IMeasurementSortRule
    {
        void DiagonalSort(Measurement measurement);
        void HorizontalSort(Measurement measurement, VerticalDirection direction, Measurement verticalTotal);
        void VerticalSort(Measurement measurement, HorizontalDirection direction, Measurement horizontalTotal);
    }
}
