/*
 * Collects the elements of a schedule view and reorders them to follow the schedule's sort fields.
 * A factory builds a view-based provider for the elements, and ParamInfosByElementsProvider lists
 * their parameters. Parameters whose Id matches a sort field are ranked in the schedule's field
 * order and paired with a direction. Sorting key providers built from them drive a
 * SorterByGrouping. If any step finds nothing, the elements keep their collection order.
 */
using BelveTra.Utilities;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Repository.Data.Factory;
using BelveTra.BimCore.Services.Parameters;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using BelveTra.BimCore.Services.SortingByGrouping;
using BelveTra.BimCore.Services.GroupingKeys;
using BelveTra.BimCore.Models.Parameters;

namespace BelveTra.BimCore.Services.ElementProviders {

    public class ScheduleElementsProvider: IValueProvider<ViewSchedule, IEnumerable<IBimElement>> {

        DocumentContainer _docH;

        IFactory<IProvider<IEnumerable<IBimElement>>, View> _viewElementsProviderFactory;
        IValueProvider<IEnumerable<IBimElement>, IEnumerable<ParamInfo>> _parametersProvider;

        public ScheduleElementsProvider(DocumentContainer  docH) {
            _docH = docH;
            _viewElementsProviderFactory = new ViewElementsProviderFactory();
            _parametersProvider = new ParamInfosByElementsProvider(_docH);
        }

        public IEnumerable<IBimElement> Provide(ViewSchedule viewSchedule) {
            var provider = _viewElementsProviderFactory.Construct(viewSchedule);

            var elements = provider.Provide();
            // Any() enumerates the lazy view provider once, and the steps below enumerate it
            // again.
            if(elements?.Any() == true) {
                var sortFiledsExtended = ScheduleUtils.GetScheduleSortFiledsExtended(viewSchedule);
                if (!CollectionUtils.IsNullOrEmptyIList(sortFiledsExtended)) {
                    var parameters = _parametersProvider.Provide(elements);
                    if (parameters.Any()) {
                        // Keeps only the parameters whose Id equals a sort field's ParameterId. If
                        // several ParamInfos share such an Id, all of them are kept.
                        var sortGroupParameters = parameters.Where(x => sortFiledsExtended.Any(f => f.Field.ParameterId.IntegerValue == x.P.Id.IntegerValue))?.ToList();
                        if (!CollectionUtils.IsNullOrEmptyIList(sortGroupParameters)) {
                            // Ranks each parameter by the index of its field in the sort list. For
                            // example, with fields ordered [Mark, Level], the Mark parameter comes
                            // first in the list given to the sorting key providers.
                            sortGroupParameters = sortGroupParameters.OrderBy(d => sortFiledsExtended.FindIndex(x=>x.Field.ParameterId.IntegerValue == d.P.Id.IntegerValue))?.ToList();
                            var sortWays = new List<Tuple<ParamInfo, System.Data.SqlClient.SortOrder>>();
                            for (int i = 0; i < sortGroupParameters.Count; i++) {
                                // Each parameter takes the direction of its own sort field.
                                // Revit's ScheduleSortOrder is mapped onto the SqlClient SortOrder
                                // that the sorting key providers expect.
                                var sortWay = sortFiledsExtended.Find(x => x.Field.ParameterId.IntegerValue == sortGroupParameters[i].P.Id.IntegerValue).SortField.SortOrder == ScheduleSortOrder.Ascending ? System.Data.SqlClient.SortOrder.Ascending : System.Data.SqlClient.SortOrder.Descending;
                                sortWays.Add(Tuple.Create(sortGroupParameters[i], sortWay));
                            }

                            var providers = new SortingKeysProviderByParamInfos(new KeyValueFormatterProvider()).Provide(sortWays);

                            var sortingProviders = providers?.ToList();
                            if (sortingProviders?.Any() == true) {
                                IValueProvider<IEnumerable<IBimElement>, IEnumerable<IBimElement>> ElementsSorter = new SorterByGrouping(sortingProviders);

                                // ToList fixes the sorted result, so enumerating the returned
                                // sequence again does not repeat the sort.
                                elements = ElementsSorter.Provide(elements).ToList();
                            }
                        }
                    }
                }
            }

            return elements;
        }

    }

    /// <summary>
    /// Builds an ElementsProviderByView for the given view. This is how ScheduleElementsProvider
    /// gets its elements.
    /// </summary>
    public class ViewElementsProviderFactory: IFactory<IProvider<IEnumerable<IBimElement>>, View> {
        public IProvider<IEnumerable<IBimElement>> Construct(View view) {
            return new ElementsProviderByView(view);
        }
    }
}
