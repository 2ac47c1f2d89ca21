namespace BelveTra.Common.Filtering.Interfaces
{
    /// <summary>
    /// Tells whether an item passes; filters that keep state forget it on <see cref="Reset"/>.
    /// </summary>
    public interface IFilter<in T>
    {
        string Name { get; set; }
        string Guid { get; set; }

        bool Belongs(T item);
        void Reset();
    }
}
