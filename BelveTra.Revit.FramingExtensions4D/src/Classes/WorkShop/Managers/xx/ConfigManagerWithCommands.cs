/*
 * Backs the WPF editor for a workshop configuration's list of assembly view entries. It exposes
 * commands that add, duplicate, delete and reorder entries, and commands that open the
 * dimensioning and tagging editors. Each command fetches the current configuration through
 * GetCurentConfig and edits its AssemblyViewsConfig.AssemblyViewConfigItems list in place. It then
 * calls RefreshAssemblyViews, which copies that list into the bound ASSEMBLY_VIEWS collection and
 * raises PropertyChanged. New entries pass through InitNewItemBeforeAdd, which borrows the
 * document and template lists from the list's first entry, and then through OnNewItemAdded. Most
 * steps sit inside empty catch blocks, so a failing command stops partway without any message.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    /// <summary>
    /// Adds WPF commands and change notification on top of ConfigManager, so a window can bind
    /// directly to the configuration being edited.
    /// </summary>
    public class ConfigManagerWithCommands : ConfigManager, INotifyPropertyChanged
    {
        /// <summary>
        /// Host callback that opens the dimensioning window. ShowEditDimensioning passes either a
        /// Tuple of a copied configuration list and a start index, or a plain template name string,
        /// and treats a true result as confirmation; false or null as the result means nothing is
        /// applied.
        /// </summary>
        public Func<bool, object, bool?> ShowDimensionigWindow;

        public string CurrentConfigFullPath
        {
            get
            {
                return _currentConfigFullPath;
            }
            set
            {
                _currentConfigFullPath = value;
            }
        }

        public string CurrentTemplateProjectFullPath
        {
            get
            {
                return _currentTemplateProjectFullPath;
            }
            set
            {
                _currentTemplateProjectFullPath = value;
            }
        }

        /// <summary>
        /// Both paths are read once from global helpers when the instance is created. The public
        /// properties above only wrap these fields and raise no change notification.
        /// </summary>
        public string _currentConfigFullPath = GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath();
        public string _currentTemplateProjectFullPath = Forms.SmartAssemblies.ConfigureRevitTemplateFilesConfig.GetTemplateFileIfExists();

        /// <summary>
        /// Column visibility and dynamic update settings are also loaded once at construction;
        /// later changes made elsewhere are not picked up unless the properties are set again.
        /// </summary>
        private SmartAssembliesWindowColumnVisibility _columnVisibility = SmartAssembliesWindowColumnVisibility.GetColumnVisibility();
        private AssembliesDynamicUpateSettings _dynamicUpateSettings = AssembliesDynamicUpateSettings.Get();

        /// <summary>
        /// Stays null until SetShowSTagsAction is called. While it is null the tagging button is
        /// hidden and EditTagging does nothing.
        /// </summary>
        private Action _showSTagsAction = null;

        public ConfigManagerWithCommands(Forms.MainWindow form, Document doc, string currentConfigurationName) : base(form, doc, currentConfigurationName)
        {
        }

        public ConfigManagerWithCommands(Forms.MainWindow form, Document doc, AssemblyViewInstanceConfig configurationInstance) : base(form, doc, configurationInstance)
        {
        }

        /// <summary>
        /// Raises no PropertyChanged, so a binding that has already read EditTaggingVisibility
        /// keeps showing Hidden until it reads the property again.
        /// </summary>
        public void SetShowSTagsAction(Action action)
        {
            _showSTagsAction = action;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private System.Collections.ObjectModel.ObservableCollection<AssemblyViewConfigItem> _ASSEMBLY_VIEWS;
        /// <summary>
        /// A snapshot copy of the configuration's item list, rebuilt by RefreshAssemblyViews.
        /// Adding to or removing from this collection does not change the underlying list, so edits
        /// must go through the list and then a refresh.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AssemblyViewConfigItem> ASSEMBLY_VIEWS
        {
            get
            {
                return _ASSEMBLY_VIEWS;
            }

            set
            {
                _ASSEMBLY_VIEWS = value;
            }
        }

        private ICommand _delete;
        /// <summary>
        /// Command objects are created lazily on first get and then reused; a set replaces the
        /// cached instance. Delete and Duplicate are enabled only while at least one entry is
        /// selected.
        /// </summary>
        public ICommand Delete
        {
            get
            {
                if (_delete == null)
                {
                    _delete = new RelayCommandWithRS(param => RemoveItem(), param => IsAnySelected(null));
                }
                return _delete;
            }
            set
            {
                _delete = value;
            }
        }

        private ICommand _duplicate;
        public ICommand Duplicate
        {
            get
            {
                if (_duplicate == null)
                {
                    _duplicate = new RelayCommandWithRS(param => DuplicateItem(), param => IsAnySelected(null));
                }
                return _duplicate;
            }
            set
            {
                _duplicate = value;
            }
        }

        private ICommand _moveDown;
        /// <summary>
        /// MoveDown and MoveUp are enabled only while some selected entry is not a sheet, so a
        /// selection made only of sheets cannot be reordered.
        /// </summary>
        public ICommand MoveDown
        {
            get
            {
                if (_moveDown == null)
                {
                    _moveDown = new RelayCommandWithRS(param => MoveItemDown(), param => IsAnySelectedNotSheet(null));
                }
                return _moveDown;
            }
            set
            {
                _moveDown = value;
            }
        }

        private ICommand _moveUp;
        public ICommand MoveUp
        {
            get
            {
                if (_moveUp == null)
                {
                    _moveUp = new RelayCommandWithRS(param => MoveItemUp(), param => IsAnySelectedNotSheet(null));
                }
                return _moveUp;
            }
            set
            {
                _moveUp = value;
            }
        }

        private ICommand _new;
        public ICommand New
        {
            get
            {
                if (_new == null)
                {
                    // A plain new entry starts with the Invalid view type unless the selection
                    // forces a sheet. OnNewItemAdded skips the uniqueness check for Invalid
                    // entries.
                    _new = new RelayCommandWithRS(param => AddNewItem(RevitAssemblyViewType.Invalid));
                }
                return _new;
            }
            set
            {
                _new = value;
            }
        }


        private ICommand _newSheet;
        public ICommand NewSheet
        {
            get
            {
                if (_newSheet == null)
                {
                    _newSheet = new RelayCommandWithRS(param => AddNewItem(RevitAssemblyViewType.Sheet));
                }
                return _newSheet;
            }
            set
            {
                _newSheet = value;
            }
        }


        private ICommand _newSchedule;
        public ICommand NewSchedule
        {
            get
            {
                if (_newSchedule == null)
                {
                    _newSchedule = new RelayCommandWithRS(param => AddNewItem(RevitAssemblyViewType.SingleCategorySchedule));
                }
                return _newSchedule;
            }
            set
            {
                _newSchedule = value;
            }
        }


        private ICommand _editDimensioning;
        public ICommand EditDimensioning
        {
            get
            {
                if (_editDimensioning == null)
                {
                    _editDimensioning = new RelayCommandWithRS(param => ShowEditDimensioning());
                }
                return _editDimensioning;
            }
            set
            {
                _editDimensioning = value;
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the button's layout space stays reserved while no
        /// tagging action is present.
        /// </summary>
        public System.Windows.Visibility EditTaggingVisibility
        {
            get => _showSTagsAction != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        private ICommand _editTagging;
        public ICommand EditTagging
        {
            get
            {
                if (_editTagging == null)
                {
                    _editTagging = new RelayCommandWithRS(param => ShowTagging());
                }
                return _editTagging;
            }
            set
            {
                _editTagging = value;
            }
        }

        private DefaultWorkShopmanager CURRENT_Config;
        /// <summary>
        /// Only RefreshAssemblyViews raises a change notification for this property; assigning it
        /// directly does not.
        /// </summary>
        public DefaultWorkShopmanager CurrentConfig
        {
            get
            {
                return CURRENT_Config;
            }
            set
            {
                CURRENT_Config = value;
            }
        }

        public AssembliesDynamicUpateSettings DynamicUpateSettings
        {
            get
            {
                return _dynamicUpateSettings;
            }
            set
            {
                _dynamicUpateSettings = value;
            }
        }

        public SmartAssembliesWindowColumnVisibility ColumnVisibility
        {
            get
            {
                return _columnVisibility;
            }
            set
            {
                _columnVisibility = value;
            }
        }

        /// <summary>
        /// Inserts a new entry just below the first selected entry, or appends it when nothing is
        /// selected. Settings are copied from the selection, and the view is then rebuilt.
        /// </summary>
        public void AddNewItem(RevitAssemblyViewType viewType = RevitAssemblyViewType.Invalid)
        {
            try
            {
                // The as cast gives null for any other manager type; the following dereference
                // then throws and the outer catch ends the command quietly.
                DefaultWorkShopmanager conf = GetCurentConfig() as DefaultWorkShopmanager;

                AssemblyViewConfigItem newItem = new AssemblyViewConfigItem(viewType, true, "NEW");

                // Find returns only the first selected entry in list order, so with several
                // entries selected the new one goes below the topmost.
                AssemblyViewConfigItem selectedItem = conf.AssemblyViewsConfig.AssemblyViewConfigItems.Find(delegate (AssemblyViewConfigItem x) { return x.IsSelected; });

                // The insertion slot is the one after the selection, and -1 means append. Example
                // with 3 entries: selection at 1 gives slot 2; selection at 2 gives 3, which
                // equals Count, so -1 is used and the entry is appended.
                int index = -1;
                try
                {
                    if (selectedItem != null)
                    {
                        index = conf.AssemblyViewsConfig.AssemblyViewConfigItems.IndexOf(selectedItem);
                        if (index + 1 == conf.AssemblyViewsConfig.AssemblyViewConfigItems.Count)
                        {
                            index = -1;
                        }
                        else
                        {
                            index++;
                        }
                    }
                }
                catch
                {

                }


                // A sheet entry is built instead when a sheet is selected or a sheet was asked
                // for, so a plain New with a sheet selected also produces a sheet.
                if (selectedItem is AssemblyViewSheetConfigItem || viewType == RevitAssemblyViewType.Sheet)
                {
                    newItem = new AssemblyViewSheetConfigItem(null, RevitAssemblyViewType.Sheet, true, "NEW", this.Doc);
                }

                AddNewItem(conf, newItem, index);
                if (selectedItem != null)
                {
                    // Settings are copied except when a sheet is selected and the request was not
                    // for a sheet. In that case the new sheet keeps its fresh defaults.
                    if (viewType == RevitAssemblyViewType.Sheet || selectedItem is AssemblyViewSheetConfigItem == false)
                    {
                        CopyFromSelected(selectedItem, newItem);
                    }
                }
                RefreshAssemblyViews();
                // Runs after RefreshAssemblyViews, because the private AddNewItem overload used
                // above does not call OnNewItemAdded itself.
                OnNewItemAdded(conf, newItem);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the dimensioning editor in one of two modes. When the configuration instance
        /// carries a list of dimension configurations, the window edits copies of that list,
        /// starting at the selected entry's configuration. Otherwise the window receives the name
        /// of the selected entry's dimensioning template.
        /// </summary>
        public void ShowEditDimensioning()
        {
            try
            {
                if (ShowDimensionigWindow != null)
                {
                    DefaultWorkShopmanager conf = GetCurentConfig() as DefaultWorkShopmanager;
                    // With no selected entry, templateName stays empty and templateIndex stays -1,
                    // so the window opens without a preselected template.
                    AssemblyViewConfigItem viewConfigItem = conf.AssemblyViewsConfig.AssemblyViewConfigItems.Find(new Predicate<AssemblyViewConfigItem>(x => x.IsSelected));

                    string templateName = "";
                    int templateIndex = -1;
                    List<SmartAssembliesSettingsVM> dimensionConfigurations = _configurationInstance != null ? _configurationInstance.DimensionConfigurations : null;

                    if (viewConfigItem != null)
                    {
                        if (dimensionConfigurations != null && dimensionConfigurations.Count > 0)
                        {
                            // Finds the list position whose GUID matches the selected entry's
                            // dimensioning GUID; FindIndex returns -1 when nothing matches.
                            templateIndex = dimensionConfigurations.FindIndex(dc => dc.GUID == viewConfigItem.DimensioningTemplate.DimensioningGUID.GUID);
                        }
                        else
                        {
                            try
                            {
                                // Name lookup for the second mode. Any failure while reading the
                                // template chain is swallowed and leaves templateName empty.
                                GuidAndName value = viewConfigItem.DimensioningTemplate.AllTemplates.FirstOrDefault(x => x.GUID == viewConfigItem.DimensioningTemplate.DimensioningGUID.GUID);
                                if (value != null)
                                {
                                    templateName = value.Name;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    bool? result = null;

                    if (dimensionConfigurations != null && dimensionConfigurations.Count > 0)
                    {
                        // The window works on copies, so a cancelled dialog leaves the stored
                        // configurations untouched.
                        var newDimensioninConfigs = CopyDimensioningConfigs();

                        // Clamps a missing match (-1) to 0 so the window opens on the first
                        // configuration. This also means the refresh block below never runs in
                        // this mode.
                        templateIndex = Math.Max(templateIndex, 0);

                        result = ShowDimensionigWindow(false, new Tuple<List<SmartAssembliesSettingsVM>, int>(newDimensioninConfigs, templateIndex));

                        if (result.Value == true)
                        {
                            // Clear followed by AddRange replaces the contents but keeps the same
                            // list instance, so any other holder of that list sees the edited
                            // configurations.
                            _configurationInstance.DimensionConfigurations.Clear();
                            _configurationInstance.DimensionConfigurations.AddRange(newDimensioninConfigs);
                        }
                    }
                    else
                    {
                        result = ShowDimensionigWindow(false, templateName);
                    }

                    // Because of the clamp above, templateIndex is still -1 only in the template
                    // name mode, so the refresh below follows only a confirmed name-based edit.
                    if (result != null && result.Value == true && templateIndex == -1)
                    {
                        // The dimensioning config cache is reloaded only when the framing
                        // dimensioning system is off.
                        if (!GLOBAL_SETTINGS.UseFramingDimensioningSystem)
                        {
                            SmartAssembliesCache.RefreshDimensioningConfigsCache(null);
                        }

                        ((GetCurentConfig() as DefaultWorkShopmanager)).AssemblyViewsConfig.SetAllDimensioningAndTaggingTemplates(this.Doc);
                        // Every entry first gets its dimensioning and tagging template lists
                        // reloaded from the document; the bound collection is then rebuilt so the
                        // grid shows them.
                        RefreshAssemblyViews();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs the host's tagging action, then reloads the template lists of all entries and
        /// rebinds. The action is assumed to return only after the tagging editor has closed.
        /// </summary>
        private void ShowTagging()
        {
            if (_showSTagsAction != null)
            {

                _showSTagsAction.Invoke();
                (GetCurentConfig() as DefaultWorkShopmanager).AssemblyViewsConfig.SetAllDimensioningAndTaggingTemplates(this.Doc);
                RefreshAssemblyViews();
            }
        }

        /// <summary>
        /// Copies each configuration with GetCopy, keeping the original order, so an index into the
        /// originals stays valid for the copies.
        /// </summary>
        private List<SmartAssembliesSettingsVM> CopyDimensioningConfigs()
        {
            var result = new List<SmartAssembliesSettingsVM>();

            foreach (var item in _configurationInstance.DimensionConfigurations)
            {
                result.Add(item.GetCopy());
            }

            return result;
        }

        public void CanDeleteExcecute2(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// CanExecute check for Delete and Duplicate. It returns false when nothing is selected and
        /// also when the configuration cannot be read, because the exception is caught.
        /// </summary>
        public bool IsAnySelected(object command)
        {
            try
            {

                if ((GetCurentConfig() as DefaultWorkShopmanager).AssemblyViewsConfig.AssemblyViewConfigItems.Any(x => x.IsSelected))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// CanExecute check for MoveUp and MoveDown. It is true when at least one selected entry
        /// has a view type other than Sheet.
        /// </summary>
        public bool IsAnySelectedNotSheet(object command)
        {
            try
            {
                if ((GetCurentConfig() as DefaultWorkShopmanager).AssemblyViewsConfig.AssemblyViewConfigItems.Any(x => x.IsSelected == true && x.AssemblieViewType != RevitAssemblyViewType.Sheet))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Copies the handler into a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Returns the current configuration after rebinding, or null when anything fails. Callers
        /// shown here ignore the return value.
        /// </summary>
        public DefaultWorkShopmanager RefreshAssemblyViews()
        {
            try
            {
                DefaultWorkShopmanager conf = GetCurentConfig() as DefaultWorkShopmanager;

                CurrentConfig = conf;
                OnPropertyChanged("CurrentConfig");

                // Raising the change once with null makes bound controls drop the old collection
                // before the new copy is assigned and announced.
                ASSEMBLY_VIEWS = null;
                OnPropertyChanged("ASSEMBLY_VIEWS");
                ASSEMBLY_VIEWS = new System.Collections.ObjectModel.ObservableCollection<AssemblyViewConfigItem>(conf.AssemblyViewsConfig.AssemblyViewConfigItems);

                OnPropertyChanged("ASSEMBLY_VIEWS");
                return conf;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Deletes every selected entry, but refuses when the selection consists only of sheets and
        /// the list holds exactly one sheet, so that last sheet cannot be removed on its own.
        /// </summary>
        public void RemoveItem()
        {
            try
            {
                bool deleteOk = true;
                try
                {
                    // All is true on an empty selection, so with nothing selected and one sheet
                    // present the delete is skipped; with more sheets, RemoveAll just removes
                    // nothing.
                    if ((GetCurentConfig() as DefaultWorkShopmanager).AssemblyViewsConfig.AssemblyViewConfigItems.FindAll(delegate (AssemblyViewConfigItem x) { return x.IsSelected; }).All(y => y.AssemblieViewType == RevitAssemblyViewType.Sheet))
                    {
                        // A selection that mixes the only sheet with other entries fails the All
                        // test above, so that sheet is deleted together with them.
                        if ((GetCurentConfig() as DefaultWorkShopmanager).AssemblyViewsConfig.AssemblyViewConfigItems.FindAll(x => x.AssemblieViewType == RevitAssemblyViewType.Sheet).Count == 1)
                        {
                            deleteOk = false;
                        }
                    }
                }
                catch
                {

                }

                // If the check above threw, deleteOk stays true and the delete goes ahead.
                if (deleteOk)
                {
                    (GetCurentConfig() as DefaultWorkShopmanager).AssemblyViewsConfig.AssemblyViewConfigItems.RemoveAll(x => x.IsSelected);

                    RefreshAssemblyViews();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Duplicates the first selected entry into the slot just below it, using the same slot
        /// rule as AddNewItem, and appends "1" to the view name (for example "Plan" becomes
        /// "Plan1"). This method has no catch of its own, so exceptions reach the command's caller.
        /// </summary>
        private void DuplicateItem()
        {
            DefaultWorkShopmanager conf = GetCurentConfig() as DefaultWorkShopmanager;

            AssemblyViewConfigItem selectedItem = conf.AssemblyViewsConfig.AssemblyViewConfigItems.Find(new Predicate<AssemblyViewConfigItem>(x => x.IsSelected));

            AssemblyViewConfigItem newItemForSearch = null;

            if (selectedItem != null)
            {
                int index = conf.AssemblyViewsConfig.AssemblyViewConfigItems.IndexOf(selectedItem);

                if (selectedItem is AssemblyViewSheetConfigItem)
                {
                    // Sheet entries are duplicated as AssemblyViewSheetConfigItem and inserted
                    // through AddNewItemSheet, which already calls OnNewItemAdded once.
                    var newSheetItem = new AssemblyViewSheetConfigItem(null,
                        selectedItem.AssemblieViewType, selectedItem.CreateView, selectedItem.ViewName + "1", this.Doc, null, selectedItem.CreateFreeView);

                    if (index + 1 == conf.AssemblyViewsConfig.AssemblyViewConfigItems.Count)
                    {
                        index = -1;
                    }
                    else
                    {
                        index++;
                    }

                    // The copy is inserted first and settings are copied afterwards, so
                    // CopyFromSelected overwrites the defaults that InitNewItemBeforeAdd set up.
                    AddNewItemSheet(conf, newSheetItem, index);
                    CopyFromSelected(selectedItem, newSheetItem);

                    newItemForSearch = newSheetItem;
                }
                else
                {
                    var newItem = new AssemblyViewConfigItem(selectedItem.AssemblieViewType, selectedItem.CreateView,
                        selectedItem.ViewName + "1", selectedItem.CreateFreeView);

                    if (index + 1 == conf.AssemblyViewsConfig.AssemblyViewConfigItems.Count)
                    {
                        index = -1;
                    }
                    else
                    {
                        index++;
                    }

                    AddNewItem(conf, newItem, index);
                    CopyFromSelected(selectedItem, newItem);

                    newItemForSearch = newItem;
                }
            }


            if (newItemForSearch != null)
            {
                // For sheets this is the second OnNewItemAdded call on the same entry. Its
                // unsubscribe-then-subscribe keeps a single handler.
                OnNewItemAdded(conf, newItemForSearch);
            }

            RefreshAssemblyViews();
        }

        /// <summary>
        /// Deep-copies each template object of the source entry via an XML round trip. It then
        /// reassigns the document references and available-template lists from the source, and the
        /// chosen ids only when copySettings is true. All callers here use the default true.
        /// </summary>
        private void CopyFromSelected(AssemblyViewConfigItem item, AssemblyViewConfigItem newItem, bool copySettings = true)
        {
            newItem.ViewTemplate = DuplicateObject(item.ViewTemplate);
            // The document link and the template list are taken from the source objects after the
            // copy, so both entries share the same list instances.
            newItem.ViewTemplate._doc = item.ViewTemplate._doc;
            newItem.ViewTemplate.AllViewTemplates = item.ViewTemplate.AllViewTemplates;
            if (copySettings)
            {
                newItem.ViewTemplate.ViewTemplateId = item.ViewTemplate.ViewTemplateId;
            }

            try
            {
                // The view type template is copied inside its own try; if that fails, the
                // remaining templates are still copied.
                newItem.ViewTypeTemplate = DuplicateObject(item.ViewTypeTemplate);
                newItem.ViewTypeTemplate.InitDocument(item.ViewTypeTemplate.GetDocument());
                newItem.ViewTypeTemplate.AllTemplates = item.ViewTypeTemplate.AllTemplates;
                if (copySettings)
                {
                    newItem.ViewTypeTemplate.RevitElementId = item.ViewTypeTemplate.RevitElementId;
                }
            }
            catch
            {
            }

            newItem.TaggingTemplate = DuplicateObject(item.TaggingTemplate);
            newItem.TaggingTemplate.AllTemplates = item.TaggingTemplate.AllTemplates;

            newItem.TagTemplate = DuplicateObject(item.TagTemplate);
            // The tag templates take their document from the source's ViewTemplate rather than
            // from their own source objects.
            newItem.TagTemplate._doc = item.ViewTemplate._doc;
            newItem.TagTemplate.AllTemplates = item.TagTemplate.AllTemplates;
            if (copySettings)
            {
                newItem.TagTemplate.TagTemplateId = item.TagTemplate.TagTemplateId;
            }

            newItem.TagTemplateSecond = DuplicateObject(item.TagTemplateSecond);
            newItem.TagTemplateSecond._doc = item.ViewTemplate._doc;
            newItem.TagTemplateSecond.AllTemplates = item.TagTemplateSecond.AllTemplates;
            if (copySettings)
            {
                newItem.TagTemplateSecond.TagTemplateId = item.TagTemplateSecond.TagTemplateId;
            }

            newItem.TagTemplateThird = DuplicateObject(item.TagTemplateThird);
            newItem.TagTemplateThird._doc = item.ViewTemplate._doc;
            newItem.TagTemplateThird.AllTemplates = item.TagTemplateThird.AllTemplates;
            if (copySettings)
            {
                newItem.TagTemplateThird.TagTemplateId = item.TagTemplateThird.TagTemplateId;
            }

            newItem.DimensioningTemplate = DuplicateObject(item.DimensioningTemplate);
            newItem.DimensioningTemplate.AllTemplates = item.DimensioningTemplate.AllTemplates;
            if (copySettings)
            {
                newItem.DimensioningTemplate.DimensioningGUID = item.DimensioningTemplate.DimensioningGUID;
            }

            try
            {
                // Title block id, name and UID are copied only when both entries are sheets; a
                // sheet created from a plain view entry keeps its own title block.
                if (newItem is AssemblyViewSheetConfigItem && item is AssemblyViewSheetConfigItem)
                {
                    AssemblyViewSheetConfigItem assemblyViewSheetConfigItem = item as AssemblyViewSheetConfigItem;
                    AssemblyViewSheetConfigItem assemblyViewSheetConfigItem2 = newItem as AssemblyViewSheetConfigItem;
                    assemblyViewSheetConfigItem2.TitleBlockID = assemblyViewSheetConfigItem.TitleBlockID;
                    assemblyViewSheetConfigItem2.TitleBlockName = assemblyViewSheetConfigItem.TitleBlockName;
                    assemblyViewSheetConfigItem2.TitleBlockUID = assemblyViewSheetConfigItem.TitleBlockUID;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clones through an XML serialize/deserialize round trip, so T must work with both
        /// serializers, and the result shares no object references with the input.
        /// </summary>
        public T DuplicateObject<T>(T obj)
        {
            string serializedMemberGraph = BelveTra.Revit.Extentions.Utilities.Serializer.SerializeXml(obj);

            T newObj = (T)BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(serializedMemberGraph, typeof(T), true);

            return newObj;
        }

        private void MoveItemDown()
        {
            try
            {
                DefaultWorkShopmanager conf = GetCurentConfig() as DefaultWorkShopmanager;

                // Only the first selected entry moves, one position per call.
                AssemblyViewConfigItem selectedItem = conf.AssemblyViewsConfig.AssemblyViewConfigItems.Find(new Predicate<AssemblyViewConfigItem>(x => x.IsSelected));

                if (selectedItem != null)
                {
                    int index = conf.AssemblyViewsConfig.AssemblyViewConfigItems.IndexOf(selectedItem);
                    // Post-increment: selectedIndex keeps the selected position and index becomes the
                    // slot below it, so the two entries swap. When the selected entry is last, the
                    // indexer throws and the catch leaves the list unchanged.
                    int selectedIndex = index++;
                    AssemblyViewConfigItem item = conf.AssemblyViewsConfig.AssemblyViewConfigItems[selectedIndex];
                    conf.AssemblyViewsConfig.AssemblyViewConfigItems[selectedIndex] = conf.AssemblyViewsConfig.AssemblyViewConfigItems[index];
                    conf.AssemblyViewsConfig.AssemblyViewConfigItems[index] = item;
                    RefreshAssemblyViews();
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
                DefaultWorkShopmanager conf = GetCurentConfig() as DefaultWorkShopmanager;

                AssemblyViewConfigItem selectedItem = conf.AssemblyViewsConfig.AssemblyViewConfigItems.Find(new Predicate<AssemblyViewConfigItem>(x => x.IsSelected));

                if (selectedItem != null)
                {
                    int index = conf.AssemblyViewsConfig.AssemblyViewConfigItems.IndexOf(selectedItem);
                    // Post-decrement: selectedIndex keeps the selected position and index becomes the
                    // slot above it. On the first entry index is -1, the indexer throws, and the
                    // catch leaves the list unchanged.
                    int selectedIndex = index--;
                    // Swaps the two entries through a temporary reference and then rebinds. When
                    // the index is out of range the swap never starts, so the list is never left
                    // half-swapped.
                    AssemblyViewConfigItem item = conf.AssemblyViewsConfig.AssemblyViewConfigItems[selectedIndex];
                    conf.AssemblyViewsConfig.AssemblyViewConfigItems[selectedIndex] = conf.AssemblyViewsConfig.AssemblyViewConfigItems[index];
                    conf.AssemblyViewsConfig.AssemblyViewConfigItems[index] = item;
                    RefreshAssemblyViews();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prepares the entry and then inserts it at index, or appends it when index is -1. Any
        /// failure, including preparation on an empty list, leaves the entry out of the list
        /// without notice.
        /// </summary>
        private void AddNewItem(DefaultWorkShopmanager c, AssemblyViewConfigItem newItem, int index = -1)
        {
            try
            {
                InitNewItemBeforeAdd(c, newItem);

                if (index != -1)
                {
                    c.AssemblyViewsConfig.AssemblyViewConfigItems.Insert(index, newItem);
                }
                else
                {
                    c.AssemblyViewsConfig.AssemblyViewConfigItems.Add(newItem);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same as the overload above, but it also runs OnNewItemAdded straight after the insert.
        /// </summary>
        private void AddNewItemSheet(DefaultWorkShopmanager c, AssemblyViewSheetConfigItem newItem, int index = -1)
        {
            try
            {
                InitNewItemBeforeAdd(c, newItem);

                if (index != -1)
                {
                    c.AssemblyViewsConfig.AssemblyViewConfigItems.Insert(index, newItem);
                }
                else
                {
                    c.AssemblyViewsConfig.AssemblyViewConfigItems.Add(newItem);
                }
                OnNewItemAdded(c, newItem);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Hooks the entry's PropertyChanged to the configuration's handler; removing the handler
        /// first prevents a double subscription when this runs twice for one entry.
        /// </summary>
        private void OnNewItemAdded(DefaultWorkShopmanager c, AssemblyViewConfigItem newItem)
        {
            try
            {
                newItem.PropertyChanged -= c.OnItemPropertyChanged;
                newItem.PropertyChanged += c.OnItemPropertyChanged;

                // Tagging templates are loaded from the tagging repository only when Smart
                // Assemblies mode is off.
                if (!GLOBAL_SETTINGS.IsSmartAssemblies)
                {
                    List<GuidAndName> tagConfigurationNames = TaggingRepository.GetAllTaggingConfigs(true);
                    newItem.SetAllTaggingTemplates(tagConfigurationNames);
                }

                if (newItem.AssemblieViewType != RevitAssemblyViewType.Invalid && this.Doc != null)
                {
                    // Runs the configuration-wide uniqueness check only for entries with a real
                    // view type and when a document is present; the result is not used here.
                    c.AssemblyViewsConfig.IsAllItemsUniquelyComparable(this.Doc, c.ConfigurationName);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Uses the list's first entry as the reference for the document and all available template
        /// lists, so the list must already contain an entry; First throws on an empty list.
        /// </summary>
        private static void InitNewItemBeforeAdd(DefaultWorkShopmanager c, AssemblyViewConfigItem newItem)
        {
            newItem.SetDoc(c.AssemblyViewsConfig.AssemblyViewConfigItems.First()._doc);
            newItem.ViewTemplate.SetAllViewTemplates(c.AssemblyViewsConfig.AssemblyViewConfigItems.First()._doc,
                c.AssemblyViewsConfig.AssemblyViewConfigItems.First().ViewTemplate.AllViewTemplates, 
                newItem.AssemblieViewType);

            try
            {
                // Wrapped separately so that a failure here still lets the tagging, tag and
                // dimensioning templates below be set up.
                newItem.ViewTypeTemplate.SetTemplates(c.AssemblyViewsConfig.AssemblyViewConfigItems.First().ViewTypeTemplate.AllTemplates, c.AssemblyViewsConfig.AssemblyViewConfigItems.First()._doc);

            }
            catch
            {
            }

            // Each missing template object is created before its available-template list is
            // assigned, so the setter calls below never run on a null template.
            if (newItem.TaggingTemplate == null)
            {
                newItem.TaggingTemplate = new TaggingConfigItem();
            }
            // Unlike the other lookups, this one takes the first entry that has a tagging
            // template, not simply the first entry; it throws when no entry has one.
            newItem.TaggingTemplate.AllTemplates = c.AssemblyViewsConfig.AssemblyViewConfigItems.First(x => x.TaggingTemplate != null).TaggingTemplate.AllTemplates;
            newItem.TaggingTemplate.SetAndCheckIfTagFamilyIdMismatchOnDocument();

            if (newItem.TagTemplate == null)
            {
                newItem.TagTemplate = new TagTemplateConfigItem();
            }
            newItem.TagTemplate.SetAllTemplates(c.AssemblyViewsConfig.AssemblyViewConfigItems.First().TagTemplate.AllTemplates, c.AssemblyViewsConfig.AssemblyViewConfigItems.First()._doc);

            if (newItem.TagTemplateSecond == null)
            {
                newItem.TagTemplateSecond = new TagTemplateConfigItem();
            }
            newItem.TagTemplateSecond.SetAllTemplates(c.AssemblyViewsConfig.AssemblyViewConfigItems.First().TagTemplateSecond.AllTemplates, c.AssemblyViewsConfig.AssemblyViewConfigItems.First()._doc);

            if (newItem.TagTemplateThird == null)
            {
                newItem.TagTemplateThird = new TagTemplateConfigItem();
            }
            newItem.TagTemplateThird.SetAllTemplates(c.AssemblyViewsConfig.AssemblyViewConfigItems.First().TagTemplateThird.AllTemplates, c.AssemblyViewsConfig.AssemblyViewConfigItems.First()._doc);

            if (newItem.DimensioningTemplate == null)
            {
                newItem.DimensioningTemplate = new DimensioningConfigItem();
            }
            // The dimensioning template gets only the list of available templates, without a
            // document.
            newItem.DimensioningTemplate.SetAllTemplates(c.AssemblyViewsConfig.AssemblyViewConfigItems.First().DimensioningTemplate.AllTemplates);
        }
    }
}
