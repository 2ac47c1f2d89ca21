/*
 * Returns a named parameter from the type of an element's host, choosing the first match whose
 * shared flag equals the constructor setting. The host comes from ElementInfoCS.GetHostData, and
 * its type from GetObjectTypeAsElement.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterByHostTypeParameterNameProviderAndSharedOrNot : IValueProvider<Element, Parameter>
    {
        string _parameterName;
        bool _isShared = false;
        public ParameterByHostTypeParameterNameProviderAndSharedOrNot(string parameterName, bool isShared)
        {
            _parameterName = parameterName;
            _isShared = isShared;
        }

        public Parameter Provide(Element item)
        {
            try
            {
                var hostData = ElementInfoCS.GetHostData(item);
                if (hostData?.HostElement != null)
                {
                    Element elementType = hostData?.HostElement.GetObjectTypeAsElement();
                    if(elementType != null)
                    {
                        // A missing host, a missing type, no matching name, or any exception all
                        // give null. The host's own instance parameters are not searched.
                        return elementType?.GetParameters(_parameterName)?.FirstOrDefault(x => x.IsShared == _isShared);
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
