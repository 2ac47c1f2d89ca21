using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations;

/// <summary>
/// Generic <see cref="IValueProvider{T,T}"/> to provide same value
/// </summary>
/// <typeparam name="T">Value type</typeparam>
public class GenericEmptyValueProvider<T>
    : IValueProvider<T, T>
{
    #region Public methods

    /// <summary>
    /// Provide same value
    /// </summary>
    /// <param name="item">Value</param>
    /// <returns>Same value</returns>
    public T Provide(
        T item)
    {
        // The input is returned unchanged, making this an identity provider for pipelines that
        // require a value provider.
        return item;
    }

    #endregion

}
