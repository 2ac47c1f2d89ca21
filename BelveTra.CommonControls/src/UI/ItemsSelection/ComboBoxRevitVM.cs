using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.ElementTypeUtils;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.ItemsSelection
{
    /// <summary>
    /// A combo box model whose DataContext hands its ComboBoxRevitVM to the loaded command.
    /// </summary>
    public interface ICmbBoxRevit
    {
        ComboBoxRevitVM ComboBoxRevitVMDataContext { get; }
    }

    /// <summary>
    /// Items of a drop-down of Revit types (or named entries) with the selected one. Items are listed
    /// at once; the type preview images are filled on demand, when the combo box is loaded.
    /// </summary>
    public class ComboBoxRevitVM : BindableBase
    {
        private ComboBoxRevitItemModel _selectedItem;
        private Document _document;
        private bool _imagesLoaded;

        public ComboBoxRevitVM()
        {
            LoadedCommand = new CmbBoxLoadedCommand(this);
        }

        /// <summary>
        /// mostRecentlyUsedCaption: the caption shown above the most recently used entries.
        /// </summary>
        public ComboBoxRevitVM(string mostRecentlyUsedCaption) : this()
        {
            MostRecentlyUsedCaption = mostRecentlyUsedCaption;
        }

        /// <summary>
        /// Copies the items (e.g. of another row with the same types) and selects the given type.
        /// </summary>
        public ComboBoxRevitVM(IEnumerable<ComboBoxRevitItemModel> items, string selectedTypeUid) : this()
        {
            foreach (var item in items ?? Enumerable.Empty<ComboBoxRevitItemModel>()) Items.Add(item);
            SetSelectedItem(selectedTypeUid);
        }

        public string MostRecentlyUsedCaption { get; }

        public ObservableCollection<ComboBoxRevitItemModel> Items { get; } = new ObservableCollection<ComboBoxRevitItemModel>();

        public ComboBoxRevitItemModel SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public ICommand LoadedCommand { get; }

        public bool CanBeLoaded => _document != null && !_imagesLoaded;

        /// <summary>
        /// Adds the types not listed yet; each call appends (e.g. wood types, then steel types).
        /// </summary>
        public void SetItems(List<FamilySymbol> symbols, Document document)
        {
            _document = document;
            _imagesLoaded = false;
            foreach (var symbol in symbols.Where(s => Items.All(x => x.TypeUID != s.UniqueId)))
                Items.Add(new ComboBoxRevitItemModel { Name = symbol.Name, FamilyName = symbol.FamilyName, TypeUID = symbol.UniqueId, ElementId = symbol.Id.IntegerValue, IsEnabled = true });
        }

        /// <summary>
        /// Entries given as (uid, name, family name).
        /// </summary>
        public void SetItems(List<Tuple<string, string, string>> entries)
        {
            foreach (var entry in entries.Where(e => Items.All(x => x.TypeUID != e.Item1)))
                Items.Add(new ComboBoxRevitItemModel { TypeUID = entry.Item1, Name = entry.Item2, FamilyName = entry.Item3, IsEnabled = true });
        }

        public void SetSelectedItem(string typeUid)
        {
            SelectedItem = Items.FirstOrDefault(x => x.TypeUID == typeUid);
        }

        /// <summary>
        /// Fills the preview images of the listed types once, when the combo box is shown.
        /// </summary>
        public void ComboRevitElements_Loaded(object comboBox)
        {
            if (!CanBeLoaded) return;
            foreach (var item in Items)
            {
                var type = _document.GetElement(new ElementId(item.ElementId)) as ElementType;
                item.Image = ElementTypeUtils.GetPreviewImage(type, new System.Drawing.Size(16, 16));
                item.ImageSelected = ElementTypeUtils.GetPreviewImage(type, new System.Drawing.Size(48, 48));
            }
            _imagesLoaded = true;
        }
    }
}
