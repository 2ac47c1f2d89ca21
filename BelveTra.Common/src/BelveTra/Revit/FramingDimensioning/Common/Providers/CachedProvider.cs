namespace BelveTra.Revit.FramingDimensioning.Common.Providers;

using BelveTra.Common.ValueProviders.Interfaces;

/// <summary>
/// <see cref="IProvider{T}"/> that asks the wrapped provider once and returns that value afterwards
/// </summary>
/// <typeparam name="T">Provided type</typeparam>
public class CachedProvider<T>
    : IProvider<T>
{
    private readonly IProvider<T> _provider;
    private bool _provided;
    private T _value;

    public CachedProvider(
        IProvider<T> provider)
    {
        _provider = provider;
    }

    public T Provide()
    {
        if (!_provided)
        {
            _value = _provider.Provide();
            _provided = true;
        }

        return _value;
    }
}
