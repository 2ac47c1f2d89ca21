using System.Collections.ObjectModel;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.DisplayModel
{
    /// <summary>
    /// A combo box of display items and the value of the chosen one; derived models fill
    /// AvailableItems and usually keep CurrentItem in their own model.
    /// </summary>
    public class ComboBoxVm<T> : BindableBase
    {
        private ObservableCollection<global::BelveTra.Common.Model.DisplayModel<T>> _availableItems = new ObservableCollection<global::BelveTra.Common.Model.DisplayModel<T>>();
        private T _currentItem;

        public ObservableCollection<global::BelveTra.Common.Model.DisplayModel<T>> AvailableItems
        {
            get => _availableItems;
            set => SetProperty(ref _availableItems, value);
        }

        public virtual T CurrentItem
        {
            get => _currentItem;
            set => SetProperty(ref _currentItem, value);
        }
    }
}
