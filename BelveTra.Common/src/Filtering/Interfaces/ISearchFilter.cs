namespace BelveTra.Common.Filtering.Interfaces
{
    /// <summary>
    /// Tells whether an item matches a search criteria.
    /// </summary>
    public interface ISearchFilter<in T>
    {
        string Name { get; set; }
        string Guid { get; set; }

        bool Belongs(T item, object criteria);
    }
}
