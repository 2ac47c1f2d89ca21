/*
 * Shows a document's elements as a grouping tree on the left and a grid on the right, both fed
 * from one DataTable of element rows. Init or InitIntersection stores the table, the active
 * document and the grouping fields taken from the controller's filter, then calls UpdateTree.
 * UpdateTree either nests rows under one node per grouping value, builds a space, category and
 * element tree from a dictionary of related elements, or passes the work to a tree-view
 * controller. Selecting a node copies the rows of that node and of every node below it into a
 * temporary table bound to the grid. _newOldRows maps each shown copy back to its source row so
 * that grid edits and deletions reach the source table, and filtering and sorting rebuild both the
 * temporary table and that map. Context-menu commands can also change the model: deleting rows can
 * delete their Revit elements, and the assembly commands group elements by host inside
 * transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Collections;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Ac.Mui;

using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Common.EventHandlers;

using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Controls;

using BelveTra.ElementExtentions;
using BelveTra.Revit.WPFStyles;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;

using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;

using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Export;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// A WinForms user control holding the tree, the grid, the grid context menu and a row of
    /// buttons, plus the state that keeps the tree nodes, the shown copies and the source rows in
    /// step.
    /// </summary>
    public class BidBrowserModify2 : UserControl
    {
        #region Events

        /// <summary>
        /// Raised by ShowTmpTable, with the grid as sender, after the grid has been bound to a new
        /// temporary table; when a display controller is set, the handler is passed to that
        /// controller instead.
        /// </summary>
        public event EventHandler DataSourceChanged;
        /// <summary>
        /// Raised at the end of a normal node selection, once the grid holds the rows of the
        /// selected subtree.
        /// </summary>
        public event EventHandler TreeAfterSelect;
        public event EventHandler DataUpdate;
        /// <summary>
        /// Only checked for null here: when any handler is attached, deleting rows also collects
        /// the Revit elements behind them and deletes those from the model.
        /// </summary>
        public event DataRowChangeEventHandler RowDeleted;
        /// <summary>
        /// Raised before the select-column command and before SelectAllRows selects the whole grid;
        /// AfterSelectColumns follows each of them.
        /// </summary>
        public event EventHandler BeforeSelectColumns;
        public event EventHandler AfterSelectColumns;
        /// <summary>
        /// Raised with the grid's row count as the sender and null arguments, after a node
        /// selection, a grid filter or a filter removal.
        /// </summary>
        public event EventHandler RowCountChanged;
        /// <summary>
        /// Raised once, after every selected row has been deleted and the collected elements have
        /// been passed to deletion.
        /// </summary>
        public event EventHandler AfterDeletedAllOfSelected;
        /// <summary>
        /// BeforeDelete runs before any row is touched; AfterDelete runs after the last selected
        /// row is deleted, or from the failure path after a rollback.
        /// </summary>
        public event EventHandler BeforeDelete;
        public event EventHandler AfterDelete;
        /// <summary>
        /// Raised by SetRowFilter with the selected node wrapped in a list, but only when the
        /// hosting form implements neither of the two row-filter interfaces.
        /// </summary>
        public event ListOfObjectsEventHandler SetRowFilterEvent;
        /// <summary>
        /// When any handler is attached, it replaces the built-in sort: it receives the grid table,
        /// an empty temporary table, the sort fields and the cleared row map, and must fill the
        /// last two.
        /// </summary>
        public event SortDataEventHandler SortDataEvent;

        #endregion

        #region Properties

        public Autodesk.Revit.UI.UIApplication UiApp
        {
            get { return _uiApp; }
            set { _uiApp = value; }
        }

        /// <summary>
        /// Maps each row of the temporary table shown in the grid to the row of the source table it
        /// was copied from. It is cleared and rebuilt on every node selection, grid filter and
        /// sort.
        /// </summary>
        public Dictionary<DataRow, DataRow> NewOldRows
        {
            get { return _newOldRows; }
        }

        public System.Windows.Forms.ContextMenuStrip GridContextMenu
        {
            get { return cmGrid; }
        }

        public System.Windows.Forms.DataGridView DataGridView
        {
            get { return dataGridView; }
        }

        /// <summary>
        /// Setting this only swaps the reference; the tree and the grid change only when UpdateTree
        /// or a node selection runs afterwards.
        /// </summary>
        public System.Data.DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; }
        }

        /// <summary>
        /// Column names that form the tree levels, in order. They come from the controller's filter
        /// in Init and after the grouping dialog, and the dependence tree clears them.
        /// </summary>
        public List<string> GroupFields
        {
            get { return _groupFields; }
        }

        public ElementFilterSelected FilterSelected
        {
            get { return _filterSelected; }
        }

        public System.Windows.Forms.Button GenericButton
        {
            get { return btGeneric; }
        }

        public System.Windows.Forms.Button GenericButton1
        {
            get { return btGeneric1; }
        }

        public System.Windows.Forms.Button ConfigureGroupingButton
        {
            get { return buttonConfigureGrouping; }
        }

        public System.Windows.Forms.TreeView TreeView
        {
            get { return treeView; }
        }

        /// <summary>
        /// When set, UpdateTree uses this as the root node text instead of the project name or the
        /// localized document caption.
        /// </summary>
        public string TreeViewRootName { get; set; }

        /// <summary>
        /// Stored by InitIntersection only.
        /// </summary>
        public List<BelveTra.ElementExtentions.DocumentInfo> SelectedLinkedDocumentInformationData;


        /// <summary>
        /// Static, so the checkbox state stored per component name is shared by all instances of
        /// this control in the same AppDomain.
        /// </summary>
        static Dictionary<string, bool> _selectedClashDepenedence = null;
        /// <summary>
        /// Created only by CreateSwitchForInterferenceCheckTreeManagement; while it is null,
        /// UpdateTree always builds the element-dependence tree.
        /// </summary>
        System.Windows.Forms.CheckBox _checkBoxInverseTreeDependence = null;
        /// <summary>
        /// Key under which elements without any spatial element are grouped. CreateTree accepts
        /// this key when no element is found for it and shows it under the empty caption.
        /// </summary>
        int emptySpatialElementId = -1234567890;

        #endregion

        /// <summary>
        /// Row predicate used by FilterRows; it receives the shown copy of a row.
        /// </summary>
        public delegate bool ShowRow<T>(T x);
        public delegate void ListOfObjectsEventHandler(object sender, ListOfObjectsEventArgs e);
        public delegate void SortDataEventHandler(object sender, BidBrowserSortDataEventArgs e);

        /// <summary>
        /// When set, ShowTmpTable asks it to set tooltips on the grid after each rebind.
        /// </summary>
        public ParameterDataManager ParameterData = null;

        /// <summary>
        /// New tabele created based on relations.
        /// </summary>
        public System.Data.DataTable ElementRelations;
        /// <summary>
        /// Additional information for all relations.
        /// </summary>
        public System.Data.DataTable AdditionalInfo;

        /// <summary>
        /// Passed twice to the row converter by FillMoreElementInfoIfNeeded, together with
        /// _elements, when new field groups must be added to the table.
        /// </summary>
        private List<Document> _allDocuments;
        public List<ElementInfoCS> _elements;
        public List<BelveTra.ElementExtentions.ParameterInfo> _allParameters;
        public List<BelveTra.ElementExtentions.ParameterInfo> _selectedParameter;
        /// <summary>
        /// Maps each element to the elements related to it. When it has entries and no tree
        /// controller is set, UpdateTree builds the space, category and element tree from it
        /// instead of grouping rows by fields.
        /// </summary>
        public Dictionary<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> ElementsDictionary;

        /// <summary>
        /// Element id to spatial element id. Wherever it holds an element's id, it takes precedence
        /// over the space found from the element itself.
        /// </summary>
        public Dictionary<int, int> elementSpaceDictionary;

        /// <summary>
        /// Guard for SetData, which sets it to true. While it is true, node selection does not
        /// update the row filter. A mouse click on the tree clears it, and so does SetUiData just
        /// before it calls SetData.
        /// </summary>
        public bool DataSettingsStarted = false;

        public BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun.IInterferenceRun InterferenceRunManager;
        public Common.InterferenceCheck.WithTable.IInterferenceRun InterferenceRunManagerTable;

        /// <summary>
        /// When set, GetTmpTable and ShowTmpTable use this controller's logic, and ViewGridRows
        /// lists a node's own rows before those of its children.
        /// </summary>
        public Modify2.Controllers.IDislapayDataTable _displayDTController = null;
        /// <summary>
        /// When set, UpdateTree only forwards the grouping fields to this controller and builds
        /// nothing itself.
        /// </summary>
        public Modify3.Interfaces.ITreeViewController treeViewController = null;

        /// <summary>
        /// Source table. Tree nodes refer to its rows, while the grid only ever shows copies of
        /// them.
        /// </summary>
        public System.Data.DataTable _dataTable;

        /// <summary>
        /// Fields of the last sort applied through SortDataGridView or a header click; SetUiData
        /// replays it.
        /// </summary>
        public List<string> Sort = new List<string>();
        /// <summary>
        /// Column and value pairs describing the tree path of the current selection. SetData walks
        /// the tree by these values to reselect a node, and CheckRowFilter tests rows against them.
        /// </summary>
        public List<KeyValue> RowFilter = new List<KeyValue>();
        /// <summary>
        /// Column and value-text pairs from the grid filter commands. SetUiData replays them, and
        /// they are emptied on the next selection after a tree click or after Remove All Filters.
        /// </summary>
        public List<KeyValue> RowFilterGrid = new List<KeyValue>();

        /// <summary>
        /// Plain delegates called around the grouping dialog; AfterConfigureQuantity receives the
        /// source table as its sender.
        /// </summary>
        public EventHandler BeforeConfigure;
        public EventHandler AfterConfigure;
        public EventHandler AfterConfigureQuantity;
        /// <summary>
        /// Applied to the collected elements just before they are deleted, and may return a smaller
        /// set.
        /// </summary>
        public Func<ElementSet, ElementSet> FilterElementsForDelete;

        /// <summary>
        /// Saved grid cell position, or -1 when none was saved. It is restored after the grouping
        /// dialog, the sort dialog or a header sort, and then set back to -1.
        /// </summary>
        public int ColumnIndex = -1;
        public int RowIndex = -1;

        /// <summary>
        /// One-shot skip: when false, the next ShowTmpTable without a display controller leaves the
        /// grid unchanged and sets the flag back to true.
        /// </summary>
        public bool RefreshDataNeeded = true;

        /// <summary>
        /// When true, UpdateTree sorts the default view by the grouping fields while it builds
        /// nodes, so nodes are created in sorted order, and then clears that sort.
        /// </summary>
        public bool SortTreeView = false;

        /// <summary>
        /// When true, a node selection ends by selecting every grid row through SelectAllRows.
        /// </summary>
        public bool SelectAllRowsAfterTreeViewSelectionChanged = false;

        public bool initTransaction4Modless = false;

        public bool UniformatReader = false;

        public List<UniformatClasificationReader.UniformatEntry> UniformatEntries = null;
        public List<UniformatClasificationReader.CCSSEntry> CCSSEntries = null;

        /// <summary>
        /// Set by each Init from the active UI document; CreateTree reads categories from it, and
        /// modeless deletion opens its transaction on it.
        /// </summary>
        protected Document _document;
        public UIDocument _uidoc;

        /// <summary>
        /// Only handed to the display controller by ShowTmpTable.
        /// </summary>
        public Dictionary<string, int> _columnsWidths;

        public UniformatClasificationReader.Controls.TreeSearchText treeSearch = null;

        public bool isFlat = true;
        /// <summary>
        /// True only after the grouping dialog has been confirmed with OK and the tree rebuilt;
        /// reset to false each time the dialog opens.
        /// </summary>
        protected bool ConfigureGroupingOK = false;

        /// <summary>
        /// Full filter and current selection returned by the controller; the selection's fields
        /// become _groupFields and its groups are compared by GetNewlyAddedGroups.
        /// </summary>
        public DataSerializations.ElementFilter _filter = null;
        public ElementFilterSelected _filterSelected = null;

        /// <summary>
        /// Set by the grid's Sorted event and consumed, then reset, by the next column header
        /// click.
        /// </summary>
        private bool sorted = false;

        /// <summary>
        /// When set, the Change Value command calls this with the grid instead of showing the value
        /// dialog.
        /// </summary>
        public Func<System.Windows.Forms.DataGridView, bool> changeValueCustom = null;

        /// <summary>
        /// Snapshots taken by CollectUiData and replayed, then emptied, by SetUiData.
        /// </summary>
        private List<string> _sortTmp = new List<string>();
        public List<KeyValue> _rowFilterTmp = new List<KeyValue>();
        private List<DataGridViewCell> selected;
        /// <summary>
        /// When true, the next node selection that updates the row filter also empties
        /// RowFilterGrid and clears this flag.
        /// </summary>
        public bool _resetRowFilterGrid = false;

        /// <summary>
        /// Column that GetDataRowByUniformatCode compares with the requested code.
        /// </summary>
        public string Column_Code = UniformatClasificationReader.GlobalParameters.Column_Code;

        protected Autodesk.Revit.UI.UIApplication _uiApp;
        /// <summary>
        /// Supplies the grouping filter through GetFilter; Init, InitIntersection, the grouping
        /// dialog and the group queries all call it.
        /// </summary>
        public BidBrowserControler _controler;
        /// <summary>
        /// Rows attached to each tree node. In the field-grouped tree a row sits only under its
        /// deepest node, so showing a node means walking its whole subtree.
        /// </summary>
        public Dictionary<TreeNode, List<DataRow>> _treeRows;
        private Dictionary<DataRow, DataRow> _newOldRows;
        public List<string> _groupFields;
        /// <summary>
        /// Columns to show after the grouping columns; null means every source column that is not a
        /// grouping field.
        /// </summary>
        public List<string> _visibleColumns;

        /// <summary>
        /// True only while SelectAllRows calls SelectAll on the grid.
        /// </summary>
        public bool SelectingAllRows = false;

        /// <summary>
        /// Key elements of ElementsDictionary by integer id, filled by the longer Init overloads;
        /// when an id repeats, the first element is kept.
        /// </summary>
        public Dictionary<int, Element> mainInterferenceCheckElements = new Dictionary<int, Element>();

        /// <summary>
        /// Outside design mode the control localizes its texts and creates its maps. Grouping,
        /// export, draw and the grid menu stay disabled until an Init call enables them.
        /// </summary>
        public BidBrowserModify2()
        {
            InitializeComponent();

            try
            {
                // The draw-table button starts hidden; any failure while hiding it is ignored.
                if (buttonDrawTable != null)
                    buttonDrawTable.Visible = false;
            }
            catch
            { }

            if (!this.DesignMode)
            {
                Localization.SetControlsText(this);
                SetMenuItemsMultiLanguage();

                _treeRows = new Dictionary<TreeNode, List<DataRow>>();
                _newOldRows = new Dictionary<DataRow, DataRow>();
                _columnsWidths = new Dictionary<string, int>();

                buttonConfigureGrouping.Enabled = false;
                buttonExport2Excel.Enabled = false;
                buttonDrawTable.Enabled = false;
                cmGrid.Enabled = false;
            }
        }

        /// <summary>
        /// Sets each context-menu text from the localization table using the item's name as key;
        /// the Create Assembly item keeps its designer text.
        /// </summary>
        private void SetMenuItemsMultiLanguage()
        {
            menuItemDeleteRows.Text = Localization.GetString("menuItemDeleteRows");
            menuItemChangeValue.Text = Localization.GetString("menuItemChangeValue");
            menuItemSelectColumn.Text = Localization.GetString("menuItemSelectColumn");
            menuItemSort.Text = Localization.GetString("menuItemSort");
            menuItemFilterBySelectedData.Text = Localization.GetString("menuItemFilterBySelectedData");
            menuItemDistinctValues.Text = Localization.GetString("menuItemDistinctValues");
            menuItemRemoveFilter.Text = Localization.GetString("menuItemRemoveFilter");
            menuItemCopyToClipboard.Text = Localization.GetString("menuItemCopyToClipboard");
        }

        public void setRowCount()
        {
        }

        /// <summary>
        /// Distinct columns that own the selected cells. cmGrid_Opening uses the count to decide
        /// whether the single-column commands can be enabled.
        /// </summary>
        public List<DataGridViewColumn> GetSelectedColumns()
        {
            return dataGridView.SelectedCells.Cast<DataGridViewCell>()
                .Select(c => c.OwningColumn)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Common setup that every Init overload reaches after storing its own extra data; because
        /// it is virtual, a subclass override runs for all of them. Errors while reading the filter
        /// are swallowed, leaving _filter and the grouping fields as they were.
        /// </summary>
        public virtual void Init(Autodesk.Revit.UI.UIApplication uiApp, System.Data.DataTable dataTable, BidBrowserControler controler)
        {
            _dataTable = dataTable;
            _uiApp = uiApp;
            _controler = controler;

            _document = _uiApp.ActiveUIDocument.Document;
            // UIDocument wrapper around the active document; the tree code reads the project name
            // from it for the root node.
            _uidoc = new UIDocument(_document);

            try
            {
                // The controller returns both the filter and its current selection; the
                // selection's field list becomes the tree levels.
                _controler.GetFilter(out _filter, out _filterSelected);
                _groupFields = _filter.DeserializeSelected().Fields;
            }
            catch
            { }

            // The tree is built before the buttons and the grid menu are enabled; building it
            // selects a node and fills the grid.
            UpdateTree();

            buttonConfigureGrouping.Enabled = true;
            buttonExport2Excel.Enabled = true;
            buttonDrawTable.Enabled = true;
            cmGrid.Enabled = true;
        }

        /// <summary>
        /// Adds a visible-column list, so the grid shows grouping columns plus these columns only.
        /// </summary>
        public void Init(Autodesk.Revit.UI.UIApplication uiApp, System.Data.DataTable dataTable,
            List<string> visibleColumns, BidBrowserControler controler)
        {
            _visibleColumns = visibleColumns;
            Init(uiApp, dataTable, controler);
        }

        /// <summary>
        /// Also stores the element list and documents that FillMoreElementInfoIfNeeded needs when
        /// extra field groups must be added later.
        /// </summary>
        public void Init(Autodesk.Revit.UI.UIApplication uiApp, System.Data.DataTable dataTable,
            List<string> visibleColumns, BidBrowserControler controler,
            List<ElementInfoCS> elements, List<Document> allDocuments)
        {
            _allDocuments = allDocuments;
            _elements = elements;
            _visibleColumns = visibleColumns;
            Init(uiApp, dataTable, controler);
        }

        /// <summary>
        /// Full setup for the dependence tree: stores the related-element dictionary, the
        /// element-to-space map and the interference run manager, indexes the key elements, and
        /// then runs the common Init.
        /// </summary>
        public void Init(Autodesk.Revit.UI.UIApplication uiApp, System.Data.DataTable dataTable,
            List<string> visibleColumns, BidBrowserControler controler,
            List<ElementInfoCS> elements,
            Dictionary<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> elementsDictionary,
            List<Document> allDocuments,
            Dictionary<int, int> elementSpaceDictionary,
            BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun.IInterferenceRun InterferenceRunManager)
        {
            _allDocuments = allDocuments;
            _elements = elements;
            ElementsDictionary = elementsDictionary;
            this.elementSpaceDictionary = elementSpaceDictionary;
            this.InterferenceRunManager = InterferenceRunManager;

            // Registers each key element by integer id. An id that repeats keeps the first
            // element, and a key whose id cannot be read is skipped by the catch.
            if (ElementsDictionary != null && ElementsDictionary.Count > 0)
            {
                if (mainInterferenceCheckElements == null)
                    mainInterferenceCheckElements = new Dictionary<int, Element>();

                foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> dat in ElementsDictionary)
                {
                    try
                    {
                        if (dat.Key.Id != null && !mainInterferenceCheckElements.ContainsKey(dat.Key.Id.IntegerValue))
                            mainInterferenceCheckElements.Add(dat.Key.Id.IntegerValue, dat.Key);
                    }
                    catch
                    { }
                }
            }

            _visibleColumns = visibleColumns;
            Init(uiApp, dataTable, controler);
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="visibleColumns"></param>
        /// <param name="controler"></param>
        public void InitIntersection(Autodesk.Revit.UI.UIApplication uiApp, System.Data.DataTable dataTable,
            List<string> visibleColumns, BidBrowserControler controler,
            Autodesk.Revit.DB.Document currentDocument, List<BelveTra.ElementExtentions.DocumentInfo> SelectedLinkedDocumentInformationData,
            Dictionary<Autodesk.Revit.DB.Element,
            List<Autodesk.Revit.DB.Element>> elementsDictionary, 
            Dictionary<int, int> elementSpaceDictionary,
            Common.InterferenceCheck.WithTable.IInterferenceRun InterferenceRunManager, Modify3.Interfaces.ITreeViewController treeViewController = null)
        {
            // Sets all state itself instead of calling Init. Errors while reading the filter are
            // not caught here, and a tree controller and a display controller are installed before
            // UpdateTree, so UpdateTree forwards to the controller.
            this.SelectedLinkedDocumentInformationData = SelectedLinkedDocumentInformationData;

            _visibleColumns = visibleColumns;
            _dataTable = dataTable;
            _uiApp = uiApp;
            _controler = controler;
            ElementsDictionary = elementsDictionary;
            this.elementSpaceDictionary = elementSpaceDictionary;
            this.InterferenceRunManagerTable = InterferenceRunManager;

            // Same key-element indexing as the full Init overload: first element per id wins, and
            // unreadable keys are skipped.
            if (ElementsDictionary != null && ElementsDictionary.Count > 0)
            {
                if (mainInterferenceCheckElements == null)
                    mainInterferenceCheckElements = new Dictionary<int, Element>();

                foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> dat in ElementsDictionary)
                {
                    try
                    {
                        if (dat.Key.Id != null && !mainInterferenceCheckElements.ContainsKey(dat.Key.Id.IntegerValue))
                            mainInterferenceCheckElements.Add(dat.Key.Id.IntegerValue, dat.Key);
                    }
                    catch
                    { }
                }
            }

            _document = _uiApp.ActiveUIDocument.Document;
            _uidoc = new UIDocument(_document);

            _controler.GetFilter(out _filter, out _filterSelected);
            _groupFields = _filter.DeserializeSelected().Fields;

            buttonConfigureGrouping.Enabled = true;
            buttonExport2Excel.Enabled = true;
            buttonDrawTable.Enabled = true;
            cmGrid.Enabled = true;

            // Without a given controller, a SprinklerSystemIntersectTreeViewController linked to
            // this browser is created. A given controller of that type is linked back; any other
            // type is cast to the reverse-space controller, and if that cast yields null, the
            // assignment throws and the catch installs the default controller.
            if (treeViewController == null)
                this.treeViewController = new Common.InterferenceCheck.WithTable.SprinklerSystemIntersectTreeViewController() { bidBrowser = this };
            else
            {
                try
                {
                    if (treeViewController is Common.InterferenceCheck.WithTable.SprinklerSystemIntersectTreeViewController)
                    {
                        Common.InterferenceCheck.WithTable.SprinklerSystemIntersectTreeViewController c = treeViewController as Common.InterferenceCheck.WithTable.SprinklerSystemIntersectTreeViewController;
                        c.bidBrowser = this;
                        this.treeViewController = c;
                    }
                    else
                    {
                        Common.InterferenceCheck.WithTable.SprinklerSystemIntersectTreeView_ReverseSpace_Controller c = treeViewController as Common.InterferenceCheck.WithTable.SprinklerSystemIntersectTreeView_ReverseSpace_Controller;
                        c.bidBrowser = this;
                        this.treeViewController = c;
                    }
                }
                catch
                {
                    this.treeViewController = new Common.InterferenceCheck.WithTable.SprinklerSystemIntersectTreeViewController() { bidBrowser = this };
                }
            }

            // From here on, GetTmpTable, ShowTmpTable and the row order in ViewGridRows follow
            // this display controller.
            IDislapayDataTable tableController = new ShowDataTableOpenings();
            _displayDTController = tableController;

            UpdateTree();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted DataTable.Select literal; for
        /// example a'b becomes a''b. A null value stays null, which makes the literal empty.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Walks ElementRelations in order and stops at the first relation whose ElementID equals
        /// the given id. It returns the rows of dt whose UNIQUE_ID equals that relation's
        /// JoinsToElementID, and an empty list when no relation matches.
        /// </summary>
        public List<DataRow> GetRelatedRows(string UniqueId, System.Data.DataTable dt)
        {
            List<DataRow> retValue = new List<DataRow>();

            foreach (DataRow drRel in this.ElementRelations.Rows)
            {
                if (UniqueId == drRel["ElementID"].ToString())// UNIQUE_ID
                {
                    var rows = dt.AsEnumerable() // DataTable
                        .Where(myRow => myRow.Field<string>("UNIQUE_ID") == drRel["JoinsToElementID"].ToString());// UNIQUE_ID
                    return rows.ToList();
                }
            }
            return retValue;
        }

        /// <summary>
        /// Unlike GetRelatedRows, this uses every relation with the given ElementID and collects
        /// the matching rows of each, so a row reached through two relations appears twice. dt is
        /// never reassigned.
        /// </summary>
        public List<DataRow> GetRelatedRowsInterference(string UniqueId, ref  DataTable dt)
        {
            List<DataRow> retValue = new List<DataRow>();

            string criteria = "[ElementID] = '" + EscapeFilterValue(UniqueId) + "'";
            DataRow[] founds = this.ElementRelations.Select(criteria);
            foreach(DataRow drRel in founds)
            {
                var rows = dt.AsEnumerable() // DataTable
                    .Where(myRow => myRow.Field<string>("UNIQUE_ID") == drRel["JoinsToElementID"].ToString());// UNIQUE_ID
                if (rows != null)
                {
                    foreach (DataRow r in rows)
                    {
                        retValue.Add(r);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// For each id, removes its relations where it is on the ElementID side and its rows in
        /// AdditionalInfo. Relations that name it only as JoinsToElementID stay. Each failed select
        /// or remove is ignored.
        /// </summary>
        public void RemoveRowsFromRelatedElement(System.Collections.Generic.HashSet<string> ElementsID)
        {
            foreach (string uid in ElementsID)
            {
                string criteria = "[ElementID] = '" + EscapeFilterValue(uid) + "'";
                DataRow[] founds = null;

                try
                {
                    founds = this.ElementRelations.Select(criteria);
                }
                catch { }

                if (founds != null && founds.Count() > 0)
                {
                    foreach (DataRow dr in founds)
                    {
                        try
                        {
                            this.ElementRelations.Rows.Remove(dr);
                        }
                        catch { }
                    }
                }

                try
                {
                    criteria = "[UNIQUE_ID] = '" + EscapeFilterValue(uid) + "'";
                    founds = AdditionalInfo.Select(criteria);

                    if (founds != null && founds.Count() > 0)
                    {
                        foreach (DataRow dr in founds)
                        {
                            try
                            {
                                AdditionalInfo.Rows.Remove(dr);
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Mirror of GetRelatedRowsInterference: finds relations that name the id as
        /// JoinsToElementID and returns the rows whose UNIQUE_ID is the relation's ElementID.
        /// </summary>
        public List<DataRow> GetRelatedRowsInterferenceReverse(string UniqueId, ref DataTable dt) // reverse trazi u JoinsToElementID row na ElementID
        {
            List<DataRow> retValue = new List<DataRow>();

            string criteria = "[JoinsToElementID] = '" + EscapeFilterValue(UniqueId) + "'";
            DataRow[] founds = this.ElementRelations.Select(criteria);
            foreach (DataRow drRel in founds)
            {
                var rows = dt.AsEnumerable() // DataTable
                    .Where(myRow => myRow.Field<string>("UNIQUE_ID") == drRel["ElementID"].ToString());
                if (rows != null)
                {
                    foreach (DataRow r in rows)
                    {
                        retValue.Add(r);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Linear scan that returns the first row whose UNIQUE_ID text equals the id, or null. Rows
        /// whose value cannot be read are skipped.
        /// </summary>
        public DataRow GetDataRowUniqueID(
            System.Data.DataTable dt, string UniqueId)
        {
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    if (dr["UNIQUE_ID"].ToString() == UniqueId)
                        return dr;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Returns the first row whose UNIQUE_ID string equals the id, or null. Any error, for
        /// example a UNIQUE_ID column that is not of type string, also gives null.
        /// </summary>
        public DataRow GetRowByUNIQUEID(string UniqueId, ref System.Data.DataTable dt)
        {
            DataRow foundRow = null;
            try
            {
                foundRow = null;
                var rows = dt.AsEnumerable() // DataTable
                    .Where(myRow => myRow.Field<string>("UNIQUE_ID") == UniqueId);// UNIQUE_ID
                if (rows != null)
                {
                    foreach (DataRow dr in rows)
                    {
                        foundRow = dr;
                        break;
                    }
                }

                return foundRow;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks for a relation with the id on the ElementID side, then on the JoinsToElementID
        /// side. It takes the first relation's ElementID, finds its AdditionalInfo row and returns
        /// the element with that row's SpatialElementId from the active document, if it is a
        /// SpatialElement. Any miss or error gives null.
        /// </summary>
        public Autodesk.Revit.DB.SpatialElement GetSpatialElementFromReletions(string uid)
        {
            try
            {
                List<DataRow> retValue = new List<DataRow>();

                string criteria = "[ElementID] = '" + EscapeFilterValue(uid) + "'";
                DataRow[] founds = this.ElementRelations.Select(criteria);
                if (founds == null || (founds != null && founds.Count() == 0))
                {
                    criteria = "[JoinsToElementID] = '" + EscapeFilterValue(uid) + "'";
                    founds = this.ElementRelations.Select(criteria);
                }
                if (founds == null || (founds != null && founds.Count() == 0))
                    return null;

                criteria = "[UNIQUE_ID] = '" + EscapeFilterValue(founds[0]["ElementID"]?.ToString()) + "'";
                founds = this.AdditionalInfo.Select(criteria);
                if (founds == null || (founds != null && founds.Count() == 0))
                    return null;

                // The int cast requires SpatialElementId to be stored as an int; any other type
                // throws and is turned into null by the catch.
                return ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, (int)founds[0]["SpatialElementId"]) as Autodesk.Revit.DB.SpatialElement;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Element with this id in the active document if it is a SpatialElement; otherwise, or on
        /// any error, null.
        /// </summary>
        public Autodesk.Revit.DB.SpatialElement GetSpatialElement(int spatialId)
        {
            try
            {
                return ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, spatialId) as Autodesk.Revit.DB.SpatialElement;
            }
            catch
            {
                return null;
            }
        }

        public System.Windows.Forms.CheckBox CheckBoxInverseTreeDependence
        {
            get { return _checkBoxInverseTreeDependence; }
            set { _checkBoxInverseTreeDependence = value; }
        }

        /// <summary>
        /// Created on first access, so callers never see null.
        /// </summary>
        public static Dictionary<string, bool> SelectedClashDepenedence
        {
            get
            {
                if (_selectedClashDepenedence == null)
                    _selectedClashDepenedence = new Dictionary<string, bool>();

                return _selectedClashDepenedence;
            }
        }

        /// <summary>
        /// Stored checkbox state for the current component name. It defaults to true when there is
        /// no entry or the lookup fails, so the clash view is the initial choice.
        /// </summary>
        public bool GetClashDepenedenceSessionValue()
        {
            try
            {
                string name = BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName();
                if (SelectedClashDepenedence.ContainsKey(name))
                {
                    return SelectedClashDepenedence[name];
                }
            }
            catch
            { }

            return true;
        }

        /// <summary>
        /// Stores the checkbox state under the current component name, replacing any earlier value.
        /// When the checkbox has not been created, the null access is caught and nothing is stored.
        /// </summary>
        public void SetClashDepenedenceSessionValue()
        {
            try
            {
                string name = BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName();
                if (SelectedClashDepenedence.ContainsKey(name))
                {
                    SelectedClashDepenedence[name] = _checkBoxInverseTreeDependence.Checked;
                }
                else
                {
                    SelectedClashDepenedence.Add(name, _checkBoxInverseTreeDependence.Checked);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Adds the checkbox below the grouping button with the state stored for this component.
        /// Toggling it rebuilds the tree in the other direction. Once it exists, UpdateTree also
        /// reads it when building the tree.
        /// </summary>
        public void CreateSwitchForInterferenceCheckTreeManagement()
        {
            try
            {
                this._checkBoxInverseTreeDependence = new System.Windows.Forms.CheckBox();
                this._checkBoxInverseTreeDependence.Name = "checkBoxInverseTreeDependence";
                this._checkBoxInverseTreeDependence.Text = Localization.GetString("checkBoxClashDepenedence");
                this._checkBoxInverseTreeDependence.Checked = GetClashDepenedenceSessionValue();
                this._checkBoxInverseTreeDependence.AutoSize = true;
                this._checkBoxInverseTreeDependence.CheckedChanged += new EventHandler(checkBoxInverseTreeDependence_CheckedChanged);

                tableLayoutPanelGrouping.AutoSize = true;
                tableLayoutPanelGrouping.Controls.Add(this._checkBoxInverseTreeDependence);
            }
            catch
            { }
        }

        /// <summary>
        /// Checked shows the clash view, in which related elements are parents of the elements that
        /// list them; unchecked shows each key element with its related elements below it.
        /// </summary>
        private void checkBoxInverseTreeDependence_CheckedChanged(object sender, EventArgs e)
        {
            if (_checkBoxInverseTreeDependence != null)
            {
                if (_checkBoxInverseTreeDependence.Checked)
                    CreateTreeByDocumentCategoryClashElementElement();
                else
                    CreateTreeByDocumentCategoryElementDependence();
            }
        }

        /// <summary>
        /// When no key element can be placed in a space, the fill returns null and the current tree
        /// is left untouched.
        /// </summary>
        void CreateTreeByDocumentCategoryClashElementElement()
        {
            Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>> ElementsDictionaryCategory = FillElementsDictionaryWithSpatialeCategoryClashDependence();

            if (ElementsDictionaryCategory != null && ElementsDictionaryCategory.Count > 0)
                CreateTree(ElementsDictionaryCategory);
        }

        /// <summary>
        /// Inverts ElementsDictionary. Each key's space comes from elementSpaceDictionary when it
        /// holds the key's id, otherwise from the element; keys with no space or no related
        /// elements are dropped. Example: key A in room 5 related to B and C, and key D in room 5
        /// related to B, give {5: {B: [A, D], C: [A]}}.
        /// </summary>
        Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>> FillElementsDictionaryWithSpatialeCategoryClashDependence()
        {
            //ova metoda nece da zakaci elemente what are not in any spatial

            Dictionary<int, Autodesk.Revit.DB.Element> idElementDict = new Dictionary<int, Autodesk.Revit.DB.Element>();
            // First pass: id-to-element lookup covering every key that has related elements, plus
            // all of those related elements, so later passes can resolve ids back to elements.
            foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> dat in ElementsDictionary)
            {
                try
                {
                    if (dat.Key.Id != null && dat.Value != null && dat.Value.Count > 0)
                    {
                        if (!idElementDict.ContainsKey(dat.Key.Id.IntegerValue))
                            idElementDict.Add(dat.Key.Id.IntegerValue, dat.Key);
                        foreach (Element e in dat.Value)
                        {
                            try
                            {
                                if (!idElementDict.ContainsKey(e.Id.IntegerValue))
                                    idElementDict.Add(e.Id.IntegerValue, e);
                            }
                            catch { }
                        }
                    }
                }
                catch
                { }
            }

            // Second pass: for each related element id, the ids of every key element that lists
            // it.
            Dictionary<int, List<int>> elementElementDict = new Dictionary<int, List<int>>();
            foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> dat in ElementsDictionary)
            {
                try
                {
                    if (dat.Key.Id != null && dat.Value != null && dat.Value.Count > 0)
                    {
                        foreach (Element e in dat.Value)
                        {
                            try
                            {
                                if (!elementElementDict.ContainsKey(e.Id.IntegerValue))
                                    elementElementDict.Add(e.Id.IntegerValue, new List<int>() { dat.Key.Id.IntegerValue });
                                else
                                    elementElementDict[e.Id.IntegerValue].Add(dat.Key.Id.IntegerValue);
                            }
                            catch
                            { }
                        }
                    }
                }
                catch
                { }
            }

            // Third pass: the same inversion as the second, but split by the space of the key
            // element.
            Dictionary<int, Dictionary<int, List<int>>> ElementsDictionaryDependence = new Dictionary<int, Dictionary<int, List<int>>>();
            foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> dat in ElementsDictionary)
            {
                try
                {
                    if (dat.Key.Id != null && dat.Value != null && dat.Value.Count > 0)
                    {
                        SpatialElement spatialElem = ElementInfoCS.GetSpatialElement(dat.Key, false);
                        if (elementSpaceDictionary != null && elementSpaceDictionary.Count > 0 && elementSpaceDictionary.ContainsKey(dat.Key.Id.IntegerValue))
                        {
                            try
                            {
                                spatialElem = ElementUtils.CollectorUtils.GetElement(dat.Key.Document, elementSpaceDictionary[dat.Key.Id.IntegerValue]) as Autodesk.Revit.DB.SpatialElement;
                            }
                            catch { }
                        }

                        if (spatialElem != null)
                        {
                            int spatilId = spatialElem.Id.IntegerValue;

                            foreach (Element e in dat.Value)
                            {
                                try
                                {
                                    if (!ElementsDictionaryDependence.ContainsKey(spatilId))
                                        ElementsDictionaryDependence.Add(spatilId, new Dictionary<int, List<int>>());
                                    if (!ElementsDictionaryDependence[spatilId].ContainsKey(e.Id.IntegerValue))
                                    {
                                        ElementsDictionaryDependence[spatilId].Add(e.Id.IntegerValue, new List<int>() { dat.Key.Id.IntegerValue });
                                    }
                                    else
                                    {
                                        ElementsDictionaryDependence[spatilId][e.Id.IntegerValue].Add(dat.Key.Id.IntegerValue);
                                    }
                                }
                                catch
                                { }
                            }
                        }
                    }
                }
                catch
                { }
            }

            // Null when no key element could be placed in a space; both callers then skip the
            // rebuild.
            if (ElementsDictionaryDependence != null && ElementsDictionaryDependence.Count > 0)
            {
                return FillElementsDictionaryWithSpatialeCategoryDependence(ElementsDictionaryDependence, idElementDict);
            }
            else
                return null;
        }

        /// <summary>
        /// Turns space, then related id, then key ids into space, then category of the related
        /// element, then related element, then key elements. An id that is missing from
        /// idElementDict throws inside the try, and only that entry is dropped.
        /// </summary>
        Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>> FillElementsDictionaryWithSpatialeCategoryDependence(Dictionary<int, Dictionary<int, List<int>>> spaceElementElements, Dictionary<int, Autodesk.Revit.DB.Element> idElementDict)
        {
            //ova mteoda nece da zakaci elemente what are not in any spatial
            Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>> ElementsDictionaryCategory = new Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>>();
            if (spaceElementElements != null && spaceElementElements.Count > 0 && idElementDict != null && idElementDict.Count > 0)
            {
                foreach (KeyValuePair<int, Dictionary<int, List<int>>> dat in spaceElementElements)
                {
                    try
                    {
                        if (dat.Value != null && dat.Value.Count > 0)
                        {
                            int spatialId = dat.Key;

                            if (!ElementsDictionaryCategory.ContainsKey(spatialId))
                                ElementsDictionaryCategory.Add(spatialId, new Dictionary<int, Dictionary<Element, List<Element>>>());

                            foreach (KeyValuePair<int, List<int>> elemelement in dat.Value)
                            {
                                try
                                {
                                    if (elemelement.Value != null && elemelement.Value.Count > 0)
                                    {
                                        int catId = idElementDict[elemelement.Key].Category.Id.IntegerValue;

                                        if (!ElementsDictionaryCategory[spatialId].ContainsKey(catId))
                                            ElementsDictionaryCategory[spatialId].Add(catId, new Dictionary<Element, List<Element>>());

                                        List<Element> relatedElements = new List<Element>();
                                        foreach (int e in elemelement.Value)
                                        {
                                            relatedElements.Add(idElementDict[e]);
                                        }
                                        // Within one space each related id appears once, so
                                        // normally a new entry is added; an existing entry has the
                                        // key elements appended.
                                        if (!ElementsDictionaryCategory[spatialId][catId].ContainsKey(idElementDict[elemelement.Key]))
                                            ElementsDictionaryCategory[spatialId][catId].Add(idElementDict[elemelement.Key], relatedElements);
                                        else
                                            ElementsDictionaryCategory[spatialId][catId][idElementDict[elemelement.Key]].AddRange(relatedElements);
                                    }
                                }
                                catch
                                { }
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            return ElementsDictionaryCategory;
        }

        private void CreateTreeByDocumentCategoryElementDependence()
        {
            Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>> ElementsDictionaryCategory = FillElementsDictionaryWithSpatialeCategoryDependence(ElementsDictionary);

            if (ElementsDictionaryCategory != null && ElementsDictionaryCategory.Count > 0)
                CreateTree(ElementsDictionaryCategory);
        }

        /// <summary>
        /// Groups key elements by space, then by category id. A key with no spatial element goes
        /// under emptySpatialElementId unless elementSpaceDictionary has an entry for it. Keys
        /// without a category are skipped, and each related list is stored as is. Example: wall W
        /// in room 7 gives {7: {category of W: {W: related list of W}}}.
        /// </summary>
        private Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>> FillElementsDictionaryWithSpatialeCategoryDependence(Dictionary<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> elementsDictionary)
        {
            Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>> ElementsDictionaryCategory = new Dictionary<int, Dictionary<int, Dictionary<Element, List<Element>>>>();

            if (elementsDictionary != null && elementsDictionary.Count > 0)
            {
                foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> dat in elementsDictionary)
                {
                    try
                    {
                        if (dat.Key.Id != null && dat.Key.Category != null && dat.Key.Category.Id != null)
                        {
                            Autodesk.Revit.DB.SpatialElement spatialElem = ElementInfoCS.GetSpatialElement(dat.Key, false);

                            int spatilId = this.emptySpatialElementId;
                            if (spatialElem != null)
                                spatilId = spatialElem.Id.IntegerValue;

                            if (elementSpaceDictionary != null && elementSpaceDictionary.Count > 0 && elementSpaceDictionary.ContainsKey(dat.Key.Id.IntegerValue))
                            {
                                try
                                {
                                    // The map's space id replaces the one found from the element,
                                    // including the empty-space key.
                                    spatilId = elementSpaceDictionary[dat.Key.Id.IntegerValue];
                                }
                                catch { }
                            }

                            int catCode = dat.Key.Category.Id.IntegerValue;

                            if (!ElementsDictionaryCategory.ContainsKey(spatilId))
                            {
                                ElementsDictionaryCategory.Add(spatilId, new Dictionary<int, Dictionary<Element, List<Element>>>());
                            }

                            if (!ElementsDictionaryCategory[spatilId].ContainsKey(catCode))
                            {
                                ElementsDictionaryCategory[spatilId].Add(catCode, new Dictionary<Element, List<Element>>());
                            }

                            if (!ElementsDictionaryCategory[spatilId][catCode].ContainsKey(dat.Key))
                            {
                                ElementsDictionaryCategory[spatilId][catCode].Add(dat.Key, dat.Value);
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            return ElementsDictionaryCategory;
        }

        /// <summary>
        /// Adds one top-level node per key element that has a row in the source table, coloured red
        /// when it has related elements, with a child for each related element that has a row. The
        /// tree is not cleared first.
        /// </summary>
        private void CreateTreeByElementDependence()
        {
            foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> dat in ElementsDictionary)
            {
                if (dat.Key != null && dat.Key.Id != null)
                {
                    DataRow fieldData = GetDataRowByElementId(dat.Key.Id.IntegerValue);
                    if (fieldData != null)
                    {
                        string family = string.Empty;
                        string type = string.Empty;
                        string typeName = string.Empty;
                        Autodesk.Revit.DB.Mechanical.Space space = null;
                        BelveTra.ElementUtils.ElementInfoUtils.GetFamilyAndTypeInfo(dat.Key, ref family, ref type, ref typeName, ref space, false);
                        // Node text is the type name followed by the element id; the node's row
                        // list gets the element's source row.
                        TreeNode node = treeView.Nodes.Add(typeName + ";  ID : " + dat.Key.Id.IntegerValue);
                        if (!_treeRows.ContainsKey(node))
                        {
                            _treeRows.Add(node, new List<DataRow>());
                        }
                        _treeRows[node].Add(fieldData);

                        if (dat.Value != null && dat.Value.Count > 0)
                        {
                            node.ForeColor = System.Drawing.Color.Red;
                            foreach (Autodesk.Revit.DB.Element e in dat.Value)
                            {
                                // A related element with the key element's own id is not listed
                                // under itself.
                                if (e != null && e.Id != null && e.Id.IntegerValue != dat.Key.Id.IntegerValue)
                                {
                                    fieldData = GetDataRowByElementId(e.Id.IntegerValue);
                                    if (fieldData != null)
                                    {
                                        family = string.Empty;
                                        type = string.Empty;
                                        typeName = string.Empty;
                                        space = null;
                                        BelveTra.ElementUtils.ElementInfoUtils.GetFamilyAndTypeInfo(e, ref family, ref type, ref typeName, ref space, false);
                                        TreeNode subnode = new TreeNode(typeName + ";  ID : " + e.Id.IntegerValue);
                                        node.Nodes.Add(subnode);

                                        if (!_treeRows.ContainsKey(subnode))
                                        {
                                            _treeRows.Add(subnode, new List<DataRow>());
                                        }
                                        _treeRows[subnode].Add(fieldData);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the node-to-row map and the tree, then builds root, space, category, element and
        /// related-element levels. Elements without a row in the source table get no node, yet they
        /// still count towards showing their space.
        /// </summary>
        private void CreateTree(
            Dictionary<int, // spatial element, RoomId
            Dictionary<int,
            Dictionary<Element, List<Element>>>> ElementsDictionaryCategory)
        {
            _treeRows.Clear();
            treeView.Nodes.Clear();

            TreeNode rootNode = null;
            // The root node shows the project name when there is one, otherwise the localized
            // document caption.
            if (_uidoc != null && _uidoc.Document != null && _uidoc.Document.ProjectInformation != null &&
                !String.IsNullOrEmpty(_uidoc.Document.ProjectInformation.Name))
            {
                rootNode = treeView.Nodes.Add(_uidoc.Document.ProjectInformation.Name);
            }
            else
            {
                rootNode = treeView.Nodes.Add(Localization.GetString("globalCaptionDocument"));
            }

            Autodesk.Revit.DB.Categories c = _document.Settings.Categories;

            foreach (KeyValuePair<int, Dictionary<int, Dictionary<Element, List<Element>>>> dat in ElementsDictionaryCategory)
            {
                Element space = ElementUtils.CollectorUtils.GetElement(_document, dat.Key);
                // A space key is shown only if it resolves to a SpatialElement, or if it is the
                // empty-space key and no element is found for it.
                if ((space != null && space is Autodesk.Revit.DB.SpatialElement) || (space == null && dat.Key == emptySpatialElementId))
                {
                    bool isAccepted = false;
                    TreeNode spacenode = null;
                    if (space != null)
                    {
                        // Room name parameter value, or the empty caption when the parameter is
                        // missing or blank. Example node text: Rooms Name : Office.
                        string spaceName = BelveTra.Revit.Extentions.Utilities.TranslationUtilities.GetMessageText("globalCaptionEmptyPlus");
                        Autodesk.Revit.DB.Parameter p = ElementUtils.ParameterUtilsAc.GetParameter(space, Autodesk.Revit.DB.BuiltInParameter.ROOM_NAME);
                        if (p != null)
                        {
                            if (p.HasValue)
                            {
                                string s = p.AsString();
                                if (!String.IsNullOrEmpty(s))
                                    spaceName = s;
                            }
                        }

                        spacenode = new TreeNode(space.Category.Name + " " + p.Definition.Name + " : " + spaceName);
                    }
                    else
                    {
                        spacenode = new TreeNode(BelveTra.Revit.Extentions.Utilities.TranslationUtilities.GetMessageText("globalCaptionEmptyPlus"));
                    }

                    TreeNode categorynode = null;
                    foreach (KeyValuePair<int, Dictionary<Element, List<Element>>> cat_dat in dat.Value)
                    {
                        // The category is looked up by casting the stored category id to
                        // BuiltInCategory; a null result skips this category.
                        Category cat = c.get_Item((BuiltInCategory)cat_dat.Key);
                        if (cat != null)
                        {
                            string catName = BelveTra.Revit.Extentions.Utilities.TranslationUtilities.GetMessageText("globalCaptionEmptyPlus");
                            if (!String.IsNullOrEmpty(cat.Name))
                                catName = cat.Name;
                            categorynode = new TreeNode(catName);

                            foreach (KeyValuePair<Autodesk.Revit.DB.Element, List<Autodesk.Revit.DB.Element>> cat_cat_dat in cat_dat.Value)
                            {
                                if (cat_cat_dat.Key != null && cat_cat_dat.Key.Id != null &&
                                    cat_cat_dat.Value != null && cat_cat_dat.Value.Count > 0)
                                {
                                    // isAccepted is set per space as soon as any element in it has
                                    // related elements. From then on, category nodes of that space
                                    // are attached and the space node is added to the root.
                                    isAccepted = true;

                                    DataRow fieldData = GetDataRowByElementId(cat_cat_dat.Key.Id.IntegerValue);
                                    if (fieldData != null)
                                    {
                                        string family = string.Empty;
                                        string type = string.Empty;
                                        string typeName = string.Empty;
                                        Autodesk.Revit.DB.Mechanical.Space space2 = null;
                                        BelveTra.ElementUtils.ElementInfoUtils.GetFamilyAndTypeInfo(cat_cat_dat.Key, ref family, ref type, ref typeName, ref space2, false);
                                        TreeNode node = new TreeNode(typeName + ";  ID : " + cat_cat_dat.Key.Id.IntegerValue);
                                        categorynode.Nodes.Add(node);
                                        if (!_treeRows.ContainsKey(node))
                                        {
                                            _treeRows.Add(node, new List<DataRow>());
                                        }
                                        _treeRows[node].Add(fieldData);

                                        if (cat_cat_dat.Value != null && cat_cat_dat.Value.Count > 0)
                                        {
                                            node.ForeColor = System.Drawing.Color.Red;

                                            foreach (Autodesk.Revit.DB.Element e in cat_cat_dat.Value)
                                            {
                                                // A related element equal to its key element gets no
                                                // child node.
                                                if (e != null && e.Id != null && e.Id.IntegerValue != cat_cat_dat.Key.Id.IntegerValue)
                                                {
                                                    fieldData = GetDataRowByElementId(e.Id.IntegerValue);
                                                    if (fieldData != null)
                                                    {
                                                        family = string.Empty;
                                                        type = string.Empty;
                                                        typeName = string.Empty;
                                                        space2 = null;
                                                        BelveTra.ElementUtils.ElementInfoUtils.GetFamilyAndTypeInfo(e, ref family, ref type, ref typeName, ref space2, false);
                                                        TreeNode subnode = new TreeNode(typeName + ";  ID : " + e.Id.IntegerValue);
                                                        node.Nodes.Add(subnode);
                                                        if (!_treeRows.ContainsKey(subnode))
                                                        {
                                                            _treeRows.Add(subnode, new List<DataRow>());
                                                        }
                                                        _treeRows[subnode].Add(fieldData);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (isAccepted)
                        {
                            spacenode.Nodes.Add(categorynode);
                        }
                    }
                    if (isAccepted)
                    {
                        rootNode.Nodes.Add(spacenode);
                    }
                }
            }

            // Expands the root, its children and their children, then selects the root, which
            // raises AfterSelect and fills the grid with every row below it.
            if (treeView.Nodes != null && treeView.Nodes.Count > 0)
            {
                treeView.Nodes[0].Expand();

                if (treeView.Nodes[0].Nodes != null && treeView.Nodes[0].Nodes.Count > 0)
                {
                    foreach (TreeNode dat in treeView.Nodes[0].Nodes)
                    {
                        dat.Expand();
                        if (dat.Nodes != null && dat.Nodes.Count > 0)
                        {
                            foreach (TreeNode childNode in dat.Nodes)
                            {
                                childNode.Expand();
                            }
                        }
                    }
                }
                treeView.SelectedNode = treeView.Nodes[0];
            }
        }

        /// <summary>
        /// Removes rows whose Id is in the set from the source table and commits the change, then
        /// removes matching grid rows. The tree is not rebuilt, but ViewGridRows skips rows that
        /// have been detached this way.
        /// </summary>
        public void RemoveElementsFromDataTableTreeView(System.Collections.Generic.HashSet<int> ElementIdsForRemove)
        {
            if(ElementIdsForRemove != null && ElementIdsForRemove.Count > 0)
            {
                System.Collections.Generic.HashSet<DataRow> forRemove = new System.Collections.Generic.HashSet<DataRow>();
                foreach (DataRow hhh in this._dataTable.Rows)
                {
                    // The cast requires the Id column to hold boxed ints.
                    if (ElementIdsForRemove.Contains((int)hhh["Id"]) && !forRemove.Contains(hhh))
                        forRemove.Add(hhh);
                }
                if(forRemove != null &&  forRemove.Count > 0)
                {
                    foreach (DataRow hhh in forRemove)
                    {
                        this._dataTable.Rows.Remove(hhh);
                    }
                    this._dataTable.AcceptChanges();
                }

                // Grid removal runs separately, so a failure here does not undo the table removal;
                // errors are ignored.
                try
                {
                    System.Collections.Generic.HashSet<System.Windows.Forms.DataGridViewRow> forRemove2 = new System.Collections.Generic.HashSet<DataGridViewRow>();
                    foreach (System.Windows.Forms.DataGridViewRow hhh in this.dataGridView.Rows)
                    {
                        if (ElementIdsForRemove.Contains((int)hhh.Cells["Id"].Value) && !forRemove2.Contains(hhh))
                            forRemove2.Add(hhh);
                    }

                    if (forRemove2 != null && forRemove2.Count > 0)
                    {
                        foreach (System.Windows.Forms.DataGridViewRow hhh2 in forRemove2)
                        {
                            this.dataGridView.Rows.Remove(hhh2);
                        }
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Merges every source row into the existing tree without clearing it, creating only
        /// missing nodes. A row already attached to its node is not added again, so calling this
        /// after rows were appended adds just the new ones. Example: grouping [Level, Type] and row
        /// (L1, A) go under root &gt; L1 &gt; A.
        /// </summary>
        public void AddNewDataRowentryToTreeView()
        {
            treeView.BeginUpdate();

            System.Windows.Forms.TreeNode root = null;
            // The root is created only when the tree is empty; otherwise the first top-level node
            // is used.
            if (treeView.Nodes == null || treeView.Nodes.Count == 0)
            {
                if (_uidoc != null && _uidoc.Document != null && _uidoc.Document.ProjectInformation != null &&
                    !String.IsNullOrEmpty(_uidoc.Document.ProjectInformation.Name))
                {
                    root = treeView.Nodes.Add(_uidoc.Document.ProjectInformation.Name);
                }
                else
                {
                    root = treeView.Nodes.Add(Localization.GetString("globalCaptionDocument"));
                }
            }
            else
            {
                root = treeView.Nodes[0];
            }

            foreach (DataRow r in this._dataTable.Rows)
            {
                DataRow row = r;
                TreeNode node = root;

                foreach (string f in _groupFields)
                {
                    if (!_dataTable.Columns.Contains(f)) continue;
                    object o = row[f];
                    TreeNode n = null;

                    foreach (TreeNode tn in node.Nodes)
                    {
                        BidBrowserTreeViewTag tag = tn.Tag as BidBrowserTreeViewTag;
                        // Values are compared with Equals on the stored objects, so DBNull matches
                        // DBNull, but an int 1 does not match the text 1.
                        if (o.Equals(tag.FieldValue))
                        {
                            n = tn;
                            break;
                        }
                    }

                    if (n == null)
                    {
                        // Null, DBNull and empty values are shown with the empty caption, but the
                        // tag keeps the raw value for later matching.
                        if (o == null || String.IsNullOrEmpty(o.ToString()))
                        {
                            n = node.Nodes.Add(BelveTra.Revit.Extentions.Utilities.TranslationUtilities.GetMessageText("globalCaptionEmptyPlus"));
                        }
                        else
                        {
                            n = node.Nodes.Add(o.ToString());
                        }

                        n.Tag = new BidBrowserTreeViewTag(f, o, null);
                    }

                    node = n;
                }

                if (!_treeRows.ContainsKey(node))
                {
                    _treeRows.Add(node, new List<DataRow>());
                }

                if (!_treeRows[node].Contains(row))
                {
                    _treeRows[node].Add(row);
                }
            }

            treeView.EndUpdate();
        }

        /// <summary>
        /// Often used method which is not displaying table.
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public DataRow GetDataRowByElementId(int elementId)
        {
            // Linear scan over the default view, so any sort or row filter set on that view
            // applies. Returns the first row whose hidden ElementInfoCS has this Id, or null; rows
            // whose cell holds another type are skipped.
            DataRow foundRow = null;

            foreach (DataRowView drv in this._dataTable.DefaultView)
            {
                DataRow dr = drv.Row;
                try
                {
                    ElementInfoCS ElementHid = dr["AGAElementHid"] as ElementInfoCS;
                    if (ElementHid != null)
                    {
                        if (ElementHid.Id == elementId)
                            return dr;
                    }
                }
                catch { }
            }

            return foundRow;
        }

        /// <summary>
        /// Often used method which is not displaying table.
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public DataRow GetDataRowByElementIdEPP(int elementId)
        {
            // Same scan as GetDataRowByElementId, but compares the id of the Revit element wrapped
            // by the ElementInfoCS.
            DataRow foundRow = null;

            foreach (DataRowView drv in this._dataTable.DefaultView)
            {
                DataRow dr = drv.Row;
                try
                {
                    ElementInfoCS ElementHid = dr["AGAElementHid"] as ElementInfoCS;
                    if (ElementHid != null)
                    {
                        if (ElementHid.Element.Id.IntegerValue == elementId)
                            return dr;
                    }
                }
                catch { }
            }

            return foundRow;
        }

        /// <summary>
        /// Often used method which is not displaying table.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public DataRow GetDataRowByUniformatCode(string code)
        {
            // Compares the boxed cell value with the code using Equals, so only a string cell with
            // the same text matches; DBNull never does.
            DataRow foundRow = null;

            foreach (DataRowView drv in this._dataTable.DefaultView)
            {
                DataRow dr = drv.Row;
                try
                {
                    if (dr[Column_Code].Equals(code))
                    {
                        return dr;
                    }
                }
                catch { }
            }

            return foundRow;
        }

        #region Override/Virtual Methods
        /// <summary>
        /// For a modeless host form, a named task executor is fetched and passed to the
        /// table-format dialog; for a modal form null is passed. Adding rows in the grid is
        /// switched off before the dialog opens.
        /// </summary>
        public virtual void buttonDrawTable_Click(object sender, EventArgs e)
        {
            bool isModeless = false;
            System.Windows.Forms.Form frm = this.FindForm();
            if (frm != null && !frm.Modal)
                isModeless = true;

            Action<Action> taskExecutor = null;
            if (isModeless) 
                taskExecutor = BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor");

            this.dataGridView.AllowUserToAddRows = false;
            DrawDataTable.TableDataFormatForm t = new DrawDataTable.TableDataFormatForm(this.dataGridView, _uiApp, taskExecutor);
            t.initTransaction4Modless = !frm.Modal;
            t.ShowDialog();
        }

        /// <summary>
        /// Exports the grid through the spreadsheet export helper, but only when a data source is
        /// bound.
        /// </summary>
        public virtual void buttonExport2Excel_Click(object sender, EventArgs e)
        {
            if (dataGridView != null && dataGridView.DataSource != null)
            {
                Export.Excel.ExportToExcel(dataGridView);
            }
        }

        public virtual void buttonImportFromExcel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Raises BeforeConfigure, refreshes the filter and shows the grouping dialog titled with
        /// the clicked button's text. On OK it snapshots the sort, filters and cell before
        /// UpdateTree, because the rebuild selects the root and may clear RowFilter. It then
        /// rebuilds, raises the after-events and replays the snapshot.
        /// </summary>
        protected virtual void buttonConfigureGrouping_Click(object sender, EventArgs e)
        {
            if (BeforeConfigure != null)
                BeforeConfigure(sender, e);

            ConfigureGroupingOK = false;

            _controler.GetFilter(out _filter, out _filterSelected);
            BelveTra.Revit.Extentions.Forms.FormConfgirueFilterModify2 configureForm = new BelveTra.Revit.Extentions.Forms.FormConfgirueFilterModify2(_filter, _filterSelected, ((System.Windows.Forms.Button)sender).Text);
            configureForm.ShowDialog();

            if (configureForm.DialogResult == DialogResult.OK)
            {
                CollectUiData();

                _groupFields = _filter.DeserializeSelected().Fields;
                UpdateTree();

                ConfigureGroupingOK = true;

                if (AfterConfigure != null)
                    AfterConfigure(sender, e);

                if (AfterConfigureQuantity != null)
                    AfterConfigureQuantity(_dataTable, e);

                SetUiData();
            }
        }

        /// <summary>
        /// Three modes: a tree controller builds the tree; an empty or missing ElementsDictionary
        /// gives a tree grouped by fields; otherwise the space, category and element dependence
        /// tree is built.
        /// </summary>
        public virtual void UpdateTree()
        {
            if (treeViewController == null)
            {
                if (ElementsDictionary == null || (ElementsDictionary != null && ElementsDictionary.Count == 0))
                {
                    _treeRows.Clear();
                    treeView.Nodes.Clear();
                    treeView.BeginUpdate();

                    TreeNode root = null;
                    // Root text: TreeViewRootName if set, otherwise the project name, otherwise
                    // the localized document caption.
                    if (String.IsNullOrEmpty(TreeViewRootName))
                    {
                        if (_uidoc != null && _uidoc.Document != null && _uidoc.Document.ProjectInformation != null &&
                            !String.IsNullOrEmpty(_uidoc.Document.ProjectInformation.Name))
                        {
                            root = treeView.Nodes.Add(_uidoc.Document.ProjectInformation.Name);
                        }
                        else
                        {
                            root = treeView.Nodes.Add(Localization.GetString("globalCaptionDocument"));
                        }
                    }
                    else
                    {
                        root = treeView.Nodes.Add(TreeViewRootName);
                    }

                    if (SortTreeView)
                    {
                        try
                        {
                            // The sort string is built from the grouping fields by a shared
                            // helper; if building or applying it fails, rows are grouped in the
                            // current order.
                            string sort = BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetSortString4DataView(_groupFields);
                            _dataTable.DefaultView.Sort = sort;
                        }
                        catch
                        { }
                    }

                    // Iterates the default view, so rows hidden by a RowFilter on that view get no
                    // node.
                    foreach (DataRowView drv in _dataTable.DefaultView)
                    {
                        DataRow row = drv.Row;
                        TreeNode node = root;

                        // Walks one tree level per grouping field, reusing a child whose tag value
                        // equals the row's value or creating it. A field missing from the table is
                        // skipped, so the row attaches one level higher.
                        foreach (string f in _groupFields)
                        {
                            if (!_dataTable.Columns.Contains(f)) continue;
                            object o = row[f];
                            TreeNode n = null;

                            foreach (TreeNode tn in node.Nodes)
                            {
                                BidBrowserTreeViewTag tag = tn.Tag as BidBrowserTreeViewTag;
                                if (o.Equals(tag.FieldValue))
                                {
                                    n = tn;
                                    break;
                                }
                            }

                            if (n == null)
                            {
                                if (o == null || String.IsNullOrEmpty(o.ToString()))
                                {
                                    n = node.Nodes.Add(BelveTra.Revit.Extentions.Utilities.TranslationUtilities.GetMessageText("globalCaptionEmptyPlus"));
                                }
                                else
                                {
                                    n = node.Nodes.Add(o.ToString());
                                }

                                n.Tag = new BidBrowserTreeViewTag(f, o, null);
                            }

                            node = n;
                        }

                        if (!_treeRows.ContainsKey(node))
                        {
                            _treeRows.Add(node, new List<DataRow>());
                        }
                        _treeRows[node].Add(row);
                    }

                    // Selecting the root raises AfterSelect, which fills the grid with every row
                    // of the tree.
                    treeView.EndUpdate();
                    root.Expand();
                    treeView.SelectedNode = root;

                    if (SortTreeView)
                        _dataTable.DefaultView.Sort = "";
                }
                else
                {
                    // The dependence tree has no grouping columns, so the grid shows no tinted
                    // group columns.
                    if (_groupFields != null)
                        _groupFields.Clear();

                    // The dependence tree is built only while the tree is empty; an existing tree
                    // is kept, and the checkbox handler rebuilds it directly.
                    if (treeView.Nodes.Count == 0)
                    {
                        if (_checkBoxInverseTreeDependence == null)
                        {
                            CreateTreeByDocumentCategoryElementDependence();
                        }
                        else
                        {
                            if (_checkBoxInverseTreeDependence.Checked)
                                CreateTreeByDocumentCategoryClashElementElement();
                            else
                                CreateTreeByDocumentCategoryElementDependence();
                        }
                    }

                    treeView.EndUpdate();

                    // Selects the first node when nothing is selected; otherwise expands the
                    // current selection.
                    if (treeView.Nodes.Count > 0 && treeView.SelectedNode == null)
                        treeView.SelectedNode = treeView.Nodes[0];
                    else if (treeView.SelectedNode != null)
                        treeView.SelectedNode.Expand();

                    if (SortTreeView)
                        _dataTable.DefaultView.Sort = "";
                }
            }
            else
            {
                treeViewController.UpdateTree(_groupFields);
            }
        }

        /// <summary>
        /// Nodes tagged with TreeViewNodeCommands are handed to the hosting form's
        /// ITreeViewNodeCommandsProceeder and processing stops. Otherwise the grid is refilled from
        /// the node's subtree, events are raised and rows may be selected. Every exception is
        /// swallowed.
        /// </summary>
        public virtual void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                TreeViewNodeCommands commands = e.Node.Tag as TreeViewNodeCommands;
                if (commands != null)
                {
                    Interfaces.ITreeViewNodeCommandsProceeder proceeder = this.FindForm() as Interfaces.ITreeViewNodeCommandsProceeder;
                    if (proceeder != null)
                        proceeder.AfterSelect(ref dataGridView, e.Node);
                    return;
                }

                // The copy-to-source map is rebuilt from scratch for the new temporary table.
                _newOldRows.Clear();
                System.Data.DataTable tmp = GetTmpTable();

                // While SetData is restoring a selection, the row filter is left as SetData set
                // it.
                if (!DataSettingsStarted)
                {
                    SetRowFilter(e.Node);

                    if (_resetRowFilterGrid)
                    {
                        RowFilterGrid = new List<KeyValue>();
                        _resetRowFilterGrid = false;
                    }
                }

                // Fills the empty temporary table with copies of the subtree rows before it is
                // bound to the grid.
                ViewGridRows(tmp, e.Node);
                ShowTmpTable(tmp);

                if (TreeAfterSelect != null)
                    TreeAfterSelect(sender, e);

                if (RowCountChanged != null)
                    RowCountChanged(dataGridView.Rows.Count, null);

                if (SelectAllRowsAfterTreeViewSelectionChanged && dataGridView != null && dataGridView.Rows.Count > 0)
                    SelectAllRows(sender, e);
            }
            catch
            { }
        }

        /// <summary>
        /// Without a display controller it honours the one-shot skip, unbinds the grid, forces a
        /// collection and binds t. It then sets tooltips, tints grouping columns and raises
        /// DataSourceChanged. With a controller, everything including the skip flag is passed on.
        /// Column widths are recalculated afterwards, except after the early return.
        /// </summary>
        public virtual void ShowTmpTable(System.Data.DataTable t)
        {
            if (_displayDTController == null)
            {
                if (!RefreshDataNeeded)
                {
                    RefreshDataNeeded = true;
                    return;
                }

                dataGridView.DataSource = null;
                GC.Collect();
                dataGridView.DataSource = t;

                if (ParameterData != null)
                    ParameterData.SetToolTips(ref dataGridView);

                foreach (string field in _groupFields)
                {
                    // A grouping field that is missing from the source table gets no tint.
                    if (!_dataTable.Columns.Contains(field)) continue;
                    dataGridView.Columns[field].DefaultCellStyle.BackColor = GlobalColorValues.GroupingParameter;
                }

                if (DataSourceChanged != null)
                    DataSourceChanged(dataGridView, new EventArgs());
            }
            else
            {
                _displayDTController.ShowTmpTable(t, RefreshDataNeeded, dataGridView, _groupFields, _dataTable, ParameterData, DataSourceChanged, _columnsWidths);
            }

            BelveTra.Utilities.DgvUtils.SetAutoColumnWidths(dataGridView, null, 25, true);
        }

        /// <summary>
        /// Builds an empty table with grouping columns first, read-only, then the visible columns,
        /// or all columns when none are given, skipping grouping fields; column types come from the
        /// source. Example: grouping [Level] and visible [Name, Level, Area] give Level
        /// (read-only), Name, Area.
        /// </summary>
        public virtual System.Data.DataTable GetTmpTable()
        {
            if (_displayDTController == null)
            {
                System.Data.DataTable tmp = new System.Data.DataTable();

                foreach (string field in _groupFields)
                {
                    if (_dataTable.Columns.Contains(field))
                    {
                        if (!tmp.Columns.Contains(field))
                            tmp.Columns.Add(field, _dataTable.Columns[field].DataType).ReadOnly = true;
                    }
                }

                if (_visibleColumns != null)
                {
                    foreach (string column in _visibleColumns)
                    {
                        if (ExtensionMethods.Contains(_dataTable.Columns, column, true) && !_groupFields.Contains(column))
                        {
                            if (!ExtensionMethods.Contains(tmp.Columns, column, true))
                                tmp.Columns.Add(column, _dataTable.Columns[column].DataType);
                        }
                    }
                }
                else
                {
                    foreach (DataColumn column in _dataTable.Columns)
                    {
                        if (!_groupFields.Contains(column.ColumnName))
                        {
                            if (!tmp.Columns.Contains(column.ColumnName))
                                tmp.Columns.Add(column.ColumnName, column.DataType);
                        }
                    }
                }

                return tmp;
            }
            else
            {
                return _displayDTController.GetTmpTable(_dataTable, _groupFields, _visibleColumns);
            }
        }

        /// <summary>
        /// Recursively copies the rows of a node and its descendants into t, only for t's columns,
        /// mapping each copy to its source row. Deleted or detached source rows are skipped.
        /// Example: a node with own row r and a child holding a1 gives [a1, r] by default, and [r,
        /// a1] with a display controller.
        /// </summary>
        public virtual void ViewGridRows(System.Data.DataTable t, TreeNode node)
        {
            bool childrenFirst = true;
            try
            {
                if (_displayDTController != null)
                    childrenFirst = false;
            }
            catch
            { }

            if (childrenFirst)
            {
                foreach (TreeNode n in node.Nodes)
                {
                    ViewGridRows(t, n);
                }

                if (_treeRows.ContainsKey(node))
                {
                    foreach (DataRow row in _treeRows[node])
                    {
                        if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                        {
                            DataRow nr = t.NewRow();
                            foreach (DataColumn c in t.Columns)
                            {
                                // Every column of t exists in the source, because GetTmpTable
                                // builds t from the source's columns.
                                nr[c.ColumnName] = row[c.ColumnName];
                            }
                            _newOldRows.Add(nr, row);
                            t.Rows.Add(nr);
                        }
                    }
                }
            }
            else
            {
                if (_treeRows.ContainsKey(node))
                {
                    foreach (DataRow row in _treeRows[node])
                    {
                        if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                        {
                            DataRow nr = t.NewRow();
                            foreach (DataColumn c in t.Columns)
                            {
                                nr[c.ColumnName] = row[c.ColumnName];
                            }
                            _newOldRows.Add(nr, row);
                            t.Rows.Add(nr);
                        }
                    }
                }

                foreach (TreeNode n in node.Nodes)
                {
                    ViewGridRows(t, n);
                }
            }
        }

        /// <summary>
        /// Asks for a value, seeded from the first selected cell, and writes it to every writable
        /// selected cell; the edits reach source rows through CellValueChanged. If the grid is
        /// sorted on the edited column, that sort is cleared first so rows keep their places while
        /// cells are written, then restored with the selection.
        /// </summary>
        public virtual void miChangeValue_Click(object sender, EventArgs e)
        {
            if (changeValueCustom == null)
            {
                if (dataGridView.SelectedCells.Count > 0)
                {
                    FormGetValue valueForm = new FormGetValue(Localization.GetString("menuItemChangeValue"), dataGridView.SelectedCells[0]);
                    valueForm.ShowDialog();

                    if (valueForm.DialogResult == DialogResult.OK)
                    {
                        string sort = "";
                        List<Tuple<DataRow, string>> selectedPrior = new List<Tuple<DataRow, string>>();
                        IfColumnSortedBeforeChange(dataGridView, out sort, out selectedPrior);

                        foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                        {
                            if (!cell.ReadOnly)
                                cell.Value = valueForm.ReturnValue;
                        }

                        IfColumnSortedAfterChange(dataGridView, sort, selectedPrior);
                        buttonExport2Excel.Focus();
                    }
                }
            }
            else
            {
                changeValueCustom(dataGridView);
            }
        }

        #endregion

        /// <summary>
        /// The clipboard is cleared even when no cell is selected.
        /// </summary>
        private void miCopyToClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            if (dataGridView.SelectedCells.Count > 0)
                Clipboard.SetDataObject(dataGridView.GetClipboardContent());
        }

        /// <summary>
        /// Takes the first visible column among the selected cells and selects its cell in every
        /// grid row; other selected cells stay selected.
        /// </summary>
        private void miSelectColumn_Click(object sender, EventArgs e)
        {
            if (BeforeSelectColumns != null)
                BeforeSelectColumns(sender, e);

            DataGridViewColumn column = dataGridView.SelectedCells.Cast<DataGridViewCell>()
                .Where(cell => cell.OwningColumn.Visible)
                .Select(cell => cell.OwningColumn)
                .Distinct()
                .FirstOrDefault();

            if (column != null)
            {
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    row.Cells[column.Index].Selected = true;
                }
            }

            if (AfterSelectColumns != null)
                AfterSelectColumns(sender, e);
        }

        /// <summary>
        /// Hides Control.Refresh instead of overriding it. It reruns the selection handler for the
        /// current node, rebuilding the grid from the node rows.
        /// </summary>
        public new void Refresh()
        {
            TreeViewEventArgs args = new TreeViewEventArgs(treeView.SelectedNode);
            treeView_AfterSelect(treeView, args);
        }

        /// <summary>
        /// Rebuilding from the node rows drops grid filters from the display. RowFilterGrid itself
        /// is emptied only if SetData is not running; otherwise the flag waits for a later
        /// selection.
        /// </summary>
        private void miRemoveFilter_Click(object sender, EventArgs e)
        {
            TreeViewEventArgs args = new TreeViewEventArgs(treeView.SelectedNode);
            _resetRowFilterGrid = true;
            treeView_AfterSelect(sender, args);

            if (RowCountChanged != null)
                RowCountChanged(dataGridView.Rows.Count, null);
        }

        /// <summary>
        /// Field groups in the controller's current selection that _filterSelected does not already
        /// hold.
        /// </summary>
        public BelveTra.Global.ElementFieldGroups GetSelectedGrouping()
        {
            ElementFilterSelected filterSelected;
            DataSerializations.ElementFilter filter;
            _controler.GetFilter(out filter, out filterSelected);
            return GetNewlyAddedGroups(filterSelected.Groups);
        }

        /// <summary>
        /// All field groups in the controller's current selection, as flags.
        /// </summary>
        public BelveTra.Global.ElementFieldGroups GetSelectedGroups()
        {
            ElementFilterSelected filterSelected;
            DataSerializations.ElementFilter filter;
            _controler.GetFilter(out filter, out filterSelected);
            return GetAllGroups(filterSelected.Groups);
        }

        /// <summary>
        /// When the selection holds groups that the current table lacks, the source table is
        /// refilled with those groups' columns and the tree is rebuilt. The parameter maps start
        /// empty for the converter to fill.
        /// </summary>
        public void FillMoreElementInfoIfNeeded(object sender, EventArgs e)
        {
            ElementFilterSelected filterSelected;
            DataSerializations.ElementFilter filter;
            _controler.GetFilter(out filter, out filterSelected);
            BelveTra.Global.ElementFieldGroups groups = GetNewlyAddedGroups(filterSelected.Groups);

            if (groups != 0)
            {
                ElementsToDataTable converter = new ElementsToDataTable(false);
                Dictionary<string, BelveTra.ElementExtentions.ParameterInfo> parameters = new Dictionary<string, BelveTra.ElementExtentions.ParameterInfo>();
                HashSet<string> parameterNames = new HashSet<string>();
                Dictionary<string, BelveTra.ElementExtentions.ParameterInfo> parametersCopy = new Dictionary<string, BelveTra.ElementExtentions.ParameterInfo>(parameters);
                _dataTable = converter.RefillDataTable(_elements, parameterNames, ref parameters, ref parametersCopy, _allDocuments, true, _dataTable, groups, _allDocuments);
                UpdateTree();
            }
        }

        /// <summary>
        /// Maps each group name not already in _filterSelected to its flag and combines them;
        /// unknown names are ignored. Example: [Host, Costs] with Host already selected gives Costs
        /// only.
        /// </summary>
        public BelveTra.Global.ElementFieldGroups GetNewlyAddedGroups(List<string> groupList)
        {
            BelveTra.Global.ElementFieldGroups groups = 0;
            foreach (string group in groupList)
            {
                if (!_filterSelected.Groups.Contains(group))
                {
                    if (group == "Architectural")
                        groups |= BelveTra.Global.ElementFieldGroups.Architectural;
                    if (group == "Common")
                        groups |= BelveTra.Global.ElementFieldGroups.Common;
                    if (group == "Host")
                        groups |= BelveTra.Global.ElementFieldGroups.Host;
                    if (group == "Mechanical")
                        groups |= BelveTra.Global.ElementFieldGroups.Mechanical;
                    if (group == "Costs")
                        groups |= BelveTra.Global.ElementFieldGroups.Costs;
                    if (group == "Assembly")
                        groups |= BelveTra.Global.ElementFieldGroups.Assembly;
                }
            }
            return groups;
        }

        public BelveTra.Global.ElementFieldGroups GetAllGroups(List<string> groupList)
        {
            BelveTra.Global.ElementFieldGroups groups = 0;
            foreach (string group in groupList)
            {
                if (group == "Architectural")
                    groups |= BelveTra.Global.ElementFieldGroups.Architectural;
                if (group == "Common")
                    groups |= BelveTra.Global.ElementFieldGroups.Common;
                if (group == "Host")
                    groups |= BelveTra.Global.ElementFieldGroups.Host;
                if (group == "Mechanical")
                    groups |= BelveTra.Global.ElementFieldGroups.Mechanical;
                if (group == "Costs")
                    groups |= BelveTra.Global.ElementFieldGroups.Costs;
                if (group == "Assembly")
                    groups |= BelveTra.Global.ElementFieldGroups.Assembly;
            }
            return groups;
        }

        /// <summary>
        /// Saves copies of Sort and RowFilter and the first selected cell; with nothing selected
        /// the indexer throws and both indices become -1.
        /// </summary>
        public void CollectUiData()
        {
            _sortTmp = BelveTra.Utilities.StringUtils.Clone(Sort);
            _rowFilterTmp = KeyValue.Clone(RowFilter);

            try
            {
                ColumnIndex = dataGridView.SelectedCells[0].ColumnIndex;
                RowIndex = dataGridView.SelectedCells[0].RowIndex;
            }
            catch (Exception)
            {
                ColumnIndex = -1;
                RowIndex = -1;
            }
        }

        /// <summary>
        /// Replays the CollectUiData snapshot. A saved row filter is restored and SetData reselects
        /// its tree path; DataSettingsStarted is cleared first or SetData would return at once.
        /// Grid filters are reapplied to the rows then shown, the sort is reapplied, the snapshot
        /// is emptied and the cell is reselected.
        /// </summary>
        public void SetUiData()
        {
            try
            {
                if (_rowFilterTmp.Count > 0)
                {
                    RowFilter = KeyValue.Clone(_rowFilterTmp);
                    DataSettingsStarted = false;
                    SetData();
                }

                try
                {
                    if (RowFilterGrid.Count > 0)
                        FilterByCells(RowFilterGrid);
                }
                catch
                { }

                if (_sortTmp.Count > 0)
                {
                    Sort = BelveTra.Utilities.StringUtils.Clone(_sortTmp);
                    SortDataGridView(Sort);
                }

                _sortTmp = new List<string>();
                _rowFilterTmp = new List<KeyValue>();

                if (ColumnIndex >= 0 && RowIndex >= 0)
                {
                    try
                    {
                        dataGridView.CurrentCell = dataGridView.Rows[RowIndex].Cells[ColumnIndex];
                    }
                    catch
                    { }
                }

                ColumnIndex = -1;
                RowIndex = -1;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Stores the selected cells as column and value pairs so they can be replayed later, then
        /// filters the grid by them.
        /// </summary>
        private void miFilterBySelectedData_Click(object sender, EventArgs e)
        {
            selected = new List<DataGridViewCell>();
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                selected.Add(cell);
            }

            RowFilterGrid = GetDictionary(selected);
            FilterByCells(RowFilterGrid);

            if (RowCountChanged != null)
                RowCountChanged(dataGridView.Rows.Count, null);
        }

        /// <summary>
        /// One pair per cell, with the column name and the value text; several cells of one column
        /// give several pairs.
        /// </summary>
        private List<KeyValue> GetDictionary(List<DataGridViewCell> cells)
        {
            List<KeyValue> list = new List<KeyValue>();
            foreach (DataGridViewCell cell in cells)
            {
                list.Add(new KeyValue(cell.OwningColumn.Name, cell.Value.ToString()));
            }
            return list;
        }

        /// <summary>
        /// Keeps a row when, for every column that has selected cells, it equals at least one
        /// selected value of that column: OR within a column, AND across columns. Example: Level
        /// L1, Level L2 and Type A keep rows with L1 or L2 and A. Values are compared with Equals.
        /// </summary>
        private void FilterByCells(List<DataGridViewCell> cells)
        {
            System.Data.DataTable tmp = GetTmpTable();
            Dictionary<int, bool> matches = new Dictionary<int, bool>(cells.Count);

            foreach (DataGridViewRow dgvr in dataGridView.Rows)
            {
                matches.Clear();

                foreach (DataGridViewCell cell in cells)
                {
                    if (!matches.ContainsKey(cell.ColumnIndex))
                        matches.Add(cell.ColumnIndex, false);

                    if (dgvr.Cells[cell.ColumnIndex].Value.Equals(cell.Value))
                        matches[cell.ColumnIndex] = true;
                }

                bool show = true;
                foreach (bool match in matches.Values)
                {
                    if (!match)
                    {
                        show = false;
                        break;
                    }
                }

                // The grid is bound to a DataTable, so each bound item is a DataRowView. The old
                // map entry is removed whether the row is kept or not, so afterwards the map holds
                // only the new copies, each pointing at the original source row.
                DataRow row = ((DataRowView)dgvr.DataBoundItem).Row;
                DataRow oldRow = null;
                if (_newOldRows.ContainsKey(row))
                {
                    oldRow = _newOldRows[row];
                    _newOldRows.Remove(row);
                }
                else
                {
                    oldRow = row;
                }

                if (show)
                {
                    DataRow nr = tmp.NewRow();
                    foreach (DataColumn c in tmp.Columns)
                    {
                        nr[c.ColumnName] = row[c.ColumnName];
                    }
                    tmp.Rows.Add(nr);
                    _newOldRows.Add(nr, oldRow);
                }
            }

            ShowTmpTable(tmp);
        }

        /// <summary>
        /// Same OR-within-column, AND-across-columns rule as the cell overload, but columns are
        /// found by name and values are compared as text, so saved pairs can be replayed after the
        /// grid has been rebuilt.
        /// </summary>
        public void FilterByCells(List<KeyValue> filterData)
        {
            System.Data.DataTable tmp = GetTmpTable();
            Dictionary<int, bool> matches = new Dictionary<int, bool>(filterData.Count);

            foreach (DataGridViewRow dgvr in dataGridView.Rows)
            {
                matches.Clear();

                foreach (KeyValue pair in filterData)
                {
                    DataGridViewColumn column = dataGridView.Columns[pair.Key];
                    if (!matches.ContainsKey(column.Index))
                        matches.Add(column.Index, false);

                    if (dgvr.Cells[column.Index].Value.ToString() == pair.Value)
                        matches[column.Index] = true;
                }

                bool show = true;
                foreach (bool match in matches.Values)
                {
                    if (!match)
                    {
                        show = false;
                        break;
                    }
                }

                DataRow row = ((DataRowView)dgvr.DataBoundItem).Row;
                DataRow oldRow = null;
                if (_newOldRows.ContainsKey(row))
                {
                    oldRow = _newOldRows[row];
                    _newOldRows.Remove(row);
                }
                else
                {
                    oldRow = row;
                }

                if (show)
                {
                    DataRow nr = tmp.NewRow();
                    foreach (DataColumn c in tmp.Columns)
                    {
                        nr[c.ColumnName] = row[c.ColumnName];
                    }
                    tmp.Rows.Add(nr);
                    _newOldRows.Add(nr, oldRow);
                }
            }

            ShowTmpTable(tmp);
        }

        /// <summary>
        /// Keeps only the shown rows for which the predicate returns true; a null predicate empties
        /// the grid. Every shown row must be in the copy map, because its entry is read with the
        /// indexer. Columns that cannot be copied are left empty.
        /// </summary>
        public void FilterRows(ShowRow<object> showRow)
        {
            System.Data.DataTable tmp = GetTmpTable();

            foreach (DataGridViewRow dgvr in dataGridView.Rows)
            {
                DataRow row = ((DataRowView)dgvr.DataBoundItem).Row;
                DataRow oldRow = _newOldRows[row];
                _newOldRows.Remove(row);

                if (showRow != null)
                {
                    if (showRow(row))
                    {
                        DataRow nr = tmp.NewRow();
                        foreach (DataColumn c in tmp.Columns)
                        {
                            try
                            {
                                nr[c.ColumnName] = row[c.ColumnName];
                            }
                            catch
                            { }
                        }
                        tmp.Rows.Add(nr);
                        _newOldRows.Add(nr, oldRow);
                    }
                }
            }

            ShowTmpTable(tmp);
        }

        /// <summary>
        /// Runs only when the select-all option is on and the grid has rows. SelectingAllRows is
        /// true only during SelectAll, and errors are ignored.
        /// </summary>
        public void SelectAllRows(object sender, TreeViewEventArgs e)
        {
            if (SelectAllRowsAfterTreeViewSelectionChanged && dataGridView != null && dataGridView.Rows.Count > 0)
            {
                try
                {
                    if (BeforeSelectColumns != null)
                        BeforeSelectColumns(sender, e);

                    SelectingAllRows = true;
                    dataGridView.SelectAll();
                    SelectingAllRows = false;

                    if (AfterSelectColumns != null)
                        AfterSelectColumns(sender, e);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Builds one column per selected visible column, in grid order. Each column is filled
        /// separately with its sorted, distinct, non-DBNull values from visible rows, so shorter
        /// columns leave DBNull. Example: Level {L1, L2, L3} and Type {A} give (L1, A), (L2, null),
        /// (L3, null).
        /// </summary>
        private void miDistinctValues_Click(object sender, EventArgs e)
        {
            IEnumerable<DataGridViewColumn> selectedColumns = dataGridView.SelectedCells.Cast<DataGridViewCell>()
                .Where(cell => cell.OwningColumn.Visible)
                .Select(cell => cell.OwningColumn)
                .Distinct();

            System.Data.DataTable distinctTable = new System.Data.DataTable();
            Dictionary<string, string> headers = new Dictionary<string, string>();

            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (selectedColumns.Contains(column))
                {
                    if (!ExtensionMethods.Contains(distinctTable.Columns, column.Name, true))
                    {
                        distinctTable.Columns.Add(column.Name, column.ValueType);
                        headers.Add(column.Name, column.HeaderText);
                    }
                }
            }

            foreach (DataGridViewColumn column in selectedColumns)
            {
                IEnumerable<object> values = dataGridView.Rows.Cast<DataGridViewRow>()
                    .Where(row => row.Visible && row.Cells[column.Index].Value != DBNull.Value)
                    .OrderBy(row => row.Cells[column.Index].Value)
                    .Select(row => row.Cells[column.Index].Value)
                    .Distinct();

                int rowIndex = 0;
                foreach (object value in values)
                {
                    DataRow dr;
                    if (rowIndex < distinctTable.Rows.Count)
                    {
                        dr = distinctTable.Rows[rowIndex];
                    }
                    else
                    {
                        dr = distinctTable.NewRow();
                        distinctTable.Rows.Add(dr);
                    }
                    dr[column.Name] = value;
                    rowIndex++;
                }
            }

            DistinctValuesForm distinctForm = new DistinctValuesForm(distinctTable, headers);
            // Width is 120 per column and is applied only when it is above 300 and below this
            // control's width; for example, three columns give 360.
            double width = distinctTable.Columns.Count * 120;
            if (width < this.Width)
            {
                if (width > 300d)
                    distinctForm.Width = (int)width;
            }

            distinctForm.ShowDialog();

            if (distinctForm.DialogResult == DialogResult.OK)
            {
                List<DataGridViewCell> cells = new List<DataGridViewCell>();
                // Each chosen value is mapped to the first grid cell of its column with an equal
                // value, and the grid is then filtered by those cells.
                foreach (DataGridViewCell selectedCell in distinctForm.SelectedCells)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (selectedCell.Value.Equals(row.Cells[selectedCell.OwningColumn.Name].Value))
                        {
                            cells.Add(row.Cells[selectedCell.OwningColumn.Name]);
                            break;
                        }
                    }
                }

                RowFilterGrid = GetDictionary(cells);
                FilterByCells(cells);
            }

            if (RowCountChanged != null)
                RowCountChanged(dataGridView.Rows.Count, null);
        }

        /// <summary>
        /// Having any handler suppresses the grid's default data-error dialog, so invalid cell
        /// values are silently ignored.
        /// </summary>
        private void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Copies every column of the edited copy back to its source row, so grid edits reach the
        /// source table. Header events with row index -1 are ignored, and columns the source
        /// refuses are skipped.
        /// </summary>
        private void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                DataRow row = ((DataRowView)dataGridView.Rows[e.RowIndex].DataBoundItem).Row;
                if (_newOldRows.ContainsKey(row))
                {
                    DataRow oldRow = _newOldRows[row];
                    foreach (DataColumn c in row.Table.Columns)
                    {
                        try
                        {
                            oldRow[c.ColumnName] = row[c.ColumnName];
                        }
                        catch
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Change Value and Select Column need exactly one column; Change Value also needs that
        /// column and every selected cell to be writable. The delete item's state is set by
        /// ElementInfoControler, and only when it is visible.
        /// </summary>
        private void cmGrid_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            List<DataGridViewColumn> columns = GetSelectedColumns();

            menuItemChangeValue.Enabled = false;
            menuItemSelectColumn.Enabled = false;

            if (columns.Count == 1)
            {
                menuItemSelectColumn.Enabled = true;
                if (!columns[0].ReadOnly)
                    menuItemChangeValue.Enabled = true;
            }

            if (menuItemDeleteRows != null && menuItemDeleteRows.Visible)
                ElementInfoControler.EnableElementDeleteMenu(ref menuItemDeleteRows, dataGridView, _uiApp);

            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                if (cell.ReadOnly)
                {
                    menuItemChangeValue.Enabled = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Deletes only a non-empty set when an application is available; any error is ignored.
        /// </summary>
        private void DeleteElements(ElementSet elementSetForDelete)
        {
            try
            {
                if (elementSetForDelete != null && elementSetForDelete.Size > 0 && _uiApp != null)
                    BelveTra.ElementUtils.DocumentUtils.DeleteElement(_uiApp.ActiveUIDocument.Document, elementSetForDelete);
            }
            catch
            { }
        }

        /// <summary>
        /// For a modeless host form, the deletion is queued through the named task executor, and
        /// nothing happens when none is found; for a modal form it runs directly.
        /// </summary>
        private void miDeleteRows_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Form frm = this.FindForm();
            if (!frm.Modal)
            {
                Action<Action> taskExecutor = BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor");
                if (taskExecutor != null)
                {
                    taskExecutor(() => miDeleteRows_ClickTask(sender, e));
                }
            }
            else
                miDeleteRows_ClickTask(sender, e);
        }

        /// <summary>
        /// Requires whole rows to be selected. Modeless forms get a transaction named after the
        /// form. Elements are collected only when RowDeleted has handlers. Each shown copy and its
        /// mapped source row are deleted, then elements are filtered and deleted and the tree is
        /// rebuilt. Any exception rolls back, hides the progress window and raises AfterDelete.
        /// </summary>
        private void miDeleteRows_ClickTask(object sender, EventArgs e)
        {
            if (dataGridView.SelectedRows.Count > 0)
            {
                Transaction t = null;

                try
                {
                    System.Windows.Forms.Form frm = this.FindForm();
                    if (!frm.Modal)
                        t = BelveTra.Revit.Extentions.Utilities.TransactionUtilities.Start(_document, frm.Text);

                    if (BeforeDelete != null)
                        BeforeDelete(sender, e);

                    // Holds the grid's bound rows, that is the shown copies, not the source rows.
                    List<DataRow> drFormDT = new List<DataRow>(dataGridView.SelectedRows.Count);
                    ElementSet elementSetForDelete = new ElementSet();

                    foreach (DataGridViewRow dgvr in dataGridView.SelectedRows)
                    {
                        drFormDT.Add(((DataRowView)dgvr.DataBoundItem).Row);

                        if (RowDeleted != null)
                        {
                            // AGAElementHid
                            if (dgvr.DataGridView.Columns.Contains("AGAElementHid"))
                            {
                                if (dgvr.Cells["AGAElementHid"].Value is Element)
                                {
                                    Element element = dgvr.Cells["AGAElementHid"].Value as Element;
                                    if (e != null)
                                    {
                                        try
                                        {
                                            elementSetForDelete.Insert(element);
                                        }
                                        catch
                                        { }
                                    }
                                }

                                if (dgvr.Cells["AGAElementHid"].Value is ElementInfoCS)
                                {
                                    ElementInfoCS elementInfo = dgvr.Cells["AGAElementHid"].Value as ElementInfoCS;
                                    if (elementInfo != null && elementInfo.Element != null)
                                    {
                                        try
                                        {
                                            elementSetForDelete.Insert(elementInfo.Element);
                                        }
                                        catch
                                        { }
                                    }
                                }
                            }
                        }
                    }

                    DataTable dt = (System.Data.DataTable)dataGridView.DataSource;

                    Ac.ProgressBar.Progress.Show(Localization.GetString("messageBoxCaptionDeletingElements"), true);
                    Ac.ProgressBar.Progress.ProgressMargue();

                    int cnt = drFormDT.Count;
                    int cnt2 = drFormDT.Count;
                    for (int i = 0; i < drFormDT.Count; i++)
                    {
                        Ac.ProgressBar.Progress.SetComment(String.Format(Localization.GetString("messageDeletingElement"), cnt.ToString(), cnt2));

                        // The source row is read from the map before the copy is deleted. A copy
                        // missing from the map throws, and the catch rolls the transaction back.
                        DataRow ndr = _newOldRows[drFormDT[i]];
                        _newOldRows.Remove(drFormDT[i]);
                        ndr.Delete();
                        drFormDT[i].Delete();

                        // AfterDelete fires once, on the last iteration.
                        if (cnt - 1 == i)
                        {
                            if (AfterDelete != null)
                            {
                                AfterDelete(sender, e);
                            }
                        }
                    }

                    if (RowDeleted != null)
                    {
                        if (FilterElementsForDelete != null)
                            elementSetForDelete = FilterElementsForDelete(elementSetForDelete);

                        DeleteElements(elementSetForDelete);
                    }

                    if (AfterDeletedAllOfSelected != null)
                        AfterDeletedAllOfSelected(sender, e);

                    Ac.ProgressBar.Progress.Hide();

                    // The tree is rebuilt so that its node row lists no longer offer the deleted
                    // rows.
                    UpdateTree();

                    if (t != null)
                        BelveTra.Revit.Extentions.Utilities.TransactionUtilities.Commit(t);

                }
                catch (Exception)
                {
                    BelveTra.Revit.Extentions.Utilities.TransactionUtilities.RollBack(t);

                    Ac.ProgressBar.Progress.Hide();

                    if (AfterDelete != null)
                    {
                        AfterDelete(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// When the grid is shorter than the tree, the grouping button's bottom margin grows by the
        /// difference; for example, tree 330 and grid 300 give a bottom margin of 30.
        /// </summary>
        private void BidBrowser_Load(object sender, EventArgs e)
        {
            try
            {
                if (this.dataGridView.Height != this.treeView.Height)
                {
                    if (this.dataGridView.Height < this.treeView.Height)
                    {
                        this.buttonConfigureGrouping.Margin = new Padding(
                            this.buttonConfigureGrouping.Margin.Left,
                            this.buttonConfigureGrouping.Margin.Top,
                            this.buttonConfigureGrouping.Margin.Right,
                            this.treeView.Height - this.dataGridView.Height);
                    }
                }
            }
            catch
            { }
        }

        private void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
        }

        /// <summary>
        /// Same effect as the DataTable setter; the tree and grid are not rebuilt.
        /// </summary>
        public void SetDataTable(DataTable dataTable)
        {
            _dataTable = dataTable;
        }

        #region Sort 
        /// <summary>
        /// A sort controller built from the grid's columns supplies the filter. The grouping dialog
        /// is reused with a localized caption, and on OK the selected fields become the sort order
        /// and the saved cell is reselected. The indices are reset either way.
        /// </summary>
        private void miSort_Click(object sender, EventArgs e)
        {
            BidBrowserSortControler sortController = new BidBrowserSortControler(dataGridView);
            DataSerializations.ElementFilter filter = null;
            ElementFilterSelected filterSelected = null;
            sortController.GetFilter(out filter, out filterSelected);

            try
            {
                ColumnIndex = dataGridView.SelectedCells[0].ColumnIndex;
                RowIndex = dataGridView.SelectedCells[0].RowIndex;
            }
            catch (Exception)
            {
                ColumnIndex = -1;
                RowIndex = -1;
            }

            BelveTra.Revit.Extentions.Forms.FormConfgirueFilterModify2 sortForm = new BelveTra.Revit.Extentions.Forms.FormConfgirueFilterModify2(filter, filterSelected, Localization.GetString("message052"));
            sortForm.ShowDialog();

            if (sortForm.DialogResult == DialogResult.OK)
            {
                try
                {
                    List<string> groups = filter.DeserializeSelected().Fields;

                    SortDataGridView(groups);

                    if (ColumnIndex >= 0 && RowIndex >= 0)
                    {
                        try
                        {
                            dataGridView.CurrentCell = dataGridView.Rows[RowIndex].Cells[ColumnIndex];
                        }
                        catch
                        { }
                    }
                }
                catch (Exception)
                { }
            }

            ColumnIndex = -1;
            RowIndex = -1;
        }

        /// <summary>
        /// Rebuilds the temporary table in sorted order from the table bound to the grid. The old
        /// map is copied first so each new copy can point at the original source row. With
        /// SortDataEvent handlers, the handler does this work. Any failure empties Sort.
        /// </summary>
        public void SortDataGridView(List<string> fields)
        {
            try
            {
                System.Data.DataTable dt = dataGridView.DataSource as System.Data.DataTable;
                Dictionary<DataRow, DataRow> previousRows = new Dictionary<DataRow, DataRow>(_newOldRows);
                _newOldRows.Clear();
                if (dt != null)
                {
                    System.Data.DataTable tmp = GetTmpTable();

                    if (SortDataEvent == null)
                    {
                        DataView dv = dt.DefaultView;
                        // The sort string comes from the shared helper; it is applied to the bound
                        // table's default view, whose order the new copies then follow.
                        dv.Sort = BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetSortString4DataView(fields);
                        Sort = fields;

                        foreach (DataRowView drv in dv)
                        {
                            DataRow nr = tmp.NewRow();
                            foreach (DataColumn c in dt.Columns)
                            {
                                if (tmp.Columns.Contains(c.ColumnName))
                                    nr[c.ColumnName] = drv[c.ColumnName];
                            }
                            tmp.Rows.Add(nr);
                            // Each sorted row is keyed to the source row of the row it was copied
                            // from, so edits and deletes still reach _dataTable.
                            _newOldRows.Add(nr, previousRows.ContainsKey(drv.Row) ? previousRows[drv.Row] : drv.Row);
                        }
                    }
                    else
                    {
                        BidBrowserSortDataEventArgs e = new BidBrowserSortDataEventArgs(dt, tmp, fields, _newOldRows);
                        SortDataEvent(this, e);
                    }

                    ShowTmpTable(tmp);
                }
            }
            catch (Exception)
            {
                Sort = new List<string>();
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Runs once until DataSettingsStarted is cleared, and needs exactly one root. It walks the
        /// RowFilter values down the tree and selects the deepest node reached. If the path is not
        /// fully matched, RowFilter is cleared and the root is selected. Example: [(Level, L1),
        /// (Type, A)] selects root &gt; L1 &gt; A.
        /// </summary>
        public void SetData()
        {
            if (DataSettingsStarted)
                return;

            DataSettingsStarted = true;

            if (treeView.Nodes == null) return;
            if (treeView.Nodes.Count != 1) return;

            bool nodesFound = false;
            int index = 0;
            ExpandNodes(treeView.Nodes[0], ref index, ref nodesFound);

            if (!nodesFound)
            {
                try
                {
                    RowFilter = new List<KeyValue>();
                    treeView.SelectedNode = treeView.Nodes[0];
                    treeView.Focus();
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Matches the value at index against child node texts, treating the empty caption as a
        /// match for an empty value. When every value has been used, the current node is selected.
        /// A miss at any level leaves allNodesFound false on return.
        /// </summary>
        private void ExpandNodes(TreeNode node, ref int index, ref bool allNodesFound)
        {
            // An empty RowFilter selects the node at once and leaves allNodesFound false, so
            // SetData then clears the filter and selects the root again.
            if (RowFilter.Count <= index)
            {
                treeView.SelectedNode = node;
                treeView.Focus();
                return;
            }

            bool expanded = false;
            foreach (TreeNode n in node.Nodes)
            {
                if (n.Text == RowFilter[index].Value.ToString() ||
                    (n.Text == BelveTra.Revit.Extentions.Utilities.TranslationUtilities.GetMessageText("globalCaptionEmptyPlus") && String.IsNullOrEmpty(RowFilter[index].Value.ToString())))
                {
                    n.Expand();

                    index++;
                    allNodesFound = true;
                    expanded = true;
                    ExpandNodes(n, ref index, ref allNodesFound);
                    break;
                }
            }

            if (expanded && allNodesFound) return;

            allNodesFound = false;
        }

        /// <summary>
        /// Priority: a host form implementing IBidBrowserForm; then an IBidBrowserSortFilter2 host
        /// with a controller; then SetRowFilterEvent handlers; otherwise RowFilter is simply
        /// cleared.
        /// </summary>
        private void SetRowFilter(TreeNode node)
        {
            System.Windows.Forms.Form frm = this.FindForm();
            Interfaces.IBidBrowserForm bidBrowserForm = frm as Interfaces.IBidBrowserForm;

            if (bidBrowserForm != null)
            {
                bidBrowserForm.SetRowFilter(node);
            }
            else
            {
                Interfaces.IBidBrowserSortFilter2 f = frm as Interfaces.IBidBrowserSortFilter2;
                if (f != null)
                {
                    if (f.SortFilterController != null)
                    {
                        f.SortFilterController.SetRowFilter(this, node);
                        return;
                    }
                }

                if (SetRowFilterEvent != null)
                {
                    List<object> nodes = new List<object>();
                    nodes.Add(node);

                    ListOfObjectsEventArgs e = new ListOfObjectsEventArgs(nodes);
                    SetRowFilterEvent(this, e);
                }
                else
                {
                    RowFilter.Clear();
                }
            }
        }

        /// <summary>
        /// Collects node tags from the given node up to, but not including, the root, deepest
        /// first.
        /// </summary>
        private void SetRowFilter(TreeNode node, ref List<BidBrowserTreeViewTag> fields)
        {
            if (node.Parent == null) return;
            fields.Add(node.Tag as BidBrowserTreeViewTag);
            SetRowFilter(node.Parent, ref fields);
        }
        #endregion

        #region Sorted
        /// <summary>
        /// Marks that the grid sorted itself and saves the first selected cell for SetCurrentCell.
        /// </summary>
        private void dataGridView_Sorted(object sender, EventArgs e)
        {
            sorted = true;

            try
            {
                ColumnIndex = dataGridView.SelectedCells[0].ColumnIndex;
                RowIndex = dataGridView.SelectedCells[0].RowIndex;
            }
            catch (Exception)
            {
                ColumnIndex = -1;
                RowIndex = -1;
            }
        }

        /// <summary>
        /// Acts only after the grid has reported a sort. Sort becomes the clicked column. With
        /// SortDataEvent handlers, the grid's own result is replaced by the handler's temporary
        /// table and the map is rebuilt. The saved cell is restored and the flag reset.
        /// </summary>
        private void dataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (sorted)
            {
                Sort = new List<string>();
                try
                {
                    Sort.Add(dataGridView.Columns[e.ColumnIndex].Name);
                    if (SortDataEvent != null)
                    {
                        System.Data.DataTable dt = dataGridView.DataSource as System.Data.DataTable;
                        _newOldRows.Clear();
                        if (dt != null)
                        {
                            System.Data.DataTable tmp = GetTmpTable();
                            BidBrowserSortDataEventArgs sortArgs = new BidBrowserSortDataEventArgs(dt, tmp, Sort, _newOldRows);
                            SortDataEvent(this, sortArgs);
                            ShowTmpTable(sortArgs.Temporary);
                        }
                    }

                    SetCurrentCell();
                }
                catch (Exception)
                { }

                ColumnIndex = -1;
                RowIndex = -1;
                GC.Collect();
                sorted = false;
            }
        }

        /// <summary>
        /// Reselects the saved cell when both indices are set; the indices are reset even if the
        /// cell no longer exists.
        /// </summary>
        private void SetCurrentCell()
        {
            if (ColumnIndex >= 0)
            {
                if (RowIndex >= 0)
                {
                    try
                    {
                        try
                        {
                            dataGridView.CurrentCell = dataGridView.Rows[RowIndex].Cells[ColumnIndex];
                        }
                        catch
                        { }
                    }
                    finally
                    {
                        RowIndex = -1;
                        ColumnIndex = -1;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// A user click re-enables row-filter updates on the next selection and asks for the grid
        /// filter to be reset.
        /// </summary>
        private void treeView_MouseClick(object sender, MouseEventArgs e)
        {
            DataSettingsStarted = false;
            _resetRowFilterGrid = true;
        }

        /// <summary>
        /// One selected row, one selected cell, or cells on a single row, including no selection at
        /// all, use every grid row. Otherwise the selected rows and the rows of other selected
        /// cells are used. The name template is empty.
        /// </summary>
        public void menuItemCreateAssembly_Click(object sender, EventArgs e)
        {
            string assemblyNameTemplate = "";
            if (dataGridView.SelectedRows.Count == 1 || dataGridView.SelectedCells.Count == 1 || IsSelectedCellsOnSameRow(dataGridView.SelectedCells))
            {
                List<ElementInfoCS> elementsForAssemblies = new List<ElementInfoCS>();
                foreach (DataGridViewRow dr in dataGridView.Rows)
                {
                    elementsForAssemblies.Add(dr.Cells["AGAElementHid"].Value as ElementInfoCS);
                }
                GroupByHostIdAndCreateAssemblystFromElementInfo(elementsForAssemblies, assemblyNameTemplate);
                return;
            }
            else if (dataGridView.SelectedRows.Count > 1 || !IsSelectedCellsOnSameRow(dataGridView.SelectedCells))
            {
                List<ElementInfoCS> elementsForAssemblies = new List<ElementInfoCS>();
                List<int> rowIndexes = new List<int>();
                foreach (DataGridViewRow dr in dataGridView.SelectedRows)
                {
                    elementsForAssemblies.Add(dr.Cells["AGAElementHid"].Value as ElementInfoCS);
                    rowIndexes.Add(dr.Index);
                }
                foreach (DataGridViewCell dr in dataGridView.SelectedCells)
                {
                    if (!rowIndexes.Contains(dr.RowIndex))
                        elementsForAssemblies.Add(dr.OwningRow.Cells["AGAElementHid"].Value as ElementInfoCS);
                }
                GroupByHostIdAndCreateAssemblystFromElementInfo(elementsForAssemblies, assemblyNameTemplate);
                return;
            }
        }
        /// <summary>
        /// True for an empty collection as well as when every cell shares the row of the first one.
        /// </summary>
        bool IsSelectedCellsOnSameRow(DataGridViewSelectedCellCollection dataGridViewSelectedCellCollection)
        {
            int rowIndex = -1;
            foreach (DataGridViewCell dgvc in dataGridViewSelectedCellCollection)
            {
                if (rowIndex != -1)
                {
                    if (dgvc.RowIndex != rowIndex)
                        return false;
                }
                else
                    rowIndex = dgvc.RowIndex;
            }
            return true;
        }
        /// <summary>
        /// Groups element infos by host id text and asks for one host parameter whose value is read
        /// as text for each assembly; cancelling stops everything. One transaction creates an
        /// assembly per group, a second renames the assembly types, and the number created is
        /// shown.
        /// </summary>
        void GroupByHostIdAndCreateAssemblystFromElementInfo(List<ElementInfoCS> elementsForAssemblies, string nameTemplate)
        {
            AssemblyCreationController assemblyController = new AssemblyCreationController();

            IOrderedEnumerable<IGrouping<string, ElementInfoCS>> forAssembly =
                elementsForAssemblies.Select(row => new { row.HostID, row })
                .GroupBy(a => a.HostID, a => a.row).OrderBy(g => g.Key);

            // Passed by reference to every CreateAssembly call, so the controller can keep
            // numbering across groups.
            int cntAssemblies = 1;
            Autodesk.Revit.DB.Definition nearbyElementParameterForAssemblyInstanceMark = FindHostElementsParameters(elementsForAssemblies);
            if (nearbyElementParameterForAssemblyInstanceMark == null)
                return;

            int assCreatedCnt = 0;
            Dictionary<Autodesk.Revit.DB.AssemblyInstance, string> asstyTypeNames = new Dictionary<Autodesk.Revit.DB.AssemblyInstance, string>();
            var transAssemblyCreate = new Autodesk.Revit.DB.Transaction(_uiApp.ActiveUIDocument.Document);
            transAssemblyCreate.SetName("Create Assembly Instance");
            var options = transAssemblyCreate.GetFailureHandlingOptions();
            // Failures raised during creation are passed to NewAssemblyCreatedMessageSwallower,
            // and SetClearAfterRollback(true) clears them if the transaction rolls back.
            options.SetFailuresPreprocessor(new NewAssemblyCreatedMessageSwallower());
            options.SetClearAfterRollback(true);
            transAssemblyCreate.SetFailureHandlingOptions(options);
            transAssemblyCreate.Start();
            foreach (var g in forAssembly)
            {
                ElementId categoryId = null;
                List<ElementId> elementsIdsForAssembly = new List<ElementId>();
                int hostId;
                // A missing or non-numeric host id skips the host part, so the assembly gets no
                // host element, no category and an empty parameter value.
                bool gotHost = Int32.TryParse(g.Key, out hostId);
                string hostParameterValue = "";
                if (gotHost)
                {
                    ElementId elemId = new ElementId(hostId);
                    Autodesk.Revit.DB.Element elem = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elemId);
                    if (nearbyElementParameterForAssemblyInstanceMark != null)
                    {
                        Autodesk.Revit.DB.Parameter par = ElementUtils.ParameterUtilsAc.GetParameter(elem, nearbyElementParameterForAssemblyInstanceMark);
                        // The value is turned into text: doubles through the unit conversion with
                        // rounding, yes/no integers as true or false, element ids as the
                        // referenced element's name, and a negative id as empty. A host
                        // without the parameter keeps an empty value.
                        if (par != null)
                        switch (par.StorageType)
                        {
                            case Autodesk.Revit.DB.StorageType.Double:
                                hostParameterValue = UnitUtilities.MyUnit.CovertFromApiWithRounding(par, false).ToString();
                                break;
                            case Autodesk.Revit.DB.StorageType.String:
                                hostParameterValue = par.AsString();
                                break;
                            case Autodesk.Revit.DB.StorageType.Integer:
                                if (par.Definition.GetDataType() == Autodesk.Revit.DB.SpecTypeId.Boolean.YesNo)
                                {
                                    hostParameterValue = par.AsInteger() > 0 ? "true" : "false";
                                }
                                else
                                    hostParameterValue = par.AsInteger().ToString();
                                break;
                            case Autodesk.Revit.DB.StorageType.ElementId:
                                ElementId parId = par.AsElementId();
                                if (parId != null && parId.IntegerValue >= 0)
                                {
                                    Element element = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, parId);
                                    hostParameterValue = element.Name;
                                }
                                else
                                    hostParameterValue = string.Empty;
                                break;
                        }
                    }

                    if (elem != null)
                        if (elem.Category != null)
                            categoryId = elem.Category.Id;
                    // A host id of -1 skips the whole group through continue, so its elements form
                    // no assembly.
                    if (elemId != null)
                        if (elemId.IntegerValue != -1)
                            elementsIdsForAssembly.Add(elemId);
                        else
                            continue;
                    else
                        continue;
                }
                // Each info's Id is added; an info whose Id cannot be read, including a null
                // entry, is skipped.
                foreach (ElementInfoCS dr in g)
                {
                    int elId = -1;
                    try
                    {
                        elId = dr.Id;
                    }
                    catch
                    { continue; }
                    ElementId elemId = new ElementId(elId);
                    if (elemId != null)
                        if (elemId.IntegerValue != -1)
                            elementsIdsForAssembly.Add(elemId);
                }

                // Only groups for which CreateAssembly reports success count towards the final
                // message.
                if (assemblyController.CreateAssembly(elementsIdsForAssembly, categoryId, _uiApp.ActiveUIDocument.Document, hostParameterValue, ref cntAssemblies, ref asstyTypeNames))
                    assCreatedCnt++;
            }
            transAssemblyCreate.Commit();

            // The same transaction object is started again for the renaming pass after the
            // instances have been committed.
            transAssemblyCreate.Start();
            int iterCnt = 1;
            foreach (KeyValuePair<Autodesk.Revit.DB.AssemblyInstance, string> dt in asstyTypeNames)
            {
                string attName = dt.Value;
                int cntItr = 1;

                if (iterCnt > 1)
                    cntItr = iterCnt;

                // Renames each assembly type. A refused name gets a counter appended and is tried
                // again, for example Wall, then Wall1, then Wall2. A blank or invalid name leaves
                // the type as it is.
                while (true)
                {
                    try
                    {
                        if (!String.IsNullOrWhiteSpace(attName) && Autodesk.Revit.DB.NamingUtils.IsValidName(attName))
                            dt.Key.AssemblyTypeName = attName;

                        break;
                    }
                    catch (Exception ex)
                    {
                        attName = dt.Value + cntItr.ToString();
                        cntItr++;
                    }
                }
            }
            transAssemblyCreate.Commit();


            // The message appears only when at least one assembly was created.
            if (assCreatedCnt != 0)
            {
                MessageBox.Show(assCreatedCnt.ToString() + " assembly(-s) created.", Localization.GetString("messageBoxCaptionMessage"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Parameter definition
        /// </summary>
        /// <param name="elementsForAssemblies"></param>
        /// <returns></returns>
        Autodesk.Revit.DB.Definition FindHostElementsParameters(List<ElementInfoCS> elementsForAssemblies)
        {
            // Uses only the first element's host. It lists the host's parameter names sorted, lets
            // the user pick one and returns the first definition with that name. Null when the
            // host id is missing or not numeric, the dialog is cancelled or nothing is picked.
            if(elementsForAssemblies.First<ElementInfoCS>().HostID != null)
            {
                int hostId;
                bool gotHost = Int32.TryParse(elementsForAssemblies.First<ElementInfoCS>().HostID, out hostId);
                if (gotHost)
                {
                    ElementId elemId = new ElementId(hostId);
                    Autodesk.Revit.DB.Element elem = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elemId);

                    List<string> cbxItems = new List<string>();
                    foreach (Autodesk.Revit.DB.Parameter p in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elem))
                    {
                        if (p != null)
                            if (p.Definition != null)
                                cbxItems.Add(p.Definition.Name);
                    }
                    // SelectedId indexes this sorted list, so the name has to be looked up again
                    // among the parameters.
                    cbxItems.Sort();

                    CalculateValue.SelectParameterListForm2 pLF = new CalculateValue.SelectParameterListForm2(cbxItems, String.Format(Localization.GetString("globalCaptionSelectParameterForCategory"), elem.Category.Name));
                    if (pLF.ShowDialog() == DialogResult.OK)
                    {
                        if (pLF.SelectedId >= 0)
                        {
                            string sname = "";
                            try
                            {
                                sname = cbxItems[pLF.SelectedId];
                            }
                            catch (Exception ex)
                            { }
                            foreach (Autodesk.Revit.DB.Parameter p in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elem))
                            {
                                if (p != null)
                                    if (p.Definition != null)
                                        if (p.Definition.Name == sname)
                                            return p.Definition;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// DataTable variant: groups rows by the text Host ID column and reads element ids from the
        /// Id column. Renaming skips types whose name already starts with the target, and the
        /// result caption is not localized.
        /// </summary>
        void GroubByHostIdAndCreateAssemblies(System.Data.DataTable dt, string nameTemplate)
        {
            AssemblyCreationController assemblyController = new AssemblyCreationController();

            IOrderedEnumerable<IGrouping<string, DataRow>> forAssembly =
                dt.AsEnumerable().Select(row => new { HostId = row.Field<string>("Host ID"), row })
                .GroupBy(a => a.HostId, a => a.row).OrderBy(g => g.Key);

            int cntAssemblies = 1;
            Autodesk.Revit.DB.Definition nearbyElementParameterForAssemblyInstanceMark = FindHostElementsParameters(dt);
            if (nearbyElementParameterForAssemblyInstanceMark == null)
                return;

            int assCreatedCnt = 0;
            Dictionary<Autodesk.Revit.DB.AssemblyInstance, string> asstyTypeNames = new Dictionary<Autodesk.Revit.DB.AssemblyInstance, string>();
            Autodesk.Revit.DB.Transaction transAssemblyCreate = new Autodesk.Revit.DB.Transaction(_uiApp.ActiveUIDocument.Document);
            transAssemblyCreate.SetName("Create Assembly Instance");
            Autodesk.Revit.DB.FailureHandlingOptions options = transAssemblyCreate.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new NewAssemblyCreatedMessageSwallower());
            options.SetClearAfterRollback(true);
            transAssemblyCreate.SetFailureHandlingOptions(options);
            transAssemblyCreate.Start();
            foreach (var g in forAssembly)
            {
                ElementId categoryId = null;
                List<ElementId> elementsIdsForAssembly = new List<ElementId>();
                int hostId;
                bool gotHost = Int32.TryParse(g.Key, out hostId);
                string hostParameterValue = "";
                if (gotHost)
                {
                    ElementId elemId = new ElementId(hostId);
                    Autodesk.Revit.DB.Element elem = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elemId);
                    if (nearbyElementParameterForAssemblyInstanceMark != null)
                    {
                        Autodesk.Revit.DB.Parameter par = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(elem, nearbyElementParameterForAssemblyInstanceMark);
                        switch (par.StorageType)
                        {
                            case Autodesk.Revit.DB.StorageType.Double:
                                hostParameterValue = UnitUtilities.MyUnit.CovertFromApiWithRounding(par, false).ToString();
                                break;
                            case Autodesk.Revit.DB.StorageType.String:
                                hostParameterValue = par.AsString();
                                break;
                            case Autodesk.Revit.DB.StorageType.Integer:
                                if (par.Definition.GetDataType() == Autodesk.Revit.DB.SpecTypeId.Boolean.YesNo)
                                {
                                    hostParameterValue = par.AsInteger() > 0 ? "true" : "false";
                                }
                                else
                                    hostParameterValue = par.AsInteger().ToString();
                                break;
                            case Autodesk.Revit.DB.StorageType.ElementId:
                                ElementId parId = par.AsElementId();
                                if (parId != null && parId.IntegerValue >= 0)
                                {
                                    Autodesk.Revit.DB.Element element = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, parId);
                                    hostParameterValue = element.Name;
                                }
                                else
                                    hostParameterValue = string.Empty;
                                break;
                        }
                    }

                    if (elem != null)
                        if (elem.Category != null)
                            categoryId = elem.Category.Id;
                    if (elemId != null)
                        if (elemId.IntegerValue != -1)
                            elementsIdsForAssembly.Add(elemId);
                        else
                            continue;
                    else
                        continue;
                }
                foreach (DataRow dr in g)
                {
                    // The unboxing cast needs Id stored as an int; any other type skips the row.
                    object elId = dr["Id"];
                    int elementId = -1;
                    try
                    {
                        elementId = (int)elId;
                    }
                    catch
                    { continue; }
                    ElementId elemId = new ElementId(elementId);
                    if (elemId != null)
                        if (elemId.IntegerValue != -1)
                            elementsIdsForAssembly.Add(elemId);
                }

                if (assemblyController.CreateAssembly(elementsIdsForAssembly, categoryId, _uiApp.ActiveUIDocument.Document, hostParameterValue, ref cntAssemblies, ref asstyTypeNames))
                    assCreatedCnt++;
            }
            transAssemblyCreate.Commit();

            transAssemblyCreate.Start();
            int iterCnt = 1;
            foreach (KeyValuePair<Autodesk.Revit.DB.AssemblyInstance, string> dt2 in asstyTypeNames)
            {
                string attName = dt2.Value;
                int cntItr = 1;

                if (iterCnt > 1)
                    cntItr = iterCnt;

                while (true)
                {
                    try
                    {
                        // Renames only when the current type name does not already start with the
                        // target; a refused name retries with a counter appended.
                        if (!AssemblyCreationController.IsAssemblyTypeNameStartingWithString(dt2.Key.AssemblyTypeName, attName))
                            dt2.Key.AssemblyTypeName = attName;

                        break;
                    }
                    catch (Exception ex)
                    {
                        attName = dt2.Value + cntItr.ToString();
                        cntItr++;
                    }
                }
            }
            transAssemblyCreate.Commit();


            if (assCreatedCnt != 0)
            {
                MessageBox.Show(assCreatedCnt.ToString() + " assembly(-s) created.", "Message",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Parameter definition
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        Autodesk.Revit.DB.Definition FindHostElementsParameters(System.Data.DataTable dt)
        {
            // Walks host groups in id order and shows the dialog for each numeric host until one
            // pick matches a parameter name, so cancelling for one host opens the dialog for the
            // next.
            IOrderedEnumerable<IGrouping<string, DataRow>> forAssembly =
                dt.AsEnumerable().Select(row => new { HostId = row.Field<string>("Host ID"), row })
                .GroupBy(a => a.HostId, a => a.row).OrderBy(g => g.Key);

            foreach (var gh in forAssembly)
            {
                int hostId;
                bool gotHost = Int32.TryParse(gh.Key, out hostId);
                if (gotHost)
                {
                    ElementId elemId = new ElementId(hostId);
                    Autodesk.Revit.DB.Element elem = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elemId);

                    List<string> cbxItems = new List<string>();
                    foreach (Autodesk.Revit.DB.Parameter p in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elem))
                    {
                        if (p != null)
                            if (p.Definition != null)
                                cbxItems.Add(p.Definition.Name);
                    }
                    cbxItems.Sort();

                    CalculateValue.SelectParameterListForm2 pLF = new CalculateValue.SelectParameterListForm2(cbxItems, "Select " + elem.Category.Name + " Parameter");
                    if (pLF.ShowDialog() == DialogResult.OK)
                    {
                        if (pLF.SelectedId >= 0)
                        {
                            string sname = "";
                            try
                            {
                                sname = cbxItems[pLF.SelectedId];
                            }
                            catch (Exception ex)
                            { }
                            foreach (Autodesk.Revit.DB.Parameter p in BelveTra.ElementUtils.ParameterUtilsAc.ParametersSet(elem))
                            {
                                if (p != null)
                                    if (p.Definition != null)
                                        if (p.Definition.Name == sname)
                                            return p.Definition;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True only when the grid is bound to a table and the row passes both the tree filter
        /// pairs and the grid filter pairs; any error gives false.
        /// </summary>
        internal bool CheckRowFilter(DataRow row)
        {
            try
            {
                System.Data.DataTable dt = dataGridView.DataSource as System.Data.DataTable;
                if (dt == null) return false;

                bool ret = CheckRowFilter(RowFilter, dt, row);
                if (!ret) return false;

                ret = CheckRowFilter(RowFilterGrid, dt, row);
                if (!ret) return false;

                return true;
            }
            catch (Exception ex)
            { }

            return false;
        }

        /// <summary>
        /// Every pair must name a column of dt, and the row's value text must equal the pair's
        /// value; a null list passes. The column is checked on the grid table but read from the
        /// row, so the row must have it too.
        /// </summary>
        private bool CheckRowFilter(List<KeyValue> list, System.Data.DataTable dt, DataRow row)
        {
            try
            {
                if (list != null)
                {
                    foreach (KeyValue pair in list)
                    {
                        if (!dt.Columns.Contains(pair.Key)) return false;
                        if (row[pair.Key].ToString() != pair.Value) return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            { }

            return false;
        }

        /// <summary>
        /// Cancelling every user deletion stops the Delete key from removing rows; rows go away
        /// only through the delete command.
        /// </summary>
        private void dataGridView_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Clears the selection and selects the top-left cell when there are rows; errors are
        /// ignored.
        /// </summary>
        public void SelectFirstCellOfGrid()
        {
            try
            {
                if (dataGridView != null)
                {
                    if (dataGridView.Rows != null && dataGridView.Rows.Count > 0)
                    {
                        dataGridView.ClearSelection();
                        dataGridView.Rows[0].Cells[0].Selected = true;
                    }
                }
            }
            catch
            { }
        }

        public DataGridView GetDataGridView()
        {
            return dataGridView;
        }

        /// <summary>
        /// Acts only when the grid is sorted on the first selected cell's column. It records each
        /// selected cell's row with that column, saves and clears the view sort, then reselects
        /// those cells. DataRowComparer compares field values, so rows with identical values are
        /// all reselected. Returns whether a sort was saved.
        /// </summary>
        public static bool IfColumnSortedBeforeChange(DataGridView dataGridView, out string sort, out List<Tuple<DataRow, string>> selectedPrior)
        {
            sort = "";
            selectedPrior = new List<Tuple<DataRow, string>>();
            List<Tuple<DataRow, string>> prior = selectedPrior;

            try
            {
                if (dataGridView.SortedColumn != null)
                {
                    if (dataGridView.SortedColumn.Name == dataGridView.SelectedCells[0].OwningColumn.Name)
                    {
                        foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                        {
                            prior.Add(new Tuple<DataRow, string>(((DataRowView)cell.OwningRow.DataBoundItem).Row, dataGridView.SelectedCells[0].OwningColumn.Name));
                        }

                        sort = (dataGridView.DataSource as System.Data.DataTable).DefaultView.Sort;
                        (dataGridView.DataSource as System.Data.DataTable).DefaultView.Sort = "";
                        dataGridView.Refresh();
                        dataGridView.ClearSelection();

                        foreach (DataGridViewRow r in dataGridView.Rows)
                        {
                            Tuple<DataRow, string> found = prior.Find(x => DataRowComparer.Default.Equals(((DataRowView)r.DataBoundItem).Row, x.Item1));
                            if (found != null)
                                r.Cells[found.Item2].Selected = true;
                        }
                    }
                }
            }
            catch
            { }
            return sort != "";
        }

        /// <summary>
        /// Restores the saved sort, commits pending changes on the table, then reselects the
        /// recorded cells the same way.
        /// </summary>
        public static void IfColumnSortedAfterChange(DataGridView dataGridView, string sort, List<Tuple<DataRow, string>> selectedPrior)
        {
            try
            {
                if (sort != "")
                {
                    (dataGridView.DataSource as System.Data.DataTable).DefaultView.Sort = sort;
                    try
                    {
                        (dataGridView.DataSource as System.Data.DataTable).DefaultView.Table.AcceptChanges();
                    }
                    catch
                    { }

                    dataGridView.Refresh();
                    dataGridView.ClearSelection();

                    foreach (DataGridViewRow r in dataGridView.Rows)
                    {
                        Tuple<DataRow, string> found = selectedPrior.Find(x => DataRowComparer.Default.Equals(((DataRowView)r.DataBoundItem).Row, x.Item1));
                        if (found != null)
                            r.Cells[found.Item2].Selected = true;
                    }
                }
            }
            catch
            { }
        }

        #region Designer

        /// <summary>
        /// Owns the context menu and the image list and is disposed with the control.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.TreeView treeView;
        public System.Windows.Forms.DataGridView dataGridView;
        public System.Windows.Forms.ContextMenuStrip cmGrid;
        public System.Windows.Forms.Button btGeneric;
        public System.Windows.Forms.Button btGeneric1;
        public System.Windows.Forms.Button buttonExport2Excel;
        /// <summary>The export button and button row under the names of the older BidBrowser.</summary>
        public System.Windows.Forms.Button buttonExportToExcel => buttonExport2Excel;
        public System.Windows.Forms.TableLayoutPanel tableLayoutPanel4 => tableLayoutPanelButtons;
        public System.Windows.Forms.Button buttonImportFromExcel;
        public System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        public System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripMenuItem menuItemCopyToClipboard;
        public System.Windows.Forms.ToolStripMenuItem menuItemSelectColumn;
        private System.Windows.Forms.ToolStripMenuItem menuItemFilterBySelectedData;
        private System.Windows.Forms.ToolStripMenuItem menuItemRemoveFilter;
        private System.Windows.Forms.ToolStripMenuItem menuItemDistinctValues;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        public System.Windows.Forms.Button buttonDrawTable;
        public System.Windows.Forms.Button buttonConfigureGrouping;
        private System.Windows.Forms.ToolStripMenuItem menuItemSort;
        private System.Windows.Forms.ToolStripMenuItem menuItemCreateAssembly;
        public System.Windows.Forms.ImageList imageList;
        public System.Windows.Forms.TableLayoutPanel tableLayoutPanelGrouping;
        public System.Windows.Forms.TableLayoutPanel tableLayoutPanelButtons;
        public System.Windows.Forms.ToolStripMenuItem menuItemChangeValue;
        public System.Windows.Forms.ToolStripMenuItem menuItemDeleteRows;
        public System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        public System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        public System.Windows.Forms.TableLayoutPanel tableLayoutPanelLeftSide;

        /// <summary>
        /// Disposes the designer components only on explicit disposal, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a split container with the tree and grouping panel in the fixed Panel1
        /// and the grid with a button row in Panel2. The grid uses cmGrid and wires the edit,
        /// header-click, sort, data-error and row-deletion handlers. The Create Assembly item and
        /// both generic buttons start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BidBrowserModify2));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelGrouping = new System.Windows.Forms.TableLayoutPanel();
            this.buttonConfigureGrouping = new System.Windows.Forms.Button();
            this.treeView = new System.Windows.Forms.TreeView();
            this.tableLayoutPanelLeftSide = new System.Windows.Forms.TableLayoutPanel();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.cmGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemChangeValue = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDeleteRows = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemSelectColumn = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemFilterBySelectedData = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDistinctValues = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemRemoveFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSort = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemCopyToClipboard = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemCreateAssembly = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonImportFromExcel = new System.Windows.Forms.Button();
            this.buttonExport2Excel = new System.Windows.Forms.Button();
            this.buttonDrawTable = new System.Windows.Forms.Button();
            this.btGeneric = new System.Windows.Forms.Button();
            this.btGeneric1 = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelGrouping.SuspendLayout();
            this.tableLayoutPanelLeftSide.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.cmGrid.SuspendLayout();
            this.tableLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanelLeftSide);
            this.splitContainer1.Size = new System.Drawing.Size(774, 371);
            this.splitContainer1.SplitterDistance = 177;
            this.splitContainer1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelGrouping, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.treeView, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(177, 371);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanelGrouping
            // 
            this.tableLayoutPanelGrouping.AutoSize = true;
            this.tableLayoutPanelGrouping.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelGrouping.ColumnCount = 1;
            this.tableLayoutPanelGrouping.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelGrouping.Controls.Add(this.buttonConfigureGrouping, 0, 0);
            this.tableLayoutPanelGrouping.Location = new System.Drawing.Point(3, 339);
            this.tableLayoutPanelGrouping.Name = "tableLayoutPanelGrouping";
            this.tableLayoutPanelGrouping.RowCount = 1;
            this.tableLayoutPanelGrouping.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelGrouping.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
            this.tableLayoutPanelGrouping.Size = new System.Drawing.Size(114, 29);
            this.tableLayoutPanelGrouping.TabIndex = 0;
            // 
            // buttonConfigureGrouping
            // 
            this.buttonConfigureGrouping.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonConfigureGrouping.AutoSize = true;
            this.buttonConfigureGrouping.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonConfigureGrouping.Location = new System.Drawing.Point(3, 3);
            this.buttonConfigureGrouping.Name = "buttonConfigureGrouping";
            this.buttonConfigureGrouping.Size = new System.Drawing.Size(108, 23);
            this.buttonConfigureGrouping.TabIndex = 0;
            this.buttonConfigureGrouping.Text = "Configure Grouping";
            this.buttonConfigureGrouping.UseVisualStyleBackColor = true;
            this.buttonConfigureGrouping.Click += new System.EventHandler(this.buttonConfigureGrouping_Click);
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(3, 3);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(171, 330);
            this.treeView.TabIndex = 1;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseClick);
            // 
            // tableLayoutPanelLeftSide
            // 
            this.tableLayoutPanelLeftSide.ColumnCount = 2;
            this.tableLayoutPanelLeftSide.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelLeftSide.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelLeftSide.Controls.Add(this.dataGridView, 0, 0);
            this.tableLayoutPanelLeftSide.Controls.Add(this.tableLayoutPanelButtons, 0, 1);
            this.tableLayoutPanelLeftSide.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelLeftSide.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelLeftSide.Name = "tableLayoutPanelLeftSide";
            this.tableLayoutPanelLeftSide.RowCount = 2;
            this.tableLayoutPanelLeftSide.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelLeftSide.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelLeftSide.Size = new System.Drawing.Size(593, 371);
            this.tableLayoutPanelLeftSide.TabIndex = 0;
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanelLeftSide.SetColumnSpan(this.dataGridView, 2);
            this.dataGridView.ContextMenuStrip = this.cmGrid;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(3, 3);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.Size = new System.Drawing.Size(587, 330);
            this.dataGridView.TabIndex = 1;
            this.dataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellValueChanged);
            this.dataGridView.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_ColumnHeaderMouseClick);
            this.dataGridView.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dataGridView_ColumnWidthChanged);
            this.dataGridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView_DataError);
            this.dataGridView.Sorted += new System.EventHandler(this.dataGridView_Sorted);
            this.dataGridView.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridView_UserDeletingRow);
            // 
            // cmGrid
            // 
            this.cmGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemChangeValue,
            this.menuItemDeleteRows,
            this.toolStripSeparator1,
            this.menuItemSelectColumn,
            this.menuItemFilterBySelectedData,
            this.menuItemDistinctValues,
            this.menuItemRemoveFilter,
            this.menuItemSort,
            this.toolStripSeparator2,
            this.menuItemCopyToClipboard,
            this.toolStripSeparator3,
            this.menuItemCreateAssembly});
            this.cmGrid.Name = "cmGrid";
            this.cmGrid.Size = new System.Drawing.Size(210, 220);
            this.cmGrid.Opening += new System.ComponentModel.CancelEventHandler(this.cmGrid_Opening);
            // 
            // menuItemChangeValue
            // 
            this.menuItemChangeValue.Name = "menuItemChangeValue";
            this.menuItemChangeValue.Size = new System.Drawing.Size(209, 22);
            this.menuItemChangeValue.Text = "Change Value";
            this.menuItemChangeValue.Click += new System.EventHandler(this.miChangeValue_Click);
            // 
            // menuItemDeleteRows
            // 
            this.menuItemDeleteRows.Name = "menuItemDeleteRows";
            this.menuItemDeleteRows.Size = new System.Drawing.Size(209, 22);
            this.menuItemDeleteRows.Text = "Delete Selected Elements";
            this.menuItemDeleteRows.Click += new System.EventHandler(this.miDeleteRows_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(206, 6);
            // 
            // menuItemSelectColumn
            // 
            this.menuItemSelectColumn.Name = "menuItemSelectColumn";
            this.menuItemSelectColumn.Size = new System.Drawing.Size(209, 22);
            this.menuItemSelectColumn.Text = "Select Column";
            this.menuItemSelectColumn.Click += new System.EventHandler(this.miSelectColumn_Click);
            // 
            // menuItemFilterBySelectedData
            // 
            this.menuItemFilterBySelectedData.Name = "menuItemFilterBySelectedData";
            this.menuItemFilterBySelectedData.Size = new System.Drawing.Size(209, 22);
            this.menuItemFilterBySelectedData.Text = "Filter by Selected Data";
            this.menuItemFilterBySelectedData.Click += new System.EventHandler(this.miFilterBySelectedData_Click);
            // 
            // menuItemDistinctValues
            // 
            this.menuItemDistinctValues.Name = "menuItemDistinctValues";
            this.menuItemDistinctValues.Size = new System.Drawing.Size(209, 22);
            this.menuItemDistinctValues.Text = "Distinct Values in Column";
            this.menuItemDistinctValues.Click += new System.EventHandler(this.miDistinctValues_Click);
            // 
            // menuItemRemoveFilter
            // 
            this.menuItemRemoveFilter.Name = "menuItemRemoveFilter";
            this.menuItemRemoveFilter.Size = new System.Drawing.Size(209, 22);
            this.menuItemRemoveFilter.Text = "Remove All Filters";
            this.menuItemRemoveFilter.Click += new System.EventHandler(this.miRemoveFilter_Click);
            // 
            // menuItemSort
            // 
            this.menuItemSort.Name = "menuItemSort";
            this.menuItemSort.Size = new System.Drawing.Size(209, 22);
            this.menuItemSort.Text = "Sort";
            this.menuItemSort.Click += new System.EventHandler(this.miSort_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(206, 6);
            // 
            // menuItemCopyToClipboard
            // 
            this.menuItemCopyToClipboard.Name = "menuItemCopyToClipboard";
            this.menuItemCopyToClipboard.Size = new System.Drawing.Size(209, 22);
            this.menuItemCopyToClipboard.Text = "Copy to Clipboard";
            this.menuItemCopyToClipboard.Click += new System.EventHandler(this.miCopyToClipboard_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(206, 6);
            // 
            // menuItemCreateAssembly
            // 
            this.menuItemCreateAssembly.Name = "menuItemCreateAssembly";
            this.menuItemCreateAssembly.Size = new System.Drawing.Size(209, 22);
            this.menuItemCreateAssembly.Text = "Create Assembly";
            this.menuItemCreateAssembly.Visible = false;
            this.menuItemCreateAssembly.Click += new System.EventHandler(this.menuItemCreateAssembly_Click);
            // 
            // tableLayoutPanelButtons
            // 
            this.tableLayoutPanelButtons.AutoSize = true;
            this.tableLayoutPanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelButtons.ColumnCount = 5;
            this.tableLayoutPanelLeftSide.SetColumnSpan(this.tableLayoutPanelButtons, 2);
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelButtons.Controls.Add(this.buttonImportFromExcel, 0, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.buttonExport2Excel, 0, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.buttonDrawTable, 1, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.btGeneric, 2, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.btGeneric1, 3, 0);
            this.tableLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelButtons.Location = new System.Drawing.Point(3, 339);
            this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
            this.tableLayoutPanelButtons.RowCount = 1;
            this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelButtons.Size = new System.Drawing.Size(587, 29);
            this.tableLayoutPanelButtons.TabIndex = 0;
            // 
            // buttonImportFromExcel
            // 
            this.buttonImportFromExcel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonImportFromExcel.AutoSize = true;
            this.buttonImportFromExcel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonImportFromExcel.Location = new System.Drawing.Point(97, 3);
            this.buttonImportFromExcel.Name = "buttonImportFromExcel";
            this.buttonImportFromExcel.Size = new System.Drawing.Size(98, 23);
            this.buttonImportFromExcel.TabIndex = 2;
            this.buttonImportFromExcel.Text = "Import from Excel";
            this.buttonImportFromExcel.UseVisualStyleBackColor = true;
            this.buttonImportFromExcel.Click += new System.EventHandler(this.buttonImportFromExcel_Click);
            // 
            // buttonExport2Excel
            // 
            this.buttonExport2Excel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonExport2Excel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonExport2Excel.Location = new System.Drawing.Point(3, 3);
            this.buttonExport2Excel.Name = "buttonExport2Excel";
            this.buttonExport2Excel.Size = new System.Drawing.Size(88, 23);
            this.buttonExport2Excel.TabIndex = 0;
            this.buttonExport2Excel.Text = "Export to Excel";
            this.buttonExport2Excel.UseVisualStyleBackColor = true;
            this.buttonExport2Excel.Click += new System.EventHandler(this.buttonExport2Excel_Click);
            // 
            // buttonDrawTable
            // 
            this.buttonDrawTable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonDrawTable.AutoSize = true;
            this.buttonDrawTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonDrawTable.Location = new System.Drawing.Point(201, 3);
            this.buttonDrawTable.Name = "buttonDrawTable";
            this.buttonDrawTable.Size = new System.Drawing.Size(72, 23);
            this.buttonDrawTable.TabIndex = 0;
            this.buttonDrawTable.Text = "Draw Table";
            this.buttonDrawTable.UseVisualStyleBackColor = true;
            this.buttonDrawTable.Click += new System.EventHandler(this.buttonDrawTable_Click);
            // 
            // btGeneric
            // 
            this.btGeneric.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btGeneric.AutoSize = true;
            this.btGeneric.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btGeneric.Location = new System.Drawing.Point(279, 3);
            this.btGeneric.Name = "btGeneric";
            this.btGeneric.Size = new System.Drawing.Size(54, 23);
            this.btGeneric.TabIndex = 1;
            this.btGeneric.Text = "Generic";
            this.btGeneric.UseVisualStyleBackColor = true;
            this.btGeneric.Visible = false;
            // 
            // btGeneric1
            // 
            this.btGeneric1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btGeneric1.AutoSize = true;
            this.btGeneric1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btGeneric1.Location = new System.Drawing.Point(339, 3);
            this.btGeneric1.Name = "btGeneric1";
            this.btGeneric1.Size = new System.Drawing.Size(60, 23);
            this.btGeneric1.TabIndex = 1;
            this.btGeneric1.Text = "Generic1";
            this.btGeneric1.UseVisualStyleBackColor = true;
            this.btGeneric1.Visible = false;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "1x1-pixel.png");
            this.imageList.Images.SetKeyName(1, "opening.PNG");
            this.imageList.Images.SetKeyName(2, "window.PNG");
            // 
            // BidBrowserModify2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "BidBrowserModify2";
            this.Size = new System.Drawing.Size(774, 371);
            this.Load += new System.EventHandler(this.BidBrowser_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanelGrouping.ResumeLayout(false);
            this.tableLayoutPanelGrouping.PerformLayout();
            this.tableLayoutPanelLeftSide.ResumeLayout(false);
            this.tableLayoutPanelLeftSide.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.cmGrid.ResumeLayout(false);
            this.tableLayoutPanelButtons.ResumeLayout(false);
            this.tableLayoutPanelButtons.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
