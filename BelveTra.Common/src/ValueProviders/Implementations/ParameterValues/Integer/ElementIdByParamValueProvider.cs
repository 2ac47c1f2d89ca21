/*
 * Returns an element's parameter value as stored, without turning an id into an element, and
 * writes values back to the same parameter.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;

public class ElementIdByParamValueProvider
    : IValueGeterAndSetter<Element, Parameter, object>
{
    /// <inheritdoc cref="IValueProvider.ParameterProvider"/>
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public ElementIdByParamValueProvider(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        ParameterProvider = parameterProvider;
    }

    /// <summary>
    /// Leaves ParameterProvider null; assign it before calling Provide or SetValue.
    /// </summary>
    public ElementIdByParamValueProvider()
    {

    }

    public object Provide(
        Element item)
    {
        Parameter paramElementId = ParameterProvider.Provide(item);
        // The factory chooses this provider for the built-in ID parameter, so the id itself comes
        // back rather than the element it names.
        return paramElementId.GetParameterValue();
    }

    public bool SetValue(
        Element item,
        object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}
