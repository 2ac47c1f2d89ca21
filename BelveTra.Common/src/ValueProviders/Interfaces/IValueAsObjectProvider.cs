namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Provides a value of an item as object.
    /// </summary>
    public interface IValueAsObjectProvider<in T> : IValueProvider<T, object>
    {
    }
}
