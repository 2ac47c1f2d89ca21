using System.Collections.ObjectModel;
using System.Linq;
using Ac.Mui;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    /// <summary>
    /// Dialog that picks one stored configuration by name; the last used one is selected first.
    /// The configurations can be edited in the tree window from here.
    /// </summary>
    public class ConfigurationSelectionMainViewModel : ViewModelBaseForDetails
    {
        private readonly IGetRepositoryWithMaybe<string> _configurationsRepository;
        // The provider of the tree window's MainTreeViewModel, typed by its base so that the
        // dialog's view model loads where WPF does not.
        private readonly IProvider<ViewModelBaseForDetails> _treeViewModelProvider;
        private string _selectedConfiguration;

        public ConfigurationSelectionMainViewModel(IGetRepositoryWithMaybe<string> configurationsRepository,
            IProvider<ViewModelBaseForDetails> treeViewModelProvider, IProvider<string> lastConfigurationProvider)
        {
            _configurationsRepository = configurationsRepository;
            _treeViewModelProvider = treeViewModelProvider;
            Configurations = new ObservableCollection<string>(_configurationsRepository.Get());
            // Falls back to the first configuration when the last used one is no longer stored.
            string last = lastConfigurationProvider.Provide();
            SelectedConfiguration = Configurations.Contains(last) ? last : Configurations.FirstOrDefault();

            OkCommand = new RelayCommand(o => CloseView(true), o => SelectedConfiguration != null);
            CancelCommand = new RelayCommand(o => CloseView(false));
            EditConfigurationsCommand = new RelayCommand(ExecuteEditConfigurationsCommand);
        }

        public ObservableCollection<string> Configurations { get; }

        public string SelectedConfiguration
        {
            get => _selectedConfiguration;
            set
            {
                _selectedConfiguration = value;
                OnPropertyChanged();
                OkCommand?.OnCanExecuteChanged();
            }
        }

        public string Title { get; set; }
        public string ConfigurationLabel { get; set; }

        public RelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand EditConfigurationsCommand { get; }

        public void SetSmartDimensionsTexts()
        {
            Title = Localization.GetString("FormTitleSmartDimensionsSelectConfiguration", "Smart Dimensions");
            ConfigurationLabel = Localization.GetString("labelConfiguration", "Configuration");
        }

        /// <summary>
        /// The list is read again after the tree window closes, and the configuration confirmed
        /// there becomes the selection.
        /// </summary>
        private void ExecuteEditConfigurationsCommand(object obj)
        {
            var treeViewModel = (MainTreeViewModel)_treeViewModelProvider.Provide();
            bool confirmed = treeViewModel.ShowView();

            Configurations.Clear();
            foreach (string name in _configurationsRepository.Get())
                Configurations.Add(name);

            string selected = confirmed ? treeViewModel.ConfigurationSelectionViewModel.SelectedMeasureConfiguration?.Name : SelectedConfiguration;
            SelectedConfiguration = Configurations.Contains(selected) ? selected : Configurations.FirstOrDefault();
        }
    }
}
