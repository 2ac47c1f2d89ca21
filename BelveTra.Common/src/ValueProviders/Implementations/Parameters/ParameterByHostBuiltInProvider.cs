/*
 * Finds an element's host through ElementInfoCS.GetHostData, then returns the host's built-in
 * parameter chosen at construction.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterByHostBuiltInProvider : IValueProvider<Element, Parameter>
    {
        BuiltInParameter _parameter;

        public ParameterByHostBuiltInProvider(BuiltInParameter parameter)
        {
            _parameter = parameter;
        }

        public Parameter Provide(Element item)
        {
            Element hostEl = null;
            try
            {
                var hostData = ElementInfoCS.GetHostData(item);
                if (hostData?.HostElement != null)
                {
                    hostEl = hostData?.HostElement;
                }
            }
            catch
            {
            }
            // Gives null when there is no host, when the host lookup throws, or when the host
            // lacks the parameter. GetParameter runs outside the try, so its own exceptions reach
            // the caller.
            return hostEl?.GetParameter(_parameter);
        }
    }
}
