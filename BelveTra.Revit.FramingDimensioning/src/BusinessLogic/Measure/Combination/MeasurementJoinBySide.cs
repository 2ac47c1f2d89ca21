/*
 * Splits measurements by which side of the whole system's center their measure line lies on, then
 * passes each side's group to an inner join strategy. By default that strategy merges each group
 * into one measurement. Sides are judged in the plane through the system center whose normal is
 * the view direction. The comparison uses a direction perpendicular to both the first
 * measurement's line and the view direction.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Compasrison;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.CollectionExtensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class MeasurementJoinBySide : IMeasurementJoinStrategy
    {
        private IMeasurementJoinStrategy _joinRule;

        public MeasurementJoinBySide()
            : this(new JoinAllMeasurementsRule())
        {
        }

        public MeasurementJoinBySide(IMeasurementJoinStrategy joinRule)
        {
            _joinRule = joinRule;
        }

        public IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem)
        {
            var levelPlane = PlaneUtils.NewPlane(wholeSystem.ViewDirection, wholeSystem.Center);
            // The comparison direction comes from the first measurement only, and First throws on
            // an empty input.
            var direction = measurements.First().MeasureLine.Direction.CrossProduct(wholeSystem.ViewDirection);

            var comparer = new PointOrderComparer(direction);
            var center = levelPlane.Project(wholeSystem.Center);

            var joinedMeasurements = new List<Measurement>();

            var groupedMeasurements = measurements.GroupBy(m => GetMeasurmentSide(
                m,
                levelPlane,
                center,
                direction,
                comparer));

            foreach(var groupedMeasures in groupedMeasurements)
            {
                joinedMeasurements
                    .AddRange(_joinRule.JoinMeasurements(groupedMeasures, wholeSystem));
            }

            return joinedMeasurements;
        }

        private int GetMeasurmentSide(
            Measurement measurement,
            Plane levelPlane,
            XYZ pointComparer,
            XYZ directionToCompare,
            IComparer<XYZ> comparer)
        {
            var projectedML = levelPlane.Project(measurement.MeasureLine);

            // The group key is the comparer's result for the comparison direction against the
            // normalized vector from the projected center to its projection on the projected
            // measure line.
            var projectedDirection = (ProjectionUtils.GetPointProjected(projectedML, pointComparer) - pointComparer).Normalize();
            return comparer.Compare(directionToCompare, projectedDirection);
        }
    }
}
