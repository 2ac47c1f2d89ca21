namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    using System.Collections.Generic;

    /// <summary>
    /// Persisted filter rows, joined by each row's boolean operation.
    /// </summary>
    public interface IFilters
    {
        List<PersistedFilterWithBooleanOperation> Filters { get; set; }
    }
}
