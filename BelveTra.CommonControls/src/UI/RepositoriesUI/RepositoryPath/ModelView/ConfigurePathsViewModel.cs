/*
 * Backs the configuration path dialog. The constructor loads a ConfigurationPathConfig from the
 * repository, or starts a new one when Load returns null, and the view binds to Config.
 * BrowseCommand lets the user pick a folder for one of Config's string properties. Save writes
 * Config back and calls the supplied callback only when the repository reports success.
 */
using System;
using System.Windows.Input;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.ModelView
{
    /// <summary>
    /// Edits the configuration locations loaded from the repository; Save writes them back.
    /// </summary>
    public class ConfigurePathsViewModel : BindableBase
    {
        private readonly IRepository<ConfigurationPathConfig> _repository;
        private readonly Action<ConfigurationPathConfig> _onSaved;

        public ConfigurationPathConfig Config { get; }

        /// <summary>
        /// Parameter: the name of the path property to fill, e.g. "SharedPath2".
        /// </summary>
        public ICommand BrowseCommand { get; }

        public ConfigurePathsViewModel(IRepository<ConfigurationPathConfig> repository, Action<ConfigurationPathConfig> onSaved)
        {
            _repository = repository;
            _onSaved = onSaved;
            Config = repository.Load() ?? new ConfigurationPathConfig();
            BrowseCommand = new RelayCommand(p => Browse(p as string));
        }

        public bool Save()
        {
            bool saved = _repository.Save(Config);
            if (saved) _onSaved?.Invoke(Config);
            return saved;
        }

        private void Browse(string pathProperty)
        {
            // The property is found by name through reflection, so a null, empty or unknown name
            // does nothing. The dialog opens on the current value, or on no folder when that value
            // is null. Config changes only when the user confirms with OK.
            var property = typeof(ConfigurationPathConfig).GetProperty(pathProperty ?? "");
            if (property == null) return;
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = property.GetValue(Config) as string ?? "" })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) property.SetValue(Config, dialog.SelectedPath);
            }
        }
    }
}
