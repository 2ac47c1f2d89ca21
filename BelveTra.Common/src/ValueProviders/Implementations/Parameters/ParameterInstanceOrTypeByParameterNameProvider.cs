/*
 * Looks up a parameter by name on the element itself first and, if none is found, on its type. It
 * returns the first match or null.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterInstanceOrTypeByParameterNameProvider : IValueProvider<Element, Parameter>
    {
        string _parameterName;

        public ParameterInstanceOrTypeByParameterNameProvider(string parameterName)
        {
            _parameterName = parameterName;
        }

        public Parameter Provide(Element item)
        {
            try
            {
                Parameter p = item?.GetParameters(_parameterName)?.FirstOrDefault();
                if(p == null)
                {
                    // Instance parameters take priority: the type is searched only when the
                    // instance has no parameter of that name, so, for example, a type-only "Cost"
                    // comes from the type. Exceptions give null.
                    p = item?.GetElementType()?.GetParameters(_parameterName)?.FirstOrDefault();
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
