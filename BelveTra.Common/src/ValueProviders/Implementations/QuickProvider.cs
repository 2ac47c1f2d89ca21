using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations;

/// <summary>
/// Default <see cref="IProvider{T}"/> implementation
/// </summary>
/// <typeparam name="T">Provided type</typeparam>
public class QuickProvider<T>
    : IProvider<T>
{
    #region Private properties

    /// <summary>
    /// Value
    /// </summary>
    private T _item;

    #endregion

    #region Constructor

    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="item">Value</param>
    public QuickProvider(
        T item)
    {
        // The value is captured once; reference types are shared, so later changes to that object
        // show through Provide.
        _item = item;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Get value
    /// </summary>
    /// <returns>Value</returns>
    public virtual T Provide()
    {
        return _item;
    }

    #endregion
}

/// <summary>
/// <see cref="IValueProvider{T,TValue}"/> to provide value with always same value or by condition
/// </summary>
/// <typeparam name="T">Value type</typeparam>
public class QuickProviderByBool<T>
    : IValueProvider<bool, T>
{
    private T _trueValue;
    private T _falseValue;

    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="alwaySameValue">Value for all conditions</param>
    public QuickProviderByBool(
        T alwaySameValue)
        : this(alwaySameValue, alwaySameValue)
    {
    }

    /// <summary>
    /// Initialize provider
    /// </summary>
    /// <param name="trueValue">Value for true</param>
    /// <param name="falseValue">Value for false</param>
    public QuickProviderByBool(
        T trueValue,
        T falseValue)
    {
        _trueValue = trueValue;
        _falseValue = falseValue;
    }

    /// <summary>
    /// Provide value by condition
    /// </summary>
    /// <param name="condition">condition</param>
    /// <returns>Resulted value</returns>
    public T Provide(
        bool condition)
    {
        // With the single-value constructor, both branches return the same value, so the condition
        // has no effect.
        return condition ? _trueValue : _falseValue;
    }
}
