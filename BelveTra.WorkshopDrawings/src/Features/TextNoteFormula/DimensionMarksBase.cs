/*
 * Drives a two-list picker for items of type T: an available collection and a selected collection,
 * plus four commands that move an item from one list to the other or up and down within the
 * selected list. Each command picks only the first item whose flag is set: IsSelected in the
 * available list, IsSelectedSelected in the selected list. The commands are created on first read
 * and cached. Every helper swallows exceptions and then returns false or does nothing. Reordering
 * replaces SelectedItems with a new collection, so bindings are notified through the property
 * setter rather than through collection events.
 */
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.Collections;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.WorkshopDrawings.Features.TextNoteFormula
{
    public class DimensionMarksBase<T> : INotifyPropertyChanged where T : INotifyPropertyChanged, ISelectableItemBetweenAvailableAndSelected
    {
        ICommand _add = null;
        ICommand _remove = null;
        ICommand _moveDown = null;
        ICommand _moveUp = null;

        public DimensionMarksBase(){ }

        public DimensionMarksBase(bool initWithOneItemSelected)
        {
        }
        /// <summary>
        /// Only this list is written by XmlSerializer, through the public SelectedItems property;
        /// AvailableItems is marked XmlIgnore, so the available list is not persisted.
        /// </summary>
        TrulyObservableCollection<T> _selectedItems = new TrulyObservableCollection<T>();

        [XmlIgnore]
        TrulyObservableCollection<T> _availableItems = new TrulyObservableCollection<T>();

        #region Public Properties

        [XmlIgnore]
        public TrulyObservableCollection<T> AvailableItems
        {
            get
            {
                return _availableItems;
            }
            set
            {
                _availableItems = value;
                OnPropertyChanged("AvailableItems");
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged, and MoveItemDown and MoveItemUp depend on that to
        /// refresh bindings after they swap in a new collection.
        /// </summary>
        public TrulyObservableCollection<T> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        [XmlIgnore]
        public ICommand MoveDown
        {
            get
            {
                // The command is built on first read and kept in the field, so every later read
                // returns the same instance unless the setter replaces it.
                if (_moveDown == null)
                    _moveDown = new RelayCommandWithRS(param => MoveItemDown(),
                                                        param => IsAnySelectedForMoveDown(null));

                return _moveDown;
            }
            set { _moveDown = value; }
        }

        [XmlIgnore]
        public ICommand MoveUp
        {
            get
            {
                if (_moveUp == null)
                    _moveUp = new RelayCommandWithRS(param => MoveItemUp(),
                                                        param => IsAnySelectedForMoveUp(null));

                return _moveUp;
            }
            set { _moveUp = value; }
        }

        [XmlIgnore]
        public ICommand Add
        {
            get
            {
                if (_add == null)
                    _add = new RelayCommandWithRS(param => AddItemToSelected(),
                                                        param => IsAnySelectedInAvailable(null));

                return _add;
            }
            set { _add = value; }
        }

        [XmlIgnore]
        public ICommand Remove
        {
            get
            {
                if (_remove == null)
                    _remove = new RelayCommandWithRS(param => RemoveItemFromSelected(),
                                                        param => IsAnySelectedInSelected(null));

                return _remove;
            }
            set { _remove = value; }
        }

        #endregion

        /// <summary>
        /// Returns true only when the first flagged item is not the last one. For example, with 3
        /// items and the flag at index 2, the test 2 &lt; 2 is false. With no flagged item, or on
        /// an exception, it returns false.
        /// </summary>
        bool IsAnySelectedForMoveDown(Object command)
        {
            try
            {
                var first = SelectedItems.FirstOrDefault(x => x.IsSelectedSelected);
                if (first != null)
                {
                    return SelectedItems.IndexOf(first) < SelectedItems.Count - 1;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Returns true unless the first flagged item is at index 0 or no item is flagged.
        /// </summary>
        bool IsAnySelectedForMoveUp(Object command)
        {
            try
            {
                var first = SelectedItems.FirstOrDefault(x => x.IsSelectedSelected);
                if (first != null)
                {
                    return SelectedItems.IndexOf(first) != 0;
                }
            }
            catch { }

            return false;
        }
        
        bool IsAnySelectedInAvailable(Object command)
        {
            try
            {
                return AvailableItems.Any(x => x.IsSelected);
            }
            catch { }
            return false;
        }

        bool IsAnySelectedInSelected(Object command)
        {
            try
            {
                return SelectedItems.Any(x => x.IsSelectedSelected);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Appends the first flagged available item to the end of the selected list and removes it
        /// from the available list. It then clears IsSelected so the item is not flagged if it
        /// returns to the available list. IsSelectedSelected is not set here.
        /// </summary>
        void AddItemToSelected()
        {
            try
            {
                
                var first = AvailableItems.FirstOrDefault(x => x.IsSelected);
                
                if (first != null)
                {
                    SelectedItems.Add(first);
                    AvailableItems.Remove(first);
                    first.IsSelected = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Appends the first flagged selected item to the end of the available list. Its
        /// IsSelectedSelected flag stays set on the item.
        /// </summary>
        void RemoveItemFromSelected()
        {
            try
            {
                var first = SelectedItems.FirstOrDefault(x => x.IsSelectedSelected);

                if (first != null)
                {
                    SelectedItems.Remove(first);
                    AvailableItems.Add(first);
                }
            }
            catch { }
        }

        
        void MoveItemDown()
        {
            try
            {
                var first = SelectedItems.FirstOrDefault(x => x.IsSelectedSelected);

                if (first != null)
                {
                    // The pre-increment and pre-decrement leave j one past the item and index at
                    // the item. For example, a flagged item at 1 gives j = 2 and index = 1, so
                    // elements 1 and 2 swap.
                    int i = SelectedItems.IndexOf(first);
                    int j = ++i;
                    int index = --i;
                    var p = SelectedItems[index];
                    // The right-hand index is read before any write, so if j is past the end, the
                    // exception comes before the list changes and the catch leaves it as it was.
                    SelectedItems[index] = SelectedItems[j];
                    SelectedItems[j] = p;
                    // The swapped order is copied into a new collection. Assigning null and then
                    // the copy raises two PropertyChanged notifications, so bindings see a new
                    // SelectedItems object.
                    var reorderedItems = new TrulyObservableCollection<T>();
                    foreach (var item in SelectedItems)
                    {
                        reorderedItems.Add(item);
                    }
                    SelectedItems = null;
                    SelectedItems = reorderedItems;
                }
            }
            catch { }
        }

        void MoveItemUp()
        {
            try
            {
                var first = SelectedItems.FirstOrDefault(x => x.IsSelectedSelected);

                if (first != null)
                {
                    // Here j stays at the item and index becomes the slot above it. A flagged item
                    // at 2 swaps with 1; one at 0 gives index -1, and the resulting exception is
                    // swallowed.
                    int i = SelectedItems.IndexOf(first);
                    int j = i;
                    int index = --i;
                    var p = SelectedItems[index];
                    SelectedItems[index] = SelectedItems[j];
                    SelectedItems[j] = p;
                    var reorderedItems = new TrulyObservableCollection<T>();
                    foreach (var item in SelectedItems)
                    {
                        reorderedItems.Add(item);
                    }
                    SelectedItems = null;
                    SelectedItems = reorderedItems;
                }
            }
            catch { }
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler unsubscribing between the null
            // check and the call cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
