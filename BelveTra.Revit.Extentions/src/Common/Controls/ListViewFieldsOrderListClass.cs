using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls
{
	/// <summary>
	/// A field item of the filter list with its place in the list (defaultOrder), its order in the
	/// checked group and its check state, as ElementFilterControl reorders them.
	/// </summary>
	public class ListViewFieldsOrderListClass
	{
		public ListViewItem clone;
		public int defaultOrder;
		public int orderInGroup;
		public bool isChecked;

		public ListViewFieldsOrderListClass(ListViewItem clone, int defaultOrder, int orderInGroup, bool isChecked)
		{
			this.clone = clone;
			this.defaultOrder = defaultOrder;
			this.orderInGroup = orderInGroup;
			this.isChecked = isChecked;
		}
	}

	/// <summary>Orders the field items by their place in the list.</summary>
	public class ListViewItemSorterForDefaultIndexes : IComparer<ListViewFieldsOrderListClass>
	{
		public int Compare(ListViewFieldsOrderListClass x, ListViewFieldsOrderListClass y)
		{
			return x.defaultOrder.CompareTo(y.defaultOrder);
		}
	}
}
