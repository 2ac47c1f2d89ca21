/*
 * Chains several join strategies into one. Each rule gets the output of the rule before it, along
 * with the same whole-system measure, and the last rule's output is returned.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public class CompositeJoinRule : IMeasurementJoinStrategy
    {
        private IEnumerable<IMeasurementJoinStrategy> _joinRules;

        public CompositeJoinRule(IEnumerable<IMeasurementJoinStrategy> joinRules)
        {
            _joinRules = joinRules;
        }

        public IEnumerable<Measurement> JoinMeasurements(IEnumerable<Measurement> measurements, ElementMeasureBase wholeSystem)
        {
            var joinedMeasurements = measurements;

            _joinRules.ForEachExt(r =>
            {
                // ToArray runs each rule at once, so the next rule and the caller get a finished
                // array rather than a deferred query.
                joinedMeasurements = r.JoinMeasurements(joinedMeasurements, wholeSystem).ToArray();
            });

            return joinedMeasurements;
        }
    }
}
