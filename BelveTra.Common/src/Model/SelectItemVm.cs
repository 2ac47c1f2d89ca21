using System.Collections.Generic;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Common.Model
{
    /// <summary>
    /// A list to choose one item from (e.g. in a combo box), and the id of the chosen one.
    /// </summary>
    public class SelectItemVm : BindableBase
    {
        private List<DisplayModel> _items = new List<DisplayModel>();
        private string _selectedId;

        public List<DisplayModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public string SelectedId
        {
            get => _selectedId;
            set => SetProperty(ref _selectedId, value);
        }
    }
}
