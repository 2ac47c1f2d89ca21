/*
 * Translates between a filter view model and PersistedFilterWithBooleanOperation. That record
 * stores the chosen filter and criteria by Guid, the search term in both display and API form, and
 * the boolean operation. Convert reads a view model into a record, SetValuesByConfig writes a
 * record back onto a view model, and ConvertToParameterValueFilter turns a record into a runnable
 * ParameterValueFilter by looking up its Guids among the available filters. GetNone returns the
 * same empty-Guid record that Convert falls back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.Model;

namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    public class PersitedFilterWithBooleanOperationManager<TElement, TParameter>
    {
        public static PersistedFilterWithBooleanOperation Convert(FilterVmModelExtended<TElement, TParameter, object> filterBy)
        {
            PersistedFilterWithBooleanOperation resultRule = null;
            try
            {
                // Any exception here, such as from a null CurrentFilter or a failing converter,
                // discards the whole selection in favour of the empty record. A null converter
                // result becomes an empty CriteriaApi string.
                resultRule = new PersistedFilterWithBooleanOperation()
                {
                    FilterByGuid = filterBy.CurrentFilter.Guid,
                    FilterCriteriaGuid = filterBy.CurrentCriteria.Guid,
                    Criteria = filterBy.CurrentSearchTerm,
                    CriteriaApi = filterBy.CurrentFilter.CriteriaValueConverterToApi.Convert(filterBy.CurrentSearchTerm, true)?.ToString() ?? "",
                    BooleanOperation = filterBy.CurrentBooleanOperation
                };
            }
            catch
            {
                resultRule = new PersistedFilterWithBooleanOperation()
                {
                    FilterByGuid = FilterByConstants.EmptyFilterByGuid,
                    FilterCriteriaGuid = CriteriaComparersConstants.EmptyCriteriaComparerGuid,
                };
            }
            return resultRule;
        }

        public static PersistedFilterWithBooleanOperation GetNone()
        {
            return new PersistedFilterWithBooleanOperation()
            {
                FilterByGuid = FilterByConstants.EmptyFilterByGuid,
                FilterCriteriaGuid = CriteriaComparersConstants.EmptyCriteriaComparerGuid,
            };
        }

        /// <summary>
        /// Returns false only when a record is given but its filter Guid is not among
        /// AvailableFilters. In that case the view model is reset to the first filter and criteria
        /// with an empty term. A null record leaves the selection untouched and returns true.
        /// Lodaded is set whenever filterVm is not null.
        /// </summary>
        public static bool SetValuesByConfig(FilterVmModelExtended<TElement, TParameter, object> filterVm, PersistedFilterWithBooleanOperation filterRule)
        {
            bool result = true;
            if (filterRule != null && filterVm.AvailableFilters.Any(x => x.Guid == filterRule.FilterByGuid))
            {
                filterVm.CurrentFilter = filterVm.AvailableFilters.Find(x => x.Guid == filterRule.FilterByGuid);

                // An unknown criteria Guid falls back to the first criteria. In that case the
                // saved term is not restored but cleared.
                filterVm.CurrentCriteria = filterVm.AvailableCriterias.Any(x => x.Guid == filterRule.FilterCriteriaGuid)
                    ? filterVm.AvailableCriterias.Find(x => x.Guid == filterRule.FilterCriteriaGuid)
                    : filterVm.AvailableCriterias.First();

                if (filterVm.AvailableCriterias.Any(x => x.Guid == filterRule.FilterCriteriaGuid))
                {
                    // The saved term is in API form, so it goes back through the current filter's
                    // FromApi converter before it is shown.
                    filterVm.CurrentSearchTerm = filterVm.CurrentFilter.CriteriaValueConverterFromApi.Convert(filterRule.CriteriaApi, true)?.ToString() ?? "";
                }
                else
                {
                    filterVm.CurrentSearchTerm = "";
                }

                filterVm.CurrentBooleanOperation = filterRule.BooleanOperation;

                filterVm.CheckIfSearchCriteriasAreAvailable();
            }
            else if (filterRule != null)
            {
                filterVm.CurrentFilter = filterVm.AvailableFilters.First();
                filterVm.CurrentCriteria = filterVm.AvailableCriterias?.First();
                filterVm.CurrentSearchTerm = "";
                result = false;
            }

            if (filterVm != null)
            {
                filterVm.Lodaded = true;
            }

            return result;
        }

        /// <summary>
        /// Returns null unless the record names a non-empty filter and criteria, the filter is in
        /// availableFilters and has a ValueProvider, and that filter offers the saved criteria
        /// Guid. Criteria takes the already converted CriteriaApi value, and the to-API converter
        /// is an EmptyValueConverter.
        /// </summary>
        public static ParameterValueFilter<TElement, TParameter> ConvertToParameterValueFilter(List<IFilterBy<TElement, TParameter, object>> availableFilters, PersistedFilterWithBooleanOperation persistedFilter)
        {
            if (persistedFilter.FilterByGuid != new EmptyFilterBy<TElement, TParameter>().Guid && persistedFilter.FilterCriteriaGuid != new EmptyCriteriaComparer<TElement, TParameter>().Guid
                && availableFilters.Any(x=>x.Guid==persistedFilter.FilterByGuid))
            {
                var filter = availableFilters.Find(x => x.Guid == persistedFilter.FilterByGuid);
                if (filter.ValueProvider != null && filter.Criterias.Any(x => x.Guid == persistedFilter.FilterCriteriaGuid))
                {
                    return new ParameterValueFilter<TElement, TParameter>
                    {
                        Criteria = persistedFilter.CriteriaApi,
                        CriteriaValueConverterToApi = new BelveTra.Common.ValueConverter.Implementations.EmptyValueConverter(),
                        CriteriaComparer = filter.Criterias.Find(x => x.Guid == persistedFilter.FilterCriteriaGuid),
                        ValueProvider = filter.ValueProvider ?? new BelveTra.Common.ValueProviders.Implementations.ParameterValues.EmptyValueProvider<TElement, TParameter, object>()
                    };
                }
            }

            return null;
        }
    }
}
