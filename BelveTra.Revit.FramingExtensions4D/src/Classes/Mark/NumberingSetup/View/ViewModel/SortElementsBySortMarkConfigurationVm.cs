/*
 * Wraps one sort-mark group, whose items each pick a sort mark configuration by Id from
 * ComboboxSource. An item whose Id is "-1", the None entry, is made read-only and unselected, and
 * any other item becomes editable again. This runs at construction and again whenever an item's Id
 * changes; at that point every item's Name is also copied from its matching combobox entry.
 * Properties marked XmlIgnore are display-only and are left out of XML serialization.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel
{
    public class SortElementsBySortMarkConfigurationVm : BindableBase
    {
        private readonly SortElementsBySortMarkConfiguration _model;
        private ObservableCollection<DisplayModel> _comboboxSource;
        [XmlIgnore]
        public ObservableCollection<DisplayModel> ComboboxSource
        {
            get => _comboboxSource;
            // SetProperty raises PropertyChanged, so bound comboboxes pick up each newly built
            // list.
            set => SetProperty(ref _comboboxSource, value);
        }
        /// <summary>
        /// Default caption for the framing, connection and frame host groups;
        /// NumberingSetupConfigurationVm replaces it for the parts group.
        /// </summary>
        private string _groupBoxHeaderDisplayName = FramingLocalizationUtils.GetString("globalCaptionFrameHostSortMark", "");
        [XmlIgnore]
        public string GroupBoxHeaderDisplayName
        {
            get => _groupBoxHeaderDisplayName;
            set => _groupBoxHeaderDisplayName = value;
        }

        public List<PersistableConfigurationSelectItemModel> Items
        {
            get => _model.Items;
            set => _model.Items = value;
        }

        [XmlIgnore]
        public string DisplayColumnCaption { get; set; } = FramingLocalizationUtils.GetString("globalCaptionSortMarkConfig", "");

        public SortElementsBySortMarkConfigurationVm(SortElementsBySortMarkConfiguration model)
        {
            _model = model;
            // Hooks each item's inner Item, so changing any item's chosen Id re-runs the checks
            // for the whole group; Item must derive from BindableBase or the cast throws.
            _model.Items.ForEach(x => ((BindableBase)x.Item).PropertyChanged += ItemPropertyChanged);
            _model.Items.ForEach(DoNotAllowToSelectNoneItems);
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DisplayModel.Id))
            {
                _model.Items.ForEach(DoNotAllowToSelectNoneItems);
                // Runs after the read-only pass and looks names up in ComboboxSource, so that list
                // must be assigned before any Id changes.
                _model.Items.ForEach(SyncNameWithId);
            }
        }

        private void DoNotAllowToSelectNoneItems(PersistableConfigurationSelectItemModel persistableConfigurationSelectItemModel)
        {
            if (persistableConfigurationSelectItemModel != null)
            {
                if (persistableConfigurationSelectItemModel.Item.Id == "-1")
                {
                    // An item that is already read-only is left alone, so IsSelected is cleared
                    // only when an item first becomes read-only.
                    if (!persistableConfigurationSelectItemModel.IsReadOnly)
                    {
                        persistableConfigurationSelectItemModel.IsReadOnly = true;
                        persistableConfigurationSelectItemModel.IsSelected = false;
                    }
                }
                else
                {
                    if (persistableConfigurationSelectItemModel.IsReadOnly)
                    {
                        persistableConfigurationSelectItemModel.IsReadOnly = false;
                    }
                }
            }
        }

        private void SyncNameWithId(PersistableConfigurationSelectItemModel persistableConfigurationSelectItemModel)
        {
            var displayModel = ComboboxSource.FirstOrDefault(x => x.Id == persistableConfigurationSelectItemModel.Item.Id);
            // An Id with no match in the current list keeps its previous Name.
            if (displayModel != null)
            {
                persistableConfigurationSelectItemModel.Item.Name = displayModel.Name;
            }
        }
    }
}
