/*
 * Holds the select items used to sort elements by sort mark, starting as an empty list rather than
 * null.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
	public class SortElementsBySortMarkConfiguration
	{

		public List<PersistableConfigurationSelectItemModel> Items { get; set; } = new List<PersistableConfigurationSelectItemModel>();

		public SortElementsBySortMarkConfiguration() { }
	}
}
