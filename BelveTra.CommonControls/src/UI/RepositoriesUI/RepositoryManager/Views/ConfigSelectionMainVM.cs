using System.Collections.Generic;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryManager.Views
{
    /// <summary>
    /// The configurations offered in a ConfigSelectionMainView and the one chosen; OK closes the view with true.
    /// </summary>
    public class ConfigSelectionMainVM<T> : BindableBase
    {
        private readonly ConfigSelectionMainView _view;
        private T _currentConfig;

        public ConfigSelectionMainVM(ConfigSelectionMainView view)
        {
            _view = view;
            OkCommand = new RelayCommand(o => _view.DialogResult = true, o => CurrentConfig != null);
        }

        public List<T> AvailableConfigurations { get; set; }

        public T CurrentConfig
        {
            get => _currentConfig;
            set => SetProperty(ref _currentConfig, value);
        }

        public RelayCommand OkCommand { get; }
    }
}
