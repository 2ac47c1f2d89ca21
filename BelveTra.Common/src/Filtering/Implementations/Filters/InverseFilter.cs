using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.Filters
{
  /// <summary>
  /// Lets through what the inner filter holds back, and the other way round.
  /// </summary>
  public class InverseFilter<T> : IFilter<T>
  {
    private readonly IFilter<T> _filter;

    public InverseFilter(IFilter<T> filter)
    {
      _filter = filter;
    }

    public string Name { get; set; }
    public string Guid { get; set; }

    public bool Belongs(T item) { return !_filter.Belongs(item); }

    public void Reset()
    {
      _filter.Reset();
    }
  }
}
