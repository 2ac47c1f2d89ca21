using BelveTra.Common.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    /// <summary>
    /// Slot that refers to a SortMark configuration by DisplayModel. DisplayName expects Item to be
    /// non-null.
    /// </summary>
    public class PersistableConfigurationSelectItemModel : Library.MultiSelectItemModel<DisplayModel>
    {
        public PersistableConfigurationSelectItemModel()
        {
        }

        public override string DisplayName
        {
            get
            {
                return Item.Name;
            }
        }

        public PersistableConfigurationSelectItemModel(DisplayModel item, bool isSelected)
           : base(isSelected, string.Empty, item)
        {
        }
    }
}
