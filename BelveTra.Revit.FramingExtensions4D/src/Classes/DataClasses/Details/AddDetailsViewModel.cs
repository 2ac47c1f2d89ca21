/*
 * View model for picking a details configuration by name. On construction it loads the names from
 * the repository and preselects the last-used name if it is still present. It then builds the OK,
 * Edit and Cancel commands and a handler that re-checks OK whenever the selection changes. Edit
 * stores the current choice as last used, runs the edit callback and reloads the names.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.WPFStyles.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class AddDetailsViewModel : ViewModelBaseForDetails
    {
        private readonly IGetRepositoryWithMaybe<string> _availableConfigurationRepository;
        private Action _editConfiguration;
        private Action<string> _setLastUsedConfiguration;
        private readonly IProvider<string> _lastUsedConfigProvider;

        private IEnumerable<string> _configurations;

        private string _selectedConfiguration;

        #region Constructors

        public AddDetailsViewModel(IGetRepositoryWithMaybe<string> availableConfigurationRepository, Action editConfiguration,
            Action<string> setLastUsedConfiguration, IProvider<string> lastUsedConfigProvider)
        {
            _availableConfigurationRepository = availableConfigurationRepository;
            _editConfiguration = editConfiguration;
            _lastUsedConfigProvider = lastUsedConfigProvider;
            _setLastUsedConfiguration = setLastUsedConfiguration;
            Initialize();
        }

        #endregion

        #region Commands

        public RelayCommand OkCommand { get; private set; }

        /// <summary>
        /// Closes with a true result; CanExecuteOkCommand keeps this from running while nothing is
        /// selected.
        /// </summary>
        private void ExecuteOkCommand(object obj)
        {
            CloseView(true);
        }

        /// <summary>
        /// OK stays disabled while SelectedConfiguration is null, which is the case when the
        /// repository returns no names.
        /// </summary>
        private bool CanExecuteOkCommand(object obj)
        {
            return SelectedConfiguration != null;
        }


        public RelayCommand EditCommand { get; private set; }

        private void ExecuteEditCommand(object obj)
        {
            // The current selection is saved first so that the reselection after the reload can
            // come back to it.
            _setLastUsedConfiguration(SelectedConfiguration);
            _editConfiguration();
            LoadAvailableConfigurations();
            // Takes the stored name if it is still in the reloaded list, otherwise the first name;
            // with an empty list nothing is selected and OK is disabled.
            SelectedLastUsed();
        }

        public RelayCommand CancelCommand { get; private set; }

        private void ExecuteCancelCommand(object obj)
        {
            CloseView(false);
        }

        #endregion



        public IEnumerable<string> Configurations
        {
            get
            {
                return _configurations;
            }
            set
            {
                _configurations = value;
                OnPropertyChanged(nameof(Configurations));
            }
        }

        public string SelectedConfiguration
        {
            get
            {
                return _selectedConfiguration;
            }
            set
            {
                _selectedConfiguration = value;
                OnPropertyChanged(nameof(SelectedConfiguration));
            }
        }

        /// <summary>
        /// For example, with names A and B and last-used B, B is selected; with last-used C, A is
        /// selected.
        /// </summary>
        private void SelectedLastUsed()
        {
            string lastUsedConfigName = _lastUsedConfigProvider.Provide();

            SelectedConfiguration = Configurations.Any(name => name == lastUsedConfigName) ? lastUsedConfigName : Configurations.FirstOrDefault();
        }



        /// <summary>
        /// Handlers are attached last because SelectedLastUsed already raises PropertyChanged for
        /// SelectedConfiguration. A handler attached earlier would call OnCanExecuteChanged on an
        /// OkCommand that is still null.
        /// </summary>
        private void Initialize()
        {
            LoadAvailableConfigurations();
            SelectedLastUsed();
            InitializeCommands();
            InitializeHandlers();
        }

        private void InitializeHandlers()
        {
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SelectedConfiguration))
                {
                    OkCommand.OnCanExecuteChanged();
                }
            };
        }

        private void LoadAvailableConfigurations()
        {
            // Asks the repository on every call, so configurations changed in the edit window show
            // up after Edit. The setter raises the change for the bound list.
            Configurations = _availableConfigurationRepository.Get();
        }

        private void InitializeCommands()
        {
            OkCommand = new RelayCommand(ExecuteOkCommand, CanExecuteOkCommand);
            EditCommand = new RelayCommand(ExecuteEditCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
        }
    }
}
