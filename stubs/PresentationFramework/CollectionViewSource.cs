// Stand-in for WPF's PresentationFramework under Mono (see PresentationFramework.csproj): the default
// collection view of a list and the grouping by a property name that view models put on it. The view
// keeps the items of its source in their order; grouping, sorting and filtering are left to the
// window, which Mono does not show.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace System.Windows.Data
{
    public class CollectionViewSource
    {
        /// <summary>
        /// Each call builds a new view, while WPF returns the same default view for a collection,
        /// so settings made on one result are lost to the next call.
        /// </summary>
        public static ICollectionView GetDefaultView(object source) => source == null ? null : new ListView((IEnumerable)source);

        private class ListView : ICollectionView
        {
            private readonly List<object> _items;

            public ListView(IEnumerable source)
            {
                SourceCollection = source;
                // Items are copied once, so later changes to the source are not followed, unlike
                // WPF.
                _items = source.Cast<object>().ToList();
            }

            public IEnumerable SourceCollection { get; }
            public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();
            public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();
            public CultureInfo Culture { get; set; }
            public Predicate<object> Filter { get; set; }
            public bool CanFilter => false;
            public bool CanGroup => false;
            public bool CanSort => false;
            public ReadOnlyObservableCollection<object> Groups => null;
            public int CurrentPosition { get; private set; }
            public object CurrentItem => CurrentPosition >= 0 && CurrentPosition < _items.Count ? _items[CurrentPosition] : null;
            public bool IsCurrentAfterLast => CurrentPosition >= _items.Count;
            public bool IsCurrentBeforeFirst => CurrentPosition < 0;
            public bool IsEmpty => _items.Count == 0;
            public event EventHandler CurrentChanged;
            public event CurrentChangingEventHandler CurrentChanging;
            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public bool Contains(object item) => _items.Contains(item);
            public IDisposable DeferRefresh() => null;
            public void Refresh() { }
            public IEnumerator GetEnumerator() => _items.GetEnumerator();
            public bool MoveCurrentTo(object item) => MoveCurrentToPosition(_items.IndexOf(item));
            public bool MoveCurrentToFirst() => MoveCurrentToPosition(0);
            public bool MoveCurrentToLast() => MoveCurrentToPosition(_items.Count - 1);
            public bool MoveCurrentToNext() => MoveCurrentToPosition(CurrentPosition + 1);
            public bool MoveCurrentToPrevious() => MoveCurrentToPosition(CurrentPosition - 1);

            public bool MoveCurrentToPosition(int position)
            {
                CurrentPosition = position;
                return CurrentItem != null;
            }
        }
    }

    public class PropertyGroupDescription : GroupDescription
    {
        public PropertyGroupDescription(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture) =>
            item?.GetType().GetProperty(PropertyName)?.GetValue(item);
    }
}
