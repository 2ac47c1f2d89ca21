/*
 * Adds two points to each measurement, taken from the ends of the whole system's dimension line
 * that runs parallel to the measurements' order direction. Each point is tied to a reference on
 * the system's farthest face at that end. If there is no such line, the measurements pass through
 * untouched. Otherwise they are changed in place and returned.
 */
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class MeasurementJoinToWholeSystemRule : IMeasurementJoinStrategy
    {
        public IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem)
        {
            var directionToMomentAt = measurements.First().OrderDirection;

            if (wholeSystem.ParallelDimensionLineToDirection(directionToMomentAt) == null)
            {
                return measurements;
            }

            var parallelLine = wholeSystem.ParallelDimensionLineToDirection(directionToMomentAt);

            // Face measures come from the farthest sides in opposite directions: the negative
            // direction pairs with end point 0 and the positive direction with end point 1.
            var facesMeasure1 = wholeSystem.GetFarestSide(-directionToMomentAt).FacesMeasure;
            var facesMeasure2 = wholeSystem.GetFarestSide(directionToMomentAt).FacesMeasure;

            foreach (var measurement in measurements)
            {
                var ref1 = facesMeasure1.GetReference(facesMeasure1.GetFarestSide(-directionToMomentAt), measurement.Direction);
                var ref2 = facesMeasure2.GetReference(facesMeasure2.GetFarestSide(directionToMomentAt), measurement.Direction);

                measurement.Add(parallelLine.GetEndPoint(0), ref1);
                measurement.Add(parallelLine.GetEndPoint(1), ref2);
            }

            return measurements;
        }
    }
}
