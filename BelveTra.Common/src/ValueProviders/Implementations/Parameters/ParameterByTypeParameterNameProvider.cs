/*
 * Returns the parameter with the given name from the element's type, found via GetElementType, or
 * null when no type is found. Exceptions from either lookup are not caught and reach the caller.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterByTypeParameterNameProvider : IValueProvider<Element, Parameter>
    {
        string _parameterName;
        public ParameterByTypeParameterNameProvider(string parameterName)
        {
            _parameterName = parameterName;
        }

        public Parameter Provide(Element item)
        {
            Element elementType = item.GetElementType();
            return elementType?.GetParameter(_parameterName);
        }
    }
}
