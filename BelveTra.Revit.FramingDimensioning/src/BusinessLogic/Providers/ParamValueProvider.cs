/*
 * Reads a text parameter from each measured element's instance, matching by the definition name of
 * the parameter given at construction. A missing parameter yields an empty string.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
    public class ParamValueProvider : IValueAsObjectProvider<ElementWithFaceMeasure>
    {
        private Parameter _parameter;
        public ParamValueProvider(Parameter parameter)
        {
            _parameter = parameter;
        }

        public object Provide(ElementWithFaceMeasure item)
        {
            var param = item.Element.Instance.LookupParameter(_parameter.Definition.Name);
            if (param == null)
            {
                return string.Empty;
            }
            else
            {
                // AsString returns null for parameters that do not store text, so null can come
                // back here.
                return param.AsString();
            }

        }
    }
}
