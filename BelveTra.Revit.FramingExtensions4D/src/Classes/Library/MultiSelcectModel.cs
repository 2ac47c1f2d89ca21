using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// A list of items the user chooses from: the given items (ItemsEditable) and the items the
    /// user added (CustomItems). Each item holds its value in Item.
    /// </summary>
    public class MultiSelcectModel<T>
    {
        public ItemList Items { get; set; } = new ItemList();

        public CustomItemList CustomItems { get; set; } = new CustomItemList();

        /// <summary>Whether loading replaces the parameter values of families already in the document.</summary>
        public bool OverwriteParameters { get; set; }

        public class ItemList
        {
            public List<MultiSelectItemWithBrowseCommandModel> ItemsEditable { get; set; } = new List<MultiSelectItemWithBrowseCommandModel>();
        }

        public class CustomItemList
        {
            public List<MultiSelectItemWithBrowseCommandModel> Items { get; set; } = new List<MultiSelectItemWithBrowseCommandModel>();
        }
    }
}
