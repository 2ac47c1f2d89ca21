/*
 * Drives a WPF window for picking, saving, renaming, deleting and creating tagging configurations
 * that are kept in a file repository. The configuration list is loaded on first read of
 * TaggingConfigurations, which also picks the initial selection. Once the view first raises
 * Loaded, the list and the selection are bound to the combo box and the menu items and buttons are
 * tied to commands. Each time the selection is set, the rule order shown in the shared tree view
 * model is first written into the outgoing configuration. When the new selection is not null, it
 * is published through the Prism event aggregator.
 */
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.UI.MessageBoxEx;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views.MessageView;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.BaseUI;
using BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.MessageViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;

namespace BelveTra.Revit.SmartTags.TreeView
{
    public class TaggingTreeConfigurationSelectionViewModel : ViewModelFirstBase<TreeConfigMainWindow>
    {
        private ConfigurationFileRepository<TaggingConfiguration> _taggingConfigRepository;
        /// <summary>
        /// Stays null until GetConfigurations first runs, and that null check is what makes the
        /// load happen only once.
        /// </summary>
        private ObservableCollection<TaggingConfigurationWrapper> _taggingConfigurations;
        private TaggingConfigurationWrapper _selectedTaggingConfiguration;
        /// <summary>
        /// Its tree nodes' tabs give the rule order that SaveSelecteConfigTaggingRuleOrder writes
        /// into the selected configuration.
        /// </summary>
        private TaggingTreeViewModel _treeViewModel;

        private readonly IEventAggregator _eventAggregator;

        public TaggingTreeConfigurationSelectionViewModel(TreeConfigMainWindow view, TaggingTreeViewModel treeViewModel
            , ConfigurationFileRepository<TaggingConfiguration> taggingConfigRepository, IEventAggregator eventAggregator) : base(view)
        {
            _taggingConfigRepository = taggingConfigRepository;
            _treeViewModel = treeViewModel;
            _eventAggregator = eventAggregator;
            // Only sets up handlers, commands and the view here; no configuration is loaded until
            // something reads TaggingConfigurations.
            Initialize();
        }

        public TaggingConfigurationWrapper SelectedTaggingConfiguration
        {
            get => _selectedTaggingConfiguration;
            // The rule order is saved before the field changes, so the tree's order goes into the
            // configuration being left, not into the new one. PropertyChanged is raised even when
            // the value is the same, and InitializeHanlders turns it into a publish.
            set
            {
                SaveSelecteConfigTaggingRuleOrder();
                _selectedTaggingConfiguration = value;
                OnPropertyChanged(nameof(SelectedTaggingConfiguration));
            }
        }


        /// <summary>
        /// Every read goes through GetConfigurations, so the first reader, usually the binding,
        /// triggers the load and the initial selection.
        /// </summary>
        public ObservableCollection<TaggingConfigurationWrapper> TaggingConfigurations => GetConfigurations();

        public RelayCommand SaveConfigCommand
        {
            get;
            private set;
        }

        public RelayCommand SaveAsConfigCommand
        {
            get;
            private set;
        }

        public RelayCommand DeleteConfigCommand
        {
            get;
            private set;
        }

        public RelayCommand RenameConfigCommand
        {
            get;
            private set;
        }

        public RelayCommand CreateNewConfigCommand
        {
            get;
            private set;
        }

        public RelayCommand OkCommand
        {
            get;
            private set;
        }

        public RelayCommand CancelCommand
        {
            get;
            private set;
        }

        private void ExecuteSaveConfigCommand(object obj)
        {
            // Writes the tree's order into the model first, so the saved file matches what the
            // user sees in the tree.
            SaveSelecteConfigTaggingRuleOrder();
            _taggingConfigRepository.Save(SelectedTaggingConfiguration.Model);
        }

        private void ExecuteRenameConfigCommand(object obj)
        {
            var viewModel = new GetValueViewModel(_selectedTaggingConfiguration.Name);
            // All current names are passed as reserved values for the input dialog.
            viewModel.SetReservedValues(TaggingConfigurations.Select(x => x.Name).ToArray());

            GetValueView getValueView = new GetValueView(viewModel, new ViewPositionInitializer());
            var showDialogResult = getValueView.ShowDialog().Value;

            if (showDialogResult)
            {
                // The old file is deleted by the model's current name before the rename; deleting
                // after the rename would target the new name and leave the old file behind.
                _taggingConfigRepository.Delete(SelectedTaggingConfiguration.Model.Name);

                SelectedTaggingConfiguration.Name = viewModel.Value;

                _taggingConfigRepository.Save(SelectedTaggingConfiguration.Model);

                // Remembered so that SelectInitialConfigration picks this configuration the next
                // time the list is loaded.
                SmartTagsConfigManager.LastSelectedTaggingConfigName = SelectedTaggingConfiguration.Name;
            }
        }

        private void ExecuteDeleteConfigCommand(object obj)
        {
            // The command is enabled only when more than one configuration exists, so
            // FirstOrDefault below still finds one.
            _taggingConfigRepository.Delete(SelectedTaggingConfiguration.Model.Name);

            // This removal raises CollectionChanged, which re-queries CanExecute for this command.
            TaggingConfigurations.Remove(SelectedTaggingConfiguration);

            SelectedTaggingConfiguration = TaggingConfigurations.FirstOrDefault();
        }


        private void ExecuteSaveAsConfigCommand(object obj)
        {
            // No reserved names are set here, so an existing name can be typed; it is then
            // confirmed through the overwrite prompt below.
            var inputBoxViewModel = new GetValueViewModel(_selectedTaggingConfiguration.Name);

            GetValueView getValueView = new GetValueView(inputBoxViewModel, new ViewPositionInitializer());
            var showDialogResult = getValueView.ShowDialog().Value;

            if (!showDialogResult)
                return;

            var configInDatabase = _taggingConfigRepository.Get(inputBoxViewModel.Value);

            // Example: with "A" selected, the user enters "B", which is already stored; declining
            // the prompt stops here, and accepting saves a copy of A's rules under "B".
            if (configInDatabase != null && configInDatabase.HasValue)
                if (MessageBoxAgaUtils.PickIfToAllowToOverwriteFile(inputBoxViewModel.Value) == false)
                    return;

            var newRevitTaggingConfig = Duplicate(SelectedTaggingConfiguration.Model, inputBoxViewModel.Value);

            SaveConfigAsNew(newRevitTaggingConfig, inputBoxViewModel.Value);

            // Drops any wrapper already named "B", so the reloaded entry is the only one with that
            // name.
            var existingWrapper = TaggingConfigurations.FirstOrDefault(c => c.Name == inputBoxViewModel.Value);
            if (existingWrapper != null)
                TaggingConfigurations.Remove(existingWrapper);

            // Reads the saved copy back from the repository, then appends and selects it.
            LoadNewTaggingConfiguration(inputBoxViewModel.Value);
        }

        private void ExecuteCreateNewConfigCommand(object obj)
        {
            // Builds a name from "New Config" that differs from every existing configuration name.
            string newConfigName = TreeConfigurationSelectionViewModel.GetNonExestingName("New Config", TaggingConfigurations.Select(c => c.Name));

            TaggingConfiguration configuration = TaggingConfiguration.CreateDefault(newConfigName);

            SaveConfigAsNew(configuration, configuration.Name);

            AddNewConfig(configuration);
        }

        private void ExecutOkCommand(object obj)
        {
            ExecuteSaveConfigCommand(obj);
            // Saves the selected configuration before closing with a true result.
            CloseView(true);
        }

        private void ExecuteCancelCommand(object obj)
        {
            CloseView(false);
        }

        private bool CanExecuteDeleteConfigCommand(object obj)
        {
            // Keeps at least one configuration in the list.
            return TaggingConfigurations.Count > 1;
        }


        private void LoadNewTaggingConfiguration(string configurationName)
        {
            var taggingConfig = _taggingConfigRepository.Get(configurationName);

            // Do runs the lambda only when the lookup has a value, so a name that is not found
            // adds nothing.
            taggingConfig.Do(config => AddNewConfig(config));
        }

        private void SaveConfigAsNew(TaggingConfiguration taggingConfig, string newName)
        {
            // While taggingConfig is saved, the selected model briefly carries newName and a new
            // Guid. Its name and ID are restored afterwards, so the selected configuration keeps
            // its identity.
            string currentConfigName = SelectedTaggingConfiguration.Name;
            var currentCOnfigID = SelectedTaggingConfiguration.Model.ID;

            SelectedTaggingConfiguration.Model.Name = newName;
            SelectedTaggingConfiguration.Model.ID = Guid.NewGuid();
            // save revit tagging configuration as the one which was selected and the new name
            _taggingConfigRepository.Save(taggingConfig);

            // return the current configuration its ID and name
            SelectedTaggingConfiguration.Model.Name = currentConfigName;
            SelectedTaggingConfiguration.Model.ID = currentCOnfigID;
        }


        private ObservableCollection<TaggingConfigurationWrapper> GetConfigurations()
        {
            // Inside LoadConfigurations and SelectInitialConfigration, TaggingConfigurations calls
            // back into this method. The field is already set by then, so those calls just return
            // it and do not recurse.
            if (_taggingConfigurations == null)
            {
                LoadConfigurations();
                SelectInitialConfigration();

                // Subscribed after the initial fill, so later adds and removes keep the delete
                // command's enabled state current.
                _taggingConfigurations.CollectionChanged += (s, e) => DeleteConfigCommand.OnCanExecuteChanged();
            }

            return _taggingConfigurations;
        }

        private void LoadConfigurations()
        {
            var configurations = _taggingConfigRepository.Get();
            var wrappers = configurations.Select(m => new TaggingConfigurationWrapper(m));

            _taggingConfigurations = new ObservableCollection<TaggingConfigurationWrapper>(wrappers);

            // An empty repository gets a default configuration, which is saved at once, so the
            // list never starts empty.
            if (TaggingConfigurations.Count == 0)
            {
                _taggingConfigurations.Add(new TaggingConfigurationWrapper(TaggingConfiguration.CreateDefault("Default Configuration")));
                _taggingConfigRepository.Save(TaggingConfigurations[0].Model);
            }


            // Both setup calls run on every rule of every loaded configuration; AddNewConfig later
            // repeats only SetTagTypes.
            TaggingConfigurations.ForEachExt(x => x.Model.TaggingRules.ForEachExt(y => y.SetTagTypes()));
            TaggingConfigurations.ForEachExt(x => x.Model.TaggingRules.ForEachExt(y => y.SetTagElementFaceOffsetVisibility()));
        }

        private void SelectInitialConfigration()
        {
            var selectedConfig = TaggingConfigurations.FirstOrDefault(x => x.Name == SmartTagsConfigManager.LastSelectedTaggingConfigName);

            // Falls back to the first configuration when the remembered name is missing or no
            // longer matches.
            SelectedTaggingConfiguration = selectedConfig ?? TaggingConfigurations.FirstOrDefault();
        }

        private void SaveSelecteConfigTaggingRuleOrder()
        {
            // Returning early means an empty tree or a missing selection never overwrites the
            // stored rules.
            if (_treeViewModel.TreeNodeViewModel.TreeNodes.Count == 0)
                return;

            if (_selectedTaggingConfiguration == null)
                return;

            // Flattens the tabs node by node in order, casting each tab to
            // TaggingTreeViewTabViewModel; a tab of any other type throws. Example: node N1 with
            // tabs r1 and r2, then N2 with r3, gives [r1, r2, r3].
            SelectedTaggingConfiguration.Model.TaggingRules = _treeViewModel.TreeNodeViewModel.TreeNodes
                .SelectMany(d => d.TabsProvider.Select(x => ((TaggingTreeViewTabViewModel)x).Rule)).ToList();
        }

        private void AddNewConfig(TaggingConfiguration config)
        {
            var newRevitConfigWrapper = new TaggingConfigurationWrapper(config);

            newRevitConfigWrapper.Model.TaggingRules.ForEachExt(y => y.SetTagTypes());

            TaggingConfigurations.Add(newRevitConfigWrapper);

            // The wrapper was just appended, so Last() is the new configuration, and setting it
            // here publishes the change.
            SelectedTaggingConfiguration = TaggingConfigurations.Last();
        }

        private TaggingConfiguration Duplicate(TaggingConfiguration configToCopy, string configName)
        {
            var revitConfiguration = TaggingConfiguration.CreateDefault(configName);

            revitConfiguration.Name = configName;

            // The source's TaggingRules value is assigned directly; no new rule list is built.
            revitConfiguration.TaggingRules = configToCopy.TaggingRules;

            return revitConfiguration;
        }


        private void Initialize()
        {
            InitializeHanlders();
            InitializeCommands();

            // The combo box takes its item template from the view's own resources under
            // "ConfigurationItemTemplate".
            View.cbConfigsA.ItemTemplate = (DataTemplate)View.Resources["ConfigurationItemTemplate"];

            // Bindings and commands wait until the view has loaded, so the combo box and the menu
            // items are ready when they are attached.
            View.Loaded += View_Loaded;

            View.TreeConfigCreateNewMenuItem.Visibility = Visibility.Visible;
            View.btCommonSettings.Visibility = Visibility.Hidden;
        }


        private void InitializeHanlders()
        {
            PropertyChanged += (s, e) =>
            {
                // Only non-null selections are published, so subscribers always get a
                // configuration.
                if (e.PropertyName == nameof(SelectedTaggingConfiguration) && SelectedTaggingConfiguration != null)
                {
                    _eventAggregator.GetEvent<TaggingConfigurationChangeEvent>().Publish(SelectedTaggingConfiguration);
                }
            };
        }

        private void InitializeCommands()
        {
            SaveConfigCommand = new RelayCommand(ExecuteSaveConfigCommand);
            SaveAsConfigCommand = new RelayCommand(ExecuteSaveAsConfigCommand);
            // The only command with a can-execute check; the CollectionChanged handler refreshes
            // it.
            DeleteConfigCommand = new RelayCommand(ExecuteDeleteConfigCommand, CanExecuteDeleteConfigCommand);
            RenameConfigCommand = new RelayCommand(ExecuteRenameConfigCommand);
            CreateNewConfigCommand = new RelayCommand(ExecuteCreateNewConfigCommand);
            OkCommand = new RelayCommand(ExecutOkCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
        }


        private void SetBindings()
        {
            Binding configsBinding = new Binding();
            Binding selectedConfigBinding = new Binding();

            configsBinding.Source = this;
            selectedConfigBinding.Source = this;

            configsBinding.Path = new PropertyPath(nameof(TaggingConfigurations));
            selectedConfigBinding.Path = new PropertyPath(nameof(SelectedTaggingConfiguration));

            // This binding is the first read of TaggingConfigurations, so it is what loads the
            // list and picks the initial selection.
            BindingOperations.SetBinding(View.cbConfigsA,
                ItemsControl.ItemsSourceProperty, configsBinding);

            BindingOperations.SetBinding(View.cbConfigsA,
                Selector.SelectedItemProperty, selectedConfigBinding);

            // Routes the base class's Close event to CancelChanges, which stores the result and
            // closes the window.
            Close += CancelChanges;
        }

        private void SetCommands()
        {
            View.TreeConfigSaveAsMenuItem.Command = SaveAsConfigCommand;
            View.btSaveA.Command = SaveConfigCommand;
            View.TreeConfigDeleteMenuItem.Command = DeleteConfigCommand;
            View.TreeConfigRenameMenuItem.Command = RenameConfigCommand;
            View.TreeConfigCreateNewMenuItem.Command = CreateNewConfigCommand;

            View.buttonOk.Command = OkCommand;
            View.buttonCancel.Command = CancelCommand;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once, so bindings and commands are set only once even if Loaded
            // fires again.
            View.Loaded -= View_Loaded;

            SetBindings();
            SetCommands();
        }

        private void CancelChanges(bool save)
        {
            // Stores the result before closing, so whoever opened the window can read it
            // afterwards.
            ShowResult = save;
            View.Close();
        }
    }
}
