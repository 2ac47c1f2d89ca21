/*
 * Keeps an ordered list of join items for the UI, with commands to add, remove and reorder them,
 * and saves itself as XML. The selected item is found by scanning for the first item whose
 * IsSelectedInUI is true. Every Can* check and every action builds on that index. Persist resolves
 * a folder from Identity, creates it if needed, and writes the XML file there.
 */
using System.IO;
using System.Windows.Input;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Repository;
using BelveTra.Repository.Configuration;
using BelveTra.Utilities;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// Clas is used in UI and as serialization for user configuraton 
    /// </summary>
    public class CustomJoinVm : CustomJoinVmBase,
        IXmlConfigurationWithPersistance<CustomJoinVm>
    {
        /// <summary>
        /// Each command is created the first time its property is read and then reused.
        /// </summary>
        private ICommand _newItemCommand;
        private ICommand _removeItemCommand;
        private ICommand _moveItemUpCommand;
        private ICommand _moveItemDownCommand;

        private bool _isWallReinforcementEnviroment;

        public CustomJoinVm()
        {
        }

        /// <summary>
        /// save configuration 
        /// </summary>
        /// <returns></returns>
        public bool Persist(string name = "")
        {
            try
            {
                // The target folder is resolved from Identity, so Identity should be set before
                // saving.
                var path = CustomJoinVmRepository.GetPathToConfigs(Identity);
                if (Directory.Exists(path) == false)
                {
                    Directory.CreateDirectory(path);
                }

                // An empty or whitespace name falls back to ConfigurationName. For example, with
                // name "" and ConfigurationName "Ridge" the file is Ridge.xml, while with name
                // "Copy" it is Copy.xml in the same folder.
                if (string.IsNullOrWhiteSpace(name))
                {
                    AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, Path.Combine(path, ConfigurationName + ".xml"));
                }
                else
                {
                    AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, Path.Combine(path, name + ".xml"));
                }    
            }
            catch
            {
                // Any exception from creating the folder or serializing is swallowed and reported
                // only as false, so callers must check the return value.
                return false;
            }
            return true;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ICommand NewItemCommand
        {
            get
            {
                if (this._newItemCommand == null)
                {
                    // The second lambda becomes the command's can-execute check, so the UI can
                    // only run the action while that predicate holds.
                    this._newItemCommand = new RelayCommandWithRS(param => this.AddNewItem(), param => this.CanAddNewItem());
                }
                return this._newItemCommand;
            }
        }

        public ICommand RemoveItemCommand
        {
            get
            {
                if (this._removeItemCommand == null)
                {
                    this._removeItemCommand = new RelayCommandWithRS(param => this.RemoveItem(), param => this.CanRemoveItem());
                }
                return this._removeItemCommand;
            }
        }

        public ICommand MoveItemUpCommand
        {
            get
            {
                if (this._moveItemUpCommand == null)
                {
                    this._moveItemUpCommand = new RelayCommandWithRS(param => this.MoveItemUp(), param => this.CanMoveItemUp());
                }
                return this._moveItemUpCommand;
            }
        }

        public ICommand MoveItemDownCommand
        {
            get
            {
                if (this._moveItemDownCommand == null)
                {
                    this._moveItemDownCommand = new RelayCommandWithRS(param => this.MoveItemDown(), param => this.CanMoveItemDown());
                }
                return this._moveItemDownCommand;
            }
        }

        public bool IsWallReinforcementEnviroment
        {
            get => _isWallReinforcementEnviroment; set => _isWallReinforcementEnviroment = value;
        }

        private bool CanAddNewItem()
        {
            // New items can always be added
            return true;
        }

        private bool CanRemoveItem()
        {
            // Only remove if an item is selected
            return IsAnyItemSelected();
        }

        /// <summary>
        /// GetSelectedItemIndex returns -1 when nothing is selected, so the &gt; 0 test alone also
        /// rules out having no selection.
        /// </summary>
        private bool CanMoveItemUp()
        {
            // Only move up if an item is selected and it's not the first item
            return GetSelectedItemIndex() > 0;
        }

        /// <summary>
        /// With 3 items and the last one selected, index 2 is not less than 2, so moving down is
        /// disabled.
        /// </summary>
        private bool CanMoveItemDown()
        {
            // Only move down if an item is selected and it's not the last item
            return IsAnyItemSelected() && GetSelectedItemIndex() < Items.Count - 1;
        }

        private void AddNewItem()
        {
            // Add a new item to the collection with some data
            var newItem = new ItemInJoinVm();
            // A null Identity falls through ?? to false, so a plain item without trimmer data or a
            // preset position is added.
            if (this.Identity?.IsTrimmer() ?? false)
            {
                newItem.TrimmerData = new TrimmerData();
            }
            if (this.Identity?.IsRidgeLikeWithTwoPredefinedPositions() ?? false)
            {
                newItem.Position = JoinItemPossition.ExternalSide1;
            }
            Items.Add(newItem);
        }

        private void RemoveItem()
        {
            // Get the index of the selected item and remove it from the collection
            int selectedItemIndex = GetSelectedItemIndex();
            // This guard matters because RemoveAt(-1) would throw when no item is selected.
            if (selectedItemIndex != -1)
            {
                Items.RemoveAt(selectedItemIndex);
            }
        }

        private void MoveItemUp()
        {
            // Move the selected item up in the collection
            if (CanMoveItemUp())
            {
                // The move methods recheck their Can* condition, so a direct call with no valid
                // selection does nothing.
                int selectedItemIndex = GetSelectedItemIndex();
                // The prefix decrement gives the target slot, so selected index 2 moves to 1. The
                // item keeps its IsSelectedInUI flag, so the selection follows it.
                Items.Move(selectedItemIndex, --selectedItemIndex);
            }
        }

        private void MoveItemDown()
        {
            // Move the selected item down in the collection
            if (CanMoveItemDown())
            {
                int selectedItemIndex = GetSelectedItemIndex();
                // The prefix increment gives the target slot, so selected index 0 moves to 1.
                Items.Move(selectedItemIndex, ++selectedItemIndex);
            }
        }

        private bool IsAnyItemSelected()
        {
            // Check if any item is selected
            return GetSelectedItemIndex() != -1;
        }

        /// <summary>
        /// If several items are flagged, only the first counts, so remove and move act on the
        /// topmost flagged item.
        /// </summary>
        private int GetSelectedItemIndex()
        {
            // Get the index of the selected item
            for (var itemIndex = 0; itemIndex < Items.Count; ++itemIndex)
            {
                if (Items[itemIndex].IsSelectedInUI == true)
                {
                    return itemIndex;
                }
            }
            return -1;
        }
    }
}
