/*
 * Runs searchers in sequence, each one narrowing the previous result.
 */
using BelveTra.Revit.FramingDimensioning.Common.Searching;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Searchers.ElementFilters
{
	public class ChainSearcher<T> : ISearcher<T>
	{
		private IEnumerable<ISearcher<T>> _filters;

		public ChainSearcher(IEnumerable<ISearcher<T>> filters)
		{
			_filters = filters;
		}

		public IEnumerable<T> Search(IEnumerable<T> items)
		{
			IEnumerable<T> searchResult = items;
			foreach (var searcher in _filters)
			{
				var filterResult = searcher.Search(searchResult).ToList();
				// A searcher that would leave nothing is skipped, so its condition is ignored and
				// the chain carries on with the last non-empty result.
				if (filterResult.Count == 0)
				{
					continue;
				}

				searchResult = filterResult;
			}

			return searchResult;
		}
	}
}
