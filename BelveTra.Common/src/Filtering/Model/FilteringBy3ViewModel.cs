/*
 * Builds and holds the three filter rows of a filter panel. Each row is a FilterVmModelExtended
 * behind a property that raises change notification through SetProperty, so a bound view sees a
 * row being replaced. ConstructFilteringViewModel gives every row the same filters, but in a list
 * of its own. It sets the joining operation of the first two rows to And and hides it on the last
 * row, which has no row after it.
 */
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Visibility = System.Windows.Visibility;

namespace BelveTra.Common.Filtering.Model
{
  /// <summary>
  /// Holds three filter rows that the UI chains together; each row's boolean operation joins it to
  /// the next row.
  /// </summary>
  public class FilteringBy3ViewModel<T, TSource, TValue> : BindableBase
  {
    private FilterVmModelExtended<T, TSource, TValue> _filter1;
    private FilterVmModelExtended<T, TSource, TValue> _filter2;
    private FilterVmModelExtended<T, TSource, TValue> _filter3;

    public FilterVmModelExtended<T, TSource, TValue> Filter1
    {
      get => _filter1;
      set => SetProperty(ref _filter1, value);
    }

    public FilterVmModelExtended<T, TSource, TValue> Filter2
    {
      get => _filter2;
      set => SetProperty(ref _filter2, value);
    }

    public FilterVmModelExtended<T, TSource, TValue> Filter3
    {
      get => _filter3;
      set => SetProperty(ref _filter3, value);
    }



    /// <summary>
    /// Returns null when filters is null or construction throws, so callers must handle a null view
    /// model.
    /// </summary>
    public static FilteringBy3ViewModel<T, TSource, TValue> ConstructFilteringViewModel(List<IFilterBy<T, TSource, TValue>> filters)
    {
      try {
        if (filters != null)
          return new FilteringBy3ViewModel<T, TSource, TValue>() {
            Filter1 = new FilterVmModelExtended<T, TSource, TValue>() {
              AvailableFilters = new List<IFilterBy<T, TSource, TValue>>(from x in filters select x),
              CurrentBooleanOperation = FilterBooleanOperation.And,
            },
            Filter2 = new FilterVmModelExtended<T, TSource, TValue>() {
              AvailableFilters = new List<IFilterBy<T, TSource, TValue>>(from x in filters select x),
              CurrentBooleanOperation = FilterBooleanOperation.And,
            },
            Filter3 = new FilterVmModelExtended<T, TSource, TValue>() {
              AvailableFilters = new List<IFilterBy<T, TSource, TValue>>(from x in filters select x),
              BooleanOperationVisibility = Visibility.Collapsed,
            }
          };
      } catch { }
      return null;
    }
  }
}
