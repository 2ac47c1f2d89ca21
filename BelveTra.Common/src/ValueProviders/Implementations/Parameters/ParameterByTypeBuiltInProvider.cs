/*
 * Returns the built-in parameter chosen at construction from the element's type, found via
 * GetElementType, or null when no type is found.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterByTypeBuiltInProvider : IValueProvider<Element, Parameter>
    {
        BuiltInParameter _parameter;

        public ParameterByTypeBuiltInProvider(BuiltInParameter parameter)
        {
            _parameter = parameter;
        }

        public Parameter Provide(Element item)
        {
            // There is no try block here, so exceptions from either lookup reach the caller
            // instead of turning into null.
            Element elementType = item.GetElementType();
            return elementType?.GetParameter(_parameter);
        }
    }
}
