namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Reads and writes a value of an item through a source (e.g. a parameter) found by <see cref="ParameterProvider"/>.
    /// </summary>
    public interface IValueGeterAndSetter<T, TSource, TValue> : IValueProvider<T, TValue>
    {
        IValueProvider<T, TSource> ParameterProvider { get; set; }

        bool SetValue(T item, TValue value);
    }
}
