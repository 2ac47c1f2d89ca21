/*
 * Measure configuration factory whose Create hands the name unchanged to the default factory, so
 * it returns the same configuration as its base.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories
{
    public class OnlyPointBasedRulesMeasureConfigurationFactory : DefaultMeasureConfigurationFactory
    {
        public OnlyPointBasedRulesMeasureConfigurationFactory() { }

        public override MeasureConfiguration Create(string name)
        {
            return base.Create(name);
        }
    }
}
