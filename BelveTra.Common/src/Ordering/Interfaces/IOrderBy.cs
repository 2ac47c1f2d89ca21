namespace BelveTra.Common.Ordering.Interfaces
{
    /// <summary>
    /// Puts items in order.
    /// </summary>
    public interface IOrderBy<T>
    {
        T Order(T items);
    }
}
