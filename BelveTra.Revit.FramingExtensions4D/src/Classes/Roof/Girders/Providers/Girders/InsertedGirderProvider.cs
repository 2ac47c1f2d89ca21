/*
 * Gets girders that were inserted earlier, taking them from the current selection or else
 * prompting the user to pick them. An element is accepted only if it passes the side beam material
 * filter and carries stored girder insertion info.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Girders {
	using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
	using BelveTra.Common.Filtering.Implementations;
	using BelveTra.Common.Filtering.Interfaces;
	using BelveTra.Common.Filtering.SelectionFilters;
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementExtentions;
	using BelveTra.ElementUtils;
	using BelveTra.ElementUtils.PersistanceUtils;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI.Selection;
	using System.Collections.Generic;

	public class InsertedGirderProvider : IProvider<List<Element>> {
		private DocumentContainer _docH;
		private IProvider<GeneralElementSchema<GirderInsertionInfo>> _girderPersistanceSchemaProvider;
		private string _selectionMessage;
		/// <summary>
		/// The number of elements wanted. A value of 1 means the current selection is used only if
		/// it holds exactly one matching element.
		/// </summary>
		private int _count = 1;

		public InsertedGirderProvider(DocumentContainer docH,
			IProvider<GeneralElementSchema<GirderInsertionInfo>> girderPersistanceSchemaProvider,
			int count,
			string selectionMessage) {

			_docH = docH;
			_count = count;
			_girderPersistanceSchemaProvider = girderPersistanceSchemaProvider;
			_selectionMessage = selectionMessage;
		}

		public List<Element> Provide() {
			try {
				SelectionFilterWithIFilter femBeamsFilter = new SelectionFilterWithIFilter(ConstructSelectionFilter());

				List<Element> selectedList = SelectionUtils.GetElementsFromSelection(_docH.UiDoc, femBeamsFilter);
				// The prompt appears when the filtered selection is empty, or when one element is
				// wanted but the selection holds more than one. For example, with _count set to 1
				// and two valid girders selected, the user is asked to pick again.
				if (selectedList == null || selectedList.Count == 0 || (_count == 1 && selectedList?.Count != 1)) {
					selectedList = SelectionUtils.PromptUserToSelectInModelMultiEscape(
						_docH.UiDoc,
						ObjectType.Element,
						femBeamsFilter,
						_selectionMessage, false, _count);
				}
				// A null result makes Count null, which is not equal to 0, so the null list itself
				// is returned. The caller gets null either way, whether the list is null or empty.
				if (selectedList?.Count != 0) {
					return selectedList;
				}
			} catch {
			}
			return null;
		}

		private IFilter<Element> ConstructSelectionFilter() {
			GeneralElementSchema<GirderInsertionInfo> girderPersistanceSchema = _girderPersistanceSchemaProvider.Provide();

			// Both filters must pass. The schema check therefore excludes beams whose material
			// matches but which carry no stored girder insertion info.
			ICompositionFilter<Element> filter = new CompositeElementAndFilter<Element>();
			filter.Filters.Add(GirderSideBeamsProvider.GetStrMaterialFilter());
			filter.Filters.Add(new ElementPredicateFilter(girderPersistanceSchema.HasInfo));

			return filter;
		}
	}
}
