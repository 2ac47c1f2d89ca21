/*
 * Chooses which dimension type id to resolve for a measurement. For rules on structural framing or
 * structural columns, each measurement's own details decide the type. For any other category, the
 * rule's common type applies to every measurement. The chosen id then goes to the wrapped
 * provider, which applies its own fallback.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.DimeniosnTypeProviders
{
    public class DimensionTypeProviderByDetails : IValueProvider<MeasurementDetailsBase, DimensionType>
    {
        private readonly string _ruleDimensionTypeId;
        private readonly bool _useRuleDimension;
        private readonly IValueProvider<string, DimensionType> _dimensionTypeProvider;

        public DimensionTypeProviderByDetails(MeasureRule rule, IValueProvider<string, DimensionType> dimensionTypeProvider)
        {
            _ruleDimensionTypeId = rule.CommonDetails.DimensionType.Id;
            // This is decided once, from the rule's category at construction. A rule whose
            // Category is neither framing nor columns ignores item.DimensionType entirely.
            _useRuleDimension = !(rule.Category == (int)BuiltInCategory.OST_StructuralFraming || rule.Category == (int)BuiltInCategory.OST_StructuralColumns); 
            _dimensionTypeProvider = dimensionTypeProvider;
        }

        public DimensionType Provide(MeasurementDetailsBase item)
        {

            // item is dereferenced only on the framing/columns path.
            string id = _useRuleDimension ? _ruleDimensionTypeId : item.DimensionType.Id;

            return _dimensionTypeProvider.Provide(id);
        }
    }
}
