/*
 * Keeps only those given elements that the view's collector returns as non-type elements of that
 * view, matching them by integer element id.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.Common.Searching;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Searchers.ElementFilters
{
	public class ElementByViewSearcher : ISearcher<Element>
	{
		private View _view;
		public ElementByViewSearcher(View view)
		{
			_view = view;
		}

		public IEnumerable<Element> Search(IEnumerable<Element> items)
		{
			var collected = new FilteredElementCollector(_view.Document, _view.Id)
				.WhereElementIsNotElementType()
				.Select(e => e.Id.IntegerValue)
				.ToHashSetExt();

			// The id set is built once per Search call, and the returned sequence is filtered
			// lazily against it.
			return items.Where(e => collected.Contains(e.Id.IntegerValue));
		}
	}
}
