/*
 * Turns the three persisted rule slots into one composed element filter.
 * PersitedFilterWithBooleanOperationManager converts each slot against the available filter-bys,
 * and a null result drops that slot. The remaining filters are nested using the boolean operators
 * stored on slots 0 and 1. When nothing converts, or when anything throws, an EmptyFilter is
 * returned.
 */
namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    #region Common
        using Common.Filtering.Implementations;
        using Common.Filtering.Implementations.CriteriaComparers;
        using Common.Filtering.Implementations.Filters;
        using Common.Filtering.Implementations.FiltersBy;
        using Common.Filtering.Interfaces;
        using Common.Filtering.Model;
        using Repository.Data.Factory.Interfaces;
        using Common.ValueProviders.Implementations;
        using System.Collections.Generic;
    #endregion

    public class FilteringRulesConverterToFilter<TElement, TParameter>
    {
        /// <summary>
        /// Slot 2's BooleanOperation is never read: slot 0's operator joins f1 to the rest, and
        /// slot 1's operator joins f2 and f3. For example, with operators And, Or and all three
        /// filters present, the result is f1 And (f2 Or f3). With only f2 and f3 present, it is f2
        /// Or f3.
        /// </summary>
        public static IFilter<TElement> ConstructFilter(IFilters filterRules, List<IFilterBy<TElement, TParameter, object>> availableFilters)
        {
            // Any exception, such as from indexing a rule list with fewer than three entries, is
            // written to the debug output and ends in the EmptyFilter below.
            try
            {
                // convert filter structure to filter
                var f1 = PersitedFilterWithBooleanOperationManager<TElement, TParameter>.ConvertToParameterValueFilter(availableFilters, filterRules.Filters[0]);
                var f2 = PersitedFilterWithBooleanOperationManager<TElement, TParameter>.ConvertToParameterValueFilter(availableFilters, filterRules.Filters[1]);
                var f3 = PersitedFilterWithBooleanOperationManager<TElement, TParameter>.ConvertToParameterValueFilter(availableFilters, filterRules.Filters[2]);
                if (f1 != null || f2 != null || f3 != null)
                {
                    // A single surviving filter is returned as it is, with no composition around
                    // it.
                    if (f1 != null && f2 == null && f3 == null)
                    {
                        // return only filter1
                        return f1;
                    }
                    else if (f2 != null && f1 == null && f3 == null)
                    {
                        // return only filter2
                        return f2;
                    }
                    else if (f3 != null && f1 == null && f2 == null)
                    {
                        // return only filter3
                        return f3;
                    }
                    else
                    {
                        var compositionElementFilterFactory = new CompositionElementFilterFactory<TElement>();
                        ICompositionFilter<TElement> targetFilter = null;

                        // compose filters on base of filter 1 boolean operator
                        if (f1 != null)
                        {
                            targetFilter = compositionElementFilterFactory.Construct(filterRules.Filters[0].BooleanOperation);

                            targetFilter.Filters.Add(f1);
                            if (f2 != null && f3 == null)
                            {
                                targetFilter.Filters.Add(f2);
                            }
                            else if (f2 == null)
                            {
                                // f2 is null and at least two filters are set in this branch, so
                                // f3 is non-null here.
                                targetFilter.Filters.Add(f3);
                            }
                            else
                            {
                                // With all three present, f2 and f3 are grouped under slot 1's
                                // operator, and that group becomes the root's second child.
                                var composedFilter = compositionElementFilterFactory.Construct(filterRules.Filters[1].BooleanOperation);
                                composedFilter.Filters.Add(f2);
                                composedFilter.Filters.Add(f3);
                                targetFilter.Filters.Add(composedFilter);
                            }
                        }
                        else
                        {
                            // f1 is null but two filters remain, so f2 and f3 are both set and are
                            // joined by slot 1's operator.
                            targetFilter = compositionElementFilterFactory.Construct(filterRules.Filters[1].BooleanOperation);
                            targetFilter.Filters.Add(f2);
                            targetFilter.Filters.Add(f3);
                        }

                        return targetFilter;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
                return new BelveTra.Common.Filtering.Implementations.Filters.EmptyFilter<TElement>();
        }
    }
}
