/*
 * Looks up a named parameter whose shared flag matches the constructor setting, first on the
 * element and then on its type. It returns the first match or null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterInstanceOrTypeByParameterNameProviderAndSharedOrNot : IValueProvider<Element, Parameter>
    {
        string _parameterName;
        bool _isShared = false;

        public ParameterInstanceOrTypeByParameterNameProviderAndSharedOrNot(string parameterName, bool isShared)
        {
            _parameterName = parameterName;
            _isShared = isShared;
        }

        public Parameter Provide(Element item)
        {
            try
            {
                Parameter p = item?.GetParameters(_parameterName)?.FirstOrDefault(x => x.IsShared == _isShared);
                if (p == null)
                {
                    // An instance parameter with the same name but the wrong shared flag does not
                    // stop the search. For example, with isShared true and only a non-shared
                    // instance "Mark", the type is searched next. Exceptions give null.
                    p = item?.GetElementType()?.GetParameters(_parameterName)?.FirstOrDefault(x => x.IsShared == _isShared);
                }
                return p;
            }
            catch
            {
            }
            return null;
        }
    }
}
