using System.Collections.ObjectModel;
using System.Windows.Input;
using BelveTra.CommonControls.DTO;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.ModelView
{
    /// <summary>
    /// Edits the list of configuration locations (one of them selected); Save writes it back.
    /// </summary>
    public class ConfigurationPathsViewModel : BindableBase
    {
        private readonly IRepository<ConfigPaths> _repository;
        private readonly ConfigPaths _paths;

        public ObservableCollection<ConfigPath> Configs { get; }

        /// <summary>
        /// Parameter: the ConfigPath whose folder is browsed for.
        /// </summary>
        public ICommand BrowseCommand { get; }

        public ConfigurationPathsViewModel(IRepository<ConfigPaths> repository)
        {
            _repository = repository;
            _paths = repository.Load() ?? new ConfigPaths();
            Configs = new ObservableCollection<ConfigPath>(_paths.Configs);
            BrowseCommand = new RelayCommand(p => Browse(p as ConfigPath));
        }

        public bool Save()
        {
            _paths.Configs = new System.Collections.Generic.List<ConfigPath>(Configs);
            return _repository.Save(_paths);
        }

        private void Browse(ConfigPath config)
        {
            if (config == null) return;
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = config.PathText ?? "" })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                config.PathText = dialog.SelectedPath;
                // ConfigPath does not notify, so its row is replaced to show the new path.
                Configs[Configs.IndexOf(config)] = config;
            }
        }
    }
}
