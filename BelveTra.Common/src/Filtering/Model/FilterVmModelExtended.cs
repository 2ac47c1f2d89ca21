/*
 * Backs one row of a filter editor, where the user picks a filter, then a criterion from that
 * filter's comparers, then types a search term. Changing the filter raises change notifications
 * for the dependent lists and re-runs CheckIfSearchCriteriasAreAvailable. That check turns the
 * search term off for criteria that need no value. Validation runs through IDataErrorInfo: reading
 * the indexer for CurrentSearchTerm calls CollectErrors, which asks the current filter's value
 * checker and records the result in the base class's UI error store.
 */
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Visibility = System.Windows.Visibility;

namespace BelveTra.Common.Filtering.Model
{
  public class FilterVmModelExtended<TElement, TParameter, TValue> : ViewModelBaseWithUIValidation, System.ComponentModel.IDataErrorInfo
  {
    /// <summary>
    /// While this is false, changing CurrentFilter leaves the search term untouched. Once it is
    /// true, each filter change clears the term.
    /// </summary>
    public bool Lodaded { get; set; } = false;

    private List<IFilterBy<TElement, TParameter, TValue>> _availableFilters = new List<IFilterBy<TElement, TParameter, TValue>>();
    public List<IFilterBy<TElement, TParameter, TValue>> AvailableFilters
    {
      get => _availableFilters;
      set => SetProperty(ref _availableFilters, value);
    }
    
    /// <summary>
    /// Computed on every read from CurrentFilter, so it has no backing field. It returns a new
    /// empty list when no filter is selected.
    /// </summary>
    public List<ICriteriaComparer<TElement, TParameter, TValue>> AvailableCriterias
    {
      get {
        if (CurrentFilter != null)
          return CurrentFilter.Criterias;

        return new List<ICriteriaComparer<TElement, TParameter, TValue>>();
      }
    }

    private IFilterBy<TElement, TParameter, TValue> _currentFilter;
    public IFilterBy<TElement, TParameter, TValue> CurrentFilter
    {
      get => _currentFilter;
      set
      {
        SetProperty(ref _currentFilter, value);
        // These notifications are needed because both properties derive from CurrentFilter, and
        // bound views would otherwise keep the previous filter's comparers.
        OnPropertyChanged(nameof(AvailableCriterias));
        OnPropertyChanged(nameof(CurrentCriteria));
        CheckIfSearchCriteriasAreAvailable();

        if (this.Lodaded)
        {
          CurrentSearchTerm = "";
          OnPropertyChanged(nameof(CurrentSearchTerm));
        }
      }
    }

    private ICriteriaComparer<TElement, TParameter, TValue> _currentCriteria;
    public ICriteriaComparer<TElement, TParameter, TValue> CurrentCriteria
    {
      get
      {
        // The stored criterion is kept only while a criterion with the same Guid exists in the
        // current list. After a filter switch that drops it, the first available criterion is
        // reported instead, or null when the list is empty. The field itself stays unchanged.
        if (_currentCriteria == null ||  this.AvailableCriterias.All(x => x.Guid != _currentCriteria.Guid))
          return this.AvailableCriterias.FirstOrDefault();
        return _currentCriteria;
      }
      set
      {
        SetProperty(ref _currentCriteria, value);
        // Must run after the field is set because the check reads the current criterion.
        CheckIfSearchCriteriasAreAvailable();
        OnPropertyChanged(nameof(CurrentSearchTerm));
      }
    }

    private string _currentSearchTerm;
    public string CurrentSearchTerm
    {
      get => _currentSearchTerm;
      set => SetProperty(ref _currentSearchTerm, value);
    }

    private FilterBooleanOperation _currentBooleanOperation;
    public FilterBooleanOperation CurrentBooleanOperation
    {
      get => _currentBooleanOperation;
      set => SetProperty(ref _currentBooleanOperation, value);
    }

    private Visibility _booleanOperationVisibility = Visibility.Visible;
    public Visibility BooleanOperationVisibility
    {
      get => _booleanOperationVisibility;
      set => SetProperty(ref _booleanOperationVisibility, value);
    }

    /// <summary>
    /// Starts as true, so the term is editable until a criterion that needs no value is selected.
    /// </summary>
    private bool _searchTermAvailable = true;
    public bool SearchTermAvailable
    {
      get => _searchTermAvailable;
      set {
        SetProperty(ref _searchTermAvailable, value);
        // Raised so that bindings and validation for the term are re-evaluated whenever its
        // availability changes.
        OnPropertyChanged(nameof(CurrentSearchTerm));
      }
    }
    /// <summary>
    /// There are no object-level errors; only per-property errors are reported, through the
    /// indexer.
    /// </summary>
    public string Error { get => string.Empty; }
    public string this[string columnName]
    {
      get
      {
        // Only CurrentSearchTerm triggers fresh validation. Other column names just read whatever
        // the error store already holds.
        switch (columnName)
        {
          case nameof(CurrentSearchTerm):
          {
            CollectErrors();
            break;
          }
        }

        return _uiErrors.ContainsKey(columnName) ? _uiErrors[columnName] : string.Empty;
      }
    }

    /// <summary>
    /// Reads the resolved CurrentCriteria, so the fallback to the first available criterion applies
    /// here as well. The listed Guids are those of the empty, null, not-null and four boolean
    /// comparers, and none of these compare against a typed value.
    /// </summary>
    public void CheckIfSearchCriteriasAreAvailable()
    {
      var criteria = CurrentCriteria;
      if (criteria != null && (
        criteria?.Guid == BelveTra.Common.Filtering.Implementations.CriteriaComparers.CriteriaComparersConstants.EmptyCriteriaComparerGuid ||
        criteria?.Guid == Implementations.CriteriaComparers.ParameterNotNullCriteriaComparer< TElement, TParameter>.ValueNotNullCriteriaComparerGUID ||
        criteria?.Guid == Implementations.CriteriaComparers.ParameterNullCriteriaComparer<TElement, TParameter>.ValueNullCriteriaComparerGUID ||
        criteria?.Guid == Implementations.CriteriaComparers.BooleanComparers.BooleanYes<TElement, TParameter>.BooleanYesGuid ||
        criteria?.Guid == Implementations.CriteriaComparers.BooleanComparers.BooleanNo<TElement, TParameter>.BooleanNoGuid ||
        criteria?.Guid == Implementations.CriteriaComparers.BooleanComparers.BooleanNotYes<TElement, TParameter>.BooleanNotYesGuid || 
        criteria?.Guid == Implementations.CriteriaComparers.BooleanComparers.BooleanNotNo<TElement, TParameter>.BooleanNotNoGuid))
      {
        SearchTermAvailable = false;
        // The field is set directly, so this line raises no change notification of its own.
        _currentSearchTerm = "";
      }
      else
      {
        SearchTermAvailable = true;
      }
    }

    private void CollectErrors()
    {
      // The previous error is removed first, so a value that passes the check clears an earlier
      // message.
      this.RemoveUIValidationError(nameof(CurrentSearchTerm));
      if (SearchTermAvailable)
      {
        var error = "";

        // The value can only be checked once a filter is chosen.
        if(_currentFilter != null && !_currentFilter.CriteriaValueChecker.CheckValue(_currentSearchTerm))
        {
          error = _currentFilter.CriteriaValueChecker.CheckMessage;
        }
        
        // A failed check that provides a blank message records no error.
        if (!string.IsNullOrWhiteSpace(error))
        {
          this.AddUIValidationError(nameof(CurrentSearchTerm), error);
        }
      }
      else
      {
        // This goes through the property setter, unlike the direct field write in
        // CheckIfSearchCriteriasAreAvailable, so bound views see the cleared term.
        CurrentSearchTerm = "";
      } 
    }
  }
}
