/*
 * Backs a two-list picker in which items move between an available list and an ordered selected
 * list. The constructor numbers the available items by position and gives each preselected item
 * that equals an available one the same number. Depending on the flag passed in, it then drops
 * those items from the available list. Add, remove and move actions run through relay commands,
 * and their can-execute checks read the IsSelected flag of each DisplayModel item. When an item
 * returns to the available list, the stored Index puts it back in its first position. Each action
 * swallows its own exceptions and leaves the lists as they were at the point of failure.
 */
using Visibility = System.Windows.Visibility;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BelveTra.Utilities;
using System.Collections.ObjectModel;
using Autodesk.Revit.ApplicationServices;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.Interfaces;
using BelveTra.Common.Model;
using System.Windows;

namespace BelveTra.CommonControls.UI.ItemsSelection
{
    public class ListViewItemSelectionViewModel<T> : ViewModelBaseWithUIValidation
    {
        /// <summary>
        /// When true, items move between the lists; when false, they stay available and a copy or
        /// the same instance is added to the selected list.
        /// </summary>
        bool _removeSelectedFromAvailable;
        /// <summary>
        /// Used only when _removeSelectedFromAvailable is false, to produce the object that is put
        /// into SelectedItems.
        /// </summary>
        Func<DisplayModel<T>, DisplayModel<T>> _cloneItemAddedToSelected;
        // UI and logic props

        Visibility _orderingVisibility = Visibility.Visible;
        public Visibility OrderingVisibility
        {
            get { return _orderingVisibility; }
            set
            {
                SetProperty(ref _orderingVisibility, value);
            }
        }

        IVisibilitySettings _visibilityAdditionalSettings;
        public IVisibilitySettings VisibilityAdditionalSettings
        {
            get { return _visibilityAdditionalSettings; }
            set
            {
                SetProperty(ref _visibilityAdditionalSettings, value);
            }
        }

        public ICommand AddCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand UpCommand { get; set; }
        public ICommand DownCommand { get; set; }

        public ListViewItemSelectionViewModel(
            List<DisplayModel<T>> availableItems,
            List<DisplayModel<T>> selectedItems,
            bool removeSelectedFromAvailable = true,
            Func<DisplayModel<T>, DisplayModel<T>> cloneItemAddedToSelected = null,
            Visibility orderingVisibility = Visibility.Visible
            )
        {
            _cloneItemAddedToSelected = cloneItemAddedToSelected;
            _removeSelectedFromAvailable = removeSelectedFromAvailable;
            OrderingVisibility = orderingVisibility;

            List<DisplayModel<T>> selectedItemsExisting = null;
            // Only preselected items that equal some available item count; with either list null
            // or empty, nothing is treated as preselected.
            if (!CollectionUtils.IsNullOrEmptyIList(selectedItems)
                && !CollectionUtils.IsNullOrEmptyIList(availableItems))
            {
                selectedItemsExisting = selectedItems.FindAll(x => availableItems.Any(x.Equals));
            }

            // Indexes to available and selected
            if (!CollectionUtils.IsNullOrEmptyIList(availableItems))
            {
                // Index records the original order, e.g. available [A, B, C] gets 0, 1, 2; a
                // preselected C then takes Index 2, and A and B remain available.
                int i = -1;
                foreach (var p in availableItems)
                {
                    p.Index = ++i;
                }
                if (!CollectionUtils.IsNullOrEmptyIList(selectedItemsExisting))
                {
                    foreach (var p in selectedItemsExisting)
                    {
                        // The lookup cannot fail, because selectedItemsExisting was filtered to
                        // items that have an equal available item.
                        p.Index = availableItems.Find(p.Equals).Index;
                    }
                    if (removeSelectedFromAvailable)
                    {
                        availableItems.RemoveAll(x => selectedItemsExisting.Any(x.Equals));
                    }
                }
                AvailableItems = new ObservableCollection<DisplayModel<T>>(availableItems);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(selectedItemsExisting))
            {
                // This takes the whole selectedItems list, including entries with no available
                // match, whenever at least one entry matched.
                SelectedItems = new ObservableCollection<DisplayModel<T>>(selectedItems);
            }

            // The command parameter is ignored by both the action and the can-execute check.
            RemoveCommand = new RelayCommandWithRS(param => RemoveItemFromSelected(), param => IsAnySelectedInSelected(null));
            AddCommand = new RelayCommandWithRS(param => AddItemToSelected(), param => IsAnySelectedInAvailable(null));
            DownCommand = new RelayCommandWithRS(param => MoveSelectedItemDown(), param => IsAnySelectedInSelectedForMoveDown(null));
            UpCommand = new RelayCommandWithRS(param => MoveSelectedItemUp(), param => IsAnySelectedInSelectedForMoveUp(null));
        }

        private void AddItemToSelected()
        {
            try
            {
                // The list is copied first because AvailableItems can be changed inside the loop,
                // and changing a collection while enumerating it throws.
                var itemsToAdd = AvailableItems.Where(x => x.IsSelected).Select(x => x).ToList();
                foreach (var item in itemsToAdd)
                {
                    // Clearing the flag keeps the moved item from staying highlighted in its new
                    // list and from enabling the next command by mistake.
                    item.IsSelected = false;
                    if (_removeSelectedFromAvailable)
                    {
                        SelectedItems.Add(item);
                    }
                    else
                    {
                        // When items stay in the available list, the selected list receives the
                        // delegate's result instead of the same instance, if a delegate was given.
                        SelectedItems.Add(_cloneItemAddedToSelected != null ? _cloneItemAddedToSelected(item) : item);
                    }
                    if (_removeSelectedFromAvailable)
                    {
                        AvailableItems.Remove(item);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoveItemFromSelected()
        {
            try
            {
                // Only the first flagged item is removed; First throws when none is flagged, and
                // that is caught, so the call does nothing.
                var item = SelectedItems.First(x => x.IsSelected);
                if (item != null)
                {
                    item.IsSelected = false;
                    SelectedItems.Remove(item);
                    if (_removeSelectedFromAvailable)
                    {
                        AvailableItems.Add(item);
                        // The returned item is appended and the list is then rebuilt in Index
                        // order, e.g. [A(0), C(2)] plus B(1) becomes [A, B, C]. A new collection
                        // is assigned so bindings receive it through SetProperty.
                        AvailableItems = new ObservableCollection<DisplayModel<T>>(AvailableItems.OrderBy(x => x.Index));
                    }
                }
            }
            catch
            {
            }
        }

        private void MoveSelectedItemDown()
        {
            try
            {
                // Only the first flagged item moves, one place down per call, e.g. [A, B, C] with
                // B flagged becomes [A, C, B].
                var item = SelectedItems.First(x => x.IsSelected);
                if (item != null)
                {
                    var oldIndex = SelectedItems.IndexOf(item);
                    var newIndex = oldIndex + 1;
                    // On the last item newIndex is past the end and this throws, so the move is
                    // skipped; the can-execute check keeps the command disabled in that case.
                    var toDown = SelectedItems[newIndex];
                    SelectedItems[newIndex] = SelectedItems[oldIndex];
                    SelectedItems[oldIndex] = toDown;
                    // Assigning through the indexer replaces slots in the ObservableCollection, so
                    // the flag is set again on the moved item, which is the same instance as item.
                    SelectedItems[SelectedItems.IndexOf(item)].IsSelected = true;
                }
            }
            catch
            {
            }
        }

        private void MoveSelectedItemUp()
        {
            try
            {
                // Mirror of MoveSelectedItemDown: [A, B, C] with B flagged becomes [B, A, C]; on
                // the first item newIndex is -1 and the indexer throws.
                var item = SelectedItems.First(x => x.IsSelected);
                if (item != null)
                {
                    var oldIndex = SelectedItems.IndexOf(item);
                    var newIndex = oldIndex - 1;
                    var toUp = SelectedItems[newIndex];
                    SelectedItems[newIndex] = SelectedItems[oldIndex];
                    SelectedItems[oldIndex] = toUp;
                    SelectedItems[SelectedItems.IndexOf(item)].IsSelected = true;
                }
            }
            catch
            {
            }
        }

        // for command
        private bool IsAnySelectedInAvailable(object command)
        {
            try
            {
                // Enables AddCommand while any available item is flagged; with no flags, or on an
                // exception, the result is false.
                return AvailableItems.Any(x => x.IsSelected);
            }
            catch
            {
            }
            return false;
        }

        // for command
        private bool IsAnySelectedInSelected(object command)
        {
            try
            {
                // Enables RemoveCommand while any selected item is flagged.
                return SelectedItems.Any(x => x.IsSelected);
            }
            catch
            {
            }
            return false;
        }
        // for command
        private bool IsAnySelectedInSelectedForMoveDown(object command)
        {
            try
            {
                // Like the move itself, this looks only at the first flagged item; down is allowed
                // unless that item is last, e.g. false for index 2 of 3.
                var item = SelectedItems.FirstOrDefault(x => x.IsSelected);
                if (item != null)
                {
                    return SelectedItems.IndexOf(item) < SelectedItems.Count - 1;
                }
            }
            catch
            {
            }
            return false;
        }
        // for command
        private bool IsAnySelectedInSelectedForMoveUp(object command)
        {
            try
            {
                var item = SelectedItems.FirstOrDefault(x => x.IsSelected);
                if (item != null)
                {
                    // Up is allowed for any position except the first; with no flagged item the
                    // method falls through and returns false.
                    return SelectedItems.IndexOf(item) != 0;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Starts empty rather than null, so the commands and their checks can run even when the
        /// constructor did not replace it.
        /// </summary>
        ObservableCollection<DisplayModel<T>> _selectItems = new ObservableCollection<DisplayModel<T>>();
        public ObservableCollection<DisplayModel<T>> SelectedItems
        {
            get
            {
                return _selectItems;
            }
            set
            {
                SetProperty(ref _selectItems, value);
            }
        }

        /// <summary>
        /// Also starts empty; the constructor replaces it only when it is given available items.
        /// </summary>
        ObservableCollection<DisplayModel<T>> _availableItems = new ObservableCollection<DisplayModel<T>>();
        public ObservableCollection<DisplayModel<T>> AvailableItems
        {
            get
            {
                return _availableItems;
            }
            set
            {
                SetProperty(ref _availableItems, value);
            }
        }

        Dictionary<DisplayModel<T>, int> _indexOfAdded = new Dictionary<DisplayModel<T>, int>();
    }
}
