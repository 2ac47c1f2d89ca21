using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Common.Model
{
    /// <summary>
    /// A choice of one item (Items) together with a number (Index, labelled by IndexLabel); SelectedId is the chosen item's id.
    /// </summary>
    public class SelectItemWithIndexVm : BindableBase
    {
        private int _index;
        private string _indexLabel;
        private SelectItemVm _items = new SelectItemVm();

        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        public string IndexLabel
        {
            get => _indexLabel;
            set => SetProperty(ref _indexLabel, value);
        }

        public SelectItemVm Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public string SelectedId => Items?.SelectedId;
    }
}
