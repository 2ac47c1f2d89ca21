/*
 * Places a measurement at one end of a total measurement and points its Direction away from that
 * total's center. Horizontal measurements use a vertical total, and vertical ones a horizontal
 * total. DiagonalSort only clears Direction, which makes any offset vector later built from it
 * zero.
 */
using System;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Enums;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SortRules
{
    public class StandardMeasurementSortRule : IMeasurementSortRule
    {
        public void DiagonalSort(Measurement measurement)
        {
            measurement.Direction = XYZ.Zero;
        }

        public void HorizontalSort(Measurement measurement, VerticalDirection direction, Measurement verticalTotal)
        {
            // The condition reduces to direction being ByElement and the measurement not flagged
            // Unique; then the total's end nearer this measurement's center is used. Otherwise a
            // fixed end is used, so a ByElement measurement flagged Unique gets LastMeasure.
            var moveToPoint = !(direction != VerticalDirection.ByElement || measurement.MeasurementState.HasFlag(MeasurementState.Unique)) ?
                GetMeasurementSidePoint(verticalTotal, measurement.Center) :
                GetHorizontalSidePoint(verticalTotal, direction);

            UpdateMeasurementLocation(measurement, moveToPoint, verticalTotal);
        }

        public void VerticalSort(Measurement measurement, HorizontalDirection direction, Measurement horizontalTotal)
        {
            var moveToPoint = !(direction != HorizontalDirection.ByElement || measurement.MeasurementState.HasFlag(MeasurementState.Unique)) ?
                GetMeasurementSidePoint(horizontalTotal, measurement.Center) :
                GetVerticalSidePoint(horizontalTotal, direction);

            UpdateMeasurementLocation(measurement, moveToPoint, horizontalTotal);
        }

        private void UpdateMeasurementLocation(Measurement measurement, XYZ moveToPoint, Measurement total)
        {
            measurement.MoveTo(moveToPoint);
            // Direction is the unit vector from the total's center to the chosen end, so later
            // offsets along it move the measurement further outward.
            measurement.Direction = (moveToPoint - total.Center).Normalize();
        }

        private XYZ GetMeasurementSidePoint(Measurement measurementTotal, XYZ point)
        {
            var pointOnLine = ProjectionUtils.GetPointProjected(measurementTotal.MeasureLine, point);
            
            // The point is first projected onto the total's measure line. On a tie, LastMeasure
            // wins.
            return pointOnLine.DistanceTo(measurementTotal.FirstMeasure) < pointOnLine.DistanceTo(measurementTotal.LastMeasure) ? measurementTotal.FirstMeasure : measurementTotal.LastMeasure;
        }

        private XYZ GetHorizontalSidePoint(Measurement verticalTotal, VerticalDirection verticalDirection)
        {
            // Only Bottom selects FirstMeasure; any other value selects LastMeasure.
            return verticalDirection == VerticalDirection.Bottom ? verticalTotal.FirstMeasure : verticalTotal.LastMeasure;
        }

        private XYZ GetVerticalSidePoint(Measurement horizontalTotal, HorizontalDirection horizontalDirection)
        {
            // Only Left selects FirstMeasure; any other value selects LastMeasure.
            return horizontalDirection == HorizontalDirection.Left ? horizontalTotal.FirstMeasure : horizontalTotal.LastMeasure;
        }
    }
}
