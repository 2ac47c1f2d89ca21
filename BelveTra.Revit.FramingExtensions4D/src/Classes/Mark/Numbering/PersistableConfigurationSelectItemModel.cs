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

        private bool _isReadOnly;

        /// <summary>
        /// Set by the numbering setup view for a slot that points at no configuration; not saved.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetProperty(ref _isReadOnly, value);
        }

        public PersistableConfigurationSelectItemModel(DisplayModel item, bool isSelected)
           : base(isSelected, string.Empty, item)
        {
        }
    }
}
