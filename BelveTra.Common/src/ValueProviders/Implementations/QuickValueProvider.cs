using System;

using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations;

/// <summary>
/// Default <see cref="IValueProvider{T,TValue}"/> implementation
/// </summary>
/// <typeparam name="T">Source value</typeparam>
public class QuickValueProvider<T>
    : IValueAsObjectProvider<T>
{
    #region Private properties

    /// <summary>
    /// Value provider function
    /// </summary>
    private Func<T, object> _valueProvider;

    #endregion

    #region Constructor

    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="valueProvider">Value provider</param>
    public QuickValueProvider(
        Func<T, object> valueProvider)
    {
        // Stored as given; a null function fails only when Provide is called.
        _valueProvider = valueProvider;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Get value
    /// </summary>
    /// <returns>Value</returns>
    public object Provide(
        T item)
    {
        // The function's result is returned as object, so value-type results are boxed.
        return _valueProvider(item);
    }

    #endregion
}

/// <summary>
/// <see cref="IValueProvider{T,TValue}"/> implementation by <see cref="Func{T, TResult}"/>
/// </summary>
/// <typeparam name="T">Source value</typeparam>
/// <typeparam name="TValue">Target value</typeparam>
public class QuickValProvider<T, TValue>
    : IValueProvider<T, TValue>
{
    #region Private properties

    /// <summary>
    /// Value provider function
    /// </summary>
    private Func<T, TValue> _valueProvider;

    #endregion

    #region Constructor

    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="valueProvider">Value provider</param>
    public QuickValProvider(
        Func<T, TValue> valueProvider)
    {
        // Stored as given; a null function fails only when Provide is called.
        _valueProvider = valueProvider;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Provide value
    /// </summary>
    /// <param name="item">Source</param>
    /// <returns>Providen value</returns>
    public TValue Provide(
        T item)
    {
        return _valueProvider(item);
    }

    #endregion
}
