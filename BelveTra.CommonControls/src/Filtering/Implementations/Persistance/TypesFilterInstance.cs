/*
 * Builds runnable filters from a persisted TypesFilter and tests Revit elements against them. The
 * constructor resolves each persisted rule against the available filters and wraps every match in
 * a FilterInstance with its value provider, comparer and converters. Rules with no matching filter
 * are dropped. AllowElement combines the per-filter results through each filter's
 * BooleanOperation, with a fixed formula for exactly three filters and left-to-right grouping
 * otherwise.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.Model;

namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    public class TypesFilterInstance
    {
        private readonly TypesFilter _typesFilter;
        private List<FilterInstance> _filters = new List<FilterInstance>();

        public List<FilterInstance> Filters
        {
            get => _filters;
            set => _filters = value;
        }

        public static TypesFilterInstance GetTypesFilterInstance(TypesFilter typesFilter, Document doc, List<IFilterBy<Element, Parameter, object>> availableFilters)
        {
            return new TypesFilterInstance(typesFilter, availableFilters);
        }

        public TypesFilterInstance(TypesFilter typesFilter, List<IFilterBy<Element, Parameter, object>> availableFilters)
        {
            _typesFilter = typesFilter;
            Init(availableFilters);
        }

        private void Init(List<IFilterBy<Element, Parameter, object>> availableFilters)
        {
            if (_typesFilter?.Filters != null)
            {
                foreach (var filter in _typesFilter?.Filters)
                {
                    // An exact Guid match is tried first. Failing that, the first filter whose
                    // Guid starts with the stored Guid plus a hyphen is used, so stored "abc"
                    // matches "abc-1".
                    var filterBy = availableFilters.Find(x => x.Guid == filter.FilterByGuid);

                    if (filterBy == null) filterBy = availableFilters.FirstOrDefault(x => x.Guid.StartsWith(filter.FilterByGuid + "-"));

                    if (filterBy != null)
                    {
                        var filterInst = new FilterInstance(filter)
                        {
                            ValueProvider = filterBy.ValueProvider,
                            CriteriaComparer = filterBy.Criterias.Find(x => x.Guid == filter.FilterCriteriaGuid),
                            CriteriaValueConverterToApi = filterBy.CriteriaValueConverterToApi,
                            CriteriaValueConverterFromApi = filterBy.CriteriaValueConverterFromApi
                        };
                        Filters.Add(filterInst);
                    }
                }
            }
        }

        public bool AllowElement(Element element)
        {
            // An empty list allows every element.
            if (Filters.Any())
            {
                // Each filter's operation joins it to the next one: the second and third results
                // are combined first, and that result is then combined with the first. Under Or, a
                // filter whose FilterByGuid is the empty constant is kept from deciding the
                // outcome.
                if (Filters.Count == 3)
                {
                    var filter1 = Filters[0].AllowElement(element);
                    var filter2 = Filters[1].AllowElement(element);
                    var filter3 = Filters[2].AllowElement(element);
                    bool isEmptyFilterByFirst = Filters[0].FilterByGuid == BelveTra.Common.Filtering.Implementations.FiltersBy.FilterByConstants.EmptyFilterByGuid;
                    bool isEmptyFilterBySecond = Filters[1].FilterByGuid == BelveTra.Common.Filtering.Implementations.FiltersBy.FilterByConstants.EmptyFilterByGuid;
                    bool isEmptyFilterByThird = Filters[2].FilterByGuid == BelveTra.Common.Filtering.Implementations.FiltersBy.FilterByConstants.EmptyFilterByGuid;
                    var fil2And3operation = false;
                    if (Filters[1].BooleanOperation == FilterBooleanOperation.And)
                    {
                        fil2And3operation = filter2 && filter3;
                    }
                    else
                    {
                        // If the third is empty, filter2 alone is used, even when the second is
                        // empty too.
                        if (isEmptyFilterByThird) 
                        {
                            fil2And3operation = filter2;
                        } else if (isEmptyFilterBySecond)
                        {
                            fil2And3operation = filter3;
                        }
                        else
                        {
                            fil2And3operation = filter2 || filter3;
                        }
                        
                    }
                    // Example: first filter set, Or, second and third empty gives false ||
                    // filter1, so filter1 alone decides.
                    if (isEmptyFilterBySecond && isEmptyFilterByThird && Filters[0].BooleanOperation == FilterBooleanOperation.Or)
                    {
                        fil2And3operation = false;
                    } 
                    // Mirror case: an empty first filter under Or is forced to false, so the later
                    // non-empty filters decide.
                    if (isEmptyFilterByFirst && !(isEmptyFilterBySecond && isEmptyFilterByThird) && Filters[0].BooleanOperation == FilterBooleanOperation.Or)
                    {
                        filter1 = false;
                    }

                    var filter1And2and3Operation = false;
                    if (Filters[0].BooleanOperation == FilterBooleanOperation.And)
                    {
                        filter1And2and3Operation = fil2And3operation && filter1;
                    }
                    else
                    {
                        filter1And2and3Operation = fil2And3operation || filter1;
                    }

                    return filter1And2and3Operation;
                }
                else
                {
                    // A filter whose operation is Or opens a group that absorbs the following
                    // filters up to and including the first one that is not Or, and the groups are
                    // then ANDed. Example: operations [And, Or, And, And] with results [t, f, t,
                    // f] give groups t, f||t and f, so the result is false.
                    var filters = new List<bool>();
                    for (int i = 0; i < Filters.Count; i++)
                    {
                        var filter = Filters[i].AllowElement(element);
                        if (Filters[i].BooleanOperation == FilterBooleanOperation.Or)
                        {
                            //Plus all aditional filters
                            try
                            {
                                do
                                {
                                    i++;
                                    filter = filter || Filters[i].AllowElement(element);
                                } while (i < Filters.Count-1 && Filters[i].BooleanOperation == FilterBooleanOperation.Or);
                            }
                            catch
                            {
                            }
                        }
                        filters.Add(filter);
                    }
                    
                    return filters.All(x => x);
                }
                    
            }
            else
            {
                return true;
            }
        }

        public string GetUid()
        {
            // Order matters: reordering the filters changes the key.
            string uid = string.Empty;
            foreach (var filter in Filters)
            {
                uid += filter.GetUid();
            }
            return uid;
        }
    }
}
