/*
 * Manages saved configurations for a bid data user control. Each configuration is a pair of XML
 * files, "sp_<name>.xml" and "sg_<name>.xml", kept in a folder built from the configuration folder
 * and the bid data's category. InitController must run first: it binds the control and reads the
 * working parameters and grouping file names, and on a full start it builds a combo box and Save
 * As, Save, Rename and Delete buttons into the control's main layout. Opening a configuration
 * copies its pair over the working files, and saving copies the working files back. IsLoaded
 * suppresses the combo box handler while the list is refilled, and the optional formulas and sort
 * and filter controllers follow each copy, move or delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using Ac.Mui;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using Point = System.Drawing.Point;
using ApplicationData = BelveTra.Utilities.AppDomainUtils.ApplicationData;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration
{
    /// <summary>
    /// Subclasses override CloseDataRefresh and the virtual click handlers. Here CloseDataRefresh
    /// does nothing, so opening a configuration only replaces the working files and, for a named
    /// configuration, asks the bid data to reload.
    /// </summary>
    public class MultiConfigurationController
    {
        #region Form fields
        /// <summary>
        /// Relative name of the working selected-parameters file. InitController takes it from the
        /// form content controller, and it is resolved with ApplicationData.GetFileName before each
        /// copy. Opening a configuration overwrites this file, and saving copies it out.
        /// </summary>
        protected string _selectedParametersFileName;
        /// <summary>
        /// Get or set selected parameters file name.
        /// </summary>
        public string SelectedParametersFileName
        {
            get
            {
                return _selectedParametersFileName;
            }
            set
            {
                _selectedParametersFileName = value;
            }
        }
        /// <summary>
        /// Relative name of the working grouping file. Save As, Save and Rename write the
        /// configuration name into it before copying it, and it is deserialized into
        /// _elementFilterSelected.
        /// </summary>
        protected string _groupingFileName;
        /// <summary>
        /// In-memory copy of the working grouping file. SetSavedConfigurationItem matches its
        /// ConfigurationName against the combo box rows, so it is reloaded after Save As and Rename
        /// change that name.
        /// </summary>
        public ElementFilterSelected _elementFilterSelected;
        protected UcBidData _bidData;
        /// <summary>
        /// While false, the combo box change handler does nothing, and GetActiveConfigurationName
        /// and GetActiveConfigurationUID return "". The first full RefreshControls sets it true
        /// only after the list is filled, so that first fill opens nothing.
        /// </summary>
        public bool IsLoaded = false;
        /// <summary>
        /// Not created in this class. When it is null, every sort and filter step here is skipped.
        /// </summary>
        public SortFilterController SortFilterController = null;
        /// <summary>
        /// Read only by miDeleteSelectedConfigurations_Click, which does nothing while it is null.
        /// </summary>
        FormShowData formShowData;
        /// <summary>
        /// Used as the category folder name when the bid data holds more than one category, so all
        /// multi-category configurations share one folder.
        /// </summary>
        public string _multiCategoryName = "_MultiCategoryConfig";
        /// <summary>
        /// Outer row of the top area. The configuration panel sits in column 0, and the optional
        /// formula checkbox and schedule controls follow in columns added after it.
        /// </summary>
        public TableLayoutPanel _tableLayoutPanelTopControls;
        public TableLayoutPanel _tableLayoutPanelConfigurationControls;
        /// <summary>
        /// Base folder of all saved configurations, relative to the application data location. The
        /// constructor replaces this default.
        /// </summary>
        protected string _multiConfigurationFolder = "MC";
        /// <summary>
        /// Relative folder "&lt;base&gt;/&lt;category&gt;", last set by GetSavedConfigurations.
        /// CopyConfigurationFiles(string), SetConfigurationUID and GetActiveConfigurationUID build
        /// paths from it, so the list must have been loaded first. A call to GetSavedConfigurations
        /// with an explicit category also repoints it.
        /// </summary>
        protected string _folder = null;
        /// <summary>
        /// Category folder name chosen in InitController and used as the sort and filter key. It
        /// stays null when the bid data has no categories. GetSavedConfigurations and GetFiles
        /// compute their own local value of the same name instead of reading this field.
        /// </summary>
        protected string singleCategory = null;
        /// <summary>
        /// Bound to a DataView whose rows carry FullPath, Files (the shown text), Value (the
        /// configuration name) and IsDefault. Row 0 is the placeholder, whose Value is DBNull.
        /// </summary>
        public ComboBox _comboBoxSavedConfiguration;
        protected Button _buttonSaveAs;
        protected Button _buttonSave;
        protected Button _buttonRename;
        protected Button _buttonDelete;
        /// <summary>
        /// Name given to the configuration panel so it can be looked up by name.
        /// </summary>
        protected string panelTableLayoutControlName = "tlpPanel";
        public CheckBox _checkBoxUpdateParametersByFormulas;
        /// <summary>
        /// Only read in RefreshControls. When false, the formula checkbox is not built and
        /// _checkBoxUpdateParametersByFormulas stays null.
        /// </summary>
        public bool InitFormulaRecalculateCheckBox = true;
        /// <summary>
        /// Optional callback that adds extra controls to the top panel. It receives the panel, the
        /// column reserved for it and row 0.
        /// </summary>
        public Action<TableLayoutPanel, int, int> _addSheduleControls;
        /// <summary>
        /// Replaced with a new instance on every InitController call that finds a form content
        /// controller.
        /// </summary>
        public FormulasController _formulasController = null;
        #endregion
        #region Initialization
        /// <summary>
        /// Config controller
        /// </summary>
        /// <param name="ConfigurationFolder"> Folder where config files are containd. Eg. "MSE"</param>
        public MultiConfigurationController(string ConfigurationFolder)
        {
            // Replaces the default base folder; each configuration path combines this value with a
            // category name.
            _multiConfigurationFolder = ConfigurationFolder;
        }
        /// <summary>
        /// Set the configuration dir
        /// </summary>
        public virtual void InitController(UcBidData ucBidData, bool full = true, bool initFormulaRecalculateCheckBox = true, string configDefaultName = "")
        {
            // The control is stored first. When its form content controller is null, nothing else
            // is set and the file operations have no file names to work with.
            _bidData = ucBidData;
            ElementInfoBidDataController formContentController = ucBidData.FormContentController;
            if (formContentController != null)
            {
                InitFormulaRecalculateCheckBox = initFormulaRecalculateCheckBox;
                _formulasController = new FormulasController();
                // Both working file names come from the form content controller, so opening and
                // saving here act on the same files the bid data reloads from.
                _groupingFileName = formContentController.groupingFileName;
                _selectedParametersFileName = formContentController.selectedParametersFileName;

                // Reads the working grouping file; its ConfigurationName decides which saved row
                // is preselected.
                _elementFilterSelected = ApplicationData.DeserializeXml(typeof(ElementFilterSelected), _groupingFileName) as ElementFilterSelected;
                //set category config
                List<string> list = _bidData.BidDataHolder.GetBidDataCategoryNames();
                // One category, say "Walls", gives the folder name "Walls". Two or more give
                // _multiCategoryName. None leaves singleCategory as it was.
                if (list.Count == 1)
                {
                    singleCategory = list[0];
                }
                else if (list.Count > 1)
                {
                    singleCategory = _multiCategoryName;
                }

                // A full start builds the controls. Otherwise the existing controls are reused and
                // only the list and the button states are refreshed.
                if (full)
                {
                    RefreshControls(configDefaultName);
                    if (SortFilterController != null)
                    {
                        // Routes row filter changes from the filter and sort control to the sort
                        // and filter controller.
                        _bidData.FilterAndSortControl.SetRowFilterEvent += new InternalFilterAndSortControl.ListOfObjectsEventHandler(SortFilterController.SetRowFilter);
                    }
                }
                else
                {
                    // IsLoaded is lowered around the refill so that selecting the matching row
                    // opens nothing, then restored to its earlier value.
                    bool wasLoaded = IsLoaded;
                    IsLoaded = false;
                    SetSavedConfiguration();
                    // Sets the button states for the row just reselected.
                    SetConfigurationControls();
                    IsLoaded = wasLoaded;
                }
            }
        }
        /// <summary>
        /// Refresh configuration controls
        /// </summary>
        public virtual void RefreshControls(string defaultConfigName = "")
        {
            // Builds the configuration row into the control's main layout panel, fills the list
            // and selects the row named in the working grouping file. Any exception is swallowed
            // and leaves IsLoaded unchanged.
            try
            {
                //get main layout panel
                TableLayoutPanel tableLayoutPanelMain = GuiControlUtils.GetControlByName(_bidData, "tableLayoutPanelMainControl") as TableLayoutPanel;
                // Without a panel named "tableLayoutPanelMainControl", nothing is built and
                // IsLoaded is not set.
                if (tableLayoutPanelMain != null)
                {
                    _tableLayoutPanelTopControls = new TableLayoutPanel();
                    _tableLayoutPanelConfigurationControls = new TableLayoutPanel();
                    _tableLayoutPanelConfigurationControls.Name = panelTableLayoutControlName;
                    // Layout is suspended while the children are added and resumed with
                    // PerformLayout at the end, so the panels size themselves once.
                    _tableLayoutPanelTopControls.SuspendLayout();
                    _tableLayoutPanelConfigurationControls.SuspendLayout();
                    //comboBox saved configuration
                    _comboBoxSavedConfiguration = new ComboBox();
                    _comboBoxSavedConfiguration.Dock = DockStyle.Fill;
                    _comboBoxSavedConfiguration.FormattingEnabled = true;
                    _comboBoxSavedConfiguration.Location = new Point(0, 0);
                    _comboBoxSavedConfiguration.Name = "comboBoxSavedConfiguration";
                    _comboBoxSavedConfiguration.Size = new Size(300, 23);
                    _comboBoxSavedConfiguration.Margin = new Padding(0, 3, 3, 3);
                    _comboBoxSavedConfiguration.TabIndex = 0;
                    _comboBoxSavedConfiguration.Anchor = AnchorStyles.Left;
                    // DropDownList allows only listed rows to be picked, so Text is the Files
                    // value of the selected row, which DeleteClick relies on.
                    _comboBoxSavedConfiguration.DropDownStyle = ComboBoxStyle.DropDownList;
                    // The handler is attached before the list is filled. On the first build
                    // IsLoaded is still false, so filling and preselecting do not open a
                    // configuration.
                    _comboBoxSavedConfiguration.SelectedIndexChanged += new EventHandler(comboBoxSavedConfiguration_SelectedIndexChanged);
                    //button _buttonSaveAs 
                    _buttonSaveAs = new Button();
                    _buttonSaveAs.Anchor = AnchorStyles.Left;
                    _buttonSaveAs.Location = new Point(0, 0);
                    _buttonSaveAs.Name = "_buttonSaveAs";
                    _buttonSaveAs.Size = new Size(64, 23);
                    _buttonSaveAs.MinimumSize = new Size(64, 23);
                    _buttonSaveAs.TabIndex = 0;
                    _buttonSaveAs.Text = Localization.GetString("globalCaptionSaveAs");
                    _buttonSaveAs.UseVisualStyleBackColor = true;
                    _buttonSaveAs.AutoSize = true;
                    _buttonSaveAs.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonSaveAs.Click += new EventHandler(buttonSaveAs_Click);
                    //button _buttonSave 
                    _buttonSave = new Button();
                    _buttonSave.Anchor = AnchorStyles.Left;
                    _buttonSave.Location = new Point(0, 0);
                    _buttonSave.Name = "_buttonSave";
                    _buttonSave.Size = new Size(64, 23);
                    _buttonSave.MinimumSize = new Size(64, 23);
                    _buttonSave.TabIndex = 0;
                    _buttonSave.Text = Localization.GetString("globalCaptionSave");
                    _buttonSave.UseVisualStyleBackColor = true;
                    _buttonSave.AutoSize = true;
                    _buttonSave.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonSave.Click += new EventHandler(buttonSave_Click);
                    //button buttonRename
                    _buttonRename = new Button();
                    _buttonRename.Anchor = AnchorStyles.Left;
                    _buttonRename.Location = new Point(0, 0);
                    _buttonRename.Name = "_buttonRename";
                    _buttonRename.Size = new Size(64, 23);
                    _buttonRename.MinimumSize = new Size(64, 23);
                    _buttonRename.TabIndex = 0;
                    _buttonRename.Text = Localization.GetString("globalCaptionRename");
                    _buttonRename.UseVisualStyleBackColor = true;
                    _buttonRename.AutoSize = true;
                    _buttonRename.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonRename.Click += new EventHandler(buttonRename_Click);
                    //button _buttonDelete
                    _buttonDelete = new Button();
                    _buttonDelete.Anchor = AnchorStyles.Left;
                    _buttonDelete.Location = new Point(0, 0);
                    _buttonDelete.Name = "_buttonDelete";
                    _buttonDelete.Size = new Size(64, 23);
                    _buttonDelete.MinimumSize = new Size(64, 23);
                    _buttonDelete.TabIndex = 0;
                    _buttonDelete.Text = Localization.GetString("globalCaptionDelete");
                    _buttonDelete.UseVisualStyleBackColor = true;
                    _buttonDelete.AutoSize = true;
                    _buttonDelete.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonDelete.Click += new EventHandler(buttonDelete_Click);

                    // tableLayoutPanelConfiguration
                    _tableLayoutPanelConfigurationControls.AutoSize = true;
                    _tableLayoutPanelConfigurationControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    // Five auto-sized columns: the combo box in column 0, then Save As, Save,
                    // Rename and Delete.
                    _tableLayoutPanelConfigurationControls.ColumnCount = 5;
                    _tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    _tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    _tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    _tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    _tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    _tableLayoutPanelConfigurationControls.Margin = new Padding(0, 0, 0, 0);
                    _tableLayoutPanelConfigurationControls.Padding = new Padding(0, 0, 0, 0);
                    _tableLayoutPanelConfigurationControls.Controls.Add(_comboBoxSavedConfiguration, 0, 0);
                    _tableLayoutPanelConfigurationControls.Controls.Add(_buttonSaveAs, 1, 0);
                    _tableLayoutPanelConfigurationControls.Controls.Add(_buttonSave, 2, 0);
                    _tableLayoutPanelConfigurationControls.Controls.Add(_buttonRename, 3, 0);
                    _tableLayoutPanelConfigurationControls.Controls.Add(_buttonDelete, 4, 0);
                    _tableLayoutPanelTopControls.Location = new Point(0, 0);
                    _tableLayoutPanelTopControls.Name = "tableLayoutPanelTopControls";
                    _tableLayoutPanelTopControls.RowCount = 1;
                    _tableLayoutPanelTopControls.RowStyles.Add(new RowStyle());
                    _tableLayoutPanelTopControls.Size = new Size(608, 29);
                    _tableLayoutPanelTopControls.TabIndex = 0;
                    _tableLayoutPanelTopControls.AutoSize = true;
                    _tableLayoutPanelTopControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _tableLayoutPanelTopControls.Dock = DockStyle.Fill;
                    // Column 0 takes the configuration panel at its own size, and column 1 takes
                    // the remaining width at 100 percent.
                    _tableLayoutPanelTopControls.ColumnCount = 2;
                    _tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());
                    _tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

                    //formula checkbox
                    if (InitFormulaRecalculateCheckBox && _formulasController != null)
                    {
                        // The checkbox adds a third column and goes into the last one, index 2.
                        _tableLayoutPanelTopControls.ColumnCount = 3;
                        _tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());
                        _checkBoxUpdateParametersByFormulas = new CheckBox();
                        _checkBoxUpdateParametersByFormulas.Anchor = AnchorStyles.Left;
                        _checkBoxUpdateParametersByFormulas.AutoSize = true;
                        _checkBoxUpdateParametersByFormulas.Location = new Point(12, 279);
                        _checkBoxUpdateParametersByFormulas.Name = "checkBoxUpdateParametersByFormulas";
                        _checkBoxUpdateParametersByFormulas.Size = new Size(134, 17);
                        _checkBoxUpdateParametersByFormulas.TabIndex = 13;
                        _checkBoxUpdateParametersByFormulas.Text = Localization.GetString("checkBoxUpdateParametersByFormulas");
                        _checkBoxUpdateParametersByFormulas.UseVisualStyleBackColor = true;
                        _checkBoxUpdateParametersByFormulas.CheckedChanged += new EventHandler(_checkBoxUpdateParametersByFormulas_CheckedChanged);
                        _tableLayoutPanelTopControls.Controls.Add(_checkBoxUpdateParametersByFormulas, _tableLayoutPanelTopControls.ColumnCount - 1, 0);
                    }

                    //shedule controls
                    if (_addSheduleControls != null)
                    {
                        // The count depends on _formulasController, not on whether the checkbox
                        // was built. With a formulas controller the callback gets column 3 of 4;
                        // without one it gets column 2 of 3.
                        _tableLayoutPanelTopControls.ColumnCount = _formulasController != null ? 4 : 3;
                        _tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());
                        _addSheduleControls(_tableLayoutPanelTopControls, _tableLayoutPanelTopControls.ColumnCount - 1, 0);
                    }

                    //main controls finish
                    _tableLayoutPanelTopControls.Controls.Add(_tableLayoutPanelConfigurationControls, 0, 0);
                    // Row 0, column 0 of the main layout holds the whole configuration row.
                    tableLayoutPanelMain.Controls.Add(_tableLayoutPanelTopControls, 0, 0);
                    //_tableLayoutPanelConfigurationControls
                    _tableLayoutPanelConfigurationControls.ResumeLayout(false);
                    _tableLayoutPanelConfigurationControls.PerformLayout();
                    _tableLayoutPanelTopControls.ResumeLayout(false);
                    _tableLayoutPanelTopControls.PerformLayout();
                    // A non-empty default name replaces the text of the placeholder row at the top
                    // of the list.
                    if (defaultConfigName != "")
                    {
                        SetSavedConfiguration(null, null, defaultConfigName);
                    }
                    else
                    {
                        SetSavedConfiguration();
                    }
                    // Button states are set from the row just selected. IsLoaded is then raised so
                    // that later user selections open configurations.
                    SetConfigurationControls();
                    IsLoaded = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Stores the checkbox state as the recalculate-on-load flag of the loaded formulas and
        /// saves them, both for the working parameters file and for the selected saved
        /// configuration. It also runs when OpenFormulasByCurrentSelectedParametersFile changes
        /// Checked, because CheckedChanged fires on any change of value.
        /// </summary>
        private void _checkBoxUpdateParametersByFormulas_CheckedChanged(object sender, EventArgs e)
        {
            if (_formulasController != null)
            {
                if (_formulasController.AvailableFormulasForParameters != null)
                {
                    _formulasController.AvailableFormulasForParameters.automaticRecalculateOnLoad = _checkBoxUpdateParametersByFormulas.Checked;
                    SaveFormulasByCurrentSelectedParametersFile();
                }
            }
        }
        #endregion
        #region Saved configuration controls (comboBox saved configuration)
        /// <summary>
        /// Set saved configuration combo box
        /// </summary>
        public void SetSavedConfiguration(ComboBox comboBox = null, Category category = null, string configDefaultName = "")
        {
            // Fills the given combo box, or the controller's own when none is given, with the
            // "sp_" configurations of the given category or of the bid data. The row matching the
            // working grouping file is selected only for the controller's own combo box.
            try
            {

                ComboBox cbSavedConfigName = _comboBoxSavedConfiguration;
                if (comboBox != null)
                {
                    cbSavedConfigName = comboBox;
                }
                // The data source is cleared before Items.Clear because WinForms does not allow
                // changing Items while a data source is set.
                cbSavedConfigName.DataSource = null;
                cbSavedConfigName.Items.Clear();
                // Only parameters files are listed; the prefix skips the "sg_" grouping files in
                // the same folder.
                DataTable configurations = GetSavedConfigurations("sp_", category, configDefaultName);
                // A null table leaves the combo box empty.
                if (configurations != null)
                {
                    // DataSource is set before DisplayMember and ValueMember, so for a moment
                    // SelectedValue is the DataRowView itself, which the change handler ignores.
                    cbSavedConfigName.DataSource = configurations.DefaultView;
                    cbSavedConfigName.DisplayMember = "Files";
                    cbSavedConfigName.ValueMember = "Value";
                }
                if (comboBox == null)
                {
                    SetSavedConfigurationItem();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Selects the first row whose shown text equals the configuration name in
        /// _elementFilterSelected; with no match the selection is left as it is. Requires
        /// _elementFilterSelected to be non-null. With lockEvent, IsLoaded is false during the scan
        /// and set to true afterwards, whatever it was before.
        /// </summary>
        private void SetSavedConfigurationItem(bool lockEvent = false)
        {
            //set saved configuration combo
            if (lockEvent)
            {
                IsLoaded = false;
            }
            for (int i = 0; i < _comboBoxSavedConfiguration.Items.Count; i++)
            {
                // Items are DataRowView objects because the data source is a DataView.
                DataRowView drv = (_comboBoxSavedConfiguration.Items[i] as DataRowView);
                if (drv[_comboBoxSavedConfiguration.DisplayMember].ToString() == _elementFilterSelected.ConfigurationName)
                {
                    _comboBoxSavedConfiguration.SelectedIndex = i;
                    break;
                }
            }
            if (lockEvent)
            {
                IsLoaded = true;
            }
        }
        /// <summary>
        /// Retrieve existing configurations
        /// </summary>
        /// <returns></returns>
        public DataTable GetSavedConfigurations(string filePrefix, Category category = null, string configDefaultName = "")
        {
            // Returns a table holding the placeholder row, any default configurations and one row
            // per file in the category folder whose name starts with filePrefix. Returns null when
            // no category is found or an exception escapes.
            try
            {
                //look for category configuration (global configuration for all elements of selected category)
                string singleCategory = null;
                List<string> list = null;
                // An explicit category wins. Otherwise the category is chosen from the bid data,
                // as in InitController.
                if (category != null)
                {
                    singleCategory = category.Name;
                }
                else
                {
                    list = _bidData.BidDataHolder.GetBidDataCategoryNames();
                    if (list.Count == 1)
                    {
                        singleCategory = list[0];
                    }
                    else if (list.Count > 1)
                    {
                        singleCategory = _multiCategoryName;
                    }
                }
                if (singleCategory == null)
                {
                    return null;
                }

                //dir of configurations
                _folder = Path.Combine(_multiConfigurationFolder, singleCategory);
                // The folder is resolved through ApplicationData. A blank result or a missing
                // folder leaves fileNames null, so the table holds only the placeholder and the
                // defaults.
                string categoryFolder = ApplicationData.GetFileName(_folder);

                string[] fileNames = null;
                // Errors while listing files are swallowed so the placeholder row is still
                // returned.
                try
                {
                    if (!string.IsNullOrWhiteSpace(categoryFolder) && Directory.Exists(categoryFolder))
                    {
                        fileNames = Directory.GetFiles(categoryFolder);
                    }
                }
                catch
                {

                }

                // FullPath holds the resolved file path, Files the shown text, Value the
                // configuration name passed to GetFiles, and IsDefault marks rows from the default
                // configuration source.
                DataTable table = new DataTable();
                table.Columns.Add("FullPath", typeof(System.String));
                table.Columns.Add("Files", typeof(System.String));
                table.Columns.Add("Value", typeof(System.String));
                table.Columns.Add("IsDefault", typeof(System.Boolean));

                string defaultName = Localization.GetString("globalCaptionPleaseSelectGroupOfParameters");
                if (configDefaultName != "")
                {
                    defaultName = configDefaultName;
                }
                // Only three of the four values are given, so IsDefault is DBNull, and the null
                // FullPath and Value are stored as DBNull. That DBNull Value is how the rest of
                // the class recognises the placeholder.
                table.Rows.Add(null, defaultName, null);
                //add also default configurations for category
                if (_bidData != null)
                {
                    ElementInfoBidDataController formContentController = _bidData.FormContentController;
                    if (formContentController != null)
                    {
                        if (formContentController.DefaultConfiguration != null)
                        {
                            // Default configurations are appended to the same table, passed by
                            // reference, before the saved files.
                            formContentController.DefaultConfiguration.AddDefaultConfigurations(ref table);
                        }
                    }
                }

                if (((fileNames == null || fileNames.Length == 0) && table.Rows.Count < 1))
                {
                    return null;
                }
                if (fileNames != null)
                {
                    foreach (string fileName in fileNames)
                    {
                        try
                        {
                            string file = Path.GetFileName(fileName);
                            // Case-sensitive prefix test: "sp_Doors.xml" becomes a row named
                            // "Doors", while "sg_Doors.xml" is skipped. A name shorter than the
                            // prefix throws in Substring and is skipped by the catch.
                            if (file.Substring(0, filePrefix.Length) == filePrefix)
                            {
                                string newFileName = Path.GetFileNameWithoutExtension(file).Substring(filePrefix.Length);
                                // FullPath keeps the full file path. Files and Value both hold the
                                // name without prefix and extension.
                                table.Rows.Add(fileName, newFileName, newFileName);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                
                GC.Collect();
                return table;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// Set some controls according to the selected configuration
        /// </summary>
        public void SetConfigurationControls()
        {
            // Enables the configuration panel when the bid data has exactly one category, and sets
            // the Save, Rename and Delete buttons from the selected row. It does not disable the
            // panel.
            try
            {
                List<string> list = _bidData.BidDataHolder.GetBidDataCategoryNames();
                if (list.Count == 1)
                {
                    _tableLayoutPanelConfigurationControls.Enabled = true;
                }
                DataRowView newConfigSelected = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (newConfigSelected != null)
                {
                    // The placeholder row has no saved files, so Save, Rename and Delete are
                    // disabled for it. With no selected row, the buttons keep their state.
                    if (newConfigSelected["Value"] is DBNull)
                    {
                        _buttonDelete.Enabled = false;
                        _buttonRename.Enabled = false;
                        _buttonSave.Enabled = false;
                    }
                    else
                    {
                        _buttonDelete.Enabled = true;
                        _buttonRename.Enabled = true;
                        _buttonSave.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Save configuration
        /// </summary>
        private void miSave_Click(object sender, EventArgs e)
        {
            // Forwards to SaveFileAs.
            SaveFileAs();
        }
        /// <summary>
        /// Save or clone the current configuration
        /// </summary>
        public virtual void SaveFileAs()
        {
            // Asks for a name prefilled with the selected configuration and refuses a name that
            // already has a parameters file. Otherwise it saves the working pair under the new
            // name and selects the new row.
            string newName = null;
            FormGetValue v = new FormGetValue(_buttonSaveAs.Text, typeof(string), Localization.GetString("messageEnterConfigurationName"));
            SetSelectedValue(ref v);
            if (v.ShowDialog() == DialogResult.OK)
            {
                newName = v.ReturnValue;
            }
            // A cancelled dialog leaves newName null, which goes to the same validity check.
            if (FileNameUtils.IsFileNameValid(newName, true))
            {
                string dspFFN = null;
                string dsgFFN = null;
                GetFiles(newName, out dspFFN, out dsgFFN);
                // Only the parameters file is checked. An existing name shows a warning and
                // nothing is written.
                if (File.Exists(dspFFN))
                {
                    MessageBoxUtilities.ShowText(Localization.GetString("messageConfiguration001", newName), MessageBoxIcon.Warning);
                }
                else
                {
                    //get and update grouping
                    string currentDSP = ApplicationData.GetFileName(_selectedParametersFileName);
                    string currentDSG = ApplicationData.GetFileName(_groupingFileName);
                    //Update the grouping file
                    ElementFilterSelected.SetConfigurationName(currentDSG, newName);
                    // The new name and a fresh UID go into the working grouping file before it is
                    // copied, so the saved copy and the working file both carry them.
                    // SetSavedConfigurationItem later finds the new row by this name.
                    ElementFilterSelected.SetConfigurationUID(currentDSG, Guid.NewGuid().ToString());
                    //refresh dsp and dsg files
                    InputOutputUtilities.CopyFile(currentDSP, dspFFN);
                    InputOutputUtilities.CopyFile(currentDSG, dsgFFN);
                    //formulas
                    if (_formulasController != null)
                    {
                        // Formulas tied to the working parameters file are copied to the new
                        // parameters file path.
                        _formulasController.CopyFormulasToApropriateConfigurationBySelectedParametersFile(currentDSP, dspFFN);
                    }
                    // Sort and filter settings are saved under "<newName>.xml" for the current
                    // category.
                    SerializeSortFilterController(newName);
                    if (SortFilterController != null)
                    {
                        SortFilterController.FromSelection = false;
                    }
                    // The handler is suppressed while the new row is added and selected, so
                    // selecting it does not copy the just-saved files back over the working files.
                    IsLoaded = false;
                    AddRow(dspFFN, newName);
                    // Re-reading picks up the name just written, which is used to select the new
                    // row.
                    _elementFilterSelected = ApplicationData.DeserializeXml(typeof(ElementFilterSelected), _groupingFileName) as ElementFilterSelected;
                    SetSavedConfigurationItem();
                    SetConfigurationControls();
                    IsLoaded = true;
                }
            }
        }
        protected void SetSelectedValue(ref FormGetValue form)
        {
            // The selected configuration's name prefills the dialog. The placeholder's DBNull
            // value converts to "" and gives no default.
            string newName = GetSelectedValue();
            if (!string.IsNullOrEmpty(newName))
            {
                form.SetDefaultValueString(newName);
            }
        }
        /// <summary>
        /// Returns the selected row's Value as text, or null when nothing is selected and
        /// SelectedValue is null.
        /// </summary>
        protected string GetSelectedValue()
        {
            try
            {
                return _comboBoxSavedConfiguration.SelectedValue.ToString();
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// Appends a row to the table behind the combo box's DataView, so the list shows it at
        /// once; IsDefault stays DBNull. Without a bound DataView, the row is not added.
        /// </summary>
        private void AddRow(string FullPath, string name)
        {
            try
            {
                //add row for new configuration
                DataView dv = _comboBoxSavedConfiguration.DataSource as DataView;
                DataTable dt = dv.Table;
                DataRow newRow = dt.NewRow();
                newRow["FullPath"] = FullPath;
                newRow["Files"] = name;
                newRow["Value"] = name;
                dt.Rows.Add(newRow);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Gives the resolved paths "&lt;base&gt;/&lt;category&gt;/sp_&lt;name&gt;.xml" and
        /// "sg_&lt;name&gt;.xml", taking the category from the bid data rather than from _folder.
        /// For "Doors" with the single category "Walls", these are
        /// "&lt;base&gt;/Walls/sp_Doors.xml" and "&lt;base&gt;/Walls/sg_Doors.xml" before
        /// resolving. Both outputs stay null when there is no category or an error occurs.
        /// </summary>
        protected void GetFiles(string configurationName, out string dspFFN, out string dsgFFN)
        {
            dspFFN = null;
            dsgFFN = null;
            try
            {
                //look for category configuration (global configuration for all elements of selected category)
                List<string> list = _bidData.BidDataHolder.GetBidDataCategoryNames();
                string singleCategory = null;
                if (list.Count == 1)
                {
                    singleCategory = list[0];
                }
                else if (list.Count > 1)
                {
                    singleCategory = _multiCategoryName;
                }
                if (singleCategory == null)
                {
                    return;
                }
                //dir of configurations

                string path = Path.Combine(_multiConfigurationFolder, singleCategory);
                string dspFileName = Path.Combine(path, "sp_" + configurationName + ".xml");
                string dsgFileName = Path.Combine(path, "sg_" + configurationName + ".xml");
                dspFFN = ApplicationData.GetFileName(dspFileName);
                dsgFFN = ApplicationData.GetFileName(dsgFileName);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Deletes the file named in the FullPath cell of each selected grid row, then removes
        /// those rows.
        /// </summary>
        private void miDeleteSelectedConfigurations_Click(object sender, EventArgs e)
        {
            try
            {
                if (formShowData != null)
                {
                    // The set holds each row once, even when several of its cells are selected.
                    HashSet<Int32> indexSet = new HashSet<int>();
                    DataGridView dataGrid = formShowData.dataGrid;
                    foreach (DataGridViewCell cell in dataGrid.SelectedCells)
                    {
                        try
                        {
                            // FullPath names the parameters file only; the matching grouping file
                            // is not deleted here.
                            string dspFFN = cell.OwningRow.Cells["FullPath"].Value.ToString();
                            // A failure for one row is swallowed and its index is not recorded, so
                            // that grid row stays.
                            File.Delete(dspFFN);
                            indexSet.Add(cell.OwningRow.Index);
                        }
                        catch
                        {

                        }
                    }
                    try
                    {
                        // Rows are removed from the highest index down so that earlier removals do
                        // not shift the indices still to be removed.
                        foreach (Int32 i in indexSet.OrderByDescending(i => i))
                        {
                            dataGrid.Rows.RemoveAt(i);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Opens the selected configuration when the selection changes. Does nothing while IsLoaded
        /// is false.
        /// </summary>
        public virtual void comboBoxSavedConfiguration_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (IsLoaded)
                {
                    if (_comboBoxSavedConfiguration.SelectedValue != null)
                    {
                        // During data binding, SelectedValue can be the row itself rather than the
                        // Value column; that case is ignored.
                        if (_comboBoxSavedConfiguration.SelectedValue is DataRowView)
                        {
                            return;
                        }
                        // A named row copies its saved pair over the working files and asks the
                        // bid data to reload them. A row with an empty Value, such as the
                        // placeholder, instead opens a default configuration when its IsDefault
                        // flag is set.
                        if (!string.IsNullOrEmpty(_comboBoxSavedConfiguration.SelectedValue.ToString()))
                        {
                            //open
                            OpenConfiguration1(_comboBoxSavedConfiguration.SelectedValue.ToString());
                            UpdateBIDDataBySelectedConfiguration();
                        }
                        else
                        {
                            //open default
                            DataRowView drv = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                            if (drv != null)
                            {
                                // Only rows flagged IsDefault are opened; their FullPath is the
                                // default's parameters file.
                                if (DataSetUtilities.GetValueBool(drv.Row, "IsDefault"))
                                {
                                    OpenConfigurationDefault(drv["FullPath"].ToString());
                                }
                            }
                        }
                        // Selecting the first row, the placeholder, also clears the internal row
                        // filter.
                        if (_comboBoxSavedConfiguration.SelectedIndex == 0 && _bidData != null)
                        {
                            _bidData.ResetInternalRowFilter();
                        }
                        SetConfigurationControls();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        public void UpdateBIDDataBySelectedConfiguration()
        {
            if (_bidData != null)
            {
                _bidData.RefreshBIDDataByReloadingSelectedParametersAndGrouping();
            }
        }
        /// <summary>
        /// Copies the named configuration over the working files, marks sort and filter as not
        /// coming from a selection, then calls CloseDataRefresh.
        /// </summary>
        protected void OpenConfiguration1(string configurationName)
        {
            //set System settings
            CopyConfigurationFiles(configurationName);
            if (SortFilterController != null)
            {
                SortFilterController.FromSelection = false;
            }
            //Close and refresh form
            CloseDataRefresh();
        }
        /// <summary>
        /// Builds the saved pair's paths from _folder, so GetSavedConfigurations must have set it
        /// first.
        /// </summary>
        public void CopyConfigurationFiles(string configurationName)
        {
            //get files
            string dspFileName = Path.Combine(_folder, "sp_" + configurationName + ".xml");
            string dsgFileName = Path.Combine(_folder, "sg_" + configurationName + ".xml");
            //make copy of the user settings
            string dspFileNameRebasedToUser = ApplicationData.GetFileName(dspFileName);
            string dsgFileNameRebasedToUser = ApplicationData.GetFileName(dsgFileName);
            // The working files are resolved with the Overwrite action because they are the copy
            // targets.
            string currentDSP = ApplicationData.GetFileName(_selectedParametersFileName, ApplicationData.FileExistsAction.Overwrite);
            string currentDSG = ApplicationData.GetFileName(_groupingFileName, ApplicationData.FileExistsAction.Overwrite);
            InputOutputUtilities.CopyFile(dspFileNameRebasedToUser, currentDSP);
            InputOutputUtilities.CopyFile(dsgFileNameRebasedToUser, currentDSG);
            //formulas
            if (_formulasController != null)
            {
                // Copies the saved formulas to the working parameters file and reloads them, which
                // also updates the recalculate checkbox.
                _formulasController.CopyFormulasFilesBySelectedParametersFile(dspFileNameRebasedToUser, currentDSP);
                OpenFormulasByCurrentSelectedParametersFile();
            }
        }
        /// <summary>
        /// Variant for an explicit category. The working files are named from the category, for
        /// example "sp_Walls.xml" and "grouping_sp_Walls.xml", not from this controller's file
        /// names. Formulas are copied but not reloaded.
        /// </summary>
        public void CopyConfigurationFiles(string categoryName, string configurationName)
        {
            //get files
            string path = Path.Combine(_multiConfigurationFolder, categoryName);
            string dspFileName = Path.Combine(path, "sp_" + configurationName + ".xml");
            string dsgFileName = Path.Combine(path, "sg_" + configurationName + ".xml");
            //make copy of the user settings
            string dspFileNameRebasedToUser = ApplicationData.GetFileName(dspFileName);
            string dsgFileNameRebasedToUser = ApplicationData.GetFileName(dsgFileName);
            string file1 = "sp_" + categoryName + ".xml";
            string file2 = "grouping_" + file1;
            string currentDSP = ApplicationData.GetFileName(file1, ApplicationData.FileExistsAction.Overwrite);
            string currentDSG = ApplicationData.GetFileName(file2, ApplicationData.FileExistsAction.Overwrite);
            InputOutputUtilities.CopyFile(dspFileNameRebasedToUser, currentDSP);
            InputOutputUtilities.CopyFile(dsgFileNameRebasedToUser, currentDSG);
            //formulas
            if (_formulasController != null)
            {
                _formulasController.CopyFormulasFilesBySelectedParametersFile(dspFileNameRebasedToUser, currentDSP);
            }
        }
        /// <summary>
        /// A default configuration keeps its grouping file beside the parameters file with a
        /// "grouping_" prefix, so "&lt;dir&gt;/x.xml" pairs with "&lt;dir&gt;/grouping_x.xml". Both
        /// are copied over the working files and CloseDataRefresh is called; formulas are not
        /// touched.
        /// </summary>
        protected void OpenConfigurationDefault(string fileName)
        {
            //file
            string dspFFN = fileName;
            //dir
            string directory = Path.GetDirectoryName(fileName);
            //file name
            string raw = "grouping_" + Path.GetFileName(fileName);
            string dsgFFN = Path.Combine(directory, raw);
            string currentDSP = ApplicationData.GetFileName(_selectedParametersFileName, ApplicationData.FileExistsAction.Overwrite);
            string currentDSG = ApplicationData.GetFileName(_groupingFileName, ApplicationData.FileExistsAction.Overwrite);
            InputOutputUtilities.CopyFile(dspFFN, currentDSP);
            InputOutputUtilities.CopyFile(dsgFFN, currentDSG);
            CloseDataRefresh();
        }
        private void buttonSaveAs_Click(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from the dialog or the file copies are swallowed.
                SaveFileAs();
            }
            catch (Exception ex)
            {
            }
        }
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            DeleteClick();
        }
        /// <summary>
        /// Removes the selected named configuration: its two files, its sort and filter entry and
        /// its row in the list. The placeholder is left alone.
        /// </summary>
        public virtual void DeleteClick()
        {
            try
            {
                DataRowView drv = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (drv != null)
                {
                    if (drv["Value"] is DBNull)
                    {
                        return;
                    }
                }
                // The index and the text are read before the selection moves to row 0, which
                // changes both.
                int rowIndex = _comboBoxSavedConfiguration.SelectedIndex;
                string string2Delete = _comboBoxSavedConfiguration.Text;
                string dspFFN = null;
                string dsgFFN = null;
                GetFiles(string2Delete, out dspFFN, out dsgFFN);
                // When IsLoaded is true, this raises the change handler for the placeholder row,
                // which resets the row filter, so the configuration being deleted is no longer
                // selected.
                _comboBoxSavedConfiguration.SelectedIndex = 0;
                // The parameters and grouping files of the configuration are both deleted.
                InputOutputUtilities.DeleteFile(dspFFN);
                InputOutputUtilities.DeleteFile(dsgFFN);
                if (SortFilterController != null)
                {
                    if (!string.IsNullOrEmpty(singleCategory))
                    {
                        // Removes the sort and filter entry stored for this category and
                        // configuration name.
                        SortFilterController.Delete(singleCategory, string2Delete);
                    }
                }
                DataView dv = _comboBoxSavedConfiguration.DataSource as DataView;
                // The combo box is bound to this view, so its index equals the row's index in the
                // view.
                dv.Delete(rowIndex);
            }
            catch (Exception ex)
            {
            }
        }
        private void buttonRename_Click(object sender, EventArgs e)
        {
            RenameClick();
        }
        /// <summary>
        /// Rename writes the current working files under the new name, then deletes the old pair.
        /// Unsaved changes in the working files therefore go into the renamed set. Formulas are
        /// moved, not copied.
        /// </summary>
        public virtual void RenameClick()
        {
            try
            {
                // Fewer than two items means only the placeholder is listed.
                if (_comboBoxSavedConfiguration.Items.Count < 2)
                {
                    return;
                }
                string dspFileNameOld = null;
                DataRowView drv = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (drv["Value"] is DBNull)
                {
                    return;
                }
                // The old name is the row's Value, the name its files were saved under.
                dspFileNameOld = drv["Value"].ToString();
                string newName = null;
                FormGetValue rename = new FormGetValue(_buttonRename.Text, typeof(string), Localization.GetString("messageEnterConfigurationName"));
                SetSelectedValue(ref rename);
                if (rename.ShowDialog() == DialogResult.OK)
                {
                    newName = rename.ReturnValue;
                }
                if (FileNameUtils.IsFileNameValid(newName, true))
                {
                    // The comparison ignores case, so renaming "doors" to "Doors" counts as the
                    // same name: the existence check is skipped and the old files are not deleted
                    // after the copy.
                    bool sameName = string.Equals(newName, dspFileNameOld, StringComparison.OrdinalIgnoreCase);
                    string dspFFN2 = null;
                    string dsgFFN2 = null;
                    GetFiles(newName, out dspFFN2, out dsgFFN2);
                    // Any other name whose parameters file already exists is refused with a
                    // warning.
                    if (!sameName && File.Exists(dspFFN2))
                    {
                        MessageBoxUtilities.ShowText(Localization.GetString("messageConfiguration001", newName), MessageBoxIcon.Warning);
                        return;
                    }
                    string dspFFN1 = null;
                    string dsgFFN1 = null;
                    GetFiles(dspFileNameOld, out dspFFN1, out dsgFFN1);
                    string sp = ApplicationData.GetFileName(_selectedParametersFileName);
                    string sg = ApplicationData.GetFileName(_groupingFileName);
                    // The new name goes into the working grouping file before the copy, so the
                    // renamed "sg_" file carries it. The reload at the end reads it back for the
                    // row text.
                    ElementFilterSelected.SetConfigurationName(sg, newName);
                    // The old files are deleted only after both files are written under the new
                    // name, so a failed copy leaves the set as it was.
                    if (!InputOutputUtilities.CopyFile(sp, dspFFN2) || !InputOutputUtilities.CopyFile(sg, dsgFFN2))
                    {
                        return;
                    }
                    // For the same name, the copies have already replaced the old files, so
                    // deleting the old paths would remove the result.
                    if (!sameName)
                    {
                        InputOutputUtilities.DeleteFile(dspFFN1);
                        InputOutputUtilities.DeleteFile(dsgFFN1);
                    }
                    //formulas
                    if (_formulasController != null)
                    {
                        // Formulas tied to the working parameters file follow to the renamed
                        // parameters file path.
                        _formulasController.MoveFileBySelectedParametersFile(sp, dspFFN2);
                    }
                    if (SortFilterController != null)
                    {
                        if (!string.IsNullOrEmpty(singleCategory))
                        {
                            SortFilterController.Rename(singleCategory, dspFileNameOld, newName);
                        }
                    }
                    _elementFilterSelected = ApplicationData.DeserializeXml(typeof(ElementFilterSelected), _groupingFileName) as ElementFilterSelected;
                    DataRowView newConfigSelected = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                    // The selected row is updated in place with the name read back from the
                    // grouping file and the new path, so the list shows it without being reloaded.
                    newConfigSelected["Files"] = _elementFilterSelected.ConfigurationName;
                    newConfigSelected["Value"] = _elementFilterSelected.ConfigurationName;
                    newConfigSelected["FullPath"] = dspFFN2;
                    // The selection moves to row 0 and back to the renamed row while the handler
                    // is suppressed, so nothing is reopened.
                    IsLoaded = false;
                    _comboBoxSavedConfiguration.SelectedIndex = 0;
                    SetSavedConfigurationItem();
                    IsLoaded = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveClick();
        }
        /// <summary>
        /// Overwrites the selected configuration's saved pair with the working files. When only the
        /// placeholder is listed or selected, it falls back to SaveFileAs.
        /// </summary>
        public virtual void SaveClick()
        {
            try
            {
                // Two or more items means at least one configuration besides the placeholder.
                if (_comboBoxSavedConfiguration.Items.Count < 2)
                {
                    SaveFileAs();
                    return;
                }
                DataRowView drv = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (drv != null)
                {
                    if (drv["Value"] is DBNull)
                    {
                        SaveFileAs();
                        return;
                    }
                    string configName = drv["Value"].ToString();
                    string dspFFN = null;
                    string dsgFFN = null;
                    GetFiles(configName, out dspFFN, out dsgFFN);
                    // The saved files are overwritten in place by the copies below, so a failed
                    // copy leaves the set as it was.
                    string sp = ApplicationData.GetFileName(_selectedParametersFileName);
                    string sg = ApplicationData.GetFileName(_groupingFileName);
                    // Only the name is written into the working grouping file; unlike in
                    // SaveFileAs, the UID is kept.
                    ElementFilterSelected.SetConfigurationName(sg, configName);
                    InputOutputUtilities.CopyFile(sp, dspFFN);
                    InputOutputUtilities.CopyFile(sg, dsgFFN);
                    // Sort and filter settings are saved under "<selected value>.xml", which
                    // equals configName here.
                    SerializeSortFilterController(_comboBoxSavedConfiguration.SelectedValue.ToString());
                    //formulas
                    if (_formulasController != null)
                    {
                        _formulasController.CopyFormulasFilesBySelectedParametersFile(sp, dspFFN);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #region Sort and filter rows
        /// <summary>
        /// Applies the stored sort and filter of the selected configuration, keyed by category and
        /// "&lt;name&gt;.xml". It is skipped when the current rows come from a selection or there
        /// is no category, and errors are swallowed.
        /// </summary>
        public void SetSortFilter()
        {
            if (SortFilterController != null)
            {
                if (SortFilterController.FromSelection)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(singleCategory))
                {
                    try
                    {
                        SortFilterController.SetSortAndFilter(ref _bidData, singleCategory, _comboBoxSavedConfiguration.SelectedValue.ToString() + ".xml", true);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Calls GetSortAndFilter for the bid data under the same category and "&lt;name&gt;.xml"
        /// key that SetSortFilter uses, with the same skips.
        /// </summary>
        public void GetRowsFilterForCurrentConfiguration()
        {
            if (SortFilterController != null)
            {
                if (SortFilterController.FromSelection)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(singleCategory))
                {
                    try
                    {
                        SortFilterController.GetSortAndFilter(ref _bidData, singleCategory, _comboBoxSavedConfiguration.SelectedValue.ToString() + ".xml");
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Saves the sort and filter for the current category under "&lt;name&gt;.xml"; callers
        /// pass the configuration name without an extension.
        /// </summary>
        protected void SerializeSortFilterController(string serializationName)
        {
            if (SortFilterController != null)
            {
                SortFilterController.Serialize(singleCategory, serializationName + ".xml", _bidData);
            }
        }
        #endregion
        #region Interface
        /// <summary>
        /// Close and refresh data form
        /// </summary>
        public virtual void CloseDataRefresh()
        {
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Get active configurat5on name
        /// </summary>
        /// <returns></returns>
        public string GetActiveConfigurationName()
        {
            // Returns the selected Value. Returns "" when IsLoaded is false, when the placeholder
            // is selected (its DBNull gives ""), or when nothing is selected.
            try
            {
                if (IsLoaded)
                {
                    if (!string.IsNullOrEmpty(_comboBoxSavedConfiguration.SelectedValue.ToString()))
                    {
                        return _comboBoxSavedConfiguration.SelectedValue.ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }
        /// <summary>
        /// Set configuration UID
        /// </summary>
        /// <param name="UID"></param>
        public void SetConfigurationUID(string UID)
        {
            // Writes the UID into the saved "sg_" file of the active configuration under _folder,
            // not into the working grouping file. Nothing happens when no named configuration is
            // active.
            try
            {
                string name = GetActiveConfigurationName();
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // The path is "<_folder>/sg_<name>.xml", resolved through ApplicationData.
                    string path = Path.Combine(_folder, "sg_" + name + ".xml");
                    string groupingFileName = ApplicationData.GetFileName(path);
                    ElementFilterSelected.SetConfigurationUID(groupingFileName, UID);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Get active configuration UID
        /// </summary>
        /// <returns></returns>
        public string GetActiveConfigurationUID()
        {
            // Reads the UID from the active configuration's saved "sg_" file under _folder.
            // Returns "" when not loaded, when no named configuration is selected, or when reading
            // fails.
            try
            {
                if (IsLoaded)
                {
                    string name = GetActiveConfigurationName();
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        string path = Path.Combine(_folder, "sg_" + name + ".xml");
                        string groupingFileName = ApplicationData.GetFileName(path);
                        return ElementFilterSelected.DeserializeXml(groupingFileName).UID;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }
        #endregion
        #region Formulas
        /// <summary>
        /// Get and set formulas for current parameters file selection.
        /// </summary>
        internal void OpenFormulasByCurrentSelectedParametersFile()
        {
            // Loads formulas for the working parameters file, then mirrors their recalculate flag
            // on the checkbox. If that changes Checked, the checkbox handler saves the formulas
            // again.
            if (_formulasController != null)
            {
                _formulasController.OpenFormulasByCurrentSelectedParametersFile(_selectedParametersFileName);
                //refresh parameters
                if (_checkBoxUpdateParametersByFormulas != null)
                {
                    if (_formulasController.AvailableFormulasForParameters != null)
                    {
                        _checkBoxUpdateParametersByFormulas.Checked = _formulasController.AvailableFormulasForParameters.automaticRecalculateOnLoad;
                    }
                }
            }
        }
        /// <summary>
        /// Save formulas for current parameters file selection.
        /// </summary>
        internal void SaveFormulasByCurrentSelectedParametersFile()
        {
            if (_formulasController != null)
            {
                // Saves formulas for the working parameters file, then copies them to the selected
                // saved configuration.
                _formulasController.SaveFormulas(_selectedParametersFileName);
                //save for current approriate configuration
                CopyFormulasFileToApropriateConfigurationPlace();
            }
        }
        /// <summary>
        /// Save formula to approriate configuration
        /// </summary>
        private void CopyFormulasFileToApropriateConfigurationPlace()
        {
            // Copies the working formulas to the selected named configuration, keyed by its saved
            // parameters file path. Nothing happens for the placeholder or when nothing is
            // selected.
            try
            {
                DataRowView newConfigSelected = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (newConfigSelected != null)
                {
                    if (!(newConfigSelected["Value"] is DBNull))
                    {
                        string defaultName = newConfigSelected["Value"].ToString();
                        string dspFFN = null;
                        string dsgFFN = null;
                        GetFiles(defaultName, out dspFFN, out dsgFFN);
                        string selectedParametersFFN = ApplicationData.GetFileName(_selectedParametersFileName);
                        _formulasController.CopyFormulasToApropriateConfigurationBySelectedParametersFile(selectedParametersFFN, dspFFN);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
