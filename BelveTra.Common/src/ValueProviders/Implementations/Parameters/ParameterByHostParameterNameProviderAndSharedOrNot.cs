/*
 * Returns a named parameter from an element's host, as found by ElementInfoCS.GetHostData. It
 * picks the first parameter whose shared flag matches the constructor setting.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterByHostParameterNameProviderAndSharedOrNot : IValueProvider<Element, Parameter>
    {
        string _parameterName;
        bool _isShared = false;
        public ParameterByHostParameterNameProviderAndSharedOrNot(string parameterName, bool isShared)
        {
            _parameterName = parameterName;
            _isShared = isShared;
        }

        public Parameter Provide(Element item)
        {
            try
            {
                var hostData = ElementInfoCS.GetHostData(item);
                if(hostData?.HostElement != null)
                {
                    // Matching IsShared separates a shared parameter from a non-shared one with
                    // the same name; for example, with isShared false, a shared "Mark" is skipped.
                    // Any exception gives null.
                    return hostData?.HostElement?.GetParameters(_parameterName)?.FirstOrDefault(x => x.IsShared == _isShared);
                }
            }
            catch { }
            return null;
        }
    }
}
