/*
 * Turns an element-id parameter of an element into the Revit Category it points to, and writes
 * values back to that same parameter.
 */
using System;
using System.Diagnostics;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer;

/// <summary>
/// Category provider from element id <see cref="Parameter"/>
/// </summary>
public class CategoryIdByParamValueProvider
    : IValueGeterAndSetter<Element, Parameter, object>
{
    /// <inheritdoc cref="IValueProvider.ParameterProvider"/>
    public IValueProvider<Element, Parameter> ParameterProvider { get; set; }

    /// <summary>
    /// Initialize provider class
    /// </summary>
    public CategoryIdByParamValueProvider(
        IValueProvider<Element, Parameter> parameterProvider)
    {
        ParameterProvider = parameterProvider;
    }

    /// <summary>
    /// Leaves ParameterProvider null; assign it before calling Provide or SetValue.
    /// </summary>
    public CategoryIdByParamValueProvider()
    {

    }

    public object Provide(
        Element item)
    {
        Category category = null;

        // Any exception while resolving the category is written to the debug output and swallowed,
        // so Provide returns null instead of throwing.
        try
        {
            Parameter categoryIdParameter = ParameterProvider.Provide(item);

            if (categoryIdParameter != null)
            {
                // A value that is not an ElementId falls back to the invalid id, so the lookup is
                // skipped and null is returned.
                ElementId idCategory = categoryIdParameter.GetParameterValue() as ElementId ?? ElementId.InvalidElementId;

                if (idCategory != ElementId.InvalidElementId)
                {
                    // The category is looked up in the element's own document.
                    category = Category.GetCategory(item.Document, idCategory);
                }
            }
        }
        catch (Exception x)
        {
            Debug.WriteLine(x);
        }

        return category;
    }

    public bool SetValue(
        Element item,
        object value)
    {
        return ParameterProvider.Provide(item).SetParameterValue(value);
    }
}
