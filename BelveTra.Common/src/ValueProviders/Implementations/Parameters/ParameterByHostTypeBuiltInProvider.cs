/*
 * Returns a built-in parameter from the type of an element's host. The host comes from
 * ElementInfoCS.GetHostData, and its type from GetObjectTypeAsElement.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters
{
    public class ParameterByHostTypeBuiltInProvider : IValueProvider<Element, Parameter>
    {
        BuiltInParameter _parameter;

        public ParameterByHostTypeBuiltInProvider(BuiltInParameter parameter)
        {
            _parameter = parameter;
        }

        public Parameter Provide(Element item)
        {
            Element elementType = null;
            try
            {
                var hostData = ElementInfoCS.GetHostData(item);
                if (hostData?.HostElement != null)
                {
                    elementType = hostData.HostElement.GetObjectTypeAsElement();
                }
            }
            catch
            {
            }
            // Gives null when there is no host or host type, or when the host lookup throws.
            // GetParameter runs outside the try, so its exceptions reach the caller.
            return elementType?.GetParameter(_parameter);
        }
    }
}
