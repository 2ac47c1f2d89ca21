using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.Model;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes
{
    /// <summary>
    /// One editable rule row of a types filter: the parameter to filter by, the comparison, the
    /// search term and the boolean operation that links it to the next row. FilterTypesVm puts
    /// one of these in each "filterTypesRulesExtended" row and writes the chosen values back
    /// into the persisted rule.
    /// </summary>
    public class FilterTypesViewModel : FilterVmModelExtended<Element, Parameter, object>
    {
        /// <summary>
        /// Builds the row for one persisted rule. The choices are the empty filter followed by
        /// one filter per parameter that can be filtered (text, number or integer), sorted by
        /// name. A filter's Guid is the parameter's definition name, the same key
        /// TypesFilterInstance uses when it applies the rule. As there, the parameters are read
        /// from the element itself (the filtered elements are types).
        /// </summary>
        /// <param name="doc">Used for the unit converters of the parameter filters.</param>
        /// <param name="allParameters">Type parameters offered for filtering; null gives only the empty filter.</param>
        /// <param name="filter">The saved rule whose values are shown; null leaves the empty filter selected.</param>
        /// <param name="isBooleanOperationVisible">False for the last row, which has no following row to link to.</param>
        public static FilterTypesViewModel GetDemoModel(Document doc, List<Parameter> allParameters,
            PersistedFilterWithBooleanOperation filter, bool isBooleanOperationVisible)
        {
            var availableFilters = new List<IFilterBy<Element, Parameter, object>>
            {
                new EmptyFilterBy<Element, Parameter>()
            };

            if (allParameters != null)
            {
                // Two parameters with one name would give two filters with the same Guid, so
                // only the first of each name is kept.
                var parameters = allParameters
                    .Where(x => x?.Definition != null && ElementFilterByFactory.IsValidParameterForFiltering(x))
                    .GroupBy(x => x.Definition.Name)
                    .Select(g => g.First())
                    .OrderBy(x => x.Definition.Name);

                foreach (var parameter in parameters)
                {
                    try
                    {
                        availableFilters.Add(ElementFilterByFactory.GetParameterFilter(parameter, doc));
                    }
                    catch
                    {
                        // A parameter whose filter cannot be built is not offered.
                    }
                }
            }

            var vm = new FilterTypesViewModel
            {
                AvailableFilters = availableFilters,
                CurrentBooleanOperation = FilterBooleanOperation.And,
                BooleanOperationVisibility = isBooleanOperationVisible ? Visibility.Visible : Visibility.Collapsed
            };
            vm.CurrentFilter = availableFilters.First();

            // Restores filter, comparison, term and operation, and marks the row as loaded so
            // later filter changes clear the search term.
            PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(vm, filter);

            return vm;
        }
    }
}
