/*
 * Reads an element's parameter through GetParameterValueAsValueStringNotNullable instead of the
 * plain string helper used by StringByParamValueProvider, and writes values back to the same
 * parameter.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;

public class StringAsValueProviders
    : IValueGeterAndSetter<Element, Parameter, object>
{
    /// <inheritdoc cref="IValueProvider.ParameterProvider"/>
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public StringAsValueProviders(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        // This is the only constructor, so the parameter provider is supplied when the object is
        // built.
        ParameterProvider = parameterProvider;
    }


    public object Provide(
        Element item)
    {
        return ParameterProvider.Provide(item).GetParameterValueAsValueStringNotNullable("");
    }

    public bool SetValue(
        Element item,
        object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}
