/*
 * Holds one custom framing join configuration, meaning an ordered list of join items plus a name
 * and GUID, and exposes it to a WPF editor through change notifications and lazily built commands.
 * The item commands add, remove and reorder entries in Items; the selected entry is whichever item
 * has its IsSelectedInUI flag set. The configuration commands convert this object into a stored
 * type configuration and write it through the repository found for Identity. Stored copies are
 * matched to this object by GUID. After each such change the list-changed callback runs, and a
 * JoinDatabaseConfigurationChanged event is published when an event aggregator is set. The query
 * methods read values for placement, such as the first family symbol, a side width and the total
 * beam count, and return null or 0 when reading fails.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using BelveTra.CommonControls.UI.GetValueViews;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model.Database;
using System.Windows;
using Prism.Events;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    public class CustomConnectionBaseBase : INotifyPropertyChanged
    {
        private CustomJoinTypeIdentity _identity;
        private string _ohMYGodHack;
        private System.Windows.Input.ICommand _newItemCommand;
        private System.Windows.Input.ICommand _removeItemCommand;
        private System.Windows.Input.ICommand _moveItemUpCommand;
        private System.Windows.Input.ICommand _moveItemDownCommand;
        private System.Windows.Input.ICommand _saveToTypeConfigurationCommand;
        private System.Windows.Input.ICommand _saveAsToTypeConfigurationCommand;
        private System.Windows.Input.ICommand _renameConfigurationCommand;
        private System.Windows.Input.ICommand _deleteConfigurationCommand;

        /// <summary>
        /// Excluded from XML serialization. Invoked by OnConfigurationListChanged after every save,
        /// save-as, rename or delete that changes the stored list.
        /// </summary>
        [XmlIgnore]
        public WeakAction RaiseConfigurationListChangedEvent;

        #region MVVM property declarations
        /// <summary>
        /// Optional; when null, the save, save-as and rename actions still write to disk but
        /// publish no JoinDatabaseConfigurationChanged event.
        /// </summary>
        [XmlIgnore]
        public Prism.Events.IEventAggregator _eventAggregator;
        #endregion


        [XmlIgnore]
        public bool IsConfigurationTypesValid { get; set; }

        [XmlIgnore]
        public string IsConfigurationTypesValidTooltip { get; set; }

        /// <summary>
        /// Recomputed on every read: the plain name when the types are valid, otherwise the name
        /// followed by a localized warning in square brackets.
        /// </summary>
        [XmlIgnore]
        public string ConfigurationNameWithMessage
        {
            get
            {
                if (IsConfigurationTypesValid)
                {
                    return ConfigurationName;
                }
                else
                    return ConfigurationName + " [" + Localization.GetString("warningSomeTypesNotFoundInCurrentProject") + "]";
            }
        }

        /// <summary>
        /// Order matters because the move commands reorder this list and the first-item queries
        /// read from its front. Assigning a new list raises a change notice for Items.
        /// </summary>
        public ObservableCollectionEx<CustomJoinItemWithType> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }
        private ObservableCollectionEx<CustomJoinItemWithType> _items = new ObservableCollectionEx<CustomJoinItemWithType>();

        public string ConfigurationName
        {
            get => _configurationName;
            set
            {
                _configurationName = value;
                OnPropertyChanged(nameof(ConfigurationName));
            }
        }
        private string _configurationName = "";

        /// <summary>
        /// A fresh GUID is made for each new instance; a deserialized value replaces it. Delete,
        /// rename and CanDeleteConfiguration find the stored copy by comparing this value.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public bool LinkWithConfiguration { get; set; }

        /// <summary>
        /// Built lazily on the first read from ConnectionType and the wood-tool flag, then cached.
        /// ConnectionType must therefore be set before Identity is first read, or the identity
        /// keeps the default F type. CanAddNewItem and AddNewItem's trimmer check read the backing
        /// field, so before this getter has run they see null and take their default branches.
        /// </summary>
        public CustomJoinTypeIdentity Identity
        {
            get
            {
                if (_identity == null)
                {
                    _identity = new CustomJoinTypeIdentity(ConnectionType, GLOBAL_STATE.IsWoodTool(), CustomJoinVmRepository.GetNoneConfigurationType());
                }

                return _identity;
            }
            set
            {
                _identity = value;
            }
        }

        /// <summary>
        /// Not serialized, so a deserialized instance starts with F until a caller sets it.
        /// </summary>
        [XmlIgnore]
        public WallJoinType ConnectionType { get; set; } = WallJoinType.F;

        public CustomConnectionBaseBase()
        {
        }

        #region event raising
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Takes the first item's symbol for the given layer width. An empty list makes First
        /// throw, and the catch then returns null, as does any failure in GetSymbol.
        /// </summary>
        public FamilySymbol GetFirstSymbol(Document doc, double currentLayerWidth)
        {
            try
            {
                if (Items != null)
                {
                    return Items.First().TypeDefinition.GetSymbol(doc, currentLayerWidth);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Skips items whose Count is 0. For example, with counts 0, 2, 1 the second item's symbol
        /// is returned. It returns null if no item has a positive count, if that item has no type
        /// definition, or if the lookup throws.
        /// </summary>
        public FamilySymbol GetFirstSymbolWithCount(Document doc, double currentLayerWidth)
        {
            try
            {
                CustomJoinItemWithType itemWithCount = Items?.FirstOrDefault(x => x.JoinItemDefinition.Count > 0);
                if (itemWithCount?.TypeDefinition != null)
                {
                    return itemWithCount.TypeDefinition.GetSymbol(doc, currentLayerWidth);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// First with a predicate throws when no item has a positive count; the catch turns that
        /// case into 0, the same value used for a null list.
        /// </summary>
        public double GetFirstItemSideWidth(Document doc, double currentLayerWidth)
        {
            try
            {
                CustomJoinItemWithType itemWithCount = Items?.First(x => x.JoinItemDefinition.Count > 0);
                if (itemWithCount != null)
                {
                    return itemWithCount.GetItemSideWidth(doc, currentLayerWidth);
                }
            }
            catch { }

            return 0;
        }


        /// <summary>
        /// Adds up the Count of every item, so counts 2, 0 and 3 give 5. A null list or a null item
        /// definition throws inside Sum, and the method then returns 0.
        /// </summary>
        public int GetTotalBeamCount()
        {
            int count = 0;
            try
            {
                count = Items.Sum(x => x.JoinItemDefinition.Count);
            }
            catch { }

            return count;
        }

        /// <summary>
        /// Null, empty and whitespace-only names all give an empty string.
        /// </summary>
        public string GetConfigurationNameForMarking()
        {
            if (!string.IsNullOrWhiteSpace(ConfigurationName))
            {
                return ConfigurationName;
            }

            return "";
        }

        /// <summary>
        /// Returns true for a null or empty list. Otherwise every item must have a positive Count
        /// and a rotated position other than Center, so a single item with Count 0 makes the result
        /// false.
        /// </summary>
        public bool IsNonCenter()
        {
            if (Items != null && Items.Count > 0)
            {
                return Items.All(item => item.JoinItemDefinition.Count > 0 && item.JoinItemDefinition.RotatedPosition != JoinItemRotatedPositionType.Center);
            }

            return true;
        }


        #region Joint items buttons commands
        /// <summary>
        /// Each command is created on first access and cached, so bindings always receive the same
        /// instance. The second lambda is the can-execute check the UI uses to enable the button.
        /// </summary>
        public System.Windows.Input.ICommand NewItemCommand
        {
            get
            {
                if (_newItemCommand == null)
                {
                    _newItemCommand = new Revit.WPFStyles.Base.RelayCommandWithRS
                    (
                    param => AddNewItem(),
                    param => CanAddNewItem()
                    );
                }
                return _newItemCommand;
            }
        }
        public System.Windows.Input.ICommand RemoveItemCommand
        {
            get
            {
                if (_removeItemCommand == null)
                {
                    _removeItemCommand = new Revit.WPFStyles.Base.RelayCommandWithRS(
                    param => RemoveItem(),
                    param => CanRemoveItem()
                    );
                }
                return _removeItemCommand;
            }
        }
        public System.Windows.Input.ICommand MoveItemUpCommand
        {
            get
            {
                if (_moveItemUpCommand == null)
                {
                    _moveItemUpCommand = new Revit.WPFStyles.Base.RelayCommandWithRS
                    (
                    param => MoveItemUp(),
                    param => CanMoveItemUp()
                    );
                }
                return _moveItemUpCommand;
            }
        }
        public System.Windows.Input.ICommand MoveItemDownCommand
        {
            get
            {
                if (_moveItemDownCommand == null)
                {
                    _moveItemDownCommand = new Revit.WPFStyles.Base.RelayCommandWithRS
                    (
                    param => MoveItemDown(),
                    param => CanMoveItemDown()
                    );
                }
                return _moveItemDownCommand;
            }
        }
        #endregion

        #region Custom joint type buttons
        /// <summary>
        /// Both save commands use the same can-execute check, which requires only a non-blank
        /// ConfigurationName.
        /// </summary>
        public System.Windows.Input.ICommand SaveToTypeConfigurationCommand
        {
            get
            {
                if (_saveToTypeConfigurationCommand == null)
                {
                    _saveToTypeConfigurationCommand = new Revit.WPFStyles.Base.RelayCommandWithRS
                    (
                    param => SaveTypeConfiguration(),
                    param => CanSaveTypeConfiguration(true)
                    );
                }
                return _saveToTypeConfigurationCommand;
            }
        }
        public System.Windows.Input.ICommand SaveAsToTypeConfigurationCommand
        {
            get
            {
                if (_saveAsToTypeConfigurationCommand == null)
                {
                    _saveAsToTypeConfigurationCommand = new Revit.WPFStyles.Base.RelayCommandWithRS
                    (
                    param => SaveAsTypeConfiguration(),
                    param => CanSaveTypeConfiguration(false)
                    );
                }
                return _saveAsToTypeConfigurationCommand;
            }
        }
        public System.Windows.Input.ICommand RenameConfigurationCommand
        {
            get
            {
                if (_renameConfigurationCommand == null)
                {
                    _renameConfigurationCommand = new Revit.WPFStyles.Base.RelayCommandWithRS
                    (
                    param => RenameTypeConfiguration(),
                    param => CanRenameTypeConfiguration()
                    );
                }
                return _renameConfigurationCommand;
            }
        }
        public System.Windows.Input.ICommand DeleteConfigurationCommand
        {
            get
            {
                if (_deleteConfigurationCommand == null)
                {
                    _deleteConfigurationCommand = new Revit.WPFStyles.Base.RelayCommandWithRS
                    (
                    param => DeteteConfiguration(),
                    param => CanDeleteConfiguration()
                    );
                }
                return _deleteConfigurationCommand;
            }
        }
        #endregion

        #region Can execute commands

        /// <summary>
        /// Studs, when the two-rows setting is on and cripple ridges are not placed as studs, and
        /// noggings, when the one-row setting is on, are limited to two items: with one item the
        /// check passes, with two it fails. All other joins need only a non-null list.
        /// </summary>
        private bool CanAddNewItem()
        {
            if (_identity?.IsStud() == true && GLOBAL_SETTINGS.CustomStudsOnlyTwoRowsTwoCount && !_identity.IsCrippleRidgePlacesAsStud())
            {
                return Items != null && Items.Count < 2;
            }
            else if (_identity?.IsNogging() == true && GLOBAL_SETTINGS.CustomNoggingsOnlyOneRow)
            {
                return Items != null && Items.Count < 2;
            }

            return (Items != null);
        }

        /// <summary>
        /// Keeps at least one item, so a list with a single item cannot be reduced even if that
        /// item is selected.
        /// </summary>
        private bool CanRemoveItem()
        {
            return IsAnyItemSelected() && Items.Count > 1;
        }

        /// <summary>
        /// An index of -1 (no selection) also fails this test, so no separate selection check is
        /// needed.
        /// </summary>
        private bool CanMoveItemUp()
        {
            return GetSelectedItemIndex() > 0;
        }

        private bool CanMoveItemDown()
        {
            // The last item cannot move down: with 3 items and index 2 selected, 2 < 2 is false.
            return IsAnyItemSelected() && GetSelectedItemIndex() < Items.Count - 1;
        }

        private bool CanSaveTypeConfiguration(bool isSave)
        {
            bool hasName = !string.IsNullOrWhiteSpace(ConfigurationName);

            return hasName;
        }

        private bool CanRenameTypeConfiguration()
        {
            return true;
        }

        /// <summary>
        /// Looks up the repository on every can-execute query and enables delete only when a stored
        /// configuration has this object's GUID.
        /// </summary>
        private bool CanDeleteConfiguration()
        {
            var repo = CustomJoinVmRepository.GetCustomJoinRepository(Identity);
            var config = repo.Configurations.FirstOrDefault(x => x.Item.GUID == GUID);

            return config != null;
        }
        #endregion

        #region Button actions - modification of current data

        /// <summary>
        /// A new item copies its type definition and the choices of its type combo box from the
        /// first item in the list, so additions start with the same type as the list's head.
        /// Trimmer joins get fresh trimmer data, and ridge-like joins with two predefined positions
        /// start at ExternalSide1.
        /// </summary>
        protected virtual void AddNewItem()
        {
            CustomJoinItemWithType item = new CustomJoinItemWithType();

            if (_identity?.IsTrimmer() == true)
            {
                item.JoinItemDefinition.TrimmerData = new TrimmerData();
            }

            if (Identity?.IsRidgeLikeWithTwoPredefinedPositions() == true)
            {
                item.JoinItemDefinition.Position = JoinItemPossition.ExternalSide1;
            }

            if (Items.Count > 0)
            {
                CustomJoinItemWithType lastItemInList = Items.FirstOrDefault();
                if (lastItemInList != null)
                {
                    item.TypeDefinition = new SerializedTypeByDepth(lastItemInList.TypeDefinition);
                    item.ComboBoxRevitVMDataContext = new BelveTra.CommonControls.UI.ItemsSelection.ComboBoxRevitVM(lastItemInList.ComboBoxRevitVMDataContext.Items, item.TypeDefinition.TypeUID);
                }
            }

            Items.Add(item);
            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Repeats the single-item guard from CanRemoveItem, because the method can run without
        /// that check. With nothing selected nothing is removed, but the change notice is still
        /// raised.
        /// </summary>
        private void RemoveItem()
        {
            if (Items.Count() == 1)
            {
                return;
            }

            int itemIndex = GetSelectedItemIndex();

            if (itemIndex != -1)
            {
                Items.RemoveAt(itemIndex);
            }

            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// The pre-decrement gives the target index, so a selected index of 3 becomes Move(3, 2)
        /// and the item swaps places with the one above it.
        /// </summary>
        private void MoveItemUp()
        {
            if (CanMoveItemUp())
            {
                int index = GetSelectedItemIndex();
                Items.Move(index, --index);
            }

            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// The pre-increment gives the target, so index 1 becomes Move(1, 2).
        /// </summary>
        private void MoveItemDown()
        {
            if (CanMoveItemDown())
            {
                int index = GetSelectedItemIndex();
                Items.Move(index, ++index);
            }

            OnPropertyChanged(nameof(Items));
        }

        private bool IsAnyItemSelected()
        {
            return GetSelectedItemIndex() != -1;
        }

        /// <summary>
        /// Scans from the front and returns the first flagged item. If several are flagged the
        /// lowest index wins; if none are, it returns -1.
        /// </summary>
        private int GetSelectedItemIndex()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].JoinItemDefinition.IsSelectedInUI)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Deletes the stored file whose configuration has this GUID. The in-memory object is left
        /// as it is; only the list-changed callback signals the change.
        /// </summary>
        private void DeteteConfiguration()
        {
            var repo = CustomJoinVmRepository.GetCustomJoinRepository(Identity);
            var config = repo.Configurations.FirstOrDefault(x => x.Item.GUID == GUID);
            if (config != null)
            {
                config.FileInformation.Delete();
                OnConfigurationListChanged();
            }
        }

        /// <summary>
        /// Writes under the current data with an empty name argument. The list refresh and the
        /// event run only if the conversion returned a configuration.
        /// </summary>
        private void SaveTypeConfiguration()
        {
            var connectionToSave = CustomConnectionToConnectionWithTypesConverter.ConvertToTypeConfiguration(this);

            if (connectionToSave != null)
            {
                connectionToSave.Persist("");
                OnConfigurationListChanged();
                _eventAggregator?.GetEvent<JoinDatabaseConfigurationChanged>()?.Publish(this);
            }
        }

        /// <summary>
        /// The dialog starts with the current name. Invalid file names and cancelled dialogs end
        /// without writing anything, and any exception is swallowed.
        /// </summary>
        private void SaveAsTypeConfiguration()
        {
            var connectionToSave = CustomConnectionToConnectionWithTypesConverter.ConvertToTypeConfiguration(this);

            if (connectionToSave != null)
            {
                try
                {
                    string name = connectionToSave.ConfigurationName;
                    GetValue gv = new GetValue(false)
                    {
                        Title = @"Duplicate..",
                        labelValue = { Content = Localization.GetString("messageEnterConfigurationName") },
                        tbValue = { Text = name },
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };
                    bool? b = gv.ShowDialog();
                    if (b.HasValue && b.Value)
                    {
                        string newUserName = gv.tbValue.Text;
                        if (FileNameUtils.IsFileNameValid(newUserName, true))
                        {
                            // The copy is first written under the new name, then read back from
                            // disk. It gets a new GUID, is marked not predefined, and is written
                            // again. Only then does this object take the new name and GUID, so it
                            // now edits the duplicate.
                            connectionToSave.Persist(newUserName);
                            var repo = CustomJoinVmRepository.GetCustomJoinRepository(Identity);
                            var newConnection = repo.GetConfigurationFromDisk(newUserName);
                            if (newConnection != null)
                            {
                                newConnection.ConfigurationName = newUserName;
                                newConnection.GUID = Guid.NewGuid().ToString(); // we are duplicating..
                                newConnection.IsPedefinedConfig = false;
                                newConnection.Persist("");
                                OnConfigurationListChanged();
                                this.ConfigurationName = newUserName;
                                this.GUID = newConnection.GUID;
                                _eventAggregator?.GetEvent<JoinDatabaseConfigurationChanged>()?.Publish(this);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Rename is done as save-as followed by deletion of the old stored copy.
        /// </summary>
        private void RenameTypeConfiguration()
        {
            var connectionToSave = CustomConnectionToConnectionWithTypesConverter.ConvertToTypeConfiguration(this);

            if (connectionToSave != null)
            {
                try
                {
                    string name = connectionToSave.ConfigurationName;
                    GetValue gv = new GetValue(false)
                    {
                        Title = Localization.GetString("buttonRename"),
                        labelValue = { Content = Localization.GetString("messageEnterConfigurationName") },
                        tbValue = { Text = name },
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };

                    bool? b = gv.ShowDialog();
                    if (b.HasValue && b.Value == true)
                    {
                        string newUserName = gv.tbValue.Text;
                        if (FileNameUtils.IsFileNameValid(newUserName, true))
                        {
                            // The new copy is written and stamped with a new GUID before the old
                            // copy is removed, so at no point is neither copy on disk.
                            connectionToSave.Persist(newUserName);
                            var repo = CustomJoinVmRepository.GetCustomJoinRepository(Identity);
                            var newConnection = repo.GetConfigurationFromDisk(newUserName);
                            if (newConnection != null)
                            {
                                newConnection.ConfigurationName = newUserName;
                                newConnection.GUID = Guid.NewGuid().ToString(); // rename needs to change name and set again to old type and delete old type!! rename is actually save as and delete
                                newConnection.IsPedefinedConfig = false;
                                newConnection.Persist("");
                                // remove old
                                try
                                {
                                    // This object's GUID still holds the old value here. The
                                    // lookup must run before the GUID is reassigned below, or it
                                    // would find the new copy and delete that instead. A failed
                                    // delete is ignored, so the rename still completes.
                                    var repo1 = CustomJoinVmRepository.GetCustomJoinRepository(Identity);
                                    var config = repo1.Configurations.FirstOrDefault(x => x.Item.GUID == GUID);
                                    if (config != null)
                                    {
                                        config.FileInformation.Delete();
                                        OnConfigurationListChanged();
                                    }
                                }
                                catch { }

                                // Runs even when no old copy was found, so the list is refreshed
                                // at least once.
                                OnConfigurationListChanged();
                                this.ConfigurationName = newUserName;
                                this.GUID = newConnection.GUID;
                                _eventAggregator?.GetEvent<JoinDatabaseConfigurationChanged>()?.Publish(this);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Does nothing when no callback is assigned.
        /// </summary>
        private void OnConfigurationListChanged()
        {
            if (RaiseConfigurationListChangedEvent != null)
                RaiseConfigurationListChangedEvent.Execute();
        }
        #endregion
    }
}
