/*
 * Reads an element's parameter as an integer and writes values back to it, with ParameterProvider
 * choosing which parameter of the element is used.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;

/// <summary>
/// Integer value provider for <see cref="Element"/>
/// </summary>
public class IntegerByParamValueProvider
    : IValueGeterAndSetter<Element, Parameter, object>
{
    /// <inheritdoc cref="IValueProvider.ParameterProvider" />
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public IntegerByParamValueProvider(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        ParameterProvider = parameterProvider;
    }

    /// <summary>
    /// Leaves ParameterProvider null; it must be set before use, as it must be for the instances
    /// the factory builds.
    /// </summary>
    public IntegerByParamValueProvider()
    {

    }

    public object Provide(Element item)
    {
        // The integer comes back boxed as object, to match the object value type the interface
        // declares.
        return ParameterProvider.Provide(item).GetParameterValueAsInteger(0);
    }

    public bool SetValue(Element item, object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}
