/*
 * Holds the parts a text note formula can show, split into an available list and a selected list,
 * with quantity, dimension name and dimension comment available at the start. Synchronizing fills
 * an empty selection with a default, removes repeated selections, and takes the selected parts out
 * of the available list.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.WPFStyles.Collections;
using BelveTra.WorkshopDrawings.Features.TextNoteFormula;
using System.Linq;

namespace BelveTra.WorkshopDrawings.TextNote.TextNoteFormula
{
	public class TextNoteFormula : DimensionMarksBase<DimensionMarkMajorItemBase>
	{
		public TextNoteFormula()
		{
			var defaultAvalableelements = new TrulyObservableCollection<DimensionMarkMajorItemBase>
			{
				new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.Quantity},
				new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.DimensionName},
				new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.DimensionComment}
			};
			AvailableItems = defaultAvalableelements;
		}

		public void SynchronizeSelectedWithAvailabale()
		{
			// An empty selection falls back to the dimension name alone.
			if (SelectedItems.Count == 0)
			{
				var defaultSelected = new TrulyObservableCollection<DimensionMarkMajorItemBase>();
				defaultSelected.Add(new DimensionMarkMajorItemBase { Parameter = DimensionMarkMajorItemType.DimensionName });
				SelectedItems = defaultSelected;
			}
			else
			{
				// Duplicates by parameter are dropped, and the collection is replaced only when
				// some were found, so a selection that is already distinct stays the same
				// instance.
				var distinctSelected = SelectedItems.ToList().DistinctByExt(x => x.Parameter).ToList();
				if (distinctSelected.Count != SelectedItems.Count)
				{
					SelectedItems = new TrulyObservableCollection<DimensionMarkMajorItemBase>(distinctSelected);
				}
			}
			// Each selected parameter is taken out of the available list, removing only its first
			// match; nothing is added back, so this call only ever shrinks the available list.
			foreach (var selected in SelectedItems)
			{
				var toDelete = AvailableItems.FirstOrDefault(x => x.Parameter == selected.Parameter);
				if (toDelete != null)
				{
					AvailableItems.Remove(toDelete);
				}
			}
		}
	}
}
