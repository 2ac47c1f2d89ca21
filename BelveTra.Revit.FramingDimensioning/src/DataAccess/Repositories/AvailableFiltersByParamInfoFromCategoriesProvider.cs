/*
 * Builds the list of parameter-based element filters available for a set of categories. It chains
 * two helpers: ParamInfosByCategoriesProvider collects parameter descriptions from elements of
 * those categories, and AvailableFiltersByParamInfoProvider turns them into filters. The
 * constructor fixes the element collector filter, the extra element filter, whether instance
 * parameters are read, and whether shared parameters are kept apart. Any exception during a call
 * gives an empty list.
 */
using BelveTra.BimCore.Filtering;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.BimCore.Services;
using BelveTra.BimCore.Services.Parameters;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class AvailableFiltersByParamInfoFromCategoriesProvider : IValueProvider<List<BuiltInCategory>, List<IFilterBy<Element, Parameter, object>>>
    {
        private readonly DocumentContainer _docH;
        private readonly IValueProvider<List<BuiltInCategory>, ElementFilter> _collectorFilterProvider;
        private readonly IFilter<Element> _multiElementsFilter;
        private readonly IElementParametersProvider _instanceParametersProvider;
        private readonly bool _separateSharedParametersFromInstance = false;

        public AvailableFiltersByParamInfoFromCategoriesProvider(DocumentContainer docH,
            IValueProvider<List<BuiltInCategory>, ElementFilter> collectorFilterProvider, IFilter<Element> multiElementsFilter,
            bool collectInstanceParameters,
            bool separateSharedParametersFromInstance = false)
        {
            _docH = docH;
            _collectorFilterProvider = collectorFilterProvider;
            _multiElementsFilter = multiElementsFilter;
            // Starts with the empty parameters provider so instance parameters are skipped unless
            // collectInstanceParameters is true, in which case it is replaced below.
            _instanceParametersProvider = new EmptyElementParametersProvider();
            if (collectInstanceParameters)
            {
                _instanceParametersProvider = new ElementInstanceParametersProvider();
            }
            _separateSharedParametersFromInstance = separateSharedParametersFromInstance;
        }

        public List<IFilterBy<Element, Parameter, object>> Provide(List<BuiltInCategory> categories)
        {
            try
            {
                // Both helpers are created anew on each call, so no state is kept between calls to
                // Provide.
                var provider = new ParamInfosByCategoriesProvider(_docH, _collectorFilterProvider,
                    _multiElementsFilter, _instanceParametersProvider, null, _separateSharedParametersFromInstance);
                var processor = new AvailableFiltersByParamInfoProvider(_docH);
                IEnumerable<ParamInfo> paramInfos = provider.Provide(categories);

                // ToList forces enumeration here, inside the try, so an exception raised while the
                // parameter infos are enumerated is still caught.
                List<IFilterBy<Element, Parameter, object>> availableFilters = processor.Provide(paramInfos).ToList();

                return availableFilters;
            }
            catch
            {
            }
            // Reached only after an exception, so the caller cannot tell a failure from a set of
            // categories that yields no filters.
            return new List<IFilterBy<Element, Parameter, object>>();
        }
    }
}
