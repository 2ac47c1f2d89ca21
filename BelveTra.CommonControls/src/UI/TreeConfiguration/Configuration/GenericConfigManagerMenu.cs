using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.CommonControls.Resources;
using BelveTra.CommonControls.UI.GetValueViews;
using BelveTra.CommonControls.UI.MessageBoxEx;
using BelveTra.Utilities.FileUtils;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Configuration
{
    /// <summary>
    /// The configuration menu of the tree window (save as, create new, rename, delete) and the
    /// default configuration record.
    /// </summary>
    public partial class GenericConfigManager<T, Y>
    {
        /// <summary>
        /// With no configuration in the folder, a new default configuration is saved and listed.
        /// </summary>
        protected virtual void OnNoConfigurationsFound(List<T> configsFromRepository)
        {
            T config = _repository.GetNewDefaultConfig();
            if (config != null && config.Persist()) configsFromRepository.Add(config);
        }

        private void UpdateDefaultConfigNameFromCurrent()
        {
            if (cbConfigs?.SelectedItem is T config) _defaultConfigName = config.ConfigurationName;
        }

        /// <summary>
        /// Records the current configuration's name as the folder's default.
        /// </summary>
        protected virtual void PersistDefault()
        {
            try
            {
                _repository.DefaultConfigInfo.ConfigurationName = GetCurentConfig().ConfigurationName;
                _repository.DefaultConfigInfo.Persist();
            }
            catch { }
        }

        /// <summary>
        /// Returns the name the user entered, or null when the dialog was cancelled or the name is
        /// not a valid file name.
        /// </summary>
        private string AskForName(object title, string proposedName)
        {
            var dlg = new GetValue(false) { Title = title?.ToString() ?? "", Owner = _form, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dlg.labelValue.Content = TranslationUtils.GetString("globalCaptionNewName");
            dlg.tbValue.Text = proposedName;
            if (_getValueWindowReservedNames) dlg.ReservedNames = _repository.GetConfigBaseInfo().Select(x => x.ConfigurationName).ToList();
            if (dlg.ShowDialog() != true) return null;
            string name = dlg.tbValue.Text.Trim();
            return FileNameUtils.IsFileNameValid(name, true) ? name : null;
        }

        /// <summary>
        /// The current configuration is written under the new name, read back and made a
        /// user-defined copy with its own GUID, which then becomes selected.
        /// </summary>
        public virtual void btSaveAsA_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                T config = GetCurentConfig();
                string name = AskForName(_form.TreeConfigSaveAsMenuItem.Header, config.ConfigurationName + " 2");
                if (name == null || CheckFileExists(name) || !config.Persist(name)) return;

                T copy = _repository.GetConfigurationFromDisk(name);
                if (copy == null) return;
                copy.ConfigurationName = name;
                copy.GUID = Guid.NewGuid().ToString();
                copy.IsPedefinedConfig = false;
                copy.Persist();
                OnNewConfigSaved(copy);
                _defaultConfigName = name;
                Reload();
            }
            catch { }
        }

        public virtual void btCreateNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string name = AskForName(_form.TreeConfigCreateNewMenuItem.Header, "");
                if (name == null || CheckFileExists(name)) return;

                T config = _repository.GetNewDefaultConfig();
                config.ConfigurationName = name;
                config.GUID = Guid.NewGuid().ToString();
                config.IsPedefinedConfig = false;
                if (!config.Persist()) return;
                OnNewConfigSaved(config);
                _defaultConfigName = name;
                Reload();
            }
            catch { }
        }

        /// <summary>
        /// The file of the old name is deleted and the configuration written under the new one.
        /// </summary>
        public virtual void btRename_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(cbConfigs.SelectedItem is T config)) return;
                string name = AskForName(_form.TreeConfigRenameMenuItem.Header, config.ConfigurationName);
                if (name == null || DynamicPropUtils.StringCompare(name, config.ConfigurationName) || CheckFileExists(name)) return;

                DeleteFile(config.ConfigurationName);
                config.ConfigurationName = name;
                config.Persist();
                _defaultConfigName = name;
                Reload();
            }
            catch { }
        }

        public virtual void btDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(cbConfigs.SelectedItem is T config) || config.IsPedefinedConfig) return;
                if (MessageBox.Show(TranslationUtils.GetString("messageAreYouSureYouWantToDeleteFile") + Environment.NewLine + config.ConfigurationName,
                        TranslationUtils.GetString("buttonDelete"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

                DeleteFile(config.ConfigurationName);
                Reload();
            }
            catch { }
        }
    }
}
