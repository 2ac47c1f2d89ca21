/*
 * Builds the filters offered for a list of built-in categories by chaining two providers:
 * ParamInfosByCategoriesProvider collects parameter descriptions using the injected container,
 * collector filter provider and multi-element filter, and AvailableFiltersByParamInfoProvider
 * turns them into filters. Both providers are created anew on every call.
 */
using BelveTra.BimCore.Services.Parameters;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.BimCore.Filtering
{
	public class AvailableFiltersByParamInfoFromCategoriesProvider : IValueProvider<List<BuiltInCategory>, List<IFilterBy<Element, Parameter, object>>>
	{
		private readonly DocumentContainer _docH;
		private readonly IValueProvider<List<BuiltInCategory>, ElementFilter> _collectorFilterProvider;
		private readonly IFilter<Element> _multiElementsFilter;

		public AvailableFiltersByParamInfoFromCategoriesProvider(DocumentContainer docH, IValueProvider<List<BuiltInCategory>, ElementFilter> collectorFilterProvider, IFilter<Element> multiElementsFilter)
        {
			_docH = docH;
			_collectorFilterProvider = collectorFilterProvider;
			_multiElementsFilter = multiElementsFilter;
		}

		public List<IFilterBy<Element, Parameter, object>> Provide(List<BuiltInCategory> categories)
		{
			List<IFilterBy<Element, Parameter, object>> innerFilters;
			try
			{
				var paramInfosProvider = new ParamInfosByCategoriesProvider(_docH, _collectorFilterProvider, _multiElementsFilter, null, null, false);
				var filtersProvider = new AvailableFiltersByParamInfoProvider(_docH);
				// The filter provider is a lazy iterator, so ToList runs it here; exceptions
				// raised during its enumeration are therefore caught below.
				innerFilters = filtersProvider.Provide(paramInfosProvider.Provide(categories)).ToList();
			}
			catch
			{
				// On any failure the caller still receives a list holding only the empty filter,
				// never null.
				innerFilters = new List<IFilterBy<Element, Parameter, object>>()
				{
					new EmptyFilterBy<Element, Parameter>(),
				};
			}
			return innerFilters;
		}
	}
}
