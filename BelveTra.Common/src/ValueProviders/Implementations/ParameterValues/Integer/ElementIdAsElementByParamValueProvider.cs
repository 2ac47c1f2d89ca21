/*
 * Two providers resolve an element-id parameter to the element it refers to, looked up in the
 * source element's own document. The first returns that element and the second only its name. Both
 * use ParameterProvider to pick the parameter from the source element, and both hand values given
 * to SetValue straight back to that parameter.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;

/// <summary>
/// Element provider from element id <see cref="Parameter"/>
/// </summary>
public class ElementIdAsElementByParamValueProvider
    : IValueGeterAndSetter<Element, Parameter, object>
{
    /// <inheritdoc cref="IValueProvider.ParameterProvider"/>
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public ElementIdAsElementByParamValueProvider(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        ParameterProvider = parameterProvider;
    }

    /// <summary>
    /// Leaves ParameterProvider null; it must be set before use, as it must be for the instances
    /// the factory builds.
    /// </summary>
    public ElementIdAsElementByParamValueProvider()
    {

    }

    public object Provide(
        Element item)
    {
        // The parameter is picked again and resolved on every call, and nothing is cached between
        // calls.
        return ParameterUtilsAc.GetParameterValueAsElement(item.Document, ParameterProvider.Provide(item));
    }

    public bool SetValue(
        Element item,
        object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}

/// <summary>
/// Name provider from element id of <see cref="Parameter"/>
/// </summary>
public class NameByElementIdByParamValueProvider
    : IValueGeterAndSetter<Element, Parameter, object>
{
    /// <inheritdoc cref="IValueProvider.ParameterProvider"/>
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public NameByElementIdByParamValueProvider(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        ParameterProvider = parameterProvider;
    }


    public object Provide(
        Element item)
    {
        // The null-conditional gives null instead of throwing when no element is resolved.
        return ParameterUtilsAc.GetParameterValueAsElement(item.Document, ParameterProvider.Provide(item))?.Name;
    }

    public bool SetValue(
        Element item,
        object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}
