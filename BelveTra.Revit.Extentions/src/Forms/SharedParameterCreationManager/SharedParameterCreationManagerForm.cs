/*
 * Loads shared parameter files into one DataTable and shows it in a BidBrowser grid, where the
 * user ticks rows, picks a parameter group per row and sets the instance flag. A table arrives
 * from the initial file list on Load, from the Open or Add menu items, or directly through the
 * second constructor. The file paths read each file with SharedParameterCreationManagerData, merge
 * later files into the first file's table, then call bidBrowser.Init and FillGroupNames, and all
 * but Add run InitParameters first. Grid events recolor rows, rebuild the group combo cells and
 * hide every column not named in selectedParameters, a list also saved as XML through
 * ApplicationData. Pressing OK copies the ticked rows into a list that the caller reads after the
 * dialog closes, and the window's position and size are kept in static fields shared by every
 * instance.
 */
using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static BelveTra.Revit.Extentions.Common.Controls.BidBrowser;
using Color = System.Drawing.Color;

namespace BelveTra.Revit.Extentions.Forms.SharedParameterCreationManager
{
    /// <summary>
    /// Dialog that loads shared parameter files into a BidBrowser grid. It lets the user pick
    /// parameters and set each one's group and instance flag, and returns them after OK.
    /// </summary>
    public class SharedParameterCreationManagerForm : Form, IF1Help
    {
        #region variables
        /// <summary>
        /// The working table built from all merged files. The rows returned by
        /// GetSelectedRowsForCreation belong to it.
        /// </summary>
        private DataTable dataTable;
        /// <summary>
        /// Names of grid columns whose cells ColorCells marks read-only on every repaint. The
        /// marking sits in the same per-row try block as the coloring, so a row whose Selected cast
        /// fails gets no read-only flags either.
        /// </summary>
        public List<string> ReadOnlyColumns;

        Dictionary<string, ColumnInfo> columnInfo;
        /// <summary>
        /// Loader for the file read most recently. Each open path replaces it once per file, so
        /// after a merge it refers to the last file read, not the base file.
        /// </summary>
        SharedParameterCreationManagerData fd;
        /// <summary>
        /// Created once in the constructor and passed to every bidBrowser.Init call, so every table
        /// bound to the grid shares the same controller instance.
        /// </summary>
        SharedParameterCreationManagerFormControler controler;
        UIApplication uiApp;
        /// <summary>
        /// Mapped column names that DataGridView_DataSourceChanged keeps visible. It is refreshed
        /// from the saved XML in the constructor, from the defaults in InitParameters, and from the
        /// column picker in GenericButton_Click.
        /// </summary>
        List<string> selectedParameters;
        /// <summary>
        /// Recreated empty by each InitParameters call and passed with allParameters to the column
        /// picker.
        /// </summary>
        Dictionary<string, ParameterInfo> commonParameters;
        /// <summary>
        /// Every selectable column keyed by its mapped name. Each InitParameters call rebuilds it
        /// from scratch, and it is the full list offered in the column picker.
        /// </summary>
        Dictionary<string, ParameterInfo> allParameters;
        /// <summary>
        /// Null until OK is pressed. FillSelectedRowsCollection then replaces it with a fresh list
        /// each time.
        /// </summary>
        private List<DataRow> _selectedRowsForCreation;
        public List<Category> CategoriesForParameterCreation;

        private System.Windows.Forms.ToolStripMenuItem menuItemFile;
        private System.Windows.Forms.ToolStripMenuItem menuItemOpen;
        private System.Windows.Forms.ToolStripMenuItem menuItemAdd;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelNumberOfElements;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckBox checkBoxShowAllCategories;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region public properties

        /// <summary>
        /// Shared by all instances of the dialog. All zero until a dialog closes once.
        /// </summary>
        private static int locationX;
        /// <summary>
        /// Read back only when locationX is non-zero, as SetPosition shows. Height and width are
        /// restored together with the location, never on their own.
        /// </summary>
        private static int locationY;
        private static int height;
        private static int width;
        /// <summary>
        /// The event handlers in the constructor are attached to the instance created in
        /// InitializeComponent. Replacing it through the BidBrowser setter leaves those handlers on
        /// the old instance.
        /// </summary>
        private BidBrowser bidBrowser;

        public BidBrowser BidBrowser
        {
            get { return bidBrowser; }
            set { bidBrowser = value; }
        }

        /// <summary>
        /// Names to tick when a table is loaded, matched exactly against the parameter name column.
        /// With the table constructor, InitParameters runs inside the constructor before a caller
        /// can set this, so only the file paths, on Load or Open, use it.
        /// </summary>
        public List<ParameterInfo> InitialSelectedParameters
        {
            get { return _initialSelectedParameters; }
            set { _initialSelectedParameters = value; }
        }

        /// <summary>
        /// Rows of dataTable whose Selected was true when OK was pressed, in table order. They are
        /// the same DataRow objects as in the table, so later edits to the table show through them.
        /// </summary>
        public List<DataRow> GetSelectedRowsForCreation
        {
            get { return _selectedRowsForCreation; }
        }

        /// <summary>
        /// Paths opened on Load in list order when the list is not empty. The first existing,
        /// well-formatted path sets the columns for all later ones, so the order decides which
        /// files can merge.
        /// </summary>
        public List<string> InitialSharedParameterFiles
        {
            get
            {
                return _locations;
            }
            set
            {
                _locations = value;
            }
        }

        /// <summary>
        /// Made with DataTable.Copy, so later merges into dataTable do not change it. Open and the
        /// initial list take it before merging, while Add retakes it after each merged file.
        /// </summary>
        private DataTable InitialDataTable = new DataTable();
        /// <summary>
        /// Passed unchanged to each SharedParameterCreationManagerData load.
        /// </summary>
        public List<ForgeTypeId> ParameterTypesFilter = null;
        /// <summary>
        /// Passed to every ToDataTable call, together with IncludeParameterUnitsAndValueColumns, so
        /// it affects every file the dialog loads.
        /// </summary>
        public bool MarkAllRowsAsInstance = false;
        /// <summary>
        /// When false, ticking a row's Selected cell unticks every other grid row through
        /// RemoveSelection, so at most one row stays ticked in the grid.
        /// </summary>
        public bool MultiSelect = true;
        #endregion

        #region privates

        /// <summary>
        /// One entry per selectable column is appended by InitParameters. LoadSelectedParameters
        /// writes this list out when no saved file exists, and InitParameters always writes it over
        /// the saved file.
        /// </summary>
        List<ParameterInfo> _defaultParameters = new List<ParameterInfo>();
        /// <summary>
        /// Paths already merged into dataTable. Open clears it before reading, the initial list and
        /// Open add each accepted path, and Add refuses any path already listed.
        /// </summary>
        private List<string> _openFiles = new List<string>();
        /// <summary>
        /// Names that ColorExistingParameters highlights. While the set is empty that method does
        /// nothing.
        /// </summary>
        private HashSet<string> _existingParameters = new HashSet<string>();
        private List<ParameterInfo> _initialSelectedParameters = new List<ParameterInfo>();
        /// <summary>
        /// Filled once in the constructor from StandartGroupeNames. FillGroupNames turns each entry
        /// into one combo choice, showing the key and storing the value.
        /// </summary>
        Dictionary<string, string> _parameterGroupNames = new Dictionary<string, string>();
        /// <summary>
        /// GUIDs of the rows visible before the last browser reconfiguration.
        /// </summary>
        HashSet<string> _currentDataGridRows = new HashSet<string>();
        #endregion

        #region locals

        /// <summary>
        /// Saved through ApplicationData, so the chosen visible columns persist between sessions.
        /// </summary>
        string _XmlSelectedParametersFile = "SharedParameterCreationSelectedParameters.xml";
        /// <summary>
        /// Set to false here and passed to every loader. It also gates the units and value header
        /// texts in SetGridMultiLanguage together with IncludeParameterUnitsAndValueColumns.
        /// </summary>
        bool _returnOnlySelectedRows = false;
        private List<string> _locations = new List<string>();
        #endregion

        #region public variables

        /// <summary>
        /// Checked once in the Shown handler, after Load has already read any initial files.
        /// </summary>
        public bool ShowFileOpenExpandedOnShown = false;
        /// <summary>
        /// Passed to every ToDataTable call. SetGridMultiLanguage also checks it before it sets the
        /// units and value header texts.
        /// </summary>
        public bool IncludeParameterUnitsAndValueColumns = false;

        #endregion

        #region constructors
        /// <summary>
        /// Event handlers are attached after InitializeComponent because bidBrowser is created
        /// there.
        /// </summary>
        public SharedParameterCreationManagerForm(UIApplication uiApp,
            bool includeCellValidation)
        {
            // Stored first, so every handler and loader reached later, including those in the
            // chained table constructor, can use the application.
            this.uiApp = uiApp;
            // Runs before InitializeComponent because it does not touch controls, and
            // FillGroupNames reads the dictionary whenever rows are bound.
            FillParameterGroupNamesDictionary();
            InitializeComponent();
            // Must follow InitializeComponent, since it sets texts on controls created there. The
            // menu texts are set again from resources just below.
            Localization.SetControlsText(this);

            this.bidBrowser.BeforeConfigure += new EventHandler(this.bidBrowser_BeforeConfigure);
            this.bidBrowser.AfterConfigure += new EventHandler(this.bidBrowser_AfterConfigure);
            // Lets a combo choice in the group column be committed at once, so the bound row holds
            // the new group without waiting for focus to leave the cell.
            this.bidBrowser.dataGridView.CurrentCellDirtyStateChanged += dataGridView_CurrentCellDirtyStateChanged;

            this.bidBrowser.SortTreeView = true;
            this.bidBrowser.hideLastSeparator = true;
            this.bidBrowser.hideSearch = false;

            menuItemFile.Text = Localization.GetString("menuItemFile");
            menuItemOpen.Text = Localization.GetString("menuItemOpen");
            menuItemAdd.Text = Localization.GetString("menuItemAdd");




            controler
                = new SharedParameterCreationManagerFormControler();

            // These three grid handlers keep column visibility, colors and group combos in step
            // with each rebind, sort and edit.
            this.bidBrowser.DataGridView.DataSourceChanged += this.DataGridView_DataSourceChanged;
            this.bidBrowser.DataGridView.Sorted += this.DataGridView_Sorted;
            this.bidBrowser.DataGridView.CellValueChanged += this.DataGridView_CellValueChanged;

            // Validation is optional. Without it, any text typed into the value column is accepted
            // as it is.
            if (includeCellValidation)
            {
                this.bidBrowser.DataGridView.CellValidating += dataGridView_CellValidating;
            }

            // The button gets its text and click handler here. The Load handler later disposes it
            // when it is not null.
            bidBrowser.GenericButton.Text = Localization.GetString("buttonSelectParameters");

            bidBrowser.GenericButton.Click += GenericButton_Click;

            // At this point _defaultParameters is still empty, so only an existing saved file
            // gives names. Otherwise the visible-column list starts empty.
            List<ParameterInfo> parInfoList = this.LoadSelectedParameters();
            // Starts empty, so ColorExistingParameters skips its pass until names are added.
            _existingParameters = new HashSet<string>();

            // Null means no saved file and no defaults yet, or a read failure. The visible-column
            // list then starts empty, so only group field columns show until a table loads.
            if (parInfoList != null)
            {
                selectedParameters
                    = new List<string>(parInfoList.Select(x => x.Name));
            }
            else
            {
                selectedParameters = new List<string>();
            }
        }

        /// <summary>
        /// Used when a table is supplied directly. The File menu is hidden because no files are
        /// loaded through it.
        /// </summary>
        public SharedParameterCreationManagerForm(UIApplication uiApp,
            DataTable dataTable,
            Dictionary<string, ColumnInfo> columnInfom,
            bool includeCellValidation) : this(uiApp, includeCellValidation)
        {
            // Hidden because this path supplies the table directly. Neither Open nor Add can
            // replace it from the menu.
            menuStrip.Visible = false;

            // Kept in the field so FillSelectedRowsCollection reads ticks from the same table the
            // grid shows.
            this.dataTable = dataTable;
            // Here Init runs before InitParameters, the reverse of the file paths. This
            // constructor does not call FillGroupNames directly.
            this.bidBrowser.Init(uiApp, dataTable, controler);

            this.columnInfo = columnInfom;

            // Also writes this table's columns over the saved visible-column selection, so every
            // listed column shows again.
            this.InitParameters(dataTable);
        }


        /// <summary>
        /// Contol changed. Late-bound event subscriber.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DataGridView_CellValueChanged(object sender,
          DataGridViewCellEventArgs e)
        {
            // Runs on every cell change, including the Selected check box, so the row color
            // follows the tick before the single-select check runs.
            ColorCells();

            try
            {
                // In single-select mode, checking one row clears every other row. The DBNull test
                // must come before the bool cast, or the cast throws and the catch below hides it.
                // Row or column index -1 (header clicks) is ignored.
                if (!MultiSelect
                    && e.RowIndex >= 0
                    && e.ColumnIndex >= 0
                    && bidBrowser.dataGridView.Columns[e.ColumnIndex].Name
                    == SharedCreationManagerConstants.column_Selected
                    && bidBrowser.dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value
                    != DBNull.Value
                    && ((bool)bidBrowser.dataGridView
                    .Rows[e.RowIndex].Cells[e.ColumnIndex].Value))
                {
                    // Passes the row just ticked, so that row is the one RemoveSelection leaves
                    // ticked.
                    RemoveSelection(e.RowIndex);
                }
            }
            catch { }
        }

        /// <summary>
        /// Unchecks Selected in every row except rowIndex. Setting a cell to false raises
        /// CellValueChanged again, but that handler acts only on a true value, so the loop does not
        /// recurse. A row whose Selected is DBNull, or whose cast throws, is skipped by the inner
        /// catch.
        /// </summary>
        private void RemoveSelection(int rowIndex)
        {
            try
            {
                // Walks grid rows, not table rows. Only rows the grid currently holds are
                // unticked.
                for (int i = 0; i < bidBrowser.dataGridView.Rows.Count; i++)
                {
                    try
                    {
                        if (i != rowIndex
                        && bidBrowser.dataGridView.Rows[i].Cells[SharedCreationManagerConstants.column_Selected]
                        .Value != DBNull.Value
                        && ((bool)bidBrowser.dataGridView.Rows[i].Cells[SharedCreationManagerConstants.column_Selected]
                        .Value))
                        {
                            bidBrowser.dataGridView.Rows[i].Cells[SharedCreationManagerConstants.column_Selected]
                                .Value = false;

                            bidBrowser.dataGridView.Rows[i].Cells[SharedCreationManagerConstants.column_Selected]
                                .Style.BackColor = Color.White;
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        //coloring
        private void ColorCells()
        {
            // Paints each non-group cell of a row green when the row's Selected value is true and
            // white when it is false. A DBNull or missing Selected value throws on the cast. The
            // per-row catch then leaves that row's colors and read-only flags as they were and
            // moves on to the next row.
            try
            {
                foreach (DataGridViewRow row in bidBrowser.DataGridView.Rows)
                {
                    try
                    {
                        foreach (DataGridViewCell cell in row.Cells)
                        {
                            // Group field cells are skipped, so their colors are left unchanged
                            // here.
                            if (!bidBrowser.GroupFields.Contains(cell.OwningColumn.Name))
                            {
                                if ((bool)row.Cells[SharedCreationManagerConstants.column_Selected].Value)
                                {
                                    cell.Style.BackColor
                                          = Color.FromArgb(255, 220, 231, 163);
                                }
                                else
                                {
                                    cell.Style.BackColor
                                          = Color.White;
                                }
                            }
                        }

                        // Read-only is set cell by cell on every repaint, so rows rebuilt by a
                        // rebind or sort get it again.
                        if (!ReadOnlyColumns.IsNullOrEmpty())
                        {
                            foreach (DataGridViewCell cell in row.Cells)
                            {
                                if (ReadOnlyColumns.Any(x => x == cell.OwningColumn.Name))
                                {
                                    cell.ReadOnly = true;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Cell-level validation for entered values. 
        /// DataGridView.CellValidating event handler.
        /// </summary>
        public void dataGridView_CellValidating(
          object sender,
          DataGridViewCellValidatingEventArgs e)
        {
            // Checks only a non-empty string entered in the value column while exactly one cell is
            // selected. Any other edit passes without checking.
            if (bidBrowser.dataGridView.SelectedCells != null
                && bidBrowser.dataGridView.SelectedCells.Count == 1
                && bidBrowser.dataGridView.Columns[e.ColumnIndex].ValueType == typeof(string)
                && !String.IsNullOrEmpty(e.FormattedValue.ToString())
                && bidBrowser.dataGridView.Columns[e.ColumnIndex].Name
                .Equals(SharedCreationManagerConstants.column_ParameterValue))
            {
                try
                {
                    bool isInstance = false;

                    // The definition and storage type are read from the row of the single selected
                    // cell, not from e.RowIndex. A cell that does not hold the expected type
                    // throws, and the catch accepts the value.
                    ExternalDefinition externalDefinition
                        = (ExternalDefinition)bidBrowser.dataGridView.SelectedCells[0]
                        .OwningRow.Cells[SharedCreationManagerConstants.column_ParameterDefinition].Value;

                    StorageType storageType
                            = (StorageType)bidBrowser.dataGridView.SelectedCells[0]
                            .OwningRow.Cells[SharedCreationManagerConstants.column_BuiltInStorageType].Value;

                    // isInstance ends true only for Double storage. Every other storage type,
                    // including None, is checked with false.
                    if (storageType != StorageType.None)
                    {
                        if (storageType == StorageType.Double)
                        {
                            isInstance = true;
                        }
                    }

                    // A false result sets e.Cancel, so the grid keeps the cell in edit mode until
                    // a valid value or Escape. An exception from the check is swallowed and the
                    // value is accepted.
                    if (!ParameterUtilsAc.ValidateValue(uiApp.ActiveUIDocument.Document,
                    isInstance, storageType, externalDefinition.GetDataType(),
                    e.FormattedValue.ToString()))
                    {
                        e.Cancel = true;
                    }
                }
                catch { }
            }
        }


        private void FillParameterGroupNamesDictionary()
        {
            // Replaces the whole dictionary, so any earlier entries are dropped.
            _parameterGroupNames
                  = BelveTra.Revit.UnitUtilities.HelperUtilities.UnitTypeEnumerator
                  .StandartGroupeNames();
        }


        /// <summary>
        /// Committing combobox cell changes.
        /// So changes can be evaluated further.
        /// </summary>
        private void dataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // The test uses the first selected cell, not the current cell. With several cells
            // selected, the first one decides whether the edit is committed now.
            DataGridView dataGridView = sender as DataGridView;
            if (dataGridView != null)
            {
                if (dataGridView.SelectedCells.Count > 0)
                {
                    if (dataGridView.SelectedCells[0].OwningColumn.Name.Equals(SharedCreationManagerConstants.column_ParameterGroup))
                    {
                        this.bidBrowser.dataGridView.EndEdit();
                    }
                }
            }
        }



        /// <summary>
        /// The colors and per-row combo cells are reapplied after a sort. ColorCells runs last, so
        /// for rows whose Selected holds a bool, its green or white wins over the
        /// existing-parameter color.
        /// </summary>
        private void DataGridView_Sorted(object sender, EventArgs e)
        {
            ColorExistingParameters();
            FillGroupNames();
            ColorCells();
        }

        /// <summary>
        /// The position is restored before the initial files load.
        /// </summary>
        private void SharedParameterCreationManagerForm_Load(object sender, EventArgs e)
        {
            // Disposed when the dialog loads, even though the constructor set its text and click
            // handler.
            if (bidBrowser.GenericButton != null)
            {
                try
                {
                    bidBrowser.GenericButton.Dispose();
                }
                catch { }
            }

            SetPosition();

            // With the table constructor and no file list, nothing is read here and the supplied
            // table stays bound.
            if (!InitialSharedParameterFiles.IsNullOrEmpty())
            {
                OpenFilesInitialFileList();
            }
        }

        /// <summary>
        /// Opens the File menu for the user when requested. The progress display is hidden once the
        /// dialog is on screen.
        /// </summary>
        private void SharedParameterCreationManagerForm_Shown(object sender, EventArgs e)
        {
            if (ShowFileOpenExpandedOnShown)
            {
                try
                {
                    // A failure here is swallowed and the dialog shows with the menu closed.
                    menuItemFile.ShowDropDown();
                    menuItemOpen.Select();
                }
                catch { }
            }

            ProgressUtilities.Hide();
        }

        /// <summary>
        /// The first existing, well-formatted file becomes the base table, and InitialDataTable
        /// snapshots it before any merge, so the snapshot holds only that file's rows. Later files
        /// are merged only when every one of their columns exists in the base table. Missing or
        /// badly formatted files are skipped without a message.
        /// </summary>
        private void OpenFilesInitialFileList()
        {
            if (!_locations.IsNullOrEmpty())
            {
                // Turns true once a base table exists. Until then, each existing file is tried in
                // turn as the base.
                bool isAdded = false;

                for (int i = 0; i < _locations.Count; i++)
                {
                    if (File.Exists(_locations[i]))
                    {
                        if (!isAdded)
                        {
                            // The last argument is false on this path and true on the Open and Add
                            // paths.
                            fd = new SharedParameterCreationManagerData(uiApp,
                                 _locations[i],
                                 _returnOnlySelectedRows, ParameterTypesFilter, false);

                            // A badly formatted candidate leaves isAdded false, so the next path
                            // in the list is tried as the base instead.
                            if (fd.goodFormat)
                            {
                                dataTable = fd.ToDataTable(IncludeParameterUnitsAndValueColumns,
                                    MarkAllRowsAsInstance);

                                this.InitialDataTable = dataTable.Copy();
                                _openFiles.Add(_locations[i]);

                                isAdded = true;
                            }
                        }
                        else
                        {
                            fd = new SharedParameterCreationManagerData(uiApp,
                                _locations[i],
                                _returnOnlySelectedRows, ParameterTypesFilter, false);

                            if (fd.goodFormat)
                            {
                                DataTable dataTableSuccessive
                                = fd.ToDataTable(IncludeParameterUnitsAndValueColumns,
                                    MarkAllRowsAsInstance);

                                bool goodToMerge = true;

                                // Only the new file's columns are tested against the base table.
                                // The loop marks a missing column and keeps going rather than
                                // stopping at it.
                                foreach (DataColumn column in dataTableSuccessive.Columns)
                                {
                                    if (!dataTable.Columns.Contains(column.ColumnName))
                                    {
                                        goodToMerge = false;
                                    }
                                }

                                if (goodToMerge)
                                {
                                    _openFiles.Add(_locations[i]);

                                    foreach (DataRow row in dataTableSuccessive.Rows)
                                    {
                                        // Rows are copied column by column into a new row of the
                                        // base table, because a DataRow cannot belong to two
                                        // tables.
                                        DataRow newRowSuccessive = dataTable.NewRow();
                                        foreach (DataColumn column in dataTable.Columns)
                                        {
                                            newRowSuccessive[column.ColumnName]
                                                =  row[column.ColumnName];
                                        }
                                        dataTable.Rows.Add(newRowSuccessive);
                                    }
                                }
                                else
                                {
                                    // The mismatched file is reported by name and left out of
                                    // _openFiles. The remaining paths still load.
                                    MessageBox.Show(string.Format(Localization
                                        .GetString("messageNotSameType"), _locations[i]),
                                        ConfigAppDomain.GetComponentDisplayName(),
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                // If no file produced rows, the grid keeps its current content. InitParameters
                // runs before Init, so the Selected flags and column list are set before the table
                // reaches the grid. FillGroupNames runs after Init because it works on grid rows.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // InitParameters also rewrites the saved visible-column list with this table's
                    // columns.
                    InitParameters(dataTable);

                    bidBrowser.Init(uiApp, dataTable, controler);
                    FillGroupNames();
                }
            }
        }

        /// <summary>
        /// Restores the row filter recorded in BeforeConfigure, matching on the guid column. An
        /// empty set applies no filter, so every row shows.
        /// </summary>
        private void bidBrowser_AfterConfigure(object sender,
            EventArgs e)
        {
            if (_currentDataGridRows != null && _currentDataGridRows.Count > 0)
            {
                // The predicate casts each row's guid value to string, so a value of another type
                // throws inside the browser's filter.
                bidBrowser.FilterRows(
                    (row) => this._currentDataGridRows
                    .Contains((string)((DataRow)row)["guid"]));
            }
        }

        /// <summary>
        /// Records the GUIDs of the rows visible before the browser reconfigures, so AfterConfigure
        /// can keep the same rows. The set is cleared first, so only the latest view is kept.
        /// </summary>
        private void bidBrowser_BeforeConfigure(object sender,
            EventArgs e)
        {
            // The set is created only when missing, so the same instance is reused across
            // reconfigurations.
            if (_currentDataGridRows == null)
            {
                _currentDataGridRows = new HashSet<string>();
            }

            if (_currentDataGridRows != null)
            {
                _currentDataGridRows.Clear();
            }

            foreach (DataGridViewRow row
                in bidBrowser.dataGridView.Rows)
            {
                // When the grid has no GUID column nothing is recorded, and AfterConfigure then
                // applies no filter.
                if (bidBrowser.dataGridView.Columns
                    .Contains(SharedCreationManagerConstants.column_GUID))
                {
                    _currentDataGridRows.Add((string)row.Cells[SharedCreationManagerConstants.column_GUID].Value);
                }
            }
        }

        #region select parameters

        /// <summary>
        /// Returns the saved selection if the XML file exists. Otherwise, if defaults exist, it
        /// writes them and reads them back, and also refreshes selectedParameters. Otherwise, or on
        /// any exception, it returns null.
        /// </summary>
        private List<ParameterInfo> LoadSelectedParameters()
        {
            List<ParameterInfo> retList = null;
            try
            {
                // The existence check uses the full path from ApplicationData, while the read
                // passes only the bare file name.
                if (File.Exists(ApplicationData.GetFilePath(_XmlSelectedParametersFile)))
                {
                    retList = (List<ParameterInfo>)ApplicationData
                     .DeserializeXml(typeof(List<ParameterInfo>), _XmlSelectedParametersFile);

                    return retList;
                }
                else
                {
                    // In the constructor _defaultParameters is still empty, so this branch does
                    // work only after InitParameters has run.
                    if (_defaultParameters != null && _defaultParameters.Count > 0)
                    {
                        this.SaveSelectedParameters(_defaultParameters);

                        List<ParameterInfo> retListTemp
                            = (List<ParameterInfo>)ApplicationData
                            .DeserializeXml(typeof(List<ParameterInfo>), _XmlSelectedParametersFile);

                        // Only this branch refreshes selectedParameters itself. With the
                        // saved-file branch, each caller copies the names.
                        selectedParameters = new List<string>(retListTemp.Select(x => x.Name));

                        return retListTemp;
                    }
                }
            }
            catch
            {
                // Any read or cast failure yields null, which every caller treats as having no
                // saved selection.
                retList = null;
            }

            return retList;
        }

        /// <summary>
        /// The parameter hides the field of the same name, so the field is not changed here. A
        /// write failure is shown in a message box and not rethrown.
        /// </summary>
        private void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            try
            {
                ApplicationData.SerializeXml(selectedParameters, _XmlSelectedParametersFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// On OK, the choice is saved for later sessions. The DataSourceChanged handler is then
        /// called directly so column visibility updates without rebinding.
        /// </summary>
        private void GenericButton_Click(object sender, EventArgs e)
        {
            // The picker gets the full and common maps, with the saved selection from the XML file
            // as its starting state.
            SelectElementsForm selectElementsForm
                = new SelectElementsForm(allParameters, commonParameters,
                this.LoadSelectedParameters());

            selectElementsForm.ShowDialog();

            if (selectElementsForm.DialogResult == DialogResult.OK)
            {
                this.SaveSelectedParameters(selectElementsForm.SelectedParameters);

                selectedParameters = new List<string>(
                    selectElementsForm.SelectedParameters.Select(x => x.Name));

                // The grid is passed as sender because the handler casts sender to DataGridView.
                // The event args are not used.
                DataGridView_DataSourceChanged(bidBrowser.DataGridView, e);
            }
        }

        private void SetReadOnly(bool readOnly)
        {

        }

        /// <summary>
        /// A column is shown when its mapped name is in selectedParameters, or when it is a browser
        /// group field. Units and type are always read-only. The colors and combo cells are
        /// reapplied because the grid's rows were rebuilt.
        /// </summary>
        private void DataGridView_DataSourceChanged(object sender,
            EventArgs e)
        {
            // The sender must be a DataGridView, or the cast throws. GenericButton_Click passes
            // the browser's own grid.
            DataGridView dataGridView = (DataGridView)sender;

            if (dataGridView.Columns.Count > 0)
            {
                SetReadOnly(true);
            }

            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                // GetColumnName maps the grid name to the name kept in selectedParameters. The
                // group field test uses the raw grid name.
                string clmName = SharedCreationManagerConstants.
                    GetColumnName(column.Name);

                // For example, with selectedParameters empty, only the browser's group field
                // columns stay visible.
                column.Visible = selectedParameters.Contains(clmName)
                    || bidBrowser.GroupFields.Contains(column.Name);
            }

            if (dataGridView.Columns.Contains(SharedCreationManagerConstants.column_ParameterUnits))
            {
                dataGridView.Columns[SharedCreationManagerConstants.column_ParameterUnits]
                    .ReadOnly = true;
            }

            if (dataGridView.Columns.Contains(SharedCreationManagerConstants.column_ParameterType))
            {
                dataGridView.Columns[SharedCreationManagerConstants.column_ParameterType]
                    .ReadOnly = true;
            }

            // The label shows the resource text followed by the grid's row count at this moment.
            this.labelNumberOfElements.Text
                = Localization.GetString("labelNumberOfElements")
                + dataGridView.Rows.Count.ToString();

            // Headers are translated after visibility is set. If SetGridMultiLanguage stops at a
            // missing column, visibility is already done.
            SetGridMultiLanguage();

            // Same order as after a sort: ColorCells runs last, so the Selected coloring overrides
            // the existing-parameter color.
            ColorExistingParameters();
            FillGroupNames();
            ColorCells();
        }

        /// <summary>
        /// Highlights rows whose parameter name is in _existingParameters, using the same green as
        /// selected rows. Group field cells keep their own color.
        /// </summary>
        private void ColorExistingParameters()
        {
            try
            {
                if (dataTable != null
                    && bidBrowser.dataGridView != null
                    && bidBrowser.dataGridView.Rows.Count > 0
                    && !_existingParameters.IsNullOrEmpty())
                {
                    foreach (DataGridViewRow row in bidBrowser.dataGridView.Rows)
                    {
                        // A null name cell throws on ToString, and the outer catch then ends the
                        // pass for all remaining rows.
                        if (_existingParameters.Any(x =>
                            x == row.Cells[SharedCreationManagerConstants.
                            column_ParameterName].Value.ToString()))
                        {
                            foreach (DataGridViewCell cell in row.Cells)
                            {
                                if (!bidBrowser.GroupFields.Contains(cell.OwningColumn.Name))
                                {
                                    cell.Style.BackColor
                                          = Color.FromArgb(255, 220, 231, 163);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Registers every visible data column as a selectable parameter. The GUID, definition,
        /// file path and built-in unit, type and storage columns are excluded. GetColumnName must
        /// map distinct columns to distinct names, or allParameters.Add throws on the duplicate
        /// key.
        /// </summary>
        private void InitParameters(DataTable dataTable)
        {
            // Ticks go into the table first. On the file paths they are already there when Init
            // binds it.
            SetSelectedInitialParameters(dataTable);
            allParameters = new Dictionary<string, ParameterInfo>();

            foreach (DataColumn column in dataTable.Columns)
            {
                // column_GUID is compared without lowering, so it matches only if that constant is
                // itself lower case. The other constants are lowered before comparing.
                if (!column.ColumnName.ToLower().Equals(SharedCreationManagerConstants.column_GUID)
                    && !column.ColumnName.ToLower().Equals(SharedCreationManagerConstants
                    .column_ParameterDefinition.ToLower())
                    && !column.ColumnName.ToLower().Equals(SharedCreationManagerConstants
                    .column_FilePath.ToLower())
                    && !column.ColumnName.ToLower().Equals(SharedCreationManagerConstants
                    .column_BuiltInUnits.ToLower())
                    && !column.ColumnName.ToLower().Equals(SharedCreationManagerConstants
                    .column_BuiltInType.ToLower())
                    && !column.ColumnName.ToLower().Equals(SharedCreationManagerConstants
                    .column_BuiltInStorageType.ToLower()))
                {
                    // The mapped name is the dictionary key and the ParameterInfo name. The global
                    // caption is stored alongside it for the picker.
                    string columnName = SharedCreationManagerConstants.
                        GetColumnName(column.ColumnName);

                    string globalName = SharedCreationManagerConstants.GetGlobalCaptionName(column.ColumnName);

                    _defaultParameters.Add(
                      new ParameterInfo(columnName, false,
                      "BID Grouping", globalName));

                    allParameters.Add(columnName,
                      new ParameterInfo(columnName, false,
                      "BID Grouping", globalName));
                }
            }

            // The defaults are written over the saved selection and then read back. So after a
            // table is loaded, every listed column is shown again, whatever the user chose before.
            this.SaveSelectedParameters(_defaultParameters);
            // Reads back what was just written. The resulting name list is the full set of columns
            // of this table.
            List<ParameterInfo> parInfoList = this.LoadSelectedParameters();

            if (parInfoList != null)
            {
                selectedParameters = new List<string>(parInfoList.Select(x => x.Name));
            }

            commonParameters = new Dictionary<string, ParameterInfo>();
            // Shows the picker button now that allParameters holds this table's columns.
            bidBrowser.GenericButton.Visible = true;
        }

        /// <summary>
        /// Sets Selected on rows whose parameter name matches one of InitialSelectedParameters.
        /// Null entries never match. A row whose assignment throws is skipped.
        /// </summary>
        private void SetSelectedInitialParameters(DataTable dataTable)
        {
            try
            {
                if (!_initialSelectedParameters.IsNullOrEmptyIList()
                    && dataTable != null
                    && dataTable.Columns.Contains(SharedCreationManagerConstants.column_ParameterName)
                    && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        try
                        {
                            // Matching is exact and case-sensitive on the string form of the name
                            // cell.
                            if (_initialSelectedParameters.Any(x =>
                              x != null
                                && (x.Name == dr[SharedCreationManagerConstants.column_ParameterName].ToString())))
                            {
                                // Only ticks are set. Rows that do not match keep the Selected
                                // value the loader gave them.
                                dr[SharedCreationManagerConstants.column_Selected] = true;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Open replaces the whole table. The first chosen file defines the columns, and the other
        /// files are merged into it under the same column rule as the initial list.
        /// </summary>
        private void miOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Text files are listed first, and FilterIndex 1 selects that entry by default.
            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (openFileDialog.FileNames != null && openFileDialog.FileNames.Count() > 0)
                {
                    // Cleared only after the user confirms a choice, so cancelling the dialog
                    // keeps the current table and list.
                    _openFiles.Clear();

                    fd = new SharedParameterCreationManagerData(uiApp,
                     openFileDialog.FileNames[0],
                     _returnOnlySelectedRows, ParameterTypesFilter, true);

                    // If the first chosen file is badly formatted, no other file is read and the
                    // grid keeps its old table, but _openFiles is already empty.
                    if (fd.goodFormat)
                    {
                        dataTable = fd.ToDataTable(IncludeParameterUnitsAndValueColumns,
                        MarkAllRowsAsInstance);

                        this.InitialDataTable = dataTable.Copy();

                        _openFiles.Add(openFileDialog.FileNames[0]);

                        for (int i = 1; i < openFileDialog.FileNames.Length; i++)
                        {
                            fd = new SharedParameterCreationManagerData(uiApp,
                            openFileDialog.FileNames[i],
                            _returnOnlySelectedRows, ParameterTypesFilter, true);


                            DataTable dataTableSuccessive
                                = fd.ToDataTable(IncludeParameterUnitsAndValueColumns,
                                  MarkAllRowsAsInstance);

                            bool goodToMerge = true;

                            // The same column test as the initial list: each column of the new
                            // file must exist in the base table.
                            foreach (DataColumn column in dataTableSuccessive.Columns)
                            {
                                if (!dataTable.Columns.Contains(column.ColumnName))
                                {
                                    goodToMerge = false;
                                }
                            }

                            if (goodToMerge)
                            {
                                _openFiles.Add(openFileDialog.FileNames[i]);

                                foreach (DataRow row in dataTableSuccessive.Rows)
                                {
                                    DataRow newRowSuccessive = dataTable.NewRow();
                                    foreach (DataColumn column in dataTable.Columns)
                                    {
                                        newRowSuccessive[column.ColumnName]
                                            = row[column.ColumnName];
                                    }

                                    dataTable.Rows.Add(newRowSuccessive);
                                }
                            }
                            else
                            {
                                MessageBox.Show(string.Format(Localization
                                    .GetString("messageNotSameType"), openFileDialog.FileNames[i]),
                                    ConfigAppDomain.GetComponentDisplayName(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }

                        // Unlike Add, Open reruns InitParameters, so the picker lists and the
                        // saved column selection are rebuilt for the new table.
                        InitParameters(dataTable);

                        bidBrowser.Init(uiApp, dataTable, controler);
                        FillGroupNames();
                    }
                }
            }
        }
        /// <summary>
        /// Parameter group combobox
        /// data column population.
        /// </summary>
        private void FillGroupNames()
        {
            // The combo source swaps the dictionary's roles. Its Key column holds the dictionary
            // value and is stored in the cell, and its Value column holds the dictionary key and
            // is shown.
            DataTable dataTableGropNames = new DataTable();
            dataTableGropNames.Columns.Add("Key");
            dataTableGropNames.Columns.Add("Value");

            foreach (var item in _parameterGroupNames)
            {
                // For example, an entry with key K and value V becomes the combo row (V, K), so V
                // is stored in the cell and K is shown.
                dataTableGropNames.Rows.Add(new object[] { item.Value, item.Key });
            }

            // A cell instance can belong to only one row, so each row below gets its own Clone of
            // this template.
            DataGridViewComboBoxCell cboCell
                    = new DataGridViewComboBoxCell();

            // Each clone made below carries the same DataSource, ValueMember and DisplayMember as
            // this template.
            cboCell.DataSource = new DataView(dataTableGropNames);
            cboCell.ValueMember = "Key";
            cboCell.DisplayMember = "Value";

            if (bidBrowser.dataGridView != null
                && bidBrowser.dataGridView.RowCount > 0)
            {
                try
                {
                    // The column and each cell are made writable so the user can change the group.
                    if (bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_ParameterGroup].ReadOnly)
                    {
                        bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_ParameterGroup]
                            .ReadOnly = false;
                    }
                }
                catch { }

                foreach (DataGridViewRow row in bidBrowser.dataGridView.Rows)
                {
                    try
                    {
                        if (row.Cells[SharedCreationManagerConstants.column_ParameterGroup].ReadOnly)
                        {
                            row.Cells[SharedCreationManagerConstants.column_ParameterGroup]
                                .ReadOnly = false;
                        }
                    }
                    catch { }

                    // Empty group cells get the label returned for a default ForgeTypeId.
                    if (row.Cells[SharedCreationManagerConstants.column_ParameterGroup].Value
                        == DBNull.Value)
                    {
                        row.Cells[SharedCreationManagerConstants.column_ParameterGroup]
                            = (DataGridViewComboBoxCell)cboCell.Clone();

                        try
                        {
                            // If getting or setting the label fails, the error is swallowed and
                            // the new combo cell stays empty.
                            row.Cells[SharedCreationManagerConstants.column_ParameterGroup]
                                .Value = LabelUtils.GetLabelForGroup(new ForgeTypeId());
                        }
                        catch { }
                    }
                    else
                    {
                        // The old value is read before the cell is replaced, because the new combo
                        // cell starts empty.
                        string selectedValue = row.Cells[SharedCreationManagerConstants.column_ParameterGroup]
                            .Value.ToString();

                        row.Cells[SharedCreationManagerConstants.column_ParameterGroup] =
                         (DataGridViewComboBoxCell)cboCell.Clone();

                        // The old value is written back as text, so it shows a name only when it
                        // matches one of the stored Key values.
                        row.Cells[SharedCreationManagerConstants.column_ParameterGroup]
                                    .Value = selectedValue;
                    }
                }
            }
        }




        /// <summary>
        /// Add appends files to the current table. A path already in _openFiles is refused with a
        /// message, using an exact string comparison. InitParameters is not called, so the column
        /// selection stays as it is.
        /// </summary>
        private void miAdd_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;
            // Holds the outcome of the last file that reached a merge decision. A badly formatted
            // file leaves it unchanged. The grid is rebuilt only when it ends up true.
            bool goodToSkim = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    // The comparison is exact and case-sensitive, so the same file under a
                    // differently cased path is read again.
                    if (!_openFiles.Contains(openFileDialog.FileNames[i]))
                    {
                        fd = new SharedParameterCreationManagerData(uiApp,
                        openFileDialog.FileNames[i],
                        _returnOnlySelectedRows, ParameterTypesFilter, true);

                        if (fd.goodFormat)
                        {
                            DataTable dataTableSuccessive
                                = fd.ToDataTable(IncludeParameterUnitsAndValueColumns,
                                    MarkAllRowsAsInstance);

                            bool goodToMerge = true;

                            foreach (DataColumn column in dataTableSuccessive.Columns)
                            {
                                // dataTable must not be null here, so Add needs a table built by
                                // Open, the initial list or the table constructor.
                                if (!dataTable.Columns.Contains(column.ColumnName))
                                {
                                    goodToMerge = false;
                                }
                            }

                            if (goodToMerge)
                            {
                                // Set back to true here, so a later good file cancels an earlier
                                // refusal.
                                goodToSkim = true;

                                _openFiles.Add(openFileDialog.FileNames[i]);

                                foreach (DataRow row in dataTableSuccessive.Rows)
                                {
                                    DataRow newRowSuccessive = dataTable.NewRow();
                                    foreach (DataColumn column in dataTable.Columns)
                                    {
                                        newRowSuccessive[column.ColumnName]
                                            = row[column.ColumnName];
                                    }

                                    dataTable.Rows.Add(newRowSuccessive);
                                }

                                // The snapshot is retaken after each merge, so here it includes
                                // the added files.
                                this.InitialDataTable = dataTable.Copy();
                            }
                            else
                            {
                                // A refused file leaves dataTable and _openFiles unchanged, but
                                // rows merged earlier in this same call stay in dataTable.
                                goodToSkim = false;

                                MessageBox.Show(string.Format(Localization
                                    .GetString("messageNotSameType"), openFileDialog.FileNames[i]),
                                    ConfigAppDomain.GetComponentDisplayName(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        goodToSkim = false;

                        MessageBox.Show(string.Format(Localization
                            .GetString("messageAlreadyOpen"), openFileDialog.FileNames[i]),
                            ConfigAppDomain.GetComponentDisplayName(),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }

                // Example: if the first file is refused and the second merged, the last decision
                // is true and the grid is rebuilt. If the first is merged and the second refused,
                // the merged rows stay in dataTable without a rebind.
                if (goodToSkim)
                {
                    // Init rebinds the grown table without InitParameters, so new columns are not
                    // added to the picker.
                    bidBrowser.Init(uiApp, dataTable, controler);
                    FillGroupNames();
                }
            }

        }

        /// <summary>
        /// Assumes every named column exists. The first missing column throws, and the catch leaves
        /// the remaining headers untranslated. Units and value headers are set only when both flags
        /// are true.
        /// </summary>
        public void SetGridMultiLanguage()
        {
            try
            {
                if (bidBrowser != null && bidBrowser.dataGridView != null
                    && bidBrowser.dataGridView.Columns.Count > 0)
                {
                    // Each header is looked up by constant name. The order here decides how many
                    // headers are translated before the first missing column stops the rest.
                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_FileName].HeaderText
                    = Localization.GetString("globalCaptionFileName");

                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_Group].HeaderText
                    = Localization.GetString("globalCaptionGroup");

                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_ParameterName].HeaderText
                    = Localization.GetString("globalCaptionParameterName");

                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_ParameterType].HeaderText
                    = Localization.GetString("globalCaptionParameterType");

                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_ParameterGroup].HeaderText
                    = Localization.GetString("globalCaptionParameterGroup");

                    if (_returnOnlySelectedRows && IncludeParameterUnitsAndValueColumns)
                    {
                        bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_ParameterUnits].HeaderText
                        = Localization.GetString("columnHeaderParameterUnits");

                        bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_ParameterValue].HeaderText
                        = Localization.GetString("columnHeaderParameterValue");
                    }

                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_IsInstance].HeaderText
                        = Localization.GetString("globalCaptionIsInstance");

                    // Automatic sort mode lets a header click sort the check box columns, which
                    // raises Sorted and reapplies colors and combos.
                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_IsInstance].SortMode
                        = DataGridViewColumnSortMode.Automatic;

                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_Selected].HeaderText
                        = Localization.GetString("globalCaptionSelected");

                    bidBrowser.dataGridView.Columns[SharedCreationManagerConstants.column_Selected].SortMode
                        = DataGridViewColumnSortMode.Automatic;
                }
            }
            catch { }
        }

        /// <summary>
        /// The rows are collected before DialogResult is set. Setting DialogResult closes a modal
        /// form, and callers read GetSelectedRowsForCreation afterwards.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            FillSelectedRowsCollection();

            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Only rows whose Selected is true are returned. A DBNull Selected throws on the cast and
        /// the row is skipped.
        /// </summary>
        private void FillSelectedRowsCollection()
        {
            // A new list on every OK, so pressing OK twice does not duplicate rows.
            _selectedRowsForCreation = new List<DataRow>();

            if (dataTable == null)
            {
                return;
            }

            foreach (DataRow dataRow in dataTable.Rows)
            {
                try
                {
                    // Rows come from dataTable, not from the grid, so ticked rows that the browser
                    // does not show are returned too.
                    if ((bool)dataRow[SharedCreationManagerConstants.column_Selected] == true)
                    {
                        _selectedRowsForCreation.Add(dataRow);
                    }
                }
                catch
                {
                    continue;
                }
            }
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog, and FormClosing then stores the
            // position and size for the next instance.
            this.DialogResult = DialogResult.Cancel;
        }

        private void checkBoxShowAllCategories_Click(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Stored in static fields, so the next dialog opened in the same process reopens at the
        /// same place and size.
        /// </summary>
        private void SharedParameterCreationManagerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = this.Location.X;
            locationY = this.Location.Y;
            height = this.Height;
            width = this.Width;
        }

        /// <summary>
        /// X equal to 0 is treated as "never closed". A window last closed at X 0 therefore reopens
        /// at 100,100 with the designer size, not the saved size.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                this.Location = new System.Drawing.Point(locationX, locationY);
                this.Size = new System.Drawing.Size(width, height);
            }
            else
            {
                this.Location = new System.Drawing.Point(100, 100);
            }
        }

        /// <summary>
        /// Find the current dialog help
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="hlpevent"></param>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            // Wired to HelpRequested in InitializeComponent, so F1 in this dialog shows the
            // component's help.
            ConfigAppDomain.ShowHelp();
        }



        private void checkBoxShowAllCategories_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Meaningful only after OK has filled the selected rows; before that it returns an empty
        /// list. Rows whose file no longer exists or that lack an ExternalDefinition are left out.
        /// IsInstance must hold a bool, or the cast throws.
        /// </summary>
        public List<ParameterInfoBase> GetSelectedParamasForCreation()
        {
            List<ParameterInfoBase> selectedParametersInfoToReturn = new List<ParameterInfoBase>();

            if (!_selectedRowsForCreation.IsNullOrEmpty())
            {
                foreach(DataRow row in _selectedRowsForCreation)
                {
                    // The file path cell must hold a string, or this cast throws and the whole
                    // call fails.
                    string filePath = (string)row[SharedCreationManagerConstants.column_FilePath];

                    ExternalDefinition externalDefinition
                        = row[SharedCreationManagerConstants.column_ParameterDefinition] as ExternalDefinition;

                    if (filePath.FileExists() && externalDefinition != null)
                    {
                        ParameterInfoBase parInfoBase = new ParameterInfoBase();

                        parInfoBase.Name = externalDefinition.Name;
                        // Owner group name, GUID and data type come from the ExternalDefinition
                        // object, not from the grid's text cells.
                        parInfoBase.SharedGroupOwner = externalDefinition.OwnerGroup.Name;
                        parInfoBase.SharedGUID = externalDefinition.GUID.ToString();
                        parInfoBase.SharedParametersFilePath = filePath;
                        parInfoBase.ParameterType = externalDefinition.GetDataType();
                        // The group is looked up from the cell's stored value, with
                        // GroupTypeId.IdentityData passed as the last argument.
                        parInfoBase.ParameterGroup
                            = ParameterUtilsAc.FindParameterBuiltInGroup(
                                ParameterUtilsAc.GetListOfStandardGroupes(),
                                row[SharedCreationManagerConstants.column_ParameterGroup].ToString(),
                                GroupTypeId.IdentityData);

                        parInfoBase.Instance = (bool)row[SharedCreationManagerConstants.column_IsInstance];
                        
                        selectedParametersInfoToReturn.Add(parInfoBase);
                    }
                }
            }

            return selectedParametersInfoToReturn;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit dispose, then lets the base form
            // release its own controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a menu strip on top, the hidden category check box and the element
        /// count below it, and the browser filling the rest, with OK and Cancel inside the
        /// browser's own bottom panel. The Add item starts disabled, and the category check box
        /// starts hidden and disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelNumberOfElements = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.bidBrowser = new BelveTra.Revit.Extentions.Common.Controls.BidBrowser();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.checkBoxShowAllCategories = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuItemFile
            // 
            this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemOpen,
            this.menuItemAdd});
            this.menuItemFile.Name = "menuItemFile";
            this.menuItemFile.Size = new System.Drawing.Size(37, 20);
            this.menuItemFile.Text = "File";
            // 
            // menuItemOpen
            // 
            this.menuItemOpen.Name = "menuItemOpen";
            this.menuItemOpen.Size = new System.Drawing.Size(126, 22);
            this.menuItemOpen.Text = "Open...";
            this.menuItemOpen.Click += new System.EventHandler(this.miOpen_Click);
            // 
            // menuItemAdd
            // 
            this.menuItemAdd.Enabled = false;
            this.menuItemAdd.Name = "menuItemAdd";
            this.menuItemAdd.Size = new System.Drawing.Size(126, 22);
            this.menuItemAdd.Text = "Add File...";
            this.menuItemAdd.Click += new System.EventHandler(this.miAdd_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.AutoSize = true;
            this.buttonOK.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonOK.Location = new System.Drawing.Point(129, 3);
            this.buttonOK.MinimumSize = new System.Drawing.Size(80, 0);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonCancel.Location = new System.Drawing.Point(215, 3);
            this.buttonCancel.MinimumSize = new System.Drawing.Size(80, 0);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // labelNumberOfElements
            // 
            this.labelNumberOfElements.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelNumberOfElements.AutoSize = true;
            this.labelNumberOfElements.Location = new System.Drawing.Point(3, 5);
            this.labelNumberOfElements.Margin = new System.Windows.Forms.Padding(3);
            this.labelNumberOfElements.Name = "labelNumberOfElements";
            this.labelNumberOfElements.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.labelNumberOfElements.Size = new System.Drawing.Size(101, 16);
            this.labelNumberOfElements.TabIndex = 2;
            this.labelNumberOfElements.Text = "Number of elements";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.buttonCancel, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.buttonOK, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(332, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(298, 29);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // bidBrowser
            // 
            this.bidBrowser.AutoSize = true;
            this.bidBrowser.DataTable = null;
            this.bidBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bidBrowser.Location = new System.Drawing.Point(8, 59);
            this.bidBrowser.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel2, 4, 0);
            this.bidBrowser.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
            this.bidBrowser.Name = "bidBrowser";
            this.bidBrowser.Size = new System.Drawing.Size(820, 370);
            this.bidBrowser.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(8, 27);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.checkBoxShowAllCategories);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.labelNumberOfElements);
            this.splitContainer1.Size = new System.Drawing.Size(820, 26);
            this.splitContainer1.SplitterDistance = 176;
            this.splitContainer1.TabIndex = 6;
            // 
            // checkBoxShowAllCategories
            // 
            this.checkBoxShowAllCategories.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxShowAllCategories.AutoSize = true;
            this.checkBoxShowAllCategories.Checked = true;
            this.checkBoxShowAllCategories.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShowAllCategories.Enabled = false;
            this.checkBoxShowAllCategories.Location = new System.Drawing.Point(3, 6);
            this.checkBoxShowAllCategories.Name = "checkBoxShowAllCategories";
            this.checkBoxShowAllCategories.Size = new System.Drawing.Size(120, 17);
            this.checkBoxShowAllCategories.TabIndex = 0;
            this.checkBoxShowAllCategories.Text = "Show All Categories";
            this.checkBoxShowAllCategories.UseVisualStyleBackColor = true;
            this.checkBoxShowAllCategories.Visible = false;
            this.checkBoxShowAllCategories.CheckedChanged += new System.EventHandler(this.checkBoxShowAllCategories_CheckedChanged);
            this.checkBoxShowAllCategories.Click += new System.EventHandler(this.checkBoxShowAllCategories_Click);
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.bidBrowser, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.splitContainer1, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.menuStrip, 0, 0);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 3;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(836, 432);
            this.tableLayoutPanelMain.TabIndex = 7;
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFile});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(836, 24);
            this.menuStrip.TabIndex = 7;
            this.menuStrip.Text = "menuStrip";
            // 
            // SharedParameterCreationManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(836, 432);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.MinimumSize = new System.Drawing.Size(215, 125);
            this.Name = "SharedParameterCreationManagerForm";
            this.ShowIcon = false;
            this.Text = "Create Shared Family Parameters";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SharedParameterCreationManagerForm_FormClosing);
            this.Load += new System.EventHandler(this.SharedParameterCreationManagerForm_Load);
            this.Shown += new System.EventHandler(this.SharedParameterCreationManagerForm_Shown);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OpenHelp);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
