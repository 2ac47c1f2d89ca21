/*
 * A view model for one row of a mapping list. Picking a source item loads that source's candidate
 * targets, looked up by its Id, and preselects the first one. The constructor restores the given
 * source and target, matched with Equals, and falls back to the first entry of each list.
 */
using BelveTra.Common.Model;
using BelveTra.Revit.WPFStyles.Base;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.CommonControls.UI.ItemsMapping {
	public class MapToItemViewModel<MapSourceT, MappedToT> : BindableBase {
		private bool _isSelected;
		private Dictionary<string, List<DisplayModel<MappedToT>>> _availableItemsForSourceItem;
		private DisplayModel<MapSourceT> _sourceItem;
		private List<DisplayModel<MapSourceT>> _sourceItems;
		private DisplayModel<MappedToT> _mappedToItem;
		private List<DisplayModel<MappedToT>> _availableItems;
		private bool _perform;

		public bool IsSelected {
			get => _isSelected; set => SetProperty(ref _isSelected, value);
		}

		public List<DisplayModel<MapSourceT>> SourceItems {
			get => _sourceItems; set => SetProperty(ref _sourceItems, value);
		}

		public DisplayModel<MapSourceT> SourceItem {
			get => _sourceItem; set {
				SetProperty(ref _sourceItem, value);
				// The dictionary indexer throws KeyNotFoundException when the source's Id has no
				// entry, while a null source clears the list.
				AvailableItems = _sourceItem != null ? _availableItemsForSourceItem[_sourceItem.Id] : null;
				MappedToItem = AvailableItems?.FirstOrDefault();
			}
		}

		public DisplayModel<MappedToT> MappedToItem {
			get => _mappedToItem; set => SetProperty(ref _mappedToItem, value);
		}

		public List<DisplayModel<MappedToT>> AvailableItems {
			get => _availableItems; set => SetProperty(ref _availableItems, value);
		}

		public bool Perform { 
			get => _perform; set => SetProperty(ref _perform, value); }

		public MapToItemViewModel(Dictionary<string, List<DisplayModel<MappedToT>>> availableItemsForSourceItem,
			List<DisplayModel<MapSourceT>> sourceItems, DisplayModel<MapSourceT> sourceItem,
			DisplayModel<MappedToT> mappedToItem) {
			// This is assigned before SourceItem below, because the SourceItem setter indexes this
			// dictionary.
			_availableItemsForSourceItem = availableItemsForSourceItem;
			SourceItems = sourceItems;
			if (SourceItems != null) {
				if (sourceItem == null) {
					SourceItem = SourceItems.FirstOrDefault();
				} else
					SourceItem = SourceItems.Find(x => x.Equals(sourceItem)) ?? SourceItems.FirstOrDefault();
			}
			// The SourceItem setter filled this list. It stays null when SourceItems is null or
			// empty, so the mapped item is then left unset.
			if (AvailableItems != null) {
				if (mappedToItem == null) {
					MappedToItem = AvailableItems.FirstOrDefault();
				} else
					MappedToItem = AvailableItems.Find(x => x.Equals(mappedToItem)) ?? AvailableItems.FirstOrDefault();
			}
		}
	}
}
