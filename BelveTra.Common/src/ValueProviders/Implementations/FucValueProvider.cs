using System;

using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations;

/// <summary>
/// <see cref="IValueProvider{T,TValue}"/> implementation by Func
/// </summary>
/// <typeparam name="T">Source type</typeparam>
/// <typeparam name="TValue">Target type</typeparam>
public class FucValueProvider<T, TValue>
    : IValueProvider<T, TValue>
{
    #region Private properties

    /// <summary>
    /// <see cref="Func{T, TResult}"/> value
    /// </summary>
    private readonly Func<T, TValue> _itemProvider;

    #endregion


    #region Constructor

    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="itemProvider"><see cref="Func{T,TResult}"/> value</param>
    public FucValueProvider(
        Func<T, TValue> itemProvider)
    {
        // Stored as given; a null delegate fails only when Provide is called.
        _itemProvider = itemProvider;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Provide value
    /// </summary>
    /// <param name="value">Value to provide value</param>
    /// <returns>Providen value</returns>
    public virtual TValue Provide(
        T value)
    {
        // Each call runs the delegate again, so its side effects repeat per call.
        return _itemProvider.Invoke(value);
    }

    #endregion
}
