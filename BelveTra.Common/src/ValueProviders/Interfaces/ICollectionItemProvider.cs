using System.Collections.Generic;

namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Picks an item of a collection.
    /// </summary>
    public interface ICollectionItemProvider<T>
    {
        T Provide(IEnumerable<T> items);
    }
}
