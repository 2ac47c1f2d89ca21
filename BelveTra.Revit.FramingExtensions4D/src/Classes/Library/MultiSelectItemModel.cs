using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// One row of a checklist: the item, the text shown for it and whether it is ticked.
    /// IsSelected raises PropertyChanged, so a list view model can react when the user ticks a
    /// row (for example to keep only one of several options ticked).
    /// </summary>
    public class MultiSelectItemModel<T> : BindableBase
    {
        private string _displayName;
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public T Item { get; set; }

        public virtual string DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public MultiSelectItemModel() { }

        public MultiSelectItemModel(bool isSelected, string displayName, T item)
        {
            _isSelected = isSelected;
            _displayName = displayName;
            Item = item;
        }
    }
}
