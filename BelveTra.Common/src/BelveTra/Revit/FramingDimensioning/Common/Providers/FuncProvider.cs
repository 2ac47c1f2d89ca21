namespace BelveTra.Revit.FramingDimensioning.Common.Providers;

using System;

using BelveTra.Common.ValueProviders.Interfaces;

/// <summary>
/// <see cref="IProvider{T}"/> implementation by <see cref="Func{TResult}"/>
/// </summary>
/// <typeparam name="T">Provided type</typeparam>
public class FuncProvider<T>
    : IProvider<T>
{
    #region Private properties

    /// <summary>
    /// <see cref="Func{TResult}"/> value
    /// </summary>
    private readonly Func<T> _itemProvider;

    #endregion

    #region Constructor

    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="itemProvider"><see cref="Func{TResult}"/> value</param>
    public FuncProvider(
        Func<T> itemProvider)
    {
        // The delegate is stored as given; Provide invokes it on every call, so the value is
        // computed fresh each time rather than cached.
        _itemProvider = itemProvider;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Provide value
    /// </summary>
    /// <returns>Providen value</returns>
    public virtual T Provide()
    {
        // A null delegate passed to the constructor surfaces here as a NullReferenceException, not
        // at construction.
        return _itemProvider.Invoke();
    }

    #endregion
}
