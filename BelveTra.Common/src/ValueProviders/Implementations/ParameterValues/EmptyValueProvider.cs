using Autodesk.Revit.DB;

using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations.ParameterValues;

/// <summary>
/// Empty provider to use by default
/// </summary>
/// <typeparam name="T">Element type</typeparam>
/// <typeparam name="TSource">Get/set element type</typeparam>
/// <typeparam name="TValue">Value type</typeparam>
public class EmptyValueProvider<T, TSource, TValue>
    : IValueGeterAndSetter<T, TSource, TValue>
{
    /// <summary>
    /// <see cref="ParameterProvider"/>
    /// </summary>
    public IValueProvider<T, TSource> ParameterProvider { get; set; }


    /// <summary>
    /// Provide empty value
    /// </summary>
    /// <param name="item">Item to provide empty value</param>
    /// <returns>Null</returns>
    public TValue Provide(
        T item)
    {
        // Returns null for reference types and zero for value types, whatever the item.
        return default(TValue);
    }

    public bool SetValue(
        T item,
        TValue value)
    {
        // Reports success without writing anything, so callers cannot tell this default apart from
        // a real write.
        return true;
    }
}
