  /*
   * Manages the list of measure configurations shown in a tree-configuration window and keeps the
   * selected configuration's rule order in step with the tree. The configuration list is loaded
   * lazily from a repository on first read, and an initial selection is chosen through a provider.
   * Each change of selection first writes the tree's current rule order back into the outgoing
   * configuration, then publishes the new selection through the event aggregator. Save, save-as,
   * rename, delete and create commands write through the repository and keep the in-memory list in
   * step with it. Bindings and commands are attached to the view only once, when it first loads.
   */
  using BelveTra.CollectionExtensions;
  using BelveTra.CommonControls.UI.MessageBoxEx;
  using BelveTra.CommonControls.UI.TreeConfiguration;
  using BelveTra.Common.ValueProviders.Interfaces;
  using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
  using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
  using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
  using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Events;
  using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
  using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.MessageViewModels;
  using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views.MessageView;
  using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
  using BelveTra.Revit.FramingDimensioning.Common.Factories;
  using BelveTra.Revit.FramingDimensioning.Common.Providers;
  using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views;  
  using BelveTra.Revit.WPFStyles.Base;  
  using BelveTra.Utilities.AppDomainUtils;  
  using Prism.Events;  
  using System;  
  using System.Collections.Generic;  
  using System.Collections.ObjectModel;  
  using System.Linq;  
  using System.Windows;  
  using System.Windows.Controls;  
  using System.Windows.Controls.Primitives;  
  using System.Windows.Data;  
  
  namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels  
  {  
      public class TreeConfigurationSelectionViewModel : ViewModelFirstBase<TreeConfigMainWindow>
    {
        /// <summary>
        /// Held as a field rather than fixed, because ChangeRepository can swap it at runtime.
        /// </summary>
        private IRepository<MeasureConfiguration> _measureConfigRepository;
        private IEventAggregator _eventAggregator;
        private TreeViewModel _treeViewModel;
        /// <summary>
        /// Decides which configuration is selected first after the list is loaded; it can be
        /// replaced through ChangeInitialConfigProvider.
        /// </summary>
        private ICollectionItemProvider<MeasureConfigurationWrapper> _initialConfigProvider;
        private MeasureConfigurationWrapper _selectedMeasureConfiguration;
        /// <summary>
        /// Cache behind MeasureConfigurations; null means the list must be rebuilt from the
        /// repository on the next read.
        /// </summary>
        private ObservableCollection<MeasureConfigurationWrapper> _measureConfigurations;
        private IFactory<MeasureConfiguration, string> _measureConfigurationFactory;
        /// <summary>
        /// Passed into every wrapper this class creates for the list.
        /// </summary>
        private bool _displayFullTextNoteSetting;
        public TreeConfigurationSelectionViewModel(TreeConfigMainWindow view,  
                                                   TreeViewModel treeViewModel,  
                                                   ConfigurationSettingsMainViewModel configurationSettingsMainViewModel,  
                                                   IRepository<MeasureConfiguration> measureConfigRepository,  
                                                   ICollectionItemProvider<MeasureConfigurationWrapper> initialConfigProvider,  
                                                   IFactory<MeasureConfiguration, string> measureConfigurationFactory,  
                                                   IEventAggregator eventAggregator,  
                                                   bool displayFullTextNoteSetting)  
            : base(view)  
        {  
            _displayFullTextNoteSetting = displayFullTextNoteSetting;  
            _measureConfigRepository = measureConfigRepository;
            _initialConfigProvider = initialConfigProvider;
            _eventAggregator = eventAggregator;  
            _treeViewModel = treeViewModel;  
            _measureConfigurationFactory = measureConfigurationFactory;  
            ConfigurationSettingsMainViewModel = configurationSettingsMainViewModel;  
  
            // Runs only after every dependency field is assigned, because Initialize builds the
            // commands and the event handler that use them.
            Initialize();  
        }  
  
        public MeasureConfigurationWrapper SelectedMeasureConfiguration  
        {  
            get { return _selectedMeasureConfiguration; }  
            // The tree order is saved into the previously selected model before the field changes;
            // otherwise the edits would be written into the newly selected configuration.
            set  
            {  
                SaveSelecteConfigMeasureRuleOrder();  
                _selectedMeasureConfiguration = value;  
                // Raising PropertyChanged also triggers the handler added in InitializeHanlders,
                // which publishes the new selection when it isn't null.
                OnPropertyChanged();  
            }  
        }  
  
        public ObservableCollection<MeasureConfigurationWrapper> MeasureConfigurations  
        {  
            // Each read goes through GetConfigurations, so the first access loads the list and
            // picks a selection as a side effect.
            get { return GetConfigurations(); }  
        }  
  
        public ConfigurationSettingsMainViewModel ConfigurationSettingsMainViewModel { get; private set; }  
  
        public void ChangeRepository(IRepository<MeasureConfiguration> measureConfigRepository)  
        {  
            _measureConfigRepository = measureConfigRepository;  
            // Clearing the cache makes the next read of MeasureConfigurations reload from the new
            // repository and pick a selection again.
            _measureConfigurations = null; 
        }  
  
        public void ChangeInitialConfigProvider(ICollectionItemProvider<MeasureConfigurationWrapper> initialConfigProvider)  
        {  
            _initialConfigProvider = initialConfigProvider;  
        }  
  
        public RelayCommand SaveConfigCommand { get; private set; }  
  
        public RelayCommand SaveAsConfigCommand { get; private set; }  
  
        public RelayCommand DeleteConfigCommand { get; private set; }  
  
        public RelayCommand RenameConfigCommand { get; private set; }  
  
        public RelayCommand CreateNewConfigCommand { get; private set; }  
  
        public RelayCommand OpenConfigSettingsCommand { get; private set; }  
  
        private void ExecuteSaveConfigCommand(object obj)  
        {  
            // The tree order is copied into the model first, so the saved configuration matches
            // the tree as it currently looks.
            SaveSelecteConfigMeasureRuleOrder();  
            _measureConfigRepository.Save(SelectedMeasureConfiguration.Model);  
        }  
  
        private void ExecuteRenameConfigCommand(object obj)  
        {  
            var viewModel = new GetValueViewModel(_selectedMeasureConfiguration.Name);  
            var view = new GetValueView(viewModel, new ViewPositionInitializer());  
            var dialogResult = view.ShowDialog().Value;  
  
            if (dialogResult)  
            {  
                // A confirmation is asked for only when the new name exists both in the repository
                // and in the loaded list; if the user declines, nothing is changed.
                if (_measureConfigRepository.Get(viewModel.Value) != null && 
                    MeasureConfigurations.FindAllExt(x => x.Name == viewModel.Value)?.FirstOrDefault() != null 
                    && !MessageBoxAgaUtils.PickIfToAllowToOverwriteFile(viewModel.Value))
                {  
                    return;  
                }  
                
                // The entry under the old name is deleted before the rename, so the repository
                // doesn't keep both names.
                _measureConfigRepository.Delete(SelectedMeasureConfiguration.Model.Name);  
                // When the name has changed, any other list entry that already uses the new name
                // is dropped, so the list keeps one entry for that name.
                if (viewModel.Value != SelectedMeasureConfiguration.Name)
                {
                    RemoveIfExists(viewModel.Value);
                }
  
                SelectedMeasureConfiguration.Name = viewModel.Value;  
                // Saved again under the new name once the wrapper has been renamed.
                _measureConfigRepository.Save(SelectedMeasureConfiguration.Model);  
            }  
        }  
  
        private void ExecuteDeleteConfigCommand(object obj)  
        {  
            // Removes the entry from the repository and from the list, then selects the first
            // entry that remains.
            _measureConfigRepository.Delete(SelectedMeasureConfiguration.Model.Name);  
            MeasureConfigurations.Remove(SelectedMeasureConfiguration);  
            SelectedMeasureConfiguration = MeasureConfigurations.FirstOrDefault();  
        }  
  
        private bool CanExecuteDeleteConfigCommand(object obj)  
        {  
            // At least one configuration must always remain, so deleting is blocked while only one
            // exists.
            return MeasureConfigurations.Count > 1;  
        }  
  
        private void ExecuteSaveAsConfigCommand(object obj)  
        {
            var viewModel = new GetValueViewModel(_selectedMeasureConfiguration.Name);
            var view = new GetValueView(viewModel, new ViewPositionInitializer());  
            var dialogResult = view.ShowDialog().Value;  
  
            if(!dialogResult)  
            {  
                return;  
            }  
  
            // Uses the same overwrite confirmation as rename.
            if (_measureConfigRepository.Get(viewModel.Value) != null &&
                MeasureConfigurations.FindAllExt(x => x.Name == viewModel.Value)?.FirstOrDefault() != null
                && !MessageBoxAgaUtils.PickIfToAllowToOverwriteFile(viewModel.Value))
            {
                return;
            }

            SaveSelecteConfigMeasureRuleOrder();
            // The copy is built from the selected model after the tree order has been written into
            // it, so the new configuration carries the current rules.
            MeasureConfiguration measureConfig = Duplicate(SelectedMeasureConfiguration.Model, viewModel.Value);

            SaveConfigAsNew(measureConfig, viewModel.Value);
            // The saved configuration is read back from the repository and added to the list,
            // which makes it the selected entry.
            LoadNewMeasureConfiguration(viewModel.Value);  
        }  
  
        private void ExecuteCreateNewConfigCommand(object obj)  
        {  
            MeasureConfiguration measureConfig = _measureConfigurationFactory.Create(string.Empty);  
            // Picks a name that isn't in the list yet, for example "New Config (1)" when "New
            // Config" is already taken.
            measureConfig.Name = GetNonExestingName("New Config", MeasureConfigurations.Select(c => c.Name));  
            SaveConfigAsNew(measureConfig, measureConfig.Name);  
            // The new configuration is appended and selected, so the tree switches to it.
            AddNewConfig(measureConfig);  
        }  
  
        private void ExecuteOpenConfigSettingsCommand(object obj)  
        {  
            var settingsWindow = new ConfigurationSettingsMainView(ConfigurationSettingsMainViewModel, new ViewPositionInitializer());  
  
            // The window's settings are bound to an XML file only when this check on the
            // application domain returns true.
            if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())  
            {  
                BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(settingsWindow, "ConfigurationSettingsMainView.xml");
            }  
  
            settingsWindow.ShowDialog();  
        }  
  
        private void LoadNewMeasureConfiguration(string configurationName)  
        {  
            // Nothing is added if the repository returns no configuration for the name, because Do
            // only runs when a value is present.
            Maybe<MeasureConfiguration> newConfig = _measureConfigRepository.Get(configurationName);  
            newConfig.Do(config => AddNewConfig(config));  
        }  
  
        private void SaveConfigAsNew(MeasureConfiguration measureConfig, string newName)  
        {  
            // The selected model's name and ID are replaced only for the length of the save call
            // and then restored, so the selected entry keeps its own name and ID afterwards.
            string initName = SelectedMeasureConfiguration.Name;  
            Guid initId = SelectedMeasureConfiguration.Model.ID;  
  
            SelectedMeasureConfiguration.Model.Name = newName;  
            SelectedMeasureConfiguration.Model.ID = Guid.NewGuid();  
            _measureConfigRepository.Save(measureConfig);  
  
            SelectedMeasureConfiguration.Model.Name = initName;  
            SelectedMeasureConfiguration.Model.ID = initId;  
        }
        private ObservableCollection<MeasureConfigurationWrapper> GetConfigurations()  
        {  
            if (_measureConfigurations == null)  
            {  
                LoadConfigurations();  
                SelectInitialConfigration();
                // Re-evaluates the delete command whenever the list changes, so its enabled state
                // follows the rule of keeping at least one configuration; this needs
                // DeleteConfigCommand to exist already, which Initialize ensures.
                _measureConfigurations.CollectionChanged += (s, e) => DeleteConfigCommand.OnCanExecuteChanged(); 
            }  
  
            return _measureConfigurations;  
        }  
  
        private void LoadConfigurations()  
        {  
            // Each repository model is wrapped in the order the repository returns them.
            List<MeasureConfiguration> models = _measureConfigRepository.Get();  
            IEnumerable<MeasureConfigurationWrapper> wrappers = models.Select(
                                                                    m => new MeasureConfigurationWrapper(m, _displayFullTextNoteSetting));
            _measureConfigurations = new ObservableCollection<MeasureConfigurationWrapper>(wrappers);  
  
            // Reading MeasureConfigurations here doesn't reload, because the cache was assigned on
            // the line above.
            if (MeasureConfigurations.Count == 0)  
            {  
                // An empty repository gets a "Default Configuration" that is saved straight away,
                // so the list is never empty after loading.
                _measureConfigurations.Add(new MeasureConfigurationWrapper(_measureConfigurationFactory.Create("Default Configuration"), _displayFullTextNoteSetting));
                _measureConfigRepository.Save(MeasureConfigurations[0].Model);  
            }  
        }  
  
        public static void CreateDefaultConfig(IRepository<MeasureConfiguration> measureConfigRepository, IFactory<MeasureConfiguration, string> measureConfigurationFactory)  
        {  
            // Creates and saves a "Default Configuration" without needing an instance; this
            // wrapper is always created with true for the full-text-note setting.
            var wrapper = new MeasureConfigurationWrapper(measureConfigurationFactory.Create("Default Configuration"), true);  
            measureConfigRepository.Save(wrapper.Model);  
        }  
  
        private void SelectInitialConfigration()  
        {  
            MeasureConfigurationWrapper initialConfig = _initialConfigProvider.Provide(MeasureConfigurations);
            // Falls back to the first configuration when the provider returns null.
            SelectedMeasureConfiguration = initialConfig ?? MeasureConfigurations.FirstOrDefault();  
        }  
  
        private void SaveSelecteConfigMeasureRuleOrder()  
        {  
            // Nothing is written while the tree has no nodes or no configuration is selected; this
            // also covers the first selection, which happens during loading.
            if(_treeViewModel.TreeNodeViewModel.TreeNodes.Count == 0)  
            {  
                return;  
            }  
  
            if (_selectedMeasureConfiguration == null)  
            {  
                return;  
            }  
  
            // Every tree node's data is treated as a MeasureRuleWrapper, and the rules are
            // flattened in node order, so the order of the saved rules follows the order of the
            // tree nodes.
            SelectedMeasureConfiguration.Model.Rules =  
                _treeViewModel.TreeNodeViewModel.TreeNodes.SelectMany(d => ((MeasureRuleWrapper)d.Data).GetRules()).ToList();  
        }  
  
        private void AddNewConfig(MeasureConfiguration config)  
        {  
            // An entry with the same name is replaced rather than duplicated.
            RemoveIfExists(config?.Name);  
            MeasureConfigurations.Add(new MeasureConfigurationWrapper(config, _displayFullTextNoteSetting));
            // The new wrapper is selected, so the selection setter saves the old tree order and
            // publishes the change.
            SelectedMeasureConfiguration = MeasureConfigurations.Last();  
        }  
  
        /// <summary>
        /// Only the first match is removed; the removal uses the cache field directly, which
        /// MeasureConfigurations has already loaded on the line above.
        /// </summary>
        private void RemoveIfExists(string name)  
        {  
            MeasureConfigurationWrapper wrapperWithName = MeasureConfigurations.FindAllExt(x => x.Name == name)?.FirstOrDefault();  
            if (wrapperWithName != null)  
            {  
                _measureConfigurations.Remove(wrapperWithName);  
            }  
        }  
  
        /// <summary>
        /// Adds " (n)" with n counting up from 1 until the name is free; for example, with "New
        /// Config" and "New Config (1)" taken, the result is "New Config (2)". The name is returned
        /// unchanged if it isn't taken.
        /// </summary>
        public static string GetNonExestingName(string initialName, IEnumerable<string> availableNames)  
        {  
            HashSet<string> availableNamesHash = availableNames.ToHashSetExt();  
            string name = initialName;  
  
            int index = 1;  
  
            while (availableNamesHash.Contains(name))  
            {  
                name = initialName + string.Format(" ({0})", index++);  
            }  
  
            return name;  
        }  
  
        private MeasureConfiguration Duplicate(MeasureConfiguration configToCopy, string configName)  
        {  
            // The name is passed to the factory and then assigned again, so the copy has the
            // requested name whatever the factory set.
            MeasureConfiguration copied = _measureConfigurationFactory.Create(configName);  
            copied.Name = configName;  
            copied.Settings = configToCopy.Settings;  
            copied.Rules = configToCopy.Rules;  
  
            return copied;  
        }  
        /// <summary>
        /// Commands must exist before the view is set up and before the list is loaded, because
        /// both refer to them.
        /// </summary>
        private void Initialize()  
        {  
            InitializeHanlders();  
            InitializeCommands();  
            SubscribeEvents();  
            InitializeView();  
        }  
  
        private void InitializeHanlders()  
        {  
            PropertyChanged += (s, e) => {
                // Only a non-null selection is published, so clearing the selection doesn't notify
                // subscribers.
                if (e.PropertyName == nameof(SelectedMeasureConfiguration) && SelectedMeasureConfiguration != null)  
                {  
                    _eventAggregator.GetEvent<MeasureConfigurationChangeEvent>().Publish(SelectedMeasureConfiguration);
                }  
            };  
        }  
  
        private void InitializeCommands()  
        {  
            SaveConfigCommand = new RelayCommand(ExecuteSaveConfigCommand);  
            SaveAsConfigCommand = new RelayCommand(ExecuteSaveAsConfigCommand);  
            DeleteConfigCommand = new RelayCommand(ExecuteDeleteConfigCommand, CanExecuteDeleteConfigCommand);  
            RenameConfigCommand = new RelayCommand(ExecuteRenameConfigCommand);  
            CreateNewConfigCommand = new RelayCommand(ExecuteCreateNewConfigCommand);  
            OpenConfigSettingsCommand = new RelayCommand(ExecuteOpenConfigSettingsCommand);  
        }  
  
        private void SubscribeEvents()  
        {  
        }  
  
        private void InitializeView()  
        {  
            InitializeButtons();  
            SetTemplates();  
            // Bindings and commands wait for the Loaded event; setting the ItemsSource binding is
            // what triggers the first load of the configuration list.
            View.Loaded += View_Loaded;  
        }  
  
        private void SetTemplates()  
        {  
            // The item template is taken from the view's resources by key and applied to the
            // configuration combo box.
            View.cbConfigsA.ItemTemplate = (DataTemplate)View.Resources["ConfigurationItemTemplate"];  
        }  
  
        private void SetBindings()  
        {  
            // Both bindings use this object as their source, so the combo box's items and its
            // selected item follow MeasureConfigurations and SelectedMeasureConfiguration.
            var configBinding = new Binding();  
            var selectedConfigBinding = new Binding();  
  
            configBinding.Source = this;  
            selectedConfigBinding.Source = this;  
  
            configBinding.Path = new PropertyPath(nameof(MeasureConfigurations));  
            selectedConfigBinding.Path = new PropertyPath(nameof(SelectedMeasureConfiguration));  
  
            BindingOperations.SetBinding(View.cbConfigsA, ItemsControl.ItemsSourceProperty, configBinding);  
            BindingOperations.SetBinding(View.cbConfigsA, Selector.SelectedItemProperty, selectedConfigBinding);  
        }  
  
        private void SetCommands()  
        {  
            // Connects each menu item and button to its command; these are the controls through
            // which the user can run the commands.
            View.TreeConfigSaveAsMenuItem.Command = SaveAsConfigCommand;  
            View.btSaveA.Command = SaveConfigCommand;  
            View.TreeConfigDeleteMenuItem.Command = DeleteConfigCommand;  
            View.TreeConfigRenameMenuItem.Command = RenameConfigCommand;  
            View.btCommonSettings.Command = OpenConfigSettingsCommand;  
            View.TreeConfigCreateNewMenuItem.Command = CreateNewConfigCommand;  
        }  
  
        private void InitializeButtons()  
        {  
            // Both controls are made visible in code when the view is set up.
            View.btCommonSettings.Visibility = Visibility.Visible;  
            View.TreeConfigCreateNewMenuItem.Visibility = Visibility.Visible;  
        }  
  
        private void View_Loaded(object sender, RoutedEventArgs e)  
        {  
            // The handler unsubscribes itself, so bindings and commands are set only once even if
            // the view loads again.
            View.Loaded -= View_Loaded;  
  
            SetBindings();  
            SetCommands();  
        }  
    }  
}
