using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// An item with a check box state, for lists where the user ticks the items that apply.
    /// Serializable: keep the parameterless constructor and the public setters.
    /// IsSelected raises PropertyChanged.
    /// </summary>
    public class SelectItemModel<T> : BindableBase
    {
        private bool _isSelected;
        private T _item;

        /// <summary>
        /// For the XML serializer.
        /// </summary>
        public SelectItemModel()
        {
        }

        public SelectItemModel(T item, bool isSelected)
        {
            _item = item;
            _isSelected = isSelected;
        }

        public T Item
        {
            get { return _item; }
            set { SetProperty(ref _item, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public override string ToString()
        {
            return _item?.ToString() ?? string.Empty;
        }
    }
}
