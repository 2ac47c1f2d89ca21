/*
 * Supplies a measure rule's Name as its value, so a null rule would throw.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.ConfigurationProviders
{
    public class EmptyMeasureRuleNameProvider : IValueProvider<MeasureRule, string>
    {
        public string Provide(MeasureRule item)
        {
            return item.Name;
        }
    }
}
