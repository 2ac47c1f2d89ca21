namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Provides a value for an item.
    /// </summary>
    public interface IValueProvider<in T, out TValue>
    {
        TValue Provide(T item);
    }
}
