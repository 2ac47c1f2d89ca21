/*
 * Drives the configuration picker of MainWindow: it loads workshop drawing configurations from
 * AssemblyViewConfigRepository into the cbConfigsA combo box and handles Save, Save As, Rename,
 * Delete and selection changes coming from the window. Every constructor first calls
 * InitializeConfigManager, which wires those handlers only when a window is given; without a
 * window the manager mainly answers GetCurentConfig. Each rename, delete or Save As ends in
 * Reload, which rereads the repository, rebuilds the list and reselects the entry named in
 * _defaultConfigName, then RefreshControls enables or disables Delete. Save writes through the
 * selected configuration's Persist or, when built with an AssemblyViewInstanceConfig, onto that
 * instance's element.
 */
using BelveTra.CommonControls.UI.GetValueViews;
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.CommonControls.UI.MessageBoxEx;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Repository;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    public class ConfigManager
    {
        /// <summary>
        /// Null when the manager was built from a document alone; every handler and Reload reach
        /// the window through this field, so they are only wired when it is set.
        /// </summary>
        protected MainWindow _form;
        private Autodesk.Revit.DB.Document _doc;
        /// <summary>
        /// Set to true by Save As, Delete, Rename and a successful file save, and never reset here,
        /// so callers can tell after the window closes whether stored configurations changed.
        /// </summary>
        public bool IsAnySavedChangesInSession = false;
        /// <summary>
        /// Folder that holds the configuration files; DeleteFile joins it with a configuration name
        /// and ".xml", and the instance constructor hands it to the repository.
        /// </summary>
        private string _path = GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath();
        /// <summary>
        /// Name Reload tries to reselect after the list is rebuilt; it starts as the repository's
        /// default and is moved to the new name by Save As and Rename.
        /// </summary>
        private string _defaultConfigName = "";
        /// <summary>
        /// When true, Save and Save As first require IsAllItemsUniquelyComparable to pass and
        /// silently do nothing if it fails.
        /// </summary>
        public bool IsSmartAssemblies = false;


        private AssemblyViewConfigRepository _repository;
        /// <summary>
        /// Non-null only through the instance constructor; btSave_Click uses it to choose between
        /// saving to the element and saving to file.
        /// </summary>
        protected AssemblyViewInstanceConfig _configurationInstance;



        public ConfigManager(Document doc)
        {
            InitializeConfigManager(null, doc);
        }

        public ConfigManager(MainWindow form, Document doc, string currentConfigurationName)
        {

            InitializeConfigManager(form, doc);

           


            this._repository = AssemblyViewConfigRepository.GetRepository(doc);

            // The combo list is built from this summary list, not from Configurations, so a
            // placeholder added here appears in the UI without entering the repository.
            List<IWorkShopmanager> cmb = _repository.GetConfigBaseInfo(doc, false);

            _defaultConfigName = _repository.DefaultConfigInfo.ConfigurationName;

            DeserializedObjectFromFile<DefaultWorkShopmanager> selectedConfig = null;

            if (!_repository.Configurations.Any())
            {
                if (this._form != null)
                {
                    DefaultWorkShopmanager def = new DefaultWorkShopmanager(doc);
                    cmb.Add(def);
                }
            }

            // The repository default is the fallback selection; a matching
            // currentConfigurationName replaces it below.
            selectedConfig = _repository.GetDefaultConfig();

            if (!string.IsNullOrWhiteSpace(currentConfigurationName))
            {
                try
                {
                    // First throws when no configuration has this name, and the empty catch then
                    // leaves the repository default selected.
                    var item = _repository.Configurations
                                                        .First(x => x.Item.ConfigurationName == currentConfigurationName);

                    if (item != null)
                    {
                        selectedConfig = item;
                    }

                }
                catch { }
            }

            if (this._form != null)
            {
                this._form.cbConfigsA.ItemsSource = cmb;
                this._form.cbConfigsA.DisplayMemberPath = "ConfigurationName";

                if (selectedConfig != null && selectedConfig.Item != null)
                {
                    this._form.cbConfigsA.SelectedItem = selectedConfig.Item;
                }
                // With exactly one entry it is selected even when no default matched, so the
                // window never opens with an empty selection in that case.
                if (this._form.cbConfigsA.Items != null && this._form.cbConfigsA.Items.Count == 1)
                {
                    form.cbConfigsA.SelectedIndex = 0;
                }
                RefreshControls();
            }

        }

        public ConfigManager(MainWindow form, Document doc, AssemblyViewInstanceConfig configurationInstance)
        {
            InitializeConfigManager(form, doc);
   
            // This repository is created over the configuration folder for the given instance
            // rather than fetched from the shared GetRepository, and the combo shows only that
            // instance's configuration.
            this._repository = new AssemblyViewConfigRepository(_path, doc, configurationInstance);
            _defaultConfigName = _repository.DefaultConfigInfo.ConfigurationName;

            if (this._form != null)
            {
                this._form.cbConfigsA.ItemsSource = new List<DefaultWorkShopmanager> { configurationInstance.Configuration };
                this._form.cbConfigsA.DisplayMemberPath = "ConfigurationName";

                if (configurationInstance != null && configurationInstance.Configuration != null)
                {
                    this._form.cbConfigsA.SelectedItem = configurationInstance.Configuration;
                }
                if (this._form.cbConfigsA.Items != null && this._form.cbConfigsA.Items.Count == 1)
                {
                    form.cbConfigsA.SelectedIndex = 0;
                }
                RefreshControls();
            }
            // Assigned after the combo setup; from here on btSave_Click writes to the element
            // instead of to file.
            this._configurationInstance = configurationInstance;

        }


        /// <summary>
        /// Stores the window and document, and with a window attaches the Save As, Delete, Rename,
        /// Save and selection handlers; each constructor calls it first.
        /// </summary>
        private void InitializeConfigManager(MainWindow form, Document doc)
        {
            this._form = form;
            this.Doc = doc;

        if (this._form == null)
            {
                return;
            }
            form.SaveAsMenuItem.Click += btSaveAsA_Click;
            form.DeleteMenuItem.Click += btDelete_Click;
            form.RenameMenuItem.Click += btRename_Click;
            form.btSaveA.Click += btSave_Click;
            form.cbConfigsA.SelectionChanged += ComboBox_SelectionChanged;
        }

        [System.Xml.Serialization.XmlIgnore]
        public Autodesk.Revit.DB.Document Doc
        {
            get
            {
                return _doc;
            }

            set
            {
                this._doc = value;
            }
        }

        public void btSaveAsA_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
               
   
                // newName is still null here, so the check below is always true and the suggested name
                // is always "<current> 2".
                string newName = null;

                DefaultWorkShopmanager config = _form.cbConfigsA.SelectedItem as DefaultWorkShopmanager;

                if (config != null)
                {
                    bool isItemsComparable = true;


                    if (IsSmartAssemblies)
                    {
                        // Checked against the configuration's current name before the dialog
                        // opens, so a failing check ends Save As without showing anything.
                        isItemsComparable = config.AssemblyViewsConfig.IsAllItemsUniquelyComparable(this.Doc, config.ConfigurationName);
                    }



                    if (isItemsComparable == true)
                    {
                        GetValue dlg = new GetValue(false)
                        {
                            Title = _form.SaveAsMenuItem.Header.ToString(),
                            labelValue = { Content = Ac.Mui.Localization.GetString("messageEnterConfigurationName") }
                        };


                        if (newName != "Select Configuration")
                        {
                            dlg.tbValue.Text = config.ConfigurationName + " 2";
                        }
                        else
                        {
                            dlg.tbValue.Text = "Framing Configuration";
                        }


                        dlg.Owner = _form;
                        dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        bool? val = dlg.ShowDialog();
                        if (val.HasValue && val.Value)
                        {
                            newName = dlg.tbValue.Text;


                            if (FileNameUtils.IsFileNameValid(newName, true))
                            {
                                // Entering this reserved name ends Save As without saving.
                                if (newName != "Select Configuration")
                                {
                                    // An existing configuration with the same name is overwritten
                                    // only after the user confirms; declining returns before
                                    // anything is written.
                                    if (this._repository.GetConfiguration(newName) != null)
                                    {
                                        if (!MessageBoxAgaUtils.PickIfToAllowToOverwriteFile(newName))
                                        {
                                            return;
                                        }
                                    }

                                    IsAnySavedChangesInSession = true;
                                    // The selected configuration is written under the new name,
                                    // then read back through WorkShopmanagerBase.Get so the copy
                                    // can be changed without touching the source object.
                                    config.Persist(newName);

                                    DefaultWorkShopmanager wrk = WorkShopmanagerBase.Get(newName);

                                    if (wrk != null)
                                    {
                                        // The copy gets the new name, loses the predefined flag
                                        // and gets a fresh GUID, then is written again, so it does
                                        // not share identity with the source and can be deleted
                                        // afterwards.
                                        wrk.ConfigurationName = newName;
                                        wrk.IsPedefinedConfig = false;
                                        wrk.GUID = Guid.NewGuid().ToString();
                                        wrk.Persist("");
                                    }
                                    // Pointing the default at the new name makes Reload select the
                                    // copy, e.g. saving "Walls" as "Walls 2" leaves "Walls 2"
                                    // selected.
                                    _defaultConfigName = newName;

                                    Reload();
                                }
                            }
                        }
                    }
                }

            }
            catch
            {
            }

        }



        public void btDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Deletion goes by the selected entry's name; Reload then falls back to the first
                // entry when that name was also _defaultConfigName.
                DefaultWorkShopmanager config = _form.cbConfigsA.SelectedItem as DefaultWorkShopmanager;
                if (config != null)
                {
                    IsAnySavedChangesInSession = true;
                    DeleteFile(config.ConfigurationName);
                    Reload();
                }


            }
            catch
            {
            }




        }

        private void btRename_Click(object sender, System.Windows.RoutedEventArgs e)
        {


            DefaultWorkShopmanager config = _form.cbConfigsA.SelectedItem as DefaultWorkShopmanager;

            if (config == null)
            {
                return;
            }

            string newName = null;

            GetValue dlg = new GetValue(false);
            dlg.Title = _form.RenameMenuItem.Header.ToString();
            dlg.labelValue.Content = Ac.Mui.Localization.GetString("messageEnterConfigurationName");
            dlg.tbValue.Text = config.ConfigurationName + " 2";
            dlg.Owner = _form;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            // Existing names are passed to the dialog as reserved names, which Save As does not
            // do.
            dlg.ReservedNames = this._repository.Configurations.Select(x => x.Item.ConfigurationName).ToList();

            bool? val = dlg.ShowDialog();
            if (val.HasValue && val.Value)
            {
                newName = dlg.tbValue.Text;


                if (FileNameUtils.IsFileNameValid(newName, true))
                {
                    IsAnySavedChangesInSession = true;
                    // The new file is written before the old one is deleted. If Persist fails, the
                    // old file stays in place.
                    string oldName = config.ConfigurationName;
                    config.ConfigurationName = newName;
                    // The old file is deleted only when the names differ beyond letter case; on a
                    // case-insensitive file system "walls" and "Walls" name the same file, so
                    // deleting the old name would remove the file just written.
                    if (config.Persist("") && !string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
                    {
                        DeleteFile(oldName);
                    }
                    _defaultConfigName = newName;
                    Reload();
                }
            }

        }

        /// <summary>
        /// Which target is used is fixed by the constructor: the name-based one leaves
        /// _configurationInstance null and saves to file, the instance one saves onto the
        /// instance's element.
        /// </summary>
        public void btSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
                if (this._configurationInstance == null)
                {
                    PersistToFile();
                }
                else
                {
                    this.PersistToElement(this._configurationInstance);
                }
          

        }

        /// <summary>
        /// Hands the whole instance and its Element to AssemblyInfo.PersistAsInstance; no
        /// uniqueness check is made on this path.
        /// </summary>
        private void PersistToElement(AssemblyViewInstanceConfig configurationInstance)
        {
            AssemblyInfo.PersistAsInstance(configurationInstance.Element, configurationInstance);
        }

        private void PersistToFile()
        {
            try
            {
                DefaultWorkShopmanager config = _form.cbConfigsA.SelectedItem as DefaultWorkShopmanager;
                if (config != null)
                {
                    bool isItemsComparable = true;

                    if (IsSmartAssemblies)
                    {
                        isItemsComparable = config.AssemblyViewsConfig.IsAllItemsUniquelyComparable(this.Doc, config.ConfigurationName);
                    }

                    if (isItemsComparable == true)
                    {
                        // A false result from Persist is turned into an IOException so that it
                        // reaches the same message box as any other error, with a localized text.
                        if (!config.Persist(""))
                        {
                            throw new System.IO.IOException(Ac.Mui.Localization.GetString("messageConfigurationNotSaved", "The configuration could not be saved."));
                        }
                        // The flag is set only after a successful write; a failed uniqueness check
                        // leaves it and the stored configuration unchanged without a message.
                        IsAnySavedChangesInSession = true;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(_form, ex.Message);
            }
        }


        public void cb()
        {
        }






        public void Reload()
        {
            try
            {
                // Rereads the stored configurations so the rebuilt list reflects files added,
                // renamed or deleted by the calling handler.
                this._repository.ReLoad(true);

                List<IWorkShopmanager> cmb = this._repository.GetConfigBaseInfo(Doc, false);

                // With no stored configurations a placeholder named "-- Select Configuration --"
                // is shown so the combo is not empty; it exists only in the list.
                if (!_repository.Configurations.Any())
                {

                    DefaultWorkShopmanager def = new DefaultWorkShopmanager(Doc);
                    def.ConfigurationName = "-- Select Configuration --";

                    cmb.Add(def);


                }

                this._form.cbConfigsA.ItemsSource = cmb;
                this._form.cbConfigsA.DisplayMemberPath = "ConfigurationName";
                try
                {
                    // With a blank default name no selection is made here and the combo keeps
                    // whatever selection WPF leaves after the new ItemsSource.
                    if (!string.IsNullOrWhiteSpace(_defaultConfigName))
                    {
                        var item = cmb.Find(x => x.ConfigurationName == _defaultConfigName);

                        if (item != null)
                        {
                            this._form.cbConfigsA.SelectedItem = item;
                        }
                        else
                        {
                            // Example: after deleting "Walls A" while it was the default, Find
                            // returns null and the first remaining entry is selected.
                            if (this._form.cbConfigsA.Items.Count > 0)
                            {
                                this._form.cbConfigsA.SelectedIndex = 0;
                            }
                        }


                    }


                }
                catch
                {
                }

                RefreshControls();



            }
            catch
            {
            }
        }

        /// <summary>
        /// Delete is disabled only for a selected predefined configuration; it stays enabled when
        /// nothing is selected or the selection is not a DefaultWorkShopmanager.
        /// </summary>
        public void RefreshControls()
        {
            try
            {
                DefaultWorkShopmanager config = _form.cbConfigsA.SelectedItem as DefaultWorkShopmanager;


                if (config != null && config.IsPedefinedConfig == true)
                {
                    _form.DeleteMenuItem.IsEnabled = false;
                }
                else
                {
                    _form.DeleteMenuItem.IsEnabled = true;
                }
            }
            catch
            {
            }
        }

        public void DeleteFile(string fileName)
        {
            try
            {
                // Example: name "Walls A" becomes "Walls A.xml" inside _path; any failure is
                // swallowed, and callers reload regardless.
                string fullFileNamePath = System.IO.Path.Combine(_path, fileName) + ".xml";

                ApplicationData.DeleteFileByFullPath(fullFileNamePath);
            }

            catch
            {
            }
        }

        /// <summary>
        /// Returned by GetCurentConfig when there is no window; it is only set from outside this
        /// class and can be null.
        /// </summary>
        public IWorkShopmanager DefaultDefaultWorkShopmanager { get; set; }

        /// <summary>
        /// Order of answers: the external default when windowless, then the selected entry, and
        /// otherwise a new DefaultWorkShopmanager for Doc that is not part of the list.
        /// </summary>
        public IWorkShopmanager GetCurentConfig()
        {
            try
            {
                if (this._form == null)
                {
                    return DefaultDefaultWorkShopmanager;
                }
                DefaultWorkShopmanager config = _form.cbConfigsA.SelectedItem as DefaultWorkShopmanager;
                if (config != null)
                {
                    return config;
                }
            }
            catch
            {
            }
            return new DefaultWorkShopmanager(Doc);
        }

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Delete's enabled state is refreshed only when the window reports that the
                // preview of the new selection succeeded.
                if (_form.PreviewAssemblyConfig())
                {
                    RefreshControls();
                }
            }
            catch
            {
            }
        }

        public void PersistDefault()
        {
            try
            {
                // Records the current configuration's name as the repository default and persists
                // it; any error, including a null current configuration, is swallowed.
                this._repository.DefaultConfigInfo.ConfigurationName = this.GetCurentConfig().ConfigurationName;
                this._repository.DefaultConfigInfo.Persist();
            }
            catch
            {
            }
        }

    }
}
