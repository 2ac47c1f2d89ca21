using BelveTra.Common.ValueProviders.Interfaces;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Parameters;

/// <summary>
/// Empty parameter provider to use by default
/// </summary>
public class EmptyParameterProvider
    : IValueProvider<Element, Parameter>
{
    public Parameter Provide(
        Element item)
    {
        // Always null; value providers that use it must cope with a missing parameter.
        return null;
    }
}
