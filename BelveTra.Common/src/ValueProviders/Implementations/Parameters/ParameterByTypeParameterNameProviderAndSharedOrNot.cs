/*
 * Returns the first parameter on the element's type whose name matches and whose shared flag
 * equals the constructor setting, or null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterByTypeParameterNameProviderAndSharedOrNot : IValueProvider<Element, Parameter>
    {
        string _parameterName;
        bool _isShared = false;
        public ParameterByTypeParameterNameProviderAndSharedOrNot(string parameterName, bool isShared)
        {
            _parameterName = parameterName;
            _isShared = isShared;
        }

        public Parameter Provide(Element item)
        {
            // GetElementType runs before the try, so an exception there reaches the caller, while
            // failures in the name lookup give null.
            Element elementType = item.GetElementType();
            try
            {
                return elementType?.GetParameters(_parameterName)?.FirstOrDefault(x => x.IsShared == _isShared);
            }
            catch { }
            return null;
        }
    }
}
