/*
 * Backs a two-list picker for building detail view names: parameter items move between an
 * available list and an ordered selected list, and the selected order can be shifted up or down.
 * Four lazily created commands wrap the move methods, and each is enabled by a check on the items'
 * flags. IsSelected marks an item in the available list and IsSelectedSelected marks one in the
 * selected list. The constructor puts all four parameter kinds in the available list, so a
 * parameter stays in both lists until SynchronizeSelectedWithAvailabale removes the chosen ones
 * from the available list. AvailableItems and the commands carry XmlIgnore, which leaves
 * SelectedItems as the list serialized.
 */
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.WPFStyles.Collections;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.Model;
public class DetailViewNameModel : INotifyPropertyChanged
{
    private TrulyObservableCollection<DetailViewNameParameterItem> _selectedItems;
    [XmlIgnore]
    private TrulyObservableCollection<DetailViewNameParameterItem> _availableItems;
    private System.Windows.Input.ICommand _add;
    private System.Windows.Input.ICommand _remove;
    private System.Windows.Input.ICommand _moveDown;
    private System.Windows.Input.ICommand _moveUp;
    /// <summary>
    /// Raises PropertyChanged on every assignment, including null, which the move methods use to
    /// swap in a rebuilt collection.
    /// </summary>
    public TrulyObservableCollection<DetailViewNameParameterItem> SelectedItems
    {
        get => _selectedItems;
        set
        {
            _selectedItems = value;
            OnPropertyChanged("SelectedItems");
        }
    }

    [XmlIgnore]
    public TrulyObservableCollection<DetailViewNameParameterItem> AvailableItems
    {
        get => _availableItems;
        set
        {
            _availableItems = value;
            OnPropertyChanged("AvailableItems");
        }
    }


    [XmlIgnore]
    public System.Windows.Input.ICommand MoveDown
    {
        get
        {
            // A null field, whether never set or set to null through the setter, is filled on read
            // with a command that moves the first marked selected item down, enabled only while
            // IsAnySelectedForMoveDown is true.
            if (_moveDown == null)
            {
                _moveDown = new RelayCommandWithRS(param => MoveItemDown(), param => IsAnySelectedForMoveDown());
            }
            return _moveDown;
        }
        set => _moveDown = value;
    }

    [XmlIgnore]
    public System.Windows.Input.ICommand MoveUp
    {
        get
        {
            if (_moveUp == null)
            {
                _moveUp = new RelayCommandWithRS(param => MoveItemUp(), param => IsAnySelectedForMoveUp());
            }
            return _moveUp;
        }
        set => _moveUp = value;
    }

    [XmlIgnore]
    public System.Windows.Input.ICommand Add
    {
        get
        {
            if (_add == null)
            {
                // Enabled while any available item has IsSelected set, but the action moves only
                // the first such item.
                _add = new RelayCommandWithRS(param => AddItemToSelected(), param => IsAnySelectedInAvailable());
            }
            return _add;
        }
        set => _add = value;
    }

    [XmlIgnore]
    public System.Windows.Input.ICommand Remove
    {
        get
        {
            if (_remove == null)
            {
                _remove = new RelayCommandWithRS(param => RemoveItemFromSelected(), param => IsAnySelectedInSelected());
            }
            return _remove;
        }
        set => _remove = value;
    }

    public bool IsAnySelectedForMoveDown(object command = null)
    {
        try
        {
            // First throws when no item is marked, and the empty catch turns that, or a null
            // SelectedItems, into false.
            var firstSelected = SelectedItems.First(x => x.IsSelectedSelected);
            if (firstSelected != null)
            {
                // Only the first marked item counts: with four items, a mark at index 3 gives
                // false and a mark at index 2 gives true.
                return SelectedItems.IndexOf(firstSelected) < SelectedItems.Count - 1;
            }
        }
        catch { }
        return false;
    }
    public bool IsAnySelectedForMoveUp(object command = null)
    {
        try
        {
            var firstSelected = SelectedItems.First(x => x.IsSelectedSelected);
            if (firstSelected != null)
            {
                // False for the top item, so the item at index 0 cannot be moved up.
                return SelectedItems.IndexOf(firstSelected) != 0;
            }
        }
        catch { }
        return false;
    }
    public bool IsAnySelectedInAvailable(object command = null)
    {
        try
        {
            // Uses IsSelected, the available-list flag, while the selected-list checks use
            // IsSelectedSelected.
            return AvailableItems.Any(x => x.IsSelected);
        }
        catch { }
        return false;
    }
    public bool IsAnySelectedInSelected(object command = null)
    {
        try
        {
            return SelectedItems.Any(x => x.IsSelectedSelected);
        }
        catch { }
        return false;
    }

    public void AddItemToSelected()
    {
        try
        {
            // Only the first marked available item moves per call; if none is marked, First throws
            // and the catch leaves both lists unchanged.
            var selected = AvailableItems.First(x => x.IsSelected);
            if (selected != null)
            {
                // The item is appended to the end of the selected order, and its available-list
                // flag is then cleared, so it no longer enables Add after it returns to the
                // available list.
                SelectedItems.Add(selected);
                AvailableItems.Remove(selected);
                selected.IsSelected = false;

            }
        }
        catch
        {
        }
    }
    public void RemoveItemFromSelected()
    {
        try
        {
            var selected = SelectedItems.First(x => x.IsSelectedSelected);
            if (selected != null)
            {
                // The item goes to the end of the available list, not back to its earlier position
                // in it.
                SelectedItems.Remove(selected);
                AvailableItems.Add(selected);
            }
        }
        catch
        {
        }
    }

    private void MoveItemDown()
    {
        try
        {
            var selected = SelectedItems.First(x => x.IsSelectedSelected);
            if (selected != null)
            {
                int index = SelectedItems.IndexOf(selected);
                // Postfix increment: selectedIndex keeps the item's own position and index becomes the
                // one below. E.g. an item at 2 gives selectedIndex 2 and index 3, and the two swap.
                int selectedIndex = index++;
                // The swap is done in place; IsAnySelectedForMoveDown keeps index inside the list
                // when the command runs.
                var replacedByNextIndexItem = SelectedItems[selectedIndex];
                SelectedItems[selectedIndex] = SelectedItems[index];
                SelectedItems[index] = replacedByNextIndexItem;
                // The order is copied into a new collection, and null and then the copy are
                // assigned, so SelectedItems raises PropertyChanged twice and bound views receive
                // a different instance.
                var updatedCollection = new TrulyObservableCollection<DetailViewNameParameterItem>();
                foreach (var item in SelectedItems)
                {
                    updatedCollection.Add(item);
                }
                SelectedItems = null;
                SelectedItems = updatedCollection;
            }
        }
        catch
        {
        }
    }
    private void MoveItemUp()
    {
        try
        {
            var selected = SelectedItems.First(x => x.IsSelectedSelected);
            if (selected != null)
            {
                int index = SelectedItems.IndexOf(selected);
                // Postfix decrement: replacedIndex keeps the item's own position and index becomes
                // the one above, so an item at 3 swaps with the one at 2.
                int replacedIndex = index--;
                var replacedByIndexItem = SelectedItems[replacedIndex];
                SelectedItems[replacedIndex] = SelectedItems[index];
                SelectedItems[index] = replacedByIndexItem;
                // The collection is rebuilt and reassigned the same way as in MoveItemDown.
                var updatedCollection = new TrulyObservableCollection<DetailViewNameParameterItem>();
                foreach (var item in SelectedItems)
                {
                    updatedCollection.Add(item);
                }
                SelectedItems = null;
                SelectedItems = updatedCollection;
            }
        }
        catch
        {
        }
    }

    public DetailViewNameModel()
    {
        _selectedItems = new TrulyObservableCollection<DetailViewNameParameterItem>();
        _availableItems = new TrulyObservableCollection<DetailViewNameParameterItem>()
            {
                new DetailViewNameParameterItem((DetailViewNameParameterItemType.HostMark))
                , new DetailViewNameParameterItem((DetailViewNameParameterItemType.AssemblyName))
                , new DetailViewNameParameterItem((DetailViewNameParameterItemType.AssemblyMark))
                , new DetailViewNameParameterItem((DetailViewNameParameterItemType.ViewName))
            }
        ;
    }
    public void SynchronizeSelectedWithAvailabale()
    {
        // An empty selection gets HostMark with a dash suffix, then ViewName, as defaults; the
        // field is written directly, so no PropertyChanged is raised for this list.
        if (!_selectedItems.Any())
        {
            _selectedItems = new TrulyObservableCollection<DetailViewNameParameterItem>
            {
                new DetailViewNameParameterItem((DetailViewNameParameterItemType.HostMark))
                {
                    Suffix = "-"
                }
                , new DetailViewNameParameterItem((DetailViewNameParameterItemType.ViewName))


            };
        }
        foreach (var selected in SelectedItems)
        {

            // Items are matched by Parameter rather than by reference, because the defaults above
            // are new instances. With those defaults, HostMark and ViewName are removed, and
            // AssemblyName and AssemblyMark stay available.
            var inAvailable = AvailableItems.FirstOrDefault(x => x.Parameter == selected.Parameter);
            if (inAvailable != null)
            {
                AvailableItems.Remove(inAvailable);
            }
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
        // Copying the handler to a local keeps a concurrent unsubscribe from leaving it null
        // between the check and the call.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
