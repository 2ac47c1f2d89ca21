/*
 * Tracks its items like an ObservableCollection with one extra event; Hook(item, true) subscribes
 * and Hook(item, false) unsubscribes. Items that do not implement INotifyPropertyChanged are kept
 * but never reported.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BelveTra.Revit.WPFStyles.ObservableCollections
{
    /// <summary>
    /// ObservableCollection that raises ItemPropertyChanged (the sender is the item) when a
    /// property of one of its items changes.
    /// </summary>
    public class ObservableCollectionWithItemChangeEvent<T> : ObservableCollection<T>
    {
        public ObservableCollectionWithItemChangeEvent()
        {
        }

        public ObservableCollectionWithItemChangeEvent(IEnumerable<T> collection) : base(collection)
        {
            foreach (var item in this)
            {
                Hook(item, true);
            }
        }

        public event PropertyChangedEventHandler ItemPropertyChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Hook(item, true);
        }

        protected override void SetItem(int index, T item)
        {
            // The old item is unhooked before base.SetItem overwrites the slot.
            Hook(this[index], false);
            base.SetItem(index, item);
            Hook(item, true);
        }

        protected override void RemoveItem(int index)
        {
            Hook(this[index], false);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Hook(item, false);
            }

            base.ClearItems();
        }

        private void Hook(T item, bool subscribe)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                // Removing before adding means hooking an item again leaves a single subscription,
                // so one change raises ItemPropertyChanged once.
                notifying.PropertyChanged -= OnItemPropertyChanged;
                if (subscribe)
                {
                    notifying.PropertyChanged += OnItemPropertyChanged;
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is the item itself, so a handler can tell which item changed; the
            // collection's own PropertyChanged is not raised.
            ItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
