/*
 * Drives the configuration picker of MainWindow. It fills the cbConfigs combo box from an XML
 * configuration repository, keeps the delete, rename and save buttons in step with the selection,
 * and handles save-as, rename, delete and save. Initalize must run first: it stores the
 * repository, FrameConfigurationData and combo box that the other members use, and it attaches the
 * button and selection handlers. Each file-changing action sets _defaultConfigName and calls
 * Reload, which re-reads the repository, rebinds the list and reselects that name. RefreshControls
 * then pushes the selection to the view through the IBindCondigurationToFramingWindow
 * implementation.
 */
using Ac.Mui;
using Localization = Ac.Mui.Localization;

using BelveTra.CommonControls;

using BelveTra.CommonControls.Resources;

using BelveTra.CommonControls.UI.GetValueViews;


using BelveTra.Revit.Extentions.Utilities;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

using BelveTra.Revit.FramingExtensions4D.Forms;

using Autodesk.Revit.DB;

using System;

using System.Collections.Generic;

using System.Linq;

using System.Windows;

using System.Windows.Controls;



namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs

{

    public class XMConfigurationManagerBaseW<T> : ConfigManagerBaseW

        where T : IXmlConfigurationBaseWithConfigurationData<T>, new()

    {

        /// <summary>
        /// Source of the listed configurations; assigned in Initalize and re-read on every Reload.
        /// </summary>
        private XmlConfigurationRepositoryBase<T> _repository;

        /// <summary>
        /// Receives the current configuration, the structural material type and CT on every
        /// RefreshControls call.
        /// </summary>
        private IBindCondigurationToFramingWindow _bindConfigToViewImplementation;



        /// <summary>
        /// When true, a predefined configuration keeps the rename button enabled; delete stays
        /// disabled for it regardless.
        /// </summary>
        protected bool AllowRenameOfPredefinedConfigs = false;



        public XMConfigurationManagerBaseW(MainWindow form, Document doc, IBindCondigurationToFramingWindow bindConfigToViewImplementation)

            : base(doc, form)

        {

            _bindConfigToViewImplementation = bindConfigToViewImplementation;

        }



        public XmlConfigurationRepositoryBase<T> Repository { get => _repository; set => _repository = value; }



        private BearingType frameHostBearingType = BearingType.Bearing;

        /// <summary>
        /// Copied from confData in Initalize and passed to the view binder together with the
        /// material type.
        /// </summary>
        private ConfigurationType CT = ConfigurationType.Wood;



        /// <summary>
        /// Passed to every Persist call; null until Initalize has run.
        /// </summary>
        private FrameConfigurationData confData = null;



        public void Initalize(FrameConfigurationData confData, string activateConfiguration, XmlConfigurationRepositoryBase<T> repository)

        {

            this.confData = confData;



            CT = confData.CT;

            frameHostBearingType = confData.BearingTypeOf;



            PathToConfigs = repository.PathToDirectory;

            Repository = repository;



            // Remembered so Reload can reselect the repository's default configuration by name.
            _defaultConfigName = Repository.DefaultConfigInfo.ConfigurationName;



            cbConfigs = _form.cbConfigs;



            _form.btSaveAs.Click += btSaveAsA_Click;



            _form.btDelete.Click += btDelete_Click;



            _form.btRename.Click += btRename_Click;



            _form.btSave.Click += btSave_Click;



            cbConfigs.SelectionChanged += ComboBox_SelectionChanged;



            // The list is bound before any selection is made, so SelectedItem can be set to one of
            // the bound instances.
            var configs = BindConfigurations();



            var defaultConfig = Repository.GetDefaultConfig();

            T selectedConfig = default(T);

            if (defaultConfig != null)

            {

                selectedConfig = defaultConfig.Item;

            }



            // A requested name overrides the repository default. First throws when no
            // configuration has that name, and the catch keeps the default selection.
            if (!(string.IsNullOrWhiteSpace(activateConfiguration)))

            {

                try

                {

                    var namedConfig = configs.First(x => x.ConfigurationName == activateConfiguration);

                    if (namedConfig != null)

                    {

                        selectedConfig = namedConfig;

                    }

                }

                catch

                {

                }

            }



            if (selectedConfig != null)

            {

                cbConfigs.SelectedItem = selectedConfig;

            }



            // A lone configuration is selected even when neither the default nor the requested
            // name matched it.
            if (cbConfigs.Items != null && cbConfigs.Items.Count == 1)

            {

                cbConfigs.SelectedIndex = 0;

            }



            RefreshControls();

        }



        private List<T> BindConfigurations()

        {

            // Sorted by name before binding. AfterReadFromDirectory sees the list before it
            // becomes ItemsSource, so subclass changes to it appear in the combo box.
            var configs = Repository.GetConfigBaseInfo(false);



            configs = configs.OrderBy(x => x.ConfigurationName).ToList();



            AfterReadFromDirectory(configs);



            cbConfigs.ItemsSource = configs;



            cbConfigs.DisplayMemberPath = "ConfigurationName";



            return configs;

        }



        /// <summary>
        /// Hook with no default behaviour, called with the exact list instance that is then bound.
        /// </summary>
        public virtual void AfterReadFromDirectory(List<T> configs) { }



        public void Reload()

        {

            try

            {

                Repository.ReLoad();



                var configs = BindConfigurations();



                try

                {

                    // Selection falls back in stages. The remembered name is tried first; if it is
                    // missing, the first item is taken. If no name is remembered, the check below
                    // selects index 0 when nothing is selected. For example, after the remembered
                    // configuration is deleted its name is not found, so the first configuration
                    // in sorted order is selected.
                    if (!(string.IsNullOrWhiteSpace(_defaultConfigName)))

                    {



                        var c = configs.Find(x => x.ConfigurationName == _defaultConfigName);

                        if (c != null)

                        {

                            cbConfigs.SelectedItem = c;

                        }

                        else

                        {

                            if (cbConfigs.Items.Count > 0)

                            {

                                cbConfigs.SelectedIndex = 0;

                            }

                        }

                    }

                }

                catch

                {

                }



                if (cbConfigs.Items != null && cbConfigs.SelectedIndex < 0)

                {

                    cbConfigs.SelectedIndex = 0;

                }



                RefreshControls();

            }

            catch

            {

            }

        }





        public void RefreshControls()

        {

            try

            {



                // GetCurentConfig never returns null, so the binder receives a new empty T when
                // nothing is selected.
                var config = GetCurentConfig();



                _bindConfigToViewImplementation.BindCurrentConfig(config, GLOBAL_STATE.GetCurrentStructuralMaterialType(), CT);



                T c = (T)cbConfigs.SelectedItem;





                // Predefined configurations cannot be deleted, and they cannot be renamed unless
                // AllowRenameOfPredefinedConfigs is set.
                if (c != null && c.IsPedefinedConfig)

                {

                    _form.DeleteMenuItem.IsEnabled = false;

                    _form.btDelete.IsEnabled = false;



                    if (!AllowRenameOfPredefinedConfigs)

                    {

                        _form.btRename.IsEnabled = false;

                    }



                }

                else

                {

                    _form.DeleteMenuItem.IsEnabled = true;

                    _form.btDelete.IsEnabled = true;



                    _form.btRename.IsEnabled = true;



                }



                if (c != null)

                {

                    // Saving is offered only for a configuration whose IsValid is true.
                    if (c.IsValid)

                    {

                        _form.btSaveA.IsEnabled = true;

                        _form.btSave.IsEnabled = true;

                    }

                    else

                    {

                        _form.btSaveA.IsEnabled = false;

                        _form.btSave.IsEnabled = false;

                    }

                }



                // With no selection every file action, including the rename menu item, is
                // disabled.
                if (c == null)

                {

                    _form.DeleteMenuItem.IsEnabled = false;

                    _form.btDelete.IsEnabled = false;

                    _form.btRename.IsEnabled = false;

                    _form.RenameMenuItem.IsEnabled = false;

                    _form.btSave.IsEnabled = false;

                    _form.btSaveA.IsEnabled = false;

                }

            }

            catch

            {

            }



        }



        /// <summary>
        /// Returns the selected configuration, or a fresh T when nothing is selected. A failing
        /// cast throws InvalidCastException, which is caught and also gives a fresh T.
        /// </summary>
        public T GetCurentConfig()

        {

            try

            {

                T a = (T)cbConfigs.SelectedItem;

                if (a != null)

                {

                    return a;

                }

            }

            catch

            {

            }



            return new T();

        }



        public void btSaveAsA_Click(System.Object sender, System.Windows.RoutedEventArgs e)

        {

            try

            {

                string url = null;



                // With no selection a new T serves as the template, so b is never null below.
                T b = (T)cbConfigs.SelectedItem;

                if (b == null)

                {

                    b = new T();

                }



                if (b != null)

                {

                    _form.WPF.PersistDefaultSettingsOpening(_doc, true);



                    GetValue wndFrameName = new GetValue(false) { Title = _form.SaveAsMenuItem.Header.ToString() };



                    wndFrameName.labelValue.Content = Localization.GetString("messageEnterConfigurationName");



                    // Suggests the current name with " 2" appended; for example "Standard" becomes
                    // "Standard 2".
                    wndFrameName.tbValue.Text = b.ConfigurationName + " 2";



                    wndFrameName.Owner = _form;



                    wndFrameName.WindowStartupLocation = WindowStartupLocation.CenterOwner;



                    if (wndFrameName.ShowDialog() == true)

                    {

                        url = wndFrameName.tbValue.Text;

                        if (FileNameUtils.IsFileNameValid(url, true))

                        {

                            // The first Persist call, made with true, returns the copy. The copy
                            // then gets the entered name, a new GUID and the non-predefined flag,
                            // and is written again with those values.
                            var newConfigg = b.Persist(confData, url, true);

                            if (newConfigg != null)

                            {

                                newConfigg.ConfigurationName = url;

                                newConfigg.GUID = System.Guid.NewGuid().ToString();

                                newConfigg.IsPedefinedConfig = false;

                                newConfigg.Persist(confData, "", false);

                            }



                            // Makes Reload reselect the new copy by its name.
                            _defaultConfigName = url;



                            Reload();

                        }

                    }



                }

            }

            catch

            {

            }



        }



        public void btDelete_Click(System.Object sender, System.Windows.RoutedEventArgs e)

        {

            try

            {

                T b = (T)cbConfigs.SelectedItem;

                if (b != null)

                {

                    if (MessageBox.Show(

                            string.Format(

                                TranslationUtils.GetString(

                                    "messageAreYouSureYouWantToDeleteFile"),

                                                                                        b.ConfigurationName),

                                                    Localization.GetString("buttonDelete"),

                                                    MessageBoxButton.YesNo,

                                                    MessageBoxImage.Question) == MessageBoxResult.Yes)

                    {

                        // _defaultConfigName is left unchanged, so if the deleted configuration
                        // was the remembered one, Reload falls back to the first item.
                        DeleteFile(b.ConfigurationName);



                        Reload();

                    }

                }

            }

            catch

            {

            }

        }



        /// <summary>
        /// Unlike the other handlers this one has no try/catch, so exceptions from the dialog,
        /// Persist or DeleteFile reach the caller.
        /// </summary>
        private void btRename_Click(System.Object sender, System.Windows.RoutedEventArgs e)

        {

            T y = (T)cbConfigs.SelectedItem;



            if (y != null)

            {

                string url = null;



                _form.WPF.PersistDefaultSettingsOpening(_doc, true);



                GetValue wndFrameName = new GetValue(false) { Title = _form.RenameMenuItem.Header.ToString() };



                wndFrameName.labelValue.Content = Localization.GetString("messageEnterConfigurationName");



                wndFrameName.tbValue.Text = y.ConfigurationName + " 2";



                wndFrameName.Owner = _form;



                wndFrameName.WindowStartupLocation = WindowStartupLocation.CenterOwner;



                if (wndFrameName.ShowDialog() == true)

                {

                    url = wndFrameName.tbValue.Text;

                    if (FileNameUtils.IsFileNameValid(url, true))

                    {

                        // The preset is written under the new name before the old file is deleted,
                        // so a failed write leaves the preset under its old name.
                        string oldName = y.ConfigurationName;

                        y.ConfigurationName = url;

                        // Persist returns null when the file could not be written.
                        if (y.Persist(confData, "", false) == null)

                        {

                            y.ConfigurationName = oldName;

                            return;

                        }

                        // A rename that only changes letter case, such as "Door" to "door",
                        // deletes nothing.
                        if (!string.Equals(oldName, url, StringComparison.OrdinalIgnoreCase))

                        {

                            DeleteFile(oldName);

                        }

                        _defaultConfigName = url;

                        Reload();

                    }

                }

            }

        }





        /// <summary>
        /// Virtual so subclasses can change saving. It persists the window's opening settings, then
        /// writes the selected configuration under its current name.
        /// </summary>
        public virtual void btSave_Click(System.Object sender, System.Windows.RoutedEventArgs e)

        {

            try

            {

                var tag = (T)cbConfigs.SelectedItem;

                if (tag != null)

                {

                    _form.WPF.PersistDefaultSettingsOpening(_doc, true);

                    tag.Persist(confData, "", false);

                }

            }

            catch

            {

            }

        }





        /// <summary>
        /// Every selection change rebinds the view and recomputes the button states.
        /// </summary>
        private void ComboBox_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)

        {

            try

            {

                var w = GetCurentConfig();

                RefreshControls();

            }

            catch

            {

            }

        }



        /// <summary>
        /// Records the selected configuration's name as the repository default, which Initalize
        /// preselects on the next start.
        /// </summary>
        protected virtual void PersistDefault()

        {

            try

            {

                Repository.DefaultConfigInfo.ConfigurationName = GetCurentConfig().ConfigurationName;

                Repository.DefaultConfigInfo.Persist();

            }

            catch

            {

            }

        }



        /// <summary>
        /// Saves first, then marks the same configuration as the default; btSave_Click does not use
        /// its null sender and arguments.
        /// </summary>
        public void SaveAndSetDefaultConfig()

        {

            try

            {

                btSave_Click(null, null);

                PersistDefault();

            }

            catch

            {

            }

        }

    }

}
