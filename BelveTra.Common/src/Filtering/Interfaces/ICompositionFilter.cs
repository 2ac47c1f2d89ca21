using System.Collections.Generic;

namespace BelveTra.Common.Filtering.Interfaces
{
    /// <summary>
    /// Filter joining child filters.
    /// </summary>
    public interface ICompositionFilter<T> : IFilter<T>
    {
        List<IFilter<T>> Filters { get; set; }
    }
}
