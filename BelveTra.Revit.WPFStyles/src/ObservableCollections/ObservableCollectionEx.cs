using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelveTra.Revit.WPFStyles.ObservableCollections
{
    /// <summary>
    /// ObservableCollection that also passes on its items' PropertyChanged through its public
    /// PropertyChanged event (the sender is the item), so one handler watches every item.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
        {
            foreach (var item in this)
            {
                Hook(item);
            }
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether the symbolic preview of the settings listed here is shown (the framing window's tabs).
        /// </summary>
        public bool IsSymbolicPreviewVisible { get; set; }

        /// <summary>
        /// Subscribes the handler to the items' changes, once.
        /// </summary>
        public void SetPropertyChanged(PropertyChangedEventHandler handler)
        {
            PropertyChanged -= handler;
            PropertyChanged += handler;
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
                Hook(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Tells the bound views to read the whole collection again.
        /// </summary>
        public void TriggerCollectionChangedEvent()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Hook(item);
        }

        protected override void SetItem(int index, T item)
        {
            Unhook(this[index]);
            base.SetItem(index, item);
            Hook(item);
        }

        protected override void RemoveItem(int index)
        {
            Unhook(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Unhook(item);
            }

            base.ClearItems();
        }

        private void Hook(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += ItemPropertyChanged;
            }
        }

        private void Unhook(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= ItemPropertyChanged;
            }
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }
    }
}
