namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Writes a value to an item; tells whether it was written.
    /// </summary>
    public interface IValueSetter<in T, in TValue>
    {
        bool SetValue(T item, TValue value);
    }
}
