/*
 * Contract for joining a set of measurements into a resulting set.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public interface IMeasurementJoinStrategy
    {
        /// <summary>
        /// The element measure of the whole system is passed alongside.
        /// </summary>
        IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem);
    }
}
