/*
 * Holds one setting, the nested-elements measurement type, which is Separately until a caller sets
 * it otherwise.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class NestedElementsConfig
    {
        public NestedElementsFiltering NestedElementsMeasurementType = NestedElementsFiltering.Separately;
    }
}
