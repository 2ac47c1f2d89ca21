/*
 * Reads an element's parameter as a string and writes values back to it; the factory returns this
 * provider for parameters with String storage.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;

/// <summary>
/// String value provider for <see cref="Element"/>
/// </summary>
public class StringByParamValueProvider
    : IValueGeterAndSetter<Element, Parameter, object>
{
    /// <inheritdoc cref="IValueProvider.ParameterProvider"/>
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public StringByParamValueProvider(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        ParameterProvider = parameterProvider;
    }

    /// <summary>
    /// Leaves ParameterProvider null; it must be assigned before use, as it must be for the
    /// instances the factory builds.
    /// </summary>
    public StringByParamValueProvider()
    {

    }

    public object Provide(
        Element item)
    {
        // Provide and SetValue both ask ParameterProvider for the parameter again on every call,
        // so each call reads the element's current parameter.
        return ParameterProvider.Provide(item).GetParameterValueAsStringNotNullable("");
    }

    public bool SetValue(
        Element item,
        object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}
