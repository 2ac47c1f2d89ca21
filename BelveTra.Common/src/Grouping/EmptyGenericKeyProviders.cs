using System.Data.SqlClient;

namespace BelveTra.Common.Grouping
{
    /// <summary>
    /// No grouping chosen: every item gets the same empty key, so all fall in one group.
    /// </summary>
    public class EmptyGenericKeyProvider<T> : IKeyProvider<T>
    {
        public object Provide(T item) => "";
    }

    /// <summary>
    /// No sorting chosen: every item gets the same empty key, so the order stays as it is.
    /// </summary>
    public class EmptyGenericSortingKeyProvider<T> : ISortingKeyProvider<T>
    {
        public SortOrder Order { get; set; } = SortOrder.Unspecified;

        public object Provide(T item) => "";
    }
}
