/*
 * Reads and writes an element's parameter as a double; ParameterProvider picks which parameter of
 * the element is used, and reading and writing go through ElementUtils extension helpers.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;

/// <summary>
/// Double provider from <see cref="Parameter"/>
/// </summary>
public class DoubleByParamValueProvider
    : IValueGeterAndSetter<Element, Autodesk.Revit.DB.Parameter, object>
{
    /// <inheritdoc cref="IValueProvider"/>
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public DoubleByParamValueProvider(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        ParameterProvider = parameterProvider;
    }

    /// <summary>
    /// This constructor leaves ParameterProvider null, so it must be assigned before Provide or
    /// SetValue is called, as it must be for the instances the factory builds.
    /// </summary>
    public DoubleByParamValueProvider()
    {

    }

    public object Provide(
        Element item)
    {
        return ParameterProvider.Provide(item).GetParameterValueAsDoubleNotNullable();
    }

    public bool SetValue(
        Element item,
        object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}
