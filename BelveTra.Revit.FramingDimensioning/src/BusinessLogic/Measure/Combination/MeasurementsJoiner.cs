/*
 * Collects groups of measurements and joins all of them into one. GetJoined flattens the groups in
 * insertion order. It returns an empty list when there is nothing, the single measurement itself
 * when there is only one, and otherwise a new measurement holding all of them.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.CollectionExtensions;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class MeasurementsJoiner
    {
        /// <summary>
        /// Public and writable, so groups can also be added or replaced here without going through
        /// AddGroup.
        /// </summary>
        public List<ICollection<Measurement>> MeasurementsGroups;

        public MeasurementsJoiner()
        {
            MeasurementsGroups = new List<ICollection<Measurement>>();
        }

        public void AddGroup(ICollection<Measurement> measurmentGroup)
        {
            MeasurementsGroups.Add(measurmentGroup);
        }

        public IEnumerable<Measurement> GetJoined()
        {
            var res = new List<Measurement>();
            var allMeasurements = new List<Measurement>();

            foreach (var measurementGroup in MeasurementsGroups)
            {
                allMeasurements.AddRange(measurementGroup);
            }

            if (allMeasurements.Count == 0)
            {
                return res;
            }

            res.Add(JoinMeasurements(allMeasurements));
            return res;
        }

        private Measurement JoinMeasurements(List<Measurement> measurementsToJoin)
        {
            if (measurementsToJoin.Count == 1)
            {
                return measurementsToJoin.First();
            }

            // The new measurement copies its order direction, direction, dimension type, tag type
            // and split settings from the first item only. The other items contribute only through
            // Add.
            var joinedMeasurement = new Measurement(measurementsToJoin[0].OrderDirection, measurementsToJoin[0].Direction)
            {
                DimensionType = measurementsToJoin[0].DimensionType,
                TagType = measurementsToJoin[0].TagType,
                SplitSettings = measurementsToJoin[0].SplitSettings
            };

            foreach (var measure in measurementsToJoin)
            {
                joinedMeasurement.Add(measure);
            }

            return joinedMeasurement;
        }
    }
}
