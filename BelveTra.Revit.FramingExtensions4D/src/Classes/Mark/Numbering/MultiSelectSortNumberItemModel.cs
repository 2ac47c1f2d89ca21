/*
 * Wraps one SortAndNumberingType option as a selectable list item whose label is the option's
 * description plus a postfix. The two-argument constructor passes the selection flag, an empty
 * string and the option to the base item.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    public class MultiSelectSortNumberItemModel : Library.MultiSelectItemModel<SortAndNumberingType>
    {
        public MultiSelectSortNumberItemModel()
        {
        }

        public override string DisplayName
        {
            get
            {
                return Item.GetDescription() + GetPostfix(Item);
            }
        }

        private string GetPostfix(SortAndNumberingType item)
        {
            return string.Empty;
        }

        public MultiSelectSortNumberItemModel(SortAndNumberingType item, bool isSelected)
           : base(isSelected, string.Empty, item)
        {
        }
    }
}
