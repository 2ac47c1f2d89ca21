/*
 * Keeps an ordered list of sort and numbering items; FixItemsSort moves the
 * SortStrConnectionsByMark entry to the end while the other entries keep their order.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
	public class SortAndNumberingConfiguration
	{
		public List<MultiSelectSortNumberItemModel> Items { get; set; } = new List<MultiSelectSortNumberItemModel>();

		public SortAndNumberingConfiguration() { }

		/// <summary>
		/// Ensures that SortStrConnectionsByMark is always the last item in the sort.
		/// </summary>
		public void FixItemsSort()
		{
			if (Items != null)
			{
				// Only the first match is moved, and null entries are skipped.
				int scIndex = Items.FindIndex(x => x?.Item == SortAndNumberingType.SortStrConnectionsByMark);

				if (scIndex != -1)
				{
					if (scIndex != Items.Count - 1)
					{
						MultiSelectSortNumberItemModel scItem = Items[scIndex];
						Items.RemoveAt(scIndex);
						Items.Add(scItem);
					}
				}
			}
		}
	}
}
