using System.Collections.Generic;

namespace BelveTra.Common.Filtering.Interfaces
{
    /// <summary>
    /// Filter joining composite filters.
    /// </summary>
    public interface IMultiCompositionFilter<T> : IFilter<T>
    {
        List<ICompositionFilter<T>> Filters { get; set; }
    }
}
