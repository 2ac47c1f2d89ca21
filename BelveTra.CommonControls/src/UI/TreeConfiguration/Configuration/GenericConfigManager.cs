/*
 * Ties a repository of XML configurations to a tree configuration window. It lists the
 * configurations in the window's combo box, wires the save, save-as, delete, rename and create-new
 * items, and rebinds the window to a view model that a callback builds for the selected
 * configuration. Initalize must run before anything else, through the full constructor or from a
 * subclass using the parameterless one, because every other member reads the repository, form and
 * combo box it stores. The _refresh flag lets reloads reset the combo box without rebinding the
 * form.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.MessageBoxEx;
using System;
using Autodesk.Revit.DB;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using System.IO;
using System.Windows.Media.Imaging;
namespace BelveTra.CommonControls.UI.TreeConfiguration.Configuration
{
    public partial class GenericConfigManager<T, Y> : IConfigManagerVM<Y>
              where T : IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
              where Y : TreeWindowVM
    {
        protected GenericRepository<T> _repository;

        protected TreeConfigMainWindow _form;

        public Document _doc;

        public ComboBox cbConfigs;
        private string _pathToConfigs;
        /// <summary>
        /// Turns a configuration into the view model the window binds to.
        /// </summary>
        private Func<T, Y> _constructTreeWindowVmCallback;
        
        private BitmapImage _icon;
        public void SetIcon(BitmapImage icon)
        {
            _icon = icon;
        }
        public GenericConfigManager() 
        {
            
        }
        public GenericConfigManager(GenericRepository<T> repository,
            Func<T, Y> constructTreeWindowVmCallback, 
            TreeConfigMainWindow form, Document doc, string activateConfiguration = "") 
        {
            Initalize(repository, constructTreeWindowVmCallback, form,  doc,  activateConfiguration);
        }
        protected void Initalize(GenericRepository<T> repository,
           Func<T, Y> constructTreeWindowVmCallback,
           TreeConfigMainWindow form, Document doc, string activateConfiguration) 
        {
            _constructTreeWindowVmCallback = constructTreeWindowVmCallback;
            _doc = doc;
            _form = form;
            _repository = repository;
            _pathToConfigs = repository.GetPath();
            // Name used to choose the combo-box item after reloads.
            _defaultConfigName = _repository.DefaultConfigInfo.ConfigurationName;

            cbConfigs = _form.cbConfigsA;

            _form.TreeConfigSaveAsMenuItem.Click += this.btSaveAsA_Click;
            _form.TreeConfigDeleteMenuItem.Click += this.btDelete_Click;
            _form.TreeConfigRenameMenuItem.Click += this.btRename_Click;
            _form.btSaveA.Click += this.btSave_Click;
            _form.TreeConfigCreateNewMenuItem.Click += this.btCreateNew_Click;
            
            cbConfigs.SelectionChanged += ComboBox_SelectionChanged;
            var configs = GetConfigsFromrepository();
            cbConfigs.ItemsSource = configs;
            cbConfigs.DisplayMemberPath = "ConfigurationName";

            var def = _repository.GetDefaultConfig();

            // First throws when no name matches, and the catch keeps the repository default.
            if (!string.IsNullOrWhiteSpace(activateConfiguration))
            {
                try
                {
                    var item = _repository.Configurations.First(z => DynamicPropUtils.StringCompare(z.Item.ConfigurationName, activateConfiguration));
                    if (item != null) def = item;
                }
                catch { }
            }
            if (def != null && def.Item!=null) cbConfigs.SelectedItem = def.Item;
            // When there is only one configuration it is always selected, even if no default was
            // found.
            if (cbConfigs.Items != null && cbConfigs.Items.Count == 1) cbConfigs.SelectedIndex = 0;

            RefreshControls();
        }

        /// <summary>
        /// Starts false; subclasses switch it on through SetGetValueReservedNames.
        /// </summary>
        bool _getValueWindowReservedNames = false;
        protected void SetGetValueReservedNames() 
        {
            _getValueWindowReservedNames = true;
        }

        protected virtual void OnNewConfigSaved(T result) { }

        public virtual void btSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PersistCurrentConfig();
        }
        /// <summary>
        /// GetCurentConfig never returns null, so the result is the configuration's own Persist
        /// outcome. Any exception counts as false.
        /// </summary>
        private bool PersistCurrentConfig() 
        {
            try
            {
                var cfg = GetCurentConfig();
                if (cfg != null) return cfg.Persist();
            }
            catch { }
            return false;
        }
        
        /// <summary>
        /// Returns true only when a configuration with that name exists and the overwrite prompt
        /// returns false. An unused name gives false without prompting.
        /// </summary>
        protected virtual bool CheckFileExists(string name) 
        {
            if (_repository.GetConfiguration(name) != null)
                return MessageBoxAgaUtils.PickIfToAllowToOverwriteFile(name) == false;

            return false;
        }

        public void Reload(bool refreshForm = true) 
        {
            try
            {
                _repository.ReLoad();
                ReloadUI(refreshForm);
               
            }
            catch { }
        }
        /// <summary>
        /// While this is false, SelectionChanged skips rebinding, which lets ReloadUI reset the
        /// combo box without refreshing the form.
        /// </summary>
        bool _refresh = true;
        public string _defaultConfigName = "";
        /// <summary>
        /// Clears ItemsSource before setting it so the combo box rereads the list. Selection
        /// prefers the configuration named _defaultConfigName, otherwise the first item.
        /// RefreshControls runs only when refreshForm is true.
        /// </summary>
        public void ReloadUI(bool refreshForm = true) 
        {
            try
            {
                var configs = GetConfigsFromrepository();
                _refresh = refreshForm;
                cbConfigs.ItemsSource = null;
                cbConfigs.ItemsSource = configs;
                _refresh = true;
                cbConfigs.DisplayMemberPath = "ConfigurationName";
                try
                {
                    if (!string.IsNullOrWhiteSpace(_defaultConfigName))
                    {
                        var configItem = configs.Find(bc => DynamicPropUtils.StringCompare(bc.ConfigurationName, _defaultConfigName));
                        if (configItem != null)
                        {
                            _refresh = refreshForm;
                            cbConfigs.SelectedItem = configItem;
                            _refresh = true;
                        }
                        else
                        {
                            if (cbConfigs.Items.Count > 0) { cbConfigs.SelectedIndex = 0; }
                        }
                    }
                }
                catch { }

                // Covers an empty _defaultConfigName and failures in the lookup above.
                if (cbConfigs.SelectedIndex == -1 && cbConfigs.Items.Count > 0) cbConfigs.SelectedIndex = 0;

                if (refreshForm) RefreshControls();
               
            }
            catch { }

        }
        /// <summary>
        /// Both hooks run before the list is returned: OnNoConfigurationsFound only for an empty
        /// list, OnAllConfigurationsWasReadFromRepository every time. Both receive the same list
        /// instance that is returned.
        /// </summary>
        public List<T> GetConfigsFromrepository() 
        {
            var configurations = _repository.GetConfigBaseInfo(false);
            if (!configurations.Any())
            {
                OnNoConfigurationsFound(configurations);
            }
            OnAllConfigurationsWasReadFromRepository(configurations);
            return configurations;
        }
        protected virtual void OnAllConfigurationsWasReadFromRepository(List<T> configsFromRepository) { }

        protected virtual void RefreshControls() 
        {
            try
            {
                _form.BindCurrentConfig(GetCurentConfigVM());
                var config = GetCurentConfig();
                // Predefined configurations cannot be deleted from the menu.
                if (config != null) _form.TreeConfigDeleteMenuItem.IsEnabled = !config.IsPedefinedConfig;
               
            }
            catch { }
           
        }

        /// <summary>
        /// With no selection, or a selection that is not a T, a new unsaved T is returned instead
        /// of null.
        /// </summary>
        public T GetCurentConfig()
        {
            try
            {
                T selectedConfig = (T)cbConfigs.SelectedItem;
                if (selectedConfig != null) return selectedConfig;
            }
            catch { }

            return new T();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (_refresh)
                {
                    _form.BindCurrentConfig(GetCurentConfigVM());
                    RefreshControls();
                }
            }
            catch { }
            
        }
        /// <summary>
        /// Updates the default name from the current selection before building the view model.
        /// </summary>
        public Y GetCurentConfigVM()
        {
            UpdateDefaultConfigNameFromCurrent();
            return _constructTreeWindowVmCallback.Invoke(GetCurentConfig());
        }

        /// <summary>
        /// The configuration becomes the default only if it was saved.
        /// </summary>
        public virtual bool SaveAndSetDefaultConfig()
        {
            try
            {
                var isPersisted = PersistCurrentConfig();
                if (isPersisted)
                {
                    PersistDefault();
                }
                return isPersisted;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// fileName has no extension: "Walls" deletes &lt;configs folder&gt;\Walls.xml. Errors are
        /// ignored and the repository is not reloaded.
        /// </summary>
        public void DeleteFile(string fileName) 
        {
            try
            {
                var path = Path.Combine(_pathToConfigs, fileName) +".xml";
                ApplicationData.DeleteFileByFullPath(path);
            }
            catch { }
           
        }
    }
}
