using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// A checklist with the captions of its text and tick columns.
    /// </summary>
    public class MultiSelectItemsWithColumnCaptions<T>
    {
        public List<MultiSelectItemModel<T>> ItemsEditable { get; set; } = new List<MultiSelectItemModel<T>>();

        public string DisplayColumnCaption { get; set; }

        public string SelectColumnCaption { get; set; }
    }
}
