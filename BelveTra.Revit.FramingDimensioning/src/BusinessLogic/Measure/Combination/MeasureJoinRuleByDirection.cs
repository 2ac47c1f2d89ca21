/*
 * Merges two measurements into one and picks which of them absorbs the other by comparing
 * directions. The absorbing measurement is changed in place and returned.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class MeasureJoinRuleByDirection : IMeasureJoinRule
    {
        private IEqualityComparer<XYZ> _pointEquailityComparer;

        public MeasureJoinRuleByDirection()
        {
            _pointEquailityComparer = new PointEqualityComparer();
        }

        public Measurement Join(Measurement measurement1, Measurement measurement2)
        {
            // If the direction from the first measurement's first measure to the second's measure
            // line equals the first's own direction, the second absorbs the first; otherwise the
            // first absorbs the second.
            if (_pointEquailityComparer.Equals(measurement1.FirstMeasure.DirectionToLine(measurement2.MeasureLine), measurement1.Direction))
            {
                measurement2.Add(measurement1);
                return measurement2;
            }

            measurement1.Add(measurement2);
            return measurement1;
        }
    }
}
