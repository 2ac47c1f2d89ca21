/*
 * Manages named, saved configurations for an element browser. Each configuration is a pair of XML
 * files: a parameters file with the "sp_" prefix and a grouping file with the "sg_" prefix, kept
 * in a folder per category under the configuration root, or in a shared multi-category folder when
 * the elements span several categories. The controller builds a toolbar into the browser's top
 * panel: a combo box bound to a DataTable whose first row is a placeholder, plus Save As, Save,
 * Rename, Delete and an optional formulas check box. Saving copies the browser's working files
 * into a saved set, and choosing a set copies it back over the working files and asks the hosting
 * form to close and refresh. IsLoaded keeps selection changes made by the code from opening a
 * configuration, and _folder, set while listing, is read by the single-argument copy and the UID
 * methods, so listing must run first.
 */
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    /// <summary>
    /// Most members are public or virtual so that a derived controller can replace the button
    /// actions. Most handlers catch and discard exceptions, so a failing step leaves files and
    /// controls in whatever state it had reached.
    /// </summary>
    public class MultiConfigurationController2
    {
        /// <summary>
        /// Static, so it is shared by every instance. It is read when InitController creates the
        /// formulas controller and again in RefreshControls, both for the check box and for the
        /// column count, so changing it between those calls gives mixed results.
        /// </summary>
        public static bool includeFormulasForCalculatingValue = true;

        /// <summary>
        /// Name of the browser's working parameters file, resolved through
        /// ApplicationData.GetFileName before each copy. InitController takes it from the browser
        /// controller, and the property only reads or writes this field, without reloading
        /// anything.
        /// </summary>
        protected string _selectedParametersFileName;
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
        /// Name of the working grouping file. Saved "sg_" files are copied over it when a
        /// configuration is opened, and _elementFilterSelected is deserialized from it.
        /// </summary>
        protected string _groupingFileName;

        /// <summary>
        /// Read from the working grouping file. Its ConfigurationName selects the matching combo
        /// row, and it is reloaded after Save As and Rename so that the new name can be found in
        /// the list.
        /// </summary>
        public ElementFilterSelected _elementFilterSelected;

        protected ElementBrowserModify2 _elementBrowser;

        private Autodesk.Revit.UI.UIApplication _uiApp;
        private Autodesk.Revit.DB.Document _document;
        
        private FormShowData formShowData;

        public TableLayoutPanel _tableLayoutPanelTopControls;
        public TableLayoutPanel _tableLayoutPanelConfigurationControls;

        protected ComboBox _comboBoxSavedConfiguration;

        protected Button _buttonSaveAs;
        protected Button _buttonSave;
        protected Button _buttonRename;
        protected Button _buttonDelete;

        public CheckBox _checkBoxUpdateParametersByFormulas;

        /// <summary>
        /// Gate for comboBoxSavedConfiguration_SelectedIndexChanged and GetActiveConfigurationName.
        /// While false, selecting a row does not copy files or close the form. RefreshControls sets
        /// it only after binding and selection are done, and Save As and Rename clear it around
        /// their own selection changes.
        /// </summary>
        public bool IsLoaded = false;

        /// <summary>
        /// Optional. When null, sort and filter state is neither saved, renamed nor deleted with a
        /// configuration.
        /// </summary>
        public SortFilterController2 SortFilterController = null;

        /// <summary>
        /// Prefixes of the saved file pair. A configuration named "A" is stored as "sp_A.xml" and
        /// "sg_A.xml", and only files with the "sp_" prefix are listed in the combo box.
        /// </summary>
        public string FilePrefix = "sp_";
        public string FilePrefixGroup = "sg_";

        /// <summary>
        /// Folder name used instead of a category name when the browser holds elements from more
        /// than one category.
        /// </summary>
        public string _multiCategoryName = "_MultiCategoryConfig";

        public List<ElementInfoCS> AllElements;

        public HashSet<ElementInfoCS> SelectedElements;

        /// <summary>
        /// Root of the saved configurations, relative to the application data location. The
        /// constructor replaces this default.
        /// </summary>
        protected string _multiConfigurationFolder = "MC";

        /// <summary>
        /// Set only by GetSavedConfigurations, to the folder of the last category listed.
        /// CopyConfigurationFiles(string), SetConfigurationUID and GetActiveConfigurationUID build
        /// their paths from it, so they point wherever the last listing pointed, including a
        /// category passed explicitly.
        /// </summary>
        protected string _folder = null;
        /// <summary>
        /// One category name, the multi-category folder name, or null when InitController saw no
        /// categories. It is also the key for the sort and filter calls.
        /// </summary>
        protected string singleCategory = null;

        protected string panelTableLayoutControlName = "tlpPanel";

        /// <summary>
        /// When true, no formulas controller and no formulas check box are created, whatever the
        /// static flag says.
        /// </summary>
        public bool ForceDisableCalculateFormulasRefreshCheckBox = false;
        public FormulasController _formulasController = null;

        /// <summary>
        /// Callback that receives the top panel after every RefreshControls call, so that custom
        /// controls can be added to it. It can receive null when the panel was never built.
        /// </summary>
        public Action<TableLayoutPanel> _refreshControls;

        /// <summary>
        /// The folder is combined with a category or multi-category name to form each configuration
        /// folder.
        /// </summary>
        public MultiConfigurationController2(string ConfigurationFolder)
        {
            _multiConfigurationFolder = ConfigurationFolder;
        }

        /// <summary>
        /// Init controls.
        /// </summary>
        public virtual void InitController(ref ElementBrowserModify2 elementBrowser, bool full = true)
        {
            // The formulas controller exists only when both flags allow it. Every formulas call
            // further down checks it for null.
            if (!ForceDisableCalculateFormulasRefreshCheckBox && includeFormulasForCalculatingValue)
            {
                _formulasController = new FormulasController();
            }

            // The browser gets a reference back to this controller. The rest of the setup runs
            // only when the browser's controller is an ElementInfoControlerModify2, so with any
            // other controller the file names, document and category stay unset.
            this._elementBrowser = elementBrowser;
            this._elementBrowser.FormMultiConfigurationController = this;

            ElementInfoControlerModify2 controller = this._elementBrowser.controler as ElementInfoControlerModify2;
            if (controller != null)
            {
                _groupingFileName = controller.groupingFileName;
                _selectedParametersFileName = controller.selectedParametersFileName;
                _uiApp = _elementBrowser.uiApp;
                _document = _elementBrowser.uiApp.ActiveUIDocument.Document;

                // Loads the working grouping file. Its ConfigurationName is later used to pick
                // which saved configuration to show as selected.
                _elementFilterSelected = ApplicationData.DeserializeXml(typeof(ElementFilterSelected), _groupingFileName) as ElementFilterSelected;

                // Same rule as GetFiles and GetSavedConfigurations: one category uses its own
                // name, and two or more use _multiCategoryName. With none, singleCategory keeps
                // its previous value.
                List<string> allCategoriesNames = _elementBrowser.GetAllElementsCategoriesNames();
                if (allCategoriesNames.Count == 1)
                {
                    singleCategory = allCategoriesNames[0];
                }
                else if (allCategoriesNames.Count > 1)
                {
                    singleCategory = _multiCategoryName;
                }
                
                // A full init builds the toolbar. Otherwise only the list and the button states
                // are refreshed, which needs a combo box built by an earlier full init; without
                // one, both calls fail inside their own catch.
                if (full)
                {
                    RefreshControls();

                    if (SortFilterController != null)
                    {
                        // Lets the browser grid ask the sort and filter controller to apply row
                        // filters.
                        _elementBrowser.bidBrowser.SetRowFilterEvent += this.SortFilterController.SetRowFilter;
                        if (SortFilterController.FromSelection)
                        {
                            try
                            {
                                // When the rows came from a selection, the placeholder row is
                                // forced. Because RefreshControls has already set IsLoaded, this
                                // raises the selection handler if the index actually changes.
                                this._comboBoxSavedConfiguration.SelectedIndex = 0;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    SetSavedConfiguration();
                    SetConfigurationControls();
                }
            }            
        }

        /// <summary>
        /// Refresh controls
        /// </summary>
        public virtual void RefreshControls()
        {
            try
            {
                // Everything is built only when the browser has a control named
                // "tableLayoutPanel1". Without it, IsLoaded stays false and only the
                // custom-controls callback runs.
                TableLayoutPanel topTableLayoutPanel = BelveTra.Utilities.GuiControlUtils.GetControlByName(_elementBrowser, "tableLayoutPanel1") as TableLayoutPanel;
                if (topTableLayoutPanel != null)
                {
                    topTableLayoutPanel.Margin = new Padding(0, 0, 0, 0);
                    topTableLayoutPanel.Padding = new Padding(0, 0, 0, 0);

                    // The toolbar built below takes the place of the browser's dynamic section
                    // panel.
                    _elementBrowser.pnDynamicSection123.Visible = false;

                    _tableLayoutPanelConfigurationControls = new TableLayoutPanel();
                    _tableLayoutPanelConfigurationControls.Name = this.panelTableLayoutControlName;

                    _tableLayoutPanelTopControls = new TableLayoutPanel();

                    _comboBoxSavedConfiguration = new ComboBox();

                    // Layout is suspended while the controls are added, and resumed at the end so
                    // that both panels are laid out once.
                    _tableLayoutPanelTopControls.SuspendLayout();
                    _tableLayoutPanelConfigurationControls.SuspendLayout();

                    //_comboBoxSavedConfiguration
                    _comboBoxSavedConfiguration.Dock = DockStyle.Fill;
                    _comboBoxSavedConfiguration.FormattingEnabled = true;
                    _comboBoxSavedConfiguration.Location = new System.Drawing.Point(0, 0);
                    _comboBoxSavedConfiguration.Name = "comboBoxSavedConfiguration";
                    _comboBoxSavedConfiguration.Size = new System.Drawing.Size(300, 23);
                    _comboBoxSavedConfiguration.TabIndex = 0;
                    _comboBoxSavedConfiguration.Anchor = AnchorStyles.Left;
                    // DropDownList keeps the user from typing names, so the text always matches a
                    // listed row's display value, which DeleteClick relies on.
                    _comboBoxSavedConfiguration.DropDownStyle = ComboBoxStyle.DropDownList;
                    // The handler is attached before the DataSource is set, so it also fires
                    // during binding. IsLoaded is still false at that point on a first build,
                    // which makes those calls return without effect.
                    _comboBoxSavedConfiguration.SelectedIndexChanged += new System.EventHandler(this.comboBoxSavedConfiguration_SelectedIndexChanged);

                    //_buttonSaveAs
                    _buttonSaveAs = new Button();
                    _buttonSaveAs.Anchor = AnchorStyles.Left;
                    _buttonSaveAs.Location = new System.Drawing.Point(0, 0);
                    _buttonSaveAs.Name = "_buttonSaveAs";
                    _buttonSaveAs.Size = new System.Drawing.Size(64, 23);
                    _buttonSaveAs.MinimumSize = new System.Drawing.Size(64, 23);
                    _buttonSaveAs.TabIndex = 0;
                    _buttonSaveAs.Text = Ac.Mui.Localization.GetString("globalCaptionSaveAs");
                    _buttonSaveAs.UseVisualStyleBackColor = true;
                    _buttonSaveAs.AutoSize = true;
                    _buttonSaveAs.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonSaveAs.Click += new System.EventHandler(this.buttonSaveAs_Click);

                    //_buttonSave
                    _buttonSave = new Button();
                    _buttonSave.Anchor = AnchorStyles.Left;
                    _buttonSave.Location = new System.Drawing.Point(0, 0);
                    _buttonSave.Name = "_buttonSave";
                    _buttonSave.Size = new System.Drawing.Size(64, 23);
                    _buttonSave.MinimumSize = new System.Drawing.Size(64, 23);
                    _buttonSave.TabIndex = 0;
                    _buttonSave.Text = Ac.Mui.Localization.GetString("globalCaptionSave");
                    _buttonSave.UseVisualStyleBackColor = true;
                    _buttonSave.AutoSize = true;
                    _buttonSave.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonSave.Click += new System.EventHandler(this.buttonSave_Click);

                    //_buttonRename
                    _buttonRename = new Button();
                    _buttonRename.Anchor = AnchorStyles.Left;
                    _buttonRename.Location = new System.Drawing.Point(0, 0);
                    _buttonRename.Name = "_buttonRename";
                    _buttonRename.Size = new System.Drawing.Size(64, 23);
                    _buttonRename.MinimumSize = new System.Drawing.Size(64, 23);
                    _buttonRename.TabIndex = 0;
                    _buttonRename.Text = Ac.Mui.Localization.GetString("globalCaptionRename");
                    _buttonRename.UseVisualStyleBackColor = true;
                    _buttonRename.AutoSize = true;
                    _buttonRename.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonRename.Click += new System.EventHandler(this.buttonRename_Click);

                    //_buttonDelete
                    _buttonDelete = new Button();
                    _buttonDelete.Anchor = AnchorStyles.Left;
                    _buttonDelete.Location = new System.Drawing.Point(0, 0);
                    _buttonDelete.Name = "_buttonDelete";
                    _buttonDelete.Size = new System.Drawing.Size(64, 23);
                    _buttonDelete.MinimumSize = new System.Drawing.Size(64, 23);
                    _buttonDelete.TabIndex = 0;
                    _buttonDelete.Text = Ac.Mui.Localization.GetString("globalCaptionDelete");
                    _buttonDelete.UseVisualStyleBackColor = true;
                    _buttonDelete.AutoSize = true;
                    _buttonDelete.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    _buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);

                    // The formulas check box is created under the same condition as the formulas
                    // controller, so the check box never exists without it.
                    if (!ForceDisableCalculateFormulasRefreshCheckBox && includeFormulasForCalculatingValue)
                    {
                        // checkBoxUpdateParametersByFormulas
                        this._checkBoxUpdateParametersByFormulas = new System.Windows.Forms.CheckBox();
                        this._checkBoxUpdateParametersByFormulas.Anchor = AnchorStyles.Left;
                        this._checkBoxUpdateParametersByFormulas.AutoSize = true;
                        this._checkBoxUpdateParametersByFormulas.Location = new System.Drawing.Point(12, 279);
                        this._checkBoxUpdateParametersByFormulas.Name = "checkBoxUpdateParametersByFormulas";
                        this._checkBoxUpdateParametersByFormulas.Size = new System.Drawing.Size(134, 17);
                        this._checkBoxUpdateParametersByFormulas.TabIndex = 13;
                        this._checkBoxUpdateParametersByFormulas.Text = Ac.Mui.Localization.GetString("checkBoxUpdateParametersByFormulas");
                        this._checkBoxUpdateParametersByFormulas.UseVisualStyleBackColor = true;
                        this._checkBoxUpdateParametersByFormulas.CheckedChanged += new System.EventHandler(this._checkBoxUpdateParametersByFormulas_CheckedChanged);
                    }

                    //_tableLayoutPanelConfigurationControls
                    this._tableLayoutPanelConfigurationControls.AutoSize = true;
                    this._tableLayoutPanelConfigurationControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    // Five columns hold the combo box and the four buttons; a sixth holds the
                    // formulas check box.
                    this._tableLayoutPanelConfigurationControls.ColumnCount = !includeFormulasForCalculatingValue ? 5 : 6;
                    this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    if (!ForceDisableCalculateFormulasRefreshCheckBox && includeFormulasForCalculatingValue)
                    {
                        this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new ColumnStyle());
                    }
                    this._tableLayoutPanelConfigurationControls.Margin = new Padding(0, 0, 0, 0);
                    this._tableLayoutPanelConfigurationControls.Padding = new Padding(0, 0, 0, 0);
                    this._tableLayoutPanelConfigurationControls.Controls.Add(this._comboBoxSavedConfiguration, 0, 0);
                    this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonSaveAs, 1, 0);
                    this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonSave, 2, 0);
                    this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonRename, 3, 0);
                    this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonDelete, 4, 0);
                    // The check box goes into column 5, after the combo box in column 0 and the
                    // four buttons in columns 1 to 4.
                    if (!ForceDisableCalculateFormulasRefreshCheckBox && includeFormulasForCalculatingValue && _checkBoxUpdateParametersByFormulas != null)
                    {
                        this._tableLayoutPanelConfigurationControls.Controls.Add(_checkBoxUpdateParametersByFormulas, 5, 0);
                    }

                    //_tableLayoutPanelTopControls
                    this._tableLayoutPanelTopControls.AutoSize = true;
                    this._tableLayoutPanelTopControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    this._tableLayoutPanelTopControls.Dock = System.Windows.Forms.DockStyle.Fill;
                    this._tableLayoutPanelTopControls.ColumnCount = 6;
                    this._tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());
                    // Column 1 takes all spare width at 100 percent, which pushes the controls in
                    // columns 2 to 4 to the right edge.
                    this._tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                    this._tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());
                    this._tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());
                    this._tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());
                    this._tableLayoutPanelTopControls.ColumnStyles.Add(new ColumnStyle());

                    this._tableLayoutPanelTopControls.Controls.Add(this._tableLayoutPanelConfigurationControls, 0, 0);

                    // The browser's existing check box and row-count labels are moved into this
                    // panel. Adding a control to another Controls collection removes it from its
                    // former parent.
                    Control checkBoxDynamicSectionBox = BelveTra.Utilities.GuiControlUtils.GetControlByName(_elementBrowser, "checkBoxDynamicSectionBox");
                    if (checkBoxDynamicSectionBox != null)
                    {
                        checkBoxDynamicSectionBox.Dock = DockStyle.Fill;
                        _tableLayoutPanelTopControls.Controls.Add(checkBoxDynamicSectionBox, 2, 0);
                    }

                    this._elementBrowser.labelNumberOfRows.Dock = DockStyle.Fill;
                    this._elementBrowser.labelNumberOfRowsValue.Dock = DockStyle.Fill;
                    this._tableLayoutPanelTopControls.Controls.Add(this._elementBrowser.labelNumberOfRows, 3, 0);
                    this._tableLayoutPanelTopControls.Controls.Add(this._elementBrowser.labelNumberOfRowsValue, 4, 0);

                    this._tableLayoutPanelTopControls.Location = new System.Drawing.Point(0, 0);
                    this._tableLayoutPanelTopControls.Name = "tableLayoutPanelTopControls";
                    this._tableLayoutPanelTopControls.RowCount = 1;
                    this._tableLayoutPanelTopControls.RowStyles.Add(new RowStyle());
                    this._tableLayoutPanelTopControls.Size = new System.Drawing.Size(608, 29);
                    this._tableLayoutPanelTopControls.TabIndex = 0;

                    // The top panel goes into the first cell of the browser's own layout panel.
                    topTableLayoutPanel.Controls.Add(this._tableLayoutPanelTopControls, 0, 0);

                    this._tableLayoutPanelConfigurationControls.ResumeLayout(false);
                    this._tableLayoutPanelConfigurationControls.PerformLayout();
                    this._tableLayoutPanelTopControls.ResumeLayout(false);
                    this._tableLayoutPanelTopControls.PerformLayout();

                    // The list is filled and the saved name selected while IsLoaded is still false
                    // on a first build, so restoring the selection does not copy files or close
                    // the form.
                    SetSavedConfiguration();

                    SetConfigurationControls();

                    // From here on, a selection made by the user opens the chosen configuration.
                    IsLoaded = true;
                }
            }
            catch (Exception ex)
            {

            }

            // Runs even when building failed or was skipped, so the callback always gets its
            // chance.
            RefreshCustomControls();
        }

        public void RefreshCustomControls()
        {
            try
            {
                // Exceptions from the callback are discarded, so a failing custom control does not
                // stop the refresh.
                if (this._refreshControls != null)
                {
                    this._refreshControls(_tableLayoutPanelTopControls);
                }
            }
            catch
            {

            }
        }

        private void _checkBoxUpdateParametersByFormulas_CheckedChanged(object sender, EventArgs e)
        {
            // Stores the check box state in the loaded formulas and saves them at once. The save
            // also copies the formulas into the configuration selected in the combo box, unless
            // that is the placeholder. OpenFormulasByCurrentSelectedParametersFile raises this
            // handler too when it changes Checked.
            if (_formulasController != null &&
                _formulasController.AvailableFormulasForParameters != null)
            {
                this._formulasController.AvailableFormulasForParameters.automaticRecalculateOnLoad = this._checkBoxUpdateParametersByFormulas.Checked;
                SaveFormulasByCurrentSelectedParametersFile();
            }
        }

        /// <summary>
        /// Fill combo box with the saved configurations of the category
        /// </summary>
        /// <param name="comboBox"></param>
        /// <param name="category"></param>
        public void SetSavedConfiguration(ComboBox comboBox = null, Category category = null)
        {
            try
            {
                ComboBox selectedComboBox = _comboBoxSavedConfiguration;
                if (comboBox != null)
                {
                    selectedComboBox = comboBox;
                }

                // The DataSource must be cleared before Items.Clear, because WinForms does not
                // allow Items to be changed while the control is data-bound.
                selectedComboBox.DataSource = null;
                selectedComboBox.Items.Clear();

                // Filling a combo box for an explicit category also sets _folder to that
                // category's folder, which then changes where later single-argument copies look.
                DataTable dt = GetSavedConfigurations(FilePrefix, category);
                if (dt != null)
                {
                    selectedComboBox.DataSource = dt.DefaultView;
                    selectedComboBox.DisplayMember = "Files";
                    selectedComboBox.ValueMember = "Value";
                }

                // Only the controller's own combo box is synced to the working grouping file's
                // configuration name; a combo box passed in keeps whatever binding selected.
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
        /// Show _elementFilterSelected.ConfigurationName 
        /// </summary>
        private void SetSavedConfigurationItem(bool lockEvent = false)
        {
            // With lockEvent, IsLoaded is cleared around the change so the selection handler
            // ignores it. The callers shown manage IsLoaded themselves instead.
            if (lockEvent) IsLoaded = false;

            // Linear search on the display column, taking the first row whose text equals
            // ConfigurationName. Without a match the selection is left as binding set it, normally
            // the placeholder at index 0.
            for (int i = 0; i < _comboBoxSavedConfiguration.Items.Count; i++)
            {
                DataRowView dataRowView = _comboBoxSavedConfiguration.Items[i] as DataRowView;
                if (dataRowView[_comboBoxSavedConfiguration.DisplayMember].ToString() == _elementFilterSelected.ConfigurationName)
                {
                    _comboBoxSavedConfiguration.SelectedIndex = i;
                    break;
                }
            }

            if (lockEvent) IsLoaded = true; 
        }

        /// <summary>
        /// Get Saved Configurations from controls for multi category config.
        /// </summary>
        /// <param name="filePrefix"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public DataTable GetSavedConfigurations(string filePrefix, Category category = null)
        {
            try
            {
                string allElementsCategoryName = null;
                List<string> allCategoriesNames = null;

                // An explicit category overrides the browser's categories. Otherwise one category
                // gives its name, more than one gives _multiCategoryName, and none returns null,
                // leaving the combo box empty.
                if (category != null)
                {
                    allElementsCategoryName = category.Name;
                }
                else
                {
                    allCategoriesNames = _elementBrowser.GetAllElementsCategoriesNames();
                    if (allCategoriesNames.Count == 1)
                    {
                        allElementsCategoryName = allCategoriesNames[0];
                    }
                    else if (allCategoriesNames.Count > 1)
                    {
                        allElementsCategoryName = _multiCategoryName;
                    }
                }

                if (allElementsCategoryName == null)
                {
                    return null;
                }

                // Stored in the field, not a local, because the open, UID and copy methods rebuild
                // saved file paths from it. For category "Walls" and root "MC", this is
                // "MC\Walls".
                _folder = Path.Combine(_multiConfigurationFolder, allElementsCategoryName);
                string folderPathFileName = ApplicationData.GetFileName(_folder, ApplicationData.FileExistsAction.Skip);
                string[] files = null;
                // A missing or unreadable folder leaves files null, and the table still holds the
                // placeholder and any default rows.
                try
                {
                    if (!string.IsNullOrWhiteSpace(folderPathFileName) && Directory.Exists(folderPathFileName))
                    {
                        files = Directory.GetFiles(folderPathFileName);
                    }
                }
                catch
                {

                }

                // Columns: FullPath is the saved parameters file, Files is the display text, Value
                // is the configuration name, and IsDefault marks rows supplied by the default
                // configuration.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("FullPath");
                dataTable.Columns.Add("Files");
                dataTable.Columns.Add("Value");
                dataTable.Columns.Add("IsDefault", typeof(bool));

                string pleaseSelectCongiguration = Ac.Mui.Localization.GetString("globalCaptionPleaseSelectConfiguration");
                // Placeholder row. Its Value is DBNull, and that is how every other method
                // recognises "no configuration selected" and disables Save, Rename and Delete.
                dataTable.Rows.Add(null, pleaseSelectCongiguration, null);

                if (this._elementBrowser != null)
                {
                    ElementInfoControlerModify2 controller2 = this._elementBrowser.controler as ElementInfoControlerModify2;
                    if (controller2 != null)
                    {
                        if (controller2.DefaultConfiguration != null)
                        {
                            // Default configurations are added after the placeholder and before
                            // the saved files, so they appear in that order in the list.
                            controller2.DefaultConfiguration.AddDefaultConfigurations(ref dataTable);
                        }
                    }
                }

                //If no options to show
                if ((files == null || files.Length == 0) && dataTable.Rows.Count < 1)
                {
                    return null;
                }

                if (files != null)
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            string fileName = Path.GetFileName(file);
                            // Files shorter than the prefix make Substring throw, and the inner
                            // catch skips them. Names not starting with "sp_", such as the
                            // grouping files, are skipped as well.
                            if (fileName.Substring(0, filePrefix.Length) == filePrefix)
                            {
                                // "sp_Walls A.xml" becomes "Walls A", used both as display text
                                // and as value. FullPath keeps the full file path.
                                string name = Path.GetFileNameWithoutExtension(fileName).Substring(filePrefix.Length);
                                dataTable.Rows.Add(file, name, name);
                            }
                        }
                        catch
                        {

                        }
                    }
                }

                System.GC.Collect();
                return dataTable;
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Check saved cofiguration clean from data and configure last button enebled.
        /// </summary>
        public void SetConfigurationControls()
        {
            try
            {
                //no multi categories. 
                var allCategories = _elementBrowser.GetAllElementsCategoriesNames();
                // The configuration panel is enabled here only for a single category. It is never
                // disabled, so with several categories it keeps its previous state.
                if (allCategories.Count == 1)
                {
                    _tableLayoutPanelConfigurationControls.Enabled = true;
                }

                // With no row selected, the buttons are left as they are.
                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (dataRowView != null)
                {
                    // The placeholder cannot be saved over, renamed or deleted, so those three
                    // buttons follow the selected row's Value. Save As stays enabled.
                    if (dataRowView["Value"] is DBNull)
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

        private void miSave_Click(object sender, EventArgs e)
        {
            SaveFileAs();
        }

        public virtual void SaveFileAs()
        {
            // Stays null when the dialog is cancelled.
            string name = null;

            FormGetValue oForm1 = new FormGetValue(_buttonSaveAs.Text, typeof(string), Ac.Mui.Localization.GetString("messageEnterConfigurationName"));
            // Prefills the dialog with the selected configuration's value. For the placeholder,
            // DBNull gives an empty string and nothing is prefilled.
            SetSelectedValue(ref oForm1);
            if (oForm1.ShowDialog() == DialogResult.OK)
            {
                name = oForm1.ReturnValue;
            }
            
            if (!FileNameUtils.IsFileNameValid(name, true))
            {
                string dspFFN;
                string dsgFFN;

                GetFiles(name, out dspFFN, out dsgFFN);

                // Save As never overwrites: an existing "sp_" file with that name stops it with a
                // warning. Overwriting an existing name is done by SaveClick.
                if (File.Exists(dspFFN))
                {
                    MessageBoxUtilities.ShowText(Ac.Mui.Localization.GetString("messageConfiguration001", name), MessageBoxIcon.Warning);
                    return;
                }

                // Source files are the browser's working parameters and grouping files, resolved
                // through ApplicationData.
                string sp = ApplicationData.GetFileName(_selectedParametersFileName, ApplicationData.FileExistsAction.Skip);
                string sg = ApplicationData.GetFileName(_groupingFileName, ApplicationData.FileExistsAction.Skip);

                // The working grouping file gets the new name and a fresh GUID before it is
                // copied, so the saved copy carries both. The reload below reads the same file
                // back to find the new row.
                ElementFilterSelected.SetConfigurationName(sg, name);
                ElementFilterSelected.SetConfigurationUID(sg, Guid.NewGuid().ToString());

                // The working files are copied to the saved pair. For name "A" in category
                // "Walls", the targets are "MC\Walls\sp_A.xml" and "MC\Walls\sg_A.xml".
                InputOutputUtilities.CopyFile(sp, dspFFN);
                InputOutputUtilities.CopyFile(sg, dsgFFN);

                // Any formulas tied to the working parameters file follow it into the new
                // configuration.
                if (this._formulasController != null)
                {
                    this._formulasController.CopyFormulasToApropriateConfigurationBySelectedParametersFile(sp, dspFFN);
                }   

                // Sort and filter state is stored under "A.xml" for the current singleCategory,
                // the same name SetSortFilter reads back.
                SerializeSortFilterController(name);

                if (this.SortFilterController != null)
                {
                    this.SortFilterController.FromSelection = false;
                }

                // IsLoaded is cleared so that adding the row and selecting it below does not run
                // the handler, which would copy the files straight back and close the form.
                IsLoaded = false;

                AddRow(dspFFN, name);

                // After the reload, ConfigurationName equals the new name, so
                // SetSavedConfigurationItem finds and selects the row just added.
                _elementFilterSelected = ApplicationData.DeserializeXml(typeof(ElementFilterSelected), _groupingFileName) as ElementFilterSelected;

                SetSavedConfigurationItem();

                SetConfigurationControls();

                IsLoaded = true;
            }
        }

        /// <summary>
        /// Set begining value to FormGetValue form if there is something selected.
        /// </summary>
        /// <param name="form"></param>
        protected void SetSelectedValue(ref FormGetValue form)
        {
            // Empty or failed lookups leave the dialog's default as it is.
            string selectedValue = GetSelectedValue();

            if (!string.IsNullOrEmpty(selectedValue))
            {
                form.SetDefaultValueString(selectedValue);
            }
        }

        protected string GetSelectedValue()
        {
            try
            {
                // Null SelectedValue throws and gives null. DBNull, as for the placeholder, gives
                // an empty string.
                return _comboBoxSavedConfiguration.SelectedValue.ToString();
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        private void AddRow(string FullPath, string name)
        {
            try
            {
                // Appends to the table behind the bound DataView, so the combo box shows the row
                // without rebinding. IsDefault is left DBNull.
                DataView dataView = _comboBoxSavedConfiguration.DataSource as DataView;
                DataTable dataTable = dataView.Table;

                // An unbound combo box makes dataView null. The exception is discarded, and no row
                // is added.
                DataRow dr = dataTable.NewRow();
                dr["FullPath"] = FullPath;
                dr["Files"] = name;
                dr["Value"] = name;
                dataTable.Rows.Add(dr);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Gets full path to save/load files
        /// </summary>
        /// <param name="configurationName"></param>
        /// <param name="dspFFN"></param>
        /// <param name="dsgFFN"></param>
        protected void GetFiles(string configurationName, out string dspFFN, out string dsgFFN)
        {
            dspFFN = null;
            dsgFFN = null;

            try
            {
                // Category rule as elsewhere. With no categories both outputs stay null, and
                // callers then copy or delete null paths.
                List<string> allCategoriesNames = _elementBrowser.GetAllElementsCategoriesNames();
                string allElementsCategoryName = null;
                if (allCategoriesNames.Count == 1)
                {
                    allElementsCategoryName = allCategoriesNames[0];
                }
                else if (allCategoriesNames.Count > 1)
                {
                    allElementsCategoryName = _multiCategoryName;
                }

                if (allElementsCategoryName == null)
                {
                    return;
                }

                // This local shadows the _folder field, so GetFiles works out the folder itself
                // and does not change what the single-argument copy and UID methods use.
                string _folder = Path.Combine(_multiConfigurationFolder, allElementsCategoryName);

                // For name "A" and category "Doors": "MC\Doors\sp_A.xml" and "MC\Doors\sg_A.xml",
                // then resolved through ApplicationData.GetFileName.
                string dsp = Path.Combine(_folder, FilePrefix + configurationName + ".xml");
                string dsg = Path.Combine(_folder, FilePrefixGroup + configurationName + ".xml");

                dspFFN = ApplicationData.GetFileName(dsp, ApplicationData.FileExistsAction.Skip);
                dsgFFN = ApplicationData.GetFileName(dsg, ApplicationData.FileExistsAction.Skip);
            }
            catch (Exception ex)
            {

            }
        }

        private void miDeleteSelectedConfigurations_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.formShowData != null)
                {
                    HashSet<int> rows = new HashSet<int>();
                    DataGridView dataGridView = this.formShowData.dataGrid;
                    foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                    {
                        try
                        {
                            string fullPath = cell.OwningRow.Cells["FullPath"].Value.ToString();
                            File.Delete(fullPath);
                            rows.Add(cell.OwningRow.Index);
                        }
                        catch
                        {

                        }
                    }

                    try
                    {
                        List<int> list = rows.OrderByDescending(i => i).ToList();
                        foreach (int item in list)
                        {
                            dataGridView.Rows.RemoveAt(item);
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

        public virtual void comboBoxSavedConfiguration_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Ignored until loaded, which filters out the events raised while the list is
                // bound and while Save As or Rename reselect rows.
                if (IsLoaded)
                {
                    if (_comboBoxSavedConfiguration.SelectedValue != null)
                    {
                        // While the DataSource is set but ValueMember is not yet, SelectedValue
                        // returns the row itself. That transient state is skipped.
                        if (_comboBoxSavedConfiguration.SelectedValue is DataRowView)
                        {
                            return;
                        }

                        // A saved file row has a non-empty name and is opened by name. The
                        // placeholder's DBNull gives "" and falls through to the default-row
                        // check.
                        if (!string.IsNullOrEmpty(_comboBoxSavedConfiguration.SelectedValue.ToString()))
                        {
                            OpenConfiguration1(_comboBoxSavedConfiguration.SelectedValue.ToString());
                        }
                        else
                        {
                            // Rows flagged IsDefault are opened from their FullPath rather than by
                            // name.
                            DataRowView row = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                            if (row != null)
                            {
                                if (DataSetUtilities.GetValueBool(row.Row, "IsDefault"))
                                {
                                    OpenConfigurationDefault(row["FullPath"].ToString());
                                }
                            }
                        }

                        // Button states are updated even when the row opened nothing, as for the
                        // placeholder.
                        SetConfigurationControls();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        protected void OpenConfiguration1(string configurationName)
        {
            // Saved files are copied over the working files first; CloseDataRefresh then has the
            // form reload from them.
            CopyConfigurationFiles(configurationName);

            if (this.SortFilterController != null)
            {
                this.SortFilterController.FromSelection = false;
            }

            CloseDataRefresh();
        }

        /// <summary>
        /// Copy configuration files.
        /// </summary>
        /// <param name="configurationName"></param>
        public void CopyConfigurationFiles(string configurationName)
        {
            // Builds paths from the _folder field, so GetSavedConfigurations must already have run
            // for the same category as the list.
            string dsp = Path.Combine(_folder, FilePrefix + configurationName + ".xml");
            string dsg = Path.Combine(_folder, FilePrefixGroup + configurationName + ".xml");

            string dspFFN = ApplicationData.GetFileName(dsp, ApplicationData.FileExistsAction.Skip);
            string dsgFFN = ApplicationData.GetFileName(dsg, ApplicationData.FileExistsAction.Skip);

            // Destinations are the working files, the reverse of what Save and Save As copy.
            string selectedParametersFileName = ApplicationData.GetFileName(_selectedParametersFileName, ApplicationData.FileExistsAction.Overwrite);
            string groupingFileName = ApplicationData.GetFileName(_groupingFileName, ApplicationData.FileExistsAction.Overwrite);

            InputOutputUtilities.CopyFile(dspFFN, selectedParametersFileName);
            InputOutputUtilities.CopyFile(dsgFFN, groupingFileName);

            // Formulas are copied next to the working file and then reloaded. Reloading sets
            // Checked on the formulas check box, which raises CheckedChanged when the value
            // differs and saves the formulas back to the selected configuration.
            if (_formulasController != null)
            {
                _formulasController.CopyFormulasFilesBySelectedParametersFile(dspFFN, selectedParametersFileName);
                OpenFormulasByCurrentSelectedParametersFile();
            }
        }

        public void CopyConfigurationFiles(string categoryName, string configurationName)
        {
            // Works for any category without reading or changing _folder, and does not reload
            // formulas into this controller.
            string categoryFolder = Path.Combine(_multiConfigurationFolder, categoryName);
            string dsp = Path.Combine(categoryFolder, FilePrefix + configurationName + ".xml");
            string dsg = Path.Combine(categoryFolder, FilePrefixGroup + configurationName + ".xml");

            string dspFFN = ApplicationData.GetFileName(dsp, ApplicationData.FileExistsAction.Skip);
            string dsgFFN = ApplicationData.GetFileName(dsg, ApplicationData.FileExistsAction.Skip);

            // Destinations are per-category working files. For category "Doors": "sp_Doors.xml"
            // and "grouping_sp_Doors.xml".
            string selectedCategoryParametersFile = FilePrefix + categoryName + ".xml";
            string selectedParametersFileName = ApplicationData.GetFileName(selectedCategoryParametersFile, ApplicationData.FileExistsAction.Overwrite);
            string groupingFileName = ApplicationData.GetFileName("grouping_" + selectedCategoryParametersFile, ApplicationData.FileExistsAction.Overwrite);

            InputOutputUtilities.CopyFile(dspFFN, selectedParametersFileName);
            InputOutputUtilities.CopyFile(dsgFFN, groupingFileName);
            
            if (_formulasController != null)
            {
                _formulasController.CopyFormulasFilesBySelectedParametersFile(dspFFN, selectedParametersFileName);
            }
        }

        protected void OpenConfigurationDefault(string fileName)
        {
            // A default configuration's grouping file sits next to its parameters file with a
            // "grouping_" prefix. For "...\Defaults\Walls.xml", that is
            // "...\Defaults\grouping_Walls.xml".
            string elementFilterSelectedXmlFilePath = fileName;
            string directory = Path.GetDirectoryName(fileName);
            string groupingFilePath = "grouping_" + Path.GetFileName(fileName);
            string groupingFileName = Path.Combine(directory, groupingFilePath);

            // Default configurations copy only the two files; no formulas are copied.
            string selectedParametersFileName = ApplicationData.GetFileName(_selectedParametersFileName, ApplicationData.FileExistsAction.Overwrite);
            string groupingFileNameTempPath = ApplicationData.GetFileName(_groupingFileName, ApplicationData.FileExistsAction.Overwrite);

            InputOutputUtilities.CopyFile(elementFilterSelectedXmlFilePath, selectedParametersFileName);
            InputOutputUtilities.CopyFile(groupingFileName, groupingFileNameTempPath);
            CloseDataRefresh();
        }

        private void buttonSaveAs_Click(object sender, EventArgs e)
        {
            try
            {                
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

        public virtual void DeleteClick()
        {
            try
            {
                // A non-placeholder row, or no row at all, continues to the delete.
                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (dataRowView != null)
                {
                    if (dataRowView["Value"] is DBNull)
                    {
                        return;
                    }
                }

                // Index and name are read before the selection is moved, because moving it changes
                // both.
                int selectedIndex = _comboBoxSavedConfiguration.SelectedIndex;

                // The combo text is the selected row's display value, which for saved file rows
                // equals the configuration name used in the file names.
                string configName = _comboBoxSavedConfiguration.Text;

                string dsp = null;
                string dsg = null;

                GetFiles(configName, out dsp, out dsg);

                // Moving to the placeholder while IsLoaded is true raises the selection handler on
                // the placeholder row before the row is removed.
                _comboBoxSavedConfiguration.SelectedIndex = 0;

                // Deletes the saved "sp_" and "sg_" pair; the browser's working files are not
                // touched.
                InputOutputUtilities.DeleteFile(dsp);
                InputOutputUtilities.DeleteFile(dsg);

                if (SortFilterController != null)
                {
                    if (!String.IsNullOrEmpty(singleCategory))
                    {
                        SortFilterController.Delete(singleCategory, configName);
                    }
                }

                // The row is removed from the bound view at its recorded index, so the list
                // matches the deleted files without rebinding.
                DataView dataView = _comboBoxSavedConfiguration.DataSource as DataView;
                dataView.Delete(selectedIndex);
            }
            catch (Exception ex)
            {

            }
        }
        private void buttonRename_Click(object sender, EventArgs e)
        {
            RenameClick();
        }

        public virtual void RenameClick()
        {
            try
            {
                // A count below 2 means only the placeholder is listed.
                if (_comboBoxSavedConfiguration.Items.Count < 2)
                {
                    return;
                }

                string oldName = null;
                // No selection makes dataRowView null; the exception is discarded and nothing is
                // renamed.
                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (dataRowView["Value"] is DBNull)
                {
                    return;
                }
                oldName = dataRowView["Value"].ToString();

                string name = null;

                // The dialog is prefilled with the old name, and cancelling leaves name null.
                FormGetValue oForm1 = new FormGetValue(_buttonRename.Text, typeof(string), Ac.Mui.Localization.GetString("messageEnterConfigurationName"));
                SetSelectedValue(ref oForm1);
                if (oForm1.ShowDialog() == DialogResult.OK)
                {
                    name = oForm1.ReturnValue;
                }
                
                if (FileNameUtils.IsFileNameValid(name, true))
                {
                    string dspFFN;
                    string dsgFFN;
                    string dspFFNOld;
                    string dsgFFNOld;

                    // Old paths are resolved first, since the working grouping file is rewritten
                    // with the new name before the new paths are built.
                    GetFiles(oldName, out dspFFNOld, out dsgFFNOld);

                    // The new files are written from the current working files, not from the old
                    // saved pair, so the renamed configuration holds whatever is loaded in the
                    // browser now.
                    string sp = ApplicationData.GetFileName(_selectedParametersFileName);
                    string sg = ApplicationData.GetFileName(_groupingFileName);

                    ElementFilterSelected.SetConfigurationName(sg, name);

                    GetFiles(name, out dspFFN, out dsgFFN);

                    // The old files are deleted only after both files are written under the new
                    // name, so a failed copy leaves the configuration as it was.
                    if (!InputOutputUtilities.CopyFile(sp, dspFFN) || !InputOutputUtilities.CopyFile(sg, dsgFFN))
                    {
                        return;
                    }
                    // On a case-insensitive file system, "a" and "A" resolve to the same files, so
                    // deleting the old paths would remove the copies just written. A rename that
                    // changes only case keeps them.
                    if (!string.Equals(name, oldName, StringComparison.OrdinalIgnoreCase))
                    {
                        InputOutputUtilities.DeleteFile(dspFFNOld);
                        InputOutputUtilities.DeleteFile(dsgFFNOld);
                    }

                    // The formulas file is moved to sit with the new parameters file.
                    if (_formulasController != null)
                    {
                        _formulasController.MoveFileBySelectedParametersFile(sp, dspFFN);
                    }   

                    // The sort and filter entry for this category is renamed to match.
                    if (SortFilterController != null)
                    {
                        if (!String.IsNullOrEmpty(singleCategory))
                        {
                            SortFilterController.Rename(singleCategory, oldName, name);
                        }
                    }

                    // The reload brings the new name back from the working grouping file, and the
                    // selected row is updated in place with it and the new path.
                    _elementFilterSelected = ApplicationData.DeserializeXml(typeof(ElementFilterSelected), _groupingFileName) as ElementFilterSelected;

                    DataRowView dataRowViewNew = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                    dataRowViewNew["Files"] = _elementFilterSelected.ConfigurationName;
                    dataRowViewNew["Value"] = _elementFilterSelected.ConfigurationName;
                    dataRowViewNew["FullPath"] = dspFFN;

                    // IsLoaded is cleared while the selection goes to the placeholder and back to
                    // the renamed row, so the combo box shows the new text without opening the
                    // configuration.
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
        /// Overwrites the selected configuration with the current working files. When only the
        /// placeholder is listed, or the placeholder is selected, this becomes Save As. The saved
        /// files are overwritten in place by the copy, so a failed copy leaves the set as it was.
        /// </summary>
        public virtual void SaveClick()
        {
            try
            {
                // Only the placeholder listed: there is nothing to overwrite, so the user is asked
                // for a name.
                if (_comboBoxSavedConfiguration.Items.Count < 2)
                {
                    SaveFileAs();
                    return;
                }

                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (dataRowView != null)
                {
                    // The placeholder is selected: same fallback to Save As.
                    if (dataRowView["Value"] is DBNull)
                    {
                        SaveFileAs();
                        return;
                    }

                    string selectedName = dataRowView["Value"].ToString();

                    string dspFFN = null;
                    string dsgFFN = null;

                    // Target paths come from the selected name. For "A" in category "Walls":
                    // "MC\Walls\sp_A.xml" and "sg_A.xml".
                    GetFiles(selectedName, out dspFFN, out dsgFFN);

                    string sp = ApplicationData.GetFileName(_selectedParametersFileName);
                    string sg = ApplicationData.GetFileName(_groupingFileName);

                    // The working grouping file is stamped with the selected name before it is
                    // copied, so the saved copy carries that name.
                    ElementFilterSelected.SetConfigurationName(sg, selectedName);

                    // Working files are copied over the saved pair. Unlike Save As, no existence
                    // check is made and no new GUID is written.
                    InputOutputUtilities.CopyFile(sp, dspFFN);
                    InputOutputUtilities.CopyFile(sg, dsgFFN);

                    // Sort and filter state is saved under the selected value plus ".xml", the
                    // same key SetSortFilter reads.
                    SerializeSortFilterController(_comboBoxSavedConfiguration.SelectedValue.ToString());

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

        public void SetSortFilter()
        {
            if (SortFilterController != null)
            {
                // Rows taken from a selection keep their own sort and filter state, so the saved
                // one is not applied.
                if (SortFilterController.FromSelection)
                {
                    return;
                }

                if (!String.IsNullOrEmpty(singleCategory))
                {
                    try
                    {
                        // Loads the state saved for singleCategory under "<selected name>.xml"
                        // into the grid; for "Walls A" that is "Walls A.xml". Failures are
                        // discarded, leaving the grid unchanged.
                        SortFilterController.SetSortAndFilter(ref _elementBrowser.bidBrowser, singleCategory, _comboBoxSavedConfiguration.SelectedValue.ToString() + ".xml");
                        // The row count label is refreshed because filtering can change the
                        // visible rows.
                        _elementBrowser.SetRowsCountCallBack(_elementBrowser.bidBrowser.dataGridView.RowCount, null);
                    }
                    catch
                    {

                    }
                }
            }
        }

        protected void SerializeSortFilterController(string serializationName)
        {
            if (SortFilterController != null)
            {
                // singleCategory can be null when no categories were found; it is passed on as is.
                SortFilterController.Serialize(singleCategory, (serializationName + ".xml"), _elementBrowser.bidBrowser);
            }
        }

        public virtual void CloseDataRefresh()
        {
            if (this.SortFilterController != null)
            {
                SortFilterController.FromSelection = false;
            }

            // Only a hosting form that implements IExitCodes is told to close and refresh.
            // Otherwise nothing happens beyond clearing FromSelection.
            IExitCodes ctrl = _elementBrowser.FindForm() as IExitCodes;
            if (ctrl != null)
            {
                // With several categories, all browser elements are selected in Revit; with one,
                // only the grid's elements are selected.
                if (singleCategory == this._multiCategoryName)
                {
                    _elementBrowser.SelectAllElementsInRevit();
                }
                else
                {
                    _elementBrowser.SelectGridViewElementsInRevit();
                }

                ctrl.CloseDataRefresh();
            }
        }

        public void InitSelectedElements()
        {
            // A new set is built each call, so earlier selections are dropped. A null AllElements
            // throws here, since nothing catches it.
            SelectedElements = new HashSet<ElementInfoCS>();
            foreach (var item in this.AllElements)
            {
                SelectedElements.Add(item);
            }
        }

        public string GetActiveConfigurationName()
        {
            try
            {
                // Returns the name only when loaded. A null SelectedValue throws and gives "", as
                // do the placeholder's DBNull value and any row whose value is empty.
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

        public void SetConfigurationUID(string UID)
        {
            try
            {
                string configName = GetActiveConfigurationName();
                if (!string.IsNullOrWhiteSpace(configName))
                {
                    // Writes into the saved grouping file of the active configuration in _folder,
                    // not into the working file. For "A", that is "sg_A.xml".
                    string path = Path.Combine(_folder, FilePrefixGroup + configName + ".xml");
                    string FFN = ApplicationData.GetFileName(path);
                    ElementFilterSelected.SetConfigurationUID(FFN, UID);
                }
            }
            catch (Exception ex)
            {

            }
        }

        public string GetActiveConfigurationUID()
        {
            try
            {
                // Reads the UID from the saved "sg_" file of the active configuration. Any
                // failure, including a missing file, gives "".
                if (IsLoaded)
                {
                    string configName = GetActiveConfigurationName();
                    if (!string.IsNullOrWhiteSpace(configName))
                    {
                        string path = Path.Combine(_folder, FilePrefixGroup + configName + ".xml");
                        string FFN = ApplicationData.GetFileName(path);
                        ElementFilterSelected efs = ElementFilterSelected.DeserializeXml(FFN);
                        return efs.UID;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return "";
        }

        /// <summary>
        /// Open formulas from MultiConfiguration settings
        /// </summary>
        internal void OpenFormulasByCurrentSelectedParametersFile()
        {
            if (_formulasController != null)
            {
                // Loads the formulas stored next to the working parameters file.
                _formulasController.OpenFormulasByCurrentSelectedParametersFile(_selectedParametersFileName);
                if (_checkBoxUpdateParametersByFormulas != null &&
                    _formulasController.AvailableFormulasForParameters != null)
                {
                    // Setting Checked raises CheckedChanged when the value differs, which saves
                    // the formulas and copies them into the selected configuration.
                    this._checkBoxUpdateParametersByFormulas.Checked = _formulasController.AvailableFormulasForParameters.automaticRecalculateOnLoad;
                }
            }
        }

        /// <summary>
        /// Save formulas to MultiConfiguration settings
        /// </summary>
        internal void SaveFormulasByCurrentSelectedParametersFile()
        {
            if (_formulasController != null)
            {
                // Formulas are saved next to the working parameters file first, then copied to the
                // selected saved configuration.
                _formulasController.SaveFormulas(_selectedParametersFileName);
                CopyFormulasFileToApropriateConfigurationPlace();
            }
        }

        private void CopyFormulasFileToApropriateConfigurationPlace()
        {
            try
            {
                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (dataRowView != null)
                {
                    // With the placeholder selected there is no saved configuration, so the
                    // formulas stay only with the working file.
                    if (dataRowView["Value"] is DBNull)
                    {
                        return;
                    }
                    else
                    {
                        string name = dataRowView["Value"].ToString();
                        string dspFFN = null;
                        string dsgFFN = null;

                        // Only the parameters path is used; the formulas follow the saved "sp_"
                        // file of the selected name.
                        GetFiles(name, out dspFFN, out dsgFFN);

                        string spFFN = ApplicationData.GetFileName(_selectedParametersFileName, ApplicationData.FileExistsAction.Skip);

                        _formulasController.CopyFormulasToApropriateConfigurationBySelectedParametersFile(spFFN, dspFFN);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
