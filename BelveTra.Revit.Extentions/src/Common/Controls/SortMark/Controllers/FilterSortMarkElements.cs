/*
 * Builds an element filter from the sort-mark configuration's filter rows. The element-based
 * overload first repairs rows that store GUIDs but lack runtime objects, matching them against
 * filters and comparers built from the elements' parameters. It then hands the rows to the
 * list-based overload, which nests row 0 and rows 1 and 2 into composite filters, optionally under
 * an AND with a non-zero-volume check. Exceptions in either step are swallowed, and the list-based
 * overload falls back to an empty filter.
 */
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Forms;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Utilities;
using System;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters;
using BelveTra.Common.Filtering.Model;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMark.Controllers
{
    public static class FilterSortMarkElements
    {
        public static ICompositionFilter<Element> ConstructCompositionFilter(List<Element> elements, SMConfig config)
        {
            try
            {
                // Settings are only rebuilt when some row is non-null, has at least one of its
                // two GUIDs set, and lacks a value provider or comparer.
                if (IsFiltersMissingData(config.ElementsFilter))
                {
                    // The numbering type comes from the first element's category. GetHashCode on a
                    // BuiltInCategory gives its integer value, so structural columns or framing
                    // select structural subnumbering, walls select wall subnumbering, and anything
                    // else selects standard.
                    if (elements.FirstOrDefault()?.Category.Id.IntegerValue == BuiltInCategory.OST_StructuralColumns.GetHashCode() ||
                        elements.FirstOrDefault()?.Category.Id.IntegerValue == BuiltInCategory.OST_StructuralFraming.GetHashCode())
                    {
                        config.NumberingType = SMNumberingType.StructuralSubnumberingAndMarking;
                    }
                    else if (elements.FirstOrDefault()?.Category.Id.IntegerValue == BuiltInCategory.OST_Walls.GetHashCode())
                    {
                        config.NumberingType = SMNumberingType.WallSubnumberingAndMarking;
                    }
                    else
                    {
                        config.NumberingType = SMNumberingType.Standard;
                    }

                    // With an empty list, FirstOrDefault returns null here and the exception lands
                    // in the catch below. Only NumberingType is updated in that case, and the rows
                    // stay unrepaired.
                    Document doc = elements.FirstOrDefault().Document;
                    SMParameters parametersCollection = SMParameterAnalizer.CollectParameters(config, elements);
                    // Parameters are collected before the config is pruned, and the available
                    // filters are built from that same collection.
                    config.FixAndRemoveNonAvailableParams(parametersCollection);

                    List<IFilterBy<Element, Parameter, object>> availableFilters = FormSortMark.FillAvailableFiltersCollection(parametersCollection, doc);
                    // The empty comparer comes first so that rows saved with its GUID still
                    // resolve. A row whose criteria GUID matches nothing gets a null comparer.
                    var criteriaComparers = new List<ICriteriaComparer<Element, Parameter, object>>() { new EmptyCriteriaComparer<Element, Parameter>() };
                    criteriaComparers.AddRange(CriteriaProvider<Element, Parameter>.GetAllStringCriteriaComparers());
                    criteriaComparers.AddRange(CriteriaProvider<Element, Parameter>.GetAllDoubleCriteriaComparers());
                    criteriaComparers.AddRange(CriteriaProvider<Element, Parameter>.GetAllYesNoCriterias());
                    foreach (SMFilter smFilter in config.ElementsFilter)
                    {
                        // Rows whose FilterByGuid matches no available filter are left as they
                        // are, so they still count as lacking data later.
                        IFilterBy<Element, Parameter, object> filterParams = availableFilters.Find(x => x.Guid == smFilter.FilterByGuid);
                        if (filterParams != null)
                        {
                            smFilter.ValueProvider = filterParams.ValueProvider;
                            smFilter.CriteriaComparer = criteriaComparers.Find(x=>x.Guid == smFilter.FilterCriteriaGuid);
                            smFilter.CriteriaValueConverterToApi = filterParams.CriteriaValueConverterToApi;
                            smFilter.CriteriaValueConverterFromApi = filterParams.CriteriaValueConverterFromApi;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // This runs whether or not the repair succeeded, so any rows that were repaired before
            // a failure are still used.
            return ConstructCompositionFilter(config.ElementsFilter, config.ExcludeVoidElements);
        }

        public static ICompositionFilter<Element> ConstructCompositionFilter(List<SMFilter> elementsFilter, bool excludeVoidElements)
        {
            IFactory<ICompositionFilter<Element>, FilterBooleanOperation>
                compositeFilterFactory = new CompositionElementFilterFactory<Element>();

            ICompositionFilter<Element> compositionFilter = new CompositeElementEmptyFilter<Element>();
            
            try
            {
                // To exclude voids, everything is placed under an AND whose first member requires
                // non-zero volume.
                if (excludeVoidElements)
                {
                    compositionFilter = compositeFilterFactory.Construct(FilterBooleanOperation.And);
                    //Add filtering by volume conditions
                    compositionFilter.Filters.Add(new IsNonZeroVolumeFilter(1e-06));
                }

                // When no row is usable, the result is either the empty filter or the AND that
                // holds only the volume check.
                if (elementsFilter.All(x => x == null) ||
                    elementsFilter.All(x => x.ValueProvider == null || x.CriteriaComparer == null))
                {
                    return compositionFilter;
                }

                // At least three rows are expected, because indexes 0 to 2 are read directly. With
                // fewer rows the code throws into the catch and returns an empty filter. Row 0 is
                // always added, while rows 1 and 2 are skipped when they resolve to the empty
                // comparer.
                ICompositionFilter<Element> first = compositeFilterFactory.Construct(elementsFilter[0].NextFilterJoinOperation);
                first.Filters.Add(CreateFilterFromSMFilter(elementsFilter[0]));

                // Row 1's join operation combines rows 1 and 2, and row 2's own join operation is
                // never read.
                ICompositionFilter<Element> last = compositeFilterFactory.Construct(elementsFilter[1].NextFilterJoinOperation);
                ParameterValueFilter<Element, Parameter> second = CreateFilterFromSMFilter(elementsFilter[1]);
                if (second != null && second.CriteriaComparer.Guid != CriteriaComparersConstants.EmptyCriteriaComparerGuid)
                {
                    last.Filters.Add(second);
                }

                ParameterValueFilter<Element, Parameter> third = CreateFilterFromSMFilter(elementsFilter[2]);
                if (third != null && third.CriteriaComparer.Guid != CriteriaComparersConstants.EmptyCriteriaComparerGuid)
                {
                    last.Filters.Add(third);
                }

                // Example: for rows A (And), B (Or) and C, the result is And(A, Or(B, C)). If B
                // and C are both empty, it is just And(A).
                if (!CollectionUtils.IsNullOrEmptyIList(last.Filters))
                {
                    first.Filters.Add(last);
                }

                // The placeholder means void exclusion is off, so first becomes the whole filter.
                // Otherwise first is nested inside the volume AND.
                if (compositionFilter is CompositeElementEmptyFilter<Element>)
                {
                    compositionFilter = first;
                }
                else
                {
                    compositionFilter.Filters.Add(first);
                }
            }
            catch
            {
                // Any failure, including a null row being dereferenced above, also discards the
                // volume filter.
                compositionFilter = new CompositeElementEmptyFilter<Element>();
            }

            return compositionFilter;
        }

        private static ParameterValueFilter<Element, Parameter> CreateFilterFromSMFilter(SMFilter smFilter)
        {
            // A null provider or comparer is replaced by its empty counterpart. The criteria are
            // taken from CriteriaApi as they are, paired with an EmptyValueConverter instead of
            // the row's own converter to the API.
            ParameterValueFilter <Element, Parameter> parameterFilter = new ParameterValueFilter<Element, Parameter>()
            {
                ValueProvider = smFilter.ValueProvider ?? new BelveTra.Common.ValueProviders.Implementations.ParameterValues.EmptyValueProvider<Element, Parameter, object>(),
                Criteria = smFilter.CriteriaApi,
                CriteriaValueConverterToApi = new EmptyValueConverter(),
                CriteriaComparer = smFilter.CriteriaComparer ?? new EmptyCriteriaComparer<Element, Parameter>(),
            };

            return parameterFilter;
        }

        private static bool IsFiltersMissingData(List<SMFilter> elementsFilter)
        {
            // This is true only for an unconfigured row, one with both GUIDs blank, and such rows
            // are never treated as missing data.
            Predicate<SMFilter> isFilterInvalid =
                filter => string.IsNullOrWhiteSpace(filter.FilterByGuid) && string.IsNullOrWhiteSpace(filter.FilterCriteriaGuid);

            return elementsFilter.Any(x => x != null && 
                                           !isFilterInvalid(x) && 
                                           (x.ValueProvider == null || x.CriteriaComparer == null));
        }
    }
}
