using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Grouping
{
    /// <summary>
    /// Provides the key an item is grouped by.
    /// </summary>
    public interface IKeyProvider<in T> : IValueProvider<T, object>
    {
    }

    /// <summary>
    /// Provides the key an item is sorted by, and the sort direction.
    /// </summary>
    public interface ISortingKeyProvider<in T> : IValueProvider<T, object>
    {
        System.Data.SqlClient.SortOrder Order { get; }
    }
}
