/*
 * Keeps one PropertyChanged subscription on each item it holds, attaching in the constructor,
 * InsertItem and SetItem and detaching in SetItem, RemoveItem and ClearItems, so an item that
 * leaves the list no longer reaches it. An item's change becomes a Replace notification that gives
 * the same object as both old and new item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelveTra.Revit.WPFStyles.Collections
{
    /// <summary>
    /// ObservableCollection that also raises CollectionChanged (Replace, at the item's index) when
    /// a property of one of its items changes, so views bound to the list refresh that row.
    /// </summary>
    public class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public TrulyObservableCollection()
        {
        }

        public TrulyObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            foreach (var item in this)
            {
                item.PropertyChanged += ItemPropertyChanged;
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += ItemPropertyChanged;
        }

        protected override void SetItem(int index, T item)
        {
            // The old item is unhooked before base.SetItem overwrites the slot; afterwards
            // this[index] already returns the new item.
            this[index].PropertyChanged -= ItemPropertyChanged;
            base.SetItem(index, item);
            item.PropertyChanged += ItemPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= ItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Unhooking has to happen before base.ClearItems, which empties the list.
            foreach (var item in this)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }

            base.ClearItems();
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IndexOf returns the first equal item, so an item held twice is always reported at
            // its first index.
            var index = IndexOf((T)sender);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, index));
        }
    }
}
