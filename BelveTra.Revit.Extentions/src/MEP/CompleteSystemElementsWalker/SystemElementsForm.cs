/*
 * Shows an MEP system tree in a tree view beside a grid of element parameters, and keeps the grid,
 * the tree and the Revit selection in step. There are two ways to fill it. InitOnlyTree builds a
 * tree of captions only and leaves _dataTable null, so picking a node selects and shows the
 * element in the model. Init builds a DataTable from every element in the tree through
 * ElementsToDataTable and maps each tree node to its row in _treeRows; picking a node then copies
 * the rows of that node and all its descendants into a temporary table limited to
 * selectedParameters. Grid edits are written back to element parameters unless the form was built
 * read-only, and the context-menu filters always rebuild a fresh temporary table from the rows on
 * screen. CalculateFixtureElements and SetDesignPoints walk the same tree to count fixtures and
 * mark design points on pipe fittings, and the window position is kept in static fields from one
 * instance to the next.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Linq;
using Ac.Mui;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.DrawDataTable;
using BelveTra.Revit.Extentions.Export;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using System.Drawing;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using Color = System.Drawing.Color;
using Form = System.Windows.Forms.Form;
using Point = System.Drawing.Point;

using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public partial class SystemElementsForm : Form, IF1Help
    {
       

        #region instance variables

        /// <summary>
        /// ActiveUIDocument is read from this at each use, so selections and unit conversions
        /// always go to whatever document is active at that moment.
        /// </summary>
        private UIApplication uiApp;


        /// <summary>
        /// Contravariant on its input, so FilterRows can take a lambda over object and hand it each
        /// DataRow.
        /// </summary>
        private delegate bool ShowRow<in T>(T x);
        /// <summary>
        /// The main table datatable
        /// </summary>
        private DataTable _dataTable;

        /// <summary>
        /// Maps a pipe element's integer id to its fixture information. Only pipe-curve elements
        /// are added, and the first entry for an id wins; menuItemCalculateQvz_Click reads it back.
        /// </summary>
        private Dictionary<int, PipeFixtureInformation> pipeFixtureInformationDictionary = new Dictionary<int, PipeFixtureInformation>();

        /// <summary>
        /// Holds only the active document, added in the constructor; it is passed to BuildTable so
        /// parameter values are read from that document.
        /// </summary>
        private List<Document> allDocuments;

        public bool DesignPointMode = false;
        public bool UseNearestConnectorToLookFrom = true;
        public bool CompleteSystemInvestigationMode = false;
        //treenodes dictionary with rows for this node
        public Dictionary<TreeNode, List<DataRow>> _treeRows;

        /// <summary>
        /// Filled by BuildTable in Init. dataGridView_DataSourceChanged hides any column whose name
        /// is in it, whatever selectedParameters says.
        /// </summary>
        private HashSet<string> hiddenColumns;

        /// <summary>
        /// Both dictionaries are filled by reference in BuildTable and then handed to
        /// SelectElementsForm as the parameters on offer.
        /// </summary>
        private Dictionary<string, ParameterInfo> allParameters;
        private Dictionary<string, ParameterInfo> commonParameters;

        /// <summary>
        /// Column widths the user set, keyed by column name. ShowTmpTable puts them back each time
        /// the grid is rebound, so widths stay the same across node changes and filters.
        /// </summary>
        private Dictionary<string, int> columnsWidths;

        /// <summary>
        /// Column names to show, in display order. GetTmpTable builds its columns in this order,
        /// and AddSpecialColumns always adds the two id columns to the end of the list.
        /// </summary>
        private List<string> selectedParameters;
        /// <summary>
        /// Set only by InitOnlyTree when the root is a range pipe and never reset afterwards; it
        /// makes BuildTreeOnly use the fitting caption that has no range number.
        /// </summary>
        private bool _doNotShowRangeNumber = false;

        private SystemTreeElement _mainPlumbingTreeElement;

        /// <summary>
        /// Ids of elements already marked as design points. It is not cleared by SetDesignPoints,
        /// so an element is added to a caller's list at most once for the life of the form.
        /// </summary>
        public List<ElementId> setPointElements = new List<ElementId>();

        /// <summary>
        /// Makes the missing design-point parameter check run once per SetDesignPoints call rather
        /// than once per element.
        /// </summary>
        private bool showDesignPointParameterMissing = true;

        #endregion

        #region constructor



        //for bal vals report
        public SystemElementsForm(UIApplication uiApp, bool readOnly, string text)
        {
            columnsWidths = new Dictionary<string, int>();

            InitializeComponent();
            try
            {
                // The Draw Table button is hidden for every instance, read-only or not.
                if (buttonDrawTable != null)
                {
                    buttonDrawTable.Visible = false;
                }
            }
            catch
            {

            }

            // ToolStripMenuItem is a component rather than a control, so each context-menu item
            // gets its text here, looked up by its designer Name.
            Localization.SetControlsText(this);
            menuItemChangeValue.Text = Localization.GetString(menuItemChangeValue.Name);
            menuItemDeleteRows.Text = Localization.GetString(menuItemDeleteRows.Name);
            menuItemSelectColumn.Text = Localization.GetString(menuItemSelectColumn.Name);
            menuItemfilterBySelectedData.Text = Localization.GetString(menuItemfilterBySelectedData.Name);
            menuItemdistinctValuesInColumn.Text = Localization.GetString(menuItemdistinctValuesInColumn.Name);
            menuItemRemoveAllFilters.Text = Localization.GetString(menuItemRemoveAllFilters.Name);
            menuItemCopyToClipboard.Text = Localization.GetString(menuItemCopyToClipboard.Name);


            // A null or empty caption keeps the title that was already on the form.
            if (!String.IsNullOrEmpty(text))
            {
                Text = text;
            }

            this.uiApp = uiApp;
            allDocuments = new List<Document>();
            // Only the active document is added, so elements that come from linked documents are
            // not looked up in their own document here.
            allDocuments.Add(uiApp.ActiveUIDocument.Document);

            // In read-only mode none of the three editing handlers are attached, so cells are not
            // grayed, edits are not limited per row, and nothing is written to the model.
            if (readOnly)
            {
                dataGridView.ReadOnly = true;
            }
            else
            {
                dataGridView.CellValueChanged += DataGridView_CellValueChanged;
                dataGridView.CellFormatting += DataGridView_CellFormatting;
                dataGridView.CellBeginEdit += DataGridView_CellBeginEdit;
            }
        }

        /// <summary>
        /// Writes one edited cell back to the Revit parameter whose name matches the column name.
        /// The element comes from the hidden ElementInfoCS column of the same grid row. Because the
        /// grid is bound to a copy made by GetTmpTable, the rows of _dataTable are not changed by
        /// this.
        /// </summary>
        private void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = dataGridView.Rows[e.RowIndex];
            // Every row carries its ElementInfoCS in the AGAElementHid column. AddSpecialColumns
            // is what keeps that column in every grid table, so this lookup by name depends on it.
            ElementInfoCS elementInfo = (ElementInfoCS)row.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
            if (elementInfo.ReadOnly)
            {
                return;
            }
            Element element = elementInfo.Element;
            string colName = dataGridView.Columns[e.ColumnIndex].Name;
            Parameter param = ParameterUtilsAc.GetParameter(element, colName);
            // Cleared cells (DBNull) and columns with no matching parameter are left alone. Only
            // Double, Integer and String storage are handled here; other storage types are skipped
            // without a message.
            if (param != null && !(row.Cells[e.ColumnIndex].Value is DBNull))
            {
                switch (param.StorageType)
                {
                    case StorageType.Double:
                        // The grid shows doubles in display units, so the value is converted back
                        // to internal API units before Set. For example, a length typed in
                        // millimetres is turned into the internal length unit first.
                        double val = UnitsToApiConversionExtensionMethods.Parameter_DUT_ToApi((double)row.Cells[e.ColumnIndex].Value, param);
                        param.Set(val);
                        break;
                    case StorageType.Integer:
                        // Yes/No parameters are stored as integers but come from the grid as bool,
                        // so true becomes 1 and false becomes 0; any other integer parameter is
                        // cast directly.
                        if (param.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                        {
                            param.Set((bool)row.Cells[e.ColumnIndex].Value ? 1 : 0);
                        }
                        else
                        {
                            param.Set((int)row.Cells[e.ColumnIndex].Value);
                        }
                        break;
                    case StorageType.String:
                        param.Set((string)row.Cells[e.ColumnIndex].Value);
                        break;
                }
            }

        }

        /// <summary>
        /// Stops an edit unless this row's HID parameter set contains the column name and the
        /// element is not read-only. So whether a cell can be edited depends on the row, even
        /// within the same column.
        /// </summary>
        private void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            HashSet<string> hidParams = (HashSet<string>)grid.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHIDParameters_ParameterName].Value;
            ElementInfoCS elementInfo = (ElementInfoCS)grid.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
            if (!hidParams.Contains(grid.Columns[e.ColumnIndex].Name) || elementInfo.ReadOnly)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Applies the same rule as DataGridView_CellBeginEdit, but for display: cells that cannot
        /// be edited get a gray background and are marked read-only.
        /// </summary>
        private void DataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            HashSet<string> hidParams = (HashSet<string>)grid.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHIDParameters_ParameterName].Value;
            ElementInfoCS elementInfo = (ElementInfoCS)grid.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
            // Columns that are already read-only through the bound DataTable are skipped, so only
            // cells that look editable get the gray marking.
            if ((!hidParams.Contains(grid.Columns[e.ColumnIndex].Name) || elementInfo.ReadOnly) && !grid.Columns[e.ColumnIndex].ReadOnly)
            {
                e.CellStyle.BackColor = Color.LightGray;
                // Marking the cell itself read-only is what changeValueToolStripMenuItem_Click and
                // cmGrid_Opening check, so bulk changes skip the cells that were grayed.
                grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
            }
        }

        #endregion

        #region init dataSources

        /// <summary>
        /// Fill the secondary table with data 
        /// </summary>
        /// <param name="te">MEPSystem</param>

        public void InitOnlyTree(SystemTreeElement te)
        {
            // Builds a tree of captions only, with no grid rows. Each call adds a new root node
            // without clearing the nodes already there, and stores the SystemTreeElement in each
            // node's Tag for treeViewIn_AfterSelect. BeginUpdate and EndUpdate stop the tree view
            // from redrawing while the nodes are added.
            treeViewIn.BeginUpdate();
            // A range-pipe root turns off range numbers for the captions of every descendant
            // fitting. The root's own fitting caption always uses the form without a number.
            if (te.Element != null && te.Element is MEPCurve && SystemManager.IsRangePipe(te.Element))
            {
                _doNotShowRangeNumber = true;
            }

            string nodeText = String.Empty;
            if (te.InvisiblePoint)
            {
                nodeText = Localization.GetString("globalCaptionInvisiblePoint");
            }
            else if (te.Element != null)
            {
                nodeText = te.Element.Category.Name;
            }

            // Captions are built by appending text. For example, a pipe with fixture information
            // and the Range type becomes "<category>: <sprinkler count caption>; <range pipe
            // caption>".
            if (te.PipeFixtureInformation != null)
            {
                nodeText = nodeText + ": " + string.Format(Localization.GetString("globalCaptionNumberofSprinklers"), te.PipeFixtureInformation.SK.ToString());
            }

            if (te.SystemTreeElementAdditionalInfo != null && te.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Range)
            {
                nodeText = nodeText + "; " + Localization.GetString("globalCaptionRangePipe");
            }

            if (te.SystemTreeElementAdditionalInfo != null && te.Element != null && te.Element is MEPCurve && te.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Sprinkler)
            {
                nodeText = nodeText + "; Sprinkler Pipe";
            }

            if (te.SystemTreeElementAdditionalInfo != null && te.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Distribution)
            {
                nodeText = nodeText + "; " + Localization.GetString("globalCaptionDistibutionPipe");
            }

            // Range fittings get a caption for their connection type. One whose connection type is
            // still Unknown is drawn in red so it stands out in the tree.
            bool red = false;
            if (te.SystemTreeElementAdditionalInfo != null && te.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range)
            {
                string connType = Localization.GetString("globalCaptionUnknown");

                if (te.SystemTreeElementAdditionalInfo.RangeConnectionType == RangeConnectionType.Centerd)
                {
                    connType = Localization.GetString("globalCaptionCenter");
                }
                else if (te.SystemTreeElementAdditionalInfo.RangeConnectionType == RangeConnectionType.Sided)
                {
                    connType = Localization.GetString("globalCaptionSide");
                }

                nodeText = nodeText + "; " + string.Format(Localization.GetString("globalCaptionDistributionFittingDescriptionWithoutNumber"), connType);
                if (te.SystemTreeElementAdditionalInfo.RangeConnectionType == RangeConnectionType.Unknown)
                {
                    red = true;
                }
            }
            else if (te.SystemTreeElementAdditionalInfo != null && ((te.Element != null && te.Element is FamilyInstance) || te.InvisiblePoint))
            {
                if (te.SystemTreeElementAdditionalInfo.FittingType == FittingType.Sprinkler)
                {
                    nodeText = nodeText + "; " + Localization.GetString("globalCaptionSprinklerFitting");
                }
                else if (te.SystemTreeElementAdditionalInfo.FittingType == FittingType.Distribution)
                {
                    nodeText = nodeText + "; " + Localization.GetString("globalCaptionDistributionFitting");
                }
                else if (te.SystemTreeElementAdditionalInfo.FittingType == FittingType.OnRange)
                {
                    nodeText = nodeText + "; " + Localization.GetString("globalCaptionRangeFitting");
                }

            }


            // The element is kept in Tag, and treeViewIn_AfterSelect reads it back when _dataTable
            // is null.
            TreeNode actual = treeViewIn.Nodes.Add(nodeText);
            if (red)
            {
                actual.ForeColor = Color.Red;
            }
            actual.Tag = te;

            // Children are added by recursion before EndUpdate, so the whole tree appears in a
            // single redraw.
            BuildTreeOnly(actual, te);
            treeViewIn.EndUpdate();
            if (treeViewIn.Nodes != null && treeViewIn.Nodes.Count > 0)
            {
                treeViewIn.ExpandAll();
            }
        }

        /// <summary>
        /// Recursive child version of the caption logic in InitOnlyTree. It adds design-point
        /// marking and, unless _doNotShowRangeNumber is set, the range number. Every child gets a
        /// node, including invisible points and nodes with no element.
        /// </summary>
        private void BuildTreeOnly(TreeNode rootNode, SystemTreeElement e)
        {

            foreach (SystemTreeElement trE in e.Childs)
            {
                TreeNode actual = null;
                string nodeText = string.Empty;

                if (trE.InvisiblePoint)
                {
                    nodeText = Localization.GetString("globalCaptionInvisiblePoint");
                }
                else if (trE.Element != null)
                {
                    nodeText = trE.Element.Category.Name;
                }

                string separator = ": ";

                bool isDesignPoint = false;
                // For a design point, the category is followed by ": <design point>" and later
                // parts use "; ". For example, "<category>: <design point>; <sprinklers>" instead
                // of "<category>: <sprinklers>".
                if (trE.DesignPoint)
                {
                    separator = "; ";
                    nodeText = nodeText + ": " + Localization.GetString("globalCaptionDesignPoint");
                    isDesignPoint = true;
                }


                if (trE.PipeFixtureInformation != null)
                {
                    nodeText = nodeText + separator + string.Format(Localization.GetString("globalCaptionNumberofSprinklers"), trE.PipeFixtureInformation.SK.ToString());
                }

                if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Range)
                {
                    nodeText = nodeText + "; " + Localization.GetString("globalCaptionRangePipe");
                }

                if (trE.SystemTreeElementAdditionalInfo != null && trE.Element != null && trE.Element is MEPCurve && trE.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Sprinkler)
                {
                    nodeText = nodeText + "; Sprinkler Pipe";
                }

                if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Distribution)
                {
                    nodeText = nodeText + "; " + Localization.GetString("globalCaptionDistibutionPipe");
                }

                bool red = false;
                if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range)
                {
                    string connType = Localization.GetString("globalCaptionUnknown");

                    if (trE.SystemTreeElementAdditionalInfo.RangeConnectionType == RangeConnectionType.Centerd)
                    {
                        connType = Localization.GetString("globalCaptionCenter");
                    }
                    else if (trE.SystemTreeElementAdditionalInfo.RangeConnectionType == RangeConnectionType.Sided)
                    {
                        connType = Localization.GetString("globalCaptionSide");
                    }

                    // The range-number format takes the connection type and the number; the other
                    // format takes only the connection type.
                    if (!_doNotShowRangeNumber)
                    {
                        nodeText = nodeText + "; " + string.Format(Localization.GetString("globalCaptionDistributionFittingDescription"), connType, trE.SystemTreeElementAdditionalInfo.RangeNumber.ToString());
                    }
                    else
                    {
                        nodeText = nodeText + "; " + string.Format(Localization.GetString("globalCaptionDistributionFittingDescriptionWithoutNumber"), connType);
                    }


                    if (trE.SystemTreeElementAdditionalInfo.RangeConnectionType == RangeConnectionType.Unknown)
                    {
                        red = true;
                    }
                }
                else if (trE.SystemTreeElementAdditionalInfo != null && ((trE.Element != null && trE.Element is FamilyInstance) || trE.InvisiblePoint))
                {
                    if (trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.Sprinkler)
                    {
                        nodeText = nodeText + "; " + Localization.GetString("globalCaptionSprinklerFitting");
                    }
                    else if (trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.Distribution)
                    {
                        nodeText = nodeText + "; " + Localization.GetString("globalCaptionDistributionFitting");
                    }
                    else if (trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.OnRange)
                    {
                        nodeText = nodeText + "; " + Localization.GetString("globalCaptionRangeFitting");
                    }

                }

                actual = rootNode.Nodes.Add(nodeText);
                if (red)
                {
                    actual.ForeColor = Color.Red;
                }
                // Red wins over blue, so a design point on a range fitting whose connection type
                // is unknown stays red.
                if (isDesignPoint && !red)
                {
                    actual.ForeColor = Color.Blue;
                }
                actual.Tag = trE;

                BuildTreeOnly(actual, trE);
            }
        }

        /// <summary>
        /// Full initialization with a grid: it loads the saved column choice, builds _dataTable
        /// from every element in the tree, builds the tree with one DataRow for each node, then
        /// selects the root. Selecting the root fills the grid through treeViewIn_AfterSelect. A
        /// null te leaves the form empty, and none of the grid fields are set.
        /// </summary>
        public void Init(SystemTreeElement te)
        {




            if (te != null)
            {
                //define list of parameters
                List<ParameterInfo> selectedParametersForRadiators = LoadSelectedParameters();
                // If loading fails or returns null, the default list (Mark only) is saved at once,
                // so later loads and the Select Parameters dialog start from it.
                if (selectedParametersForRadiators != null)
                {
                    selectedParameters = new List<string>(selectedParametersForRadiators.Select(x => x.Name));
                }
                else
                {
                    selectedParametersForRadiators = DefaultColumnsInitialization(selectedParametersForRadiators);
                    SaveSelectedParameters(selectedParametersForRadiators);
                    selectedParameters = new List<string>(selectedParametersForRadiators.Select(x => x.Name));
                }
                // Must run before the grid is first bound, because the editing and selection
                // handlers read the two id columns by name.
                AddSpecialColumns();

                ElementsToDataTable connVerToDataTable = new ElementsToDataTable(false);

                // commonParameters starts as a copy of the still-empty allParameters; both are
                // then filled by reference inside BuildTable.
                allParameters = new Dictionary<string, ParameterInfo>();
                hiddenColumns = new HashSet<string>();
                commonParameters = new Dictionary<string, ParameterInfo>(allParameters);



                List<ElementInfoCS> elements = new List<ElementInfoCS>();
                // Elements are collected in pre-order, and nodes without an element are skipped,
                // so the table has one row for each element in the tree.
                CollectElements(elements, te);


                // The full table that node selection always copies from. Filters never change it,
                // so removing filters rebuilds the grid from here.
                _dataTable = connVerToDataTable.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments);

                // Drops are converted to the document's pressure display unit and rounded to three
                // places, so 12.34567 becomes 12.346 in the caption.
                double pDD = Math.Round(te.PressureDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                double lDD = Math.Round(te.TotalLineDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                TreeNode rootNode = null;
                pipeFixtureInformationDictionary = new Dictionary<int, PipeFixtureInformation>();

                //treenodes dictionary with rows for this node
                _treeRows = new Dictionary<TreeNode, List<DataRow>>();
                // The root gets a data row and a PD/LPD/NPF caption only when it has an element
                // and that element has a row. A root with no element gets the fixed parent caption
                // instead.
                if (te.Element != null)
                {
                    DataRow row = GetDataRowByElementId(te.Element.Id.IntegerValue);
                    if (row != null)
                    {
                        if (te.PipeFixtureInformation == null)
                        {
                            PipeFixtureInformation fixInfo = new PipeFixtureInformation();
                            fixInfo = CalculateTreeFixtures(te, fixInfo);
                            te.PipeFixtureInformation = fixInfo;
                        }

                        // Only pipe curves go into the fixture dictionary, the same rule
                        // FillPipeFixtureInformationDictionary uses for the descendants.
                        if (!pipeFixtureInformationDictionary.ContainsKey(te.Element.Id.IntegerValue) && te.Element.Category != null && te.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                        {
                            pipeFixtureInformationDictionary.Add(te.Element.Id.IntegerValue, te.PipeFixtureInformation);
                        }

                        // For example, "Pipes: PD=1.5;  LPD=3.25; NPF=4;" for a pipe that has 4
                        // counted fixtures below it.
                        string text = te.Element.Category.Name + ": PD=" + pDD.ToString() + ";  LPD=" + lDD.ToString() + "; NPF=" + te.PipeFixtureInformation.SK.ToString() + ";";

                        if (te.DesignPoint)
                        {
                            text = Localization.GetString("globalCaptionDesingPoint") + " - " + text;


                        }

                        if (te.SystemTreeElementAdditionalInfo != null && te.SystemTreeElementAdditionalInfo.PipeAssignedType != PipeAssignedType.Unknown)
                        {
                            text = text + " PT : " + te.SystemTreeElementAdditionalInfo.PipeAssignedType.ToString() + ";";
                        }

                        rootNode = treeViewIn.Nodes.Add(text);

                        // Marking a design point here also writes 1 into the element's design
                        // parameter, so building the tree changes the model.
                        if (te.DesignPoint)
                        {
                            rootNode.ForeColor = Color.Red;
                            SystemGlobalParameters.SetDesignParameterForElement(te.Element, 1);
                        }

                        if (!_treeRows.ContainsKey(rootNode))
                        {
                            _treeRows.Add(rootNode, new List<DataRow>());
                        }
                        _treeRows[rootNode].Add(row);
                    }
                }
                else
                {
                    // With no root element the root has no entry in _treeRows, and ViewGridRows
                    // simply moves on to its children.
                    rootNode = treeViewIn.Nodes.Add(SystemGlobalParameters.treeParentNodeName);
                }

                rootNode.Tag = te;

                // Children whose element has no row in _dataTable are skipped together with their
                // whole subtree.
                BuildTree(rootNode, te);
                _mainPlumbingTreeElement = te;
                FillPipeFixtureInformationDictionary(te);

                // Setting SelectedNode raises AfterSelect and fills the grid. This happens before
                // the SelectionChanged handler below is attached, so the first fill does not push
                // a selection into Revit.
                treeViewIn.SelectedNode = rootNode;

                // These are attached each time Init runs. The width handler is detached and
                // attached again around each rebind by ShowTmpTable.
                dataGridView.SelectionChanged += new System.EventHandler(dataGridView_SelectionChanged);
                dataGridView.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(dataGridView_ColumnWidthChanged);
            }

        }

        /// <summary>
        /// Adds one node for each child that has a data row, labels it with drops, fixture count
        /// and the fitting or pipe tags, and records the row in _treeRows. Every child must have an
        /// Element, because its id is read before any null check.
        /// </summary>
        private void BuildTree(TreeNode rootNode, SystemTreeElement e)
        {
            foreach (SystemTreeElement trE in e.Childs)
            {
                // GetDataRowByElementId scans the whole view, so building the tree costs about
                // nodes × rows comparisons.
                DataRow row = GetDataRowByElementId(trE.Element.Id.IntegerValue);
                if (row != null)
                {
                    double pDD = Math.Round(trE.PressureDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);
                    double lDD = Math.Round(trE.TotalLineDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 3);

                    if (trE.PipeFixtureInformation == null)
                    {
                        PipeFixtureInformation fixInfo = new PipeFixtureInformation();
                        fixInfo = CalculateTreeFixtures(trE, fixInfo);
                        trE.PipeFixtureInformation = fixInfo;
                    }


                    TreeNode newNode = null;
                    string text = trE.Element.Category.Name + ": PD=" + pDD.ToString() + ";  LPD=" + lDD.ToString() + "; NPF=" + trE.PipeFixtureInformation.SK.ToString() + ";";

                    if (trE.DesignPoint)
                    {
                        text = Localization.GetString("globalCaptionDesingPoint") + " - " + text;


                    }

                    // A pipe type shows "PT"; otherwise a range fitting shows "DF". Range fittings
                    // can also get "RCT" when the connection type is known, "RN" when RNCounted is
                    // set, and "RSC" when the sprinkler count is positive.
                    if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.PipeAssignedType != PipeAssignedType.Unknown)
                    {
                        text = text + " PT : " + trE.SystemTreeElementAdditionalInfo.PipeAssignedType.ToString() + ";";
                    }
                    else if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range)
                    {
                        text = text + " DF;";
                    }

                    if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range && trE.SystemTreeElementAdditionalInfo.RangeConnectionType != RangeConnectionType.Unknown)
                    {
                        text = text + " RCT : " + trE.SystemTreeElementAdditionalInfo.RangeConnectionType.ToString() + ";";
                    }

                    if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range && trE.SystemTreeElementAdditionalInfo.RNCounted)
                    {
                        text = text + " RN : " + trE.SystemTreeElementAdditionalInfo.RangeNumber.ToString() + ";";
                    }

                    if (trE.SystemTreeElementAdditionalInfo != null && trE.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range && trE.SystemTreeElementAdditionalInfo.RangeSprinklerCount > 0)
                    {
                        text = text + " RSC : " + trE.SystemTreeElementAdditionalInfo.RangeSprinklerCount.ToString() + ";";
                    }

                    newNode = rootNode.Nodes.Add(text);

                    if (trE.DesignPoint)
                    {
                        newNode.ForeColor = Color.Red;
                        SystemGlobalParameters.SetDesignParameterForElement(trE.Element, 1);
                    }

                    newNode.Tag = trE;

                    if (!_treeRows.ContainsKey(newNode))
                    {
                        _treeRows.Add(newNode, new List<DataRow>());
                    }
                    _treeRows[newNode].Add(row);

                    // Recursion happens only inside the row check, so a child with no row hides
                    // all its descendants from the tree and the grid.
                    BuildTree(newNode, trE);
                }
            }
        }

        /// <summary>
        /// Recounts fixture information for every descendant of e and resets the design parameter
        /// to 0 on e and on each pipe fitting below it. Each child's earlier PipeFixtureInformation
        /// is replaced, but e's own is kept. The first entry for an id wins in the dictionary the
        /// caller passes in.
        /// </summary>
        public void CalculateFixtureElements(SystemTreeElement e, ref Dictionary<int, PipeFixtureInformation> dictionaryOfElementsAndPipeFixtureInformation)
        {

            try
            {
                // Failures while resetting the root are ignored; the same reset for children below
                // is not wrapped.
                if (e.Element != null && e.Element.Category != null && e.Element.Category.Id != null && e.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    SystemGlobalParameters.SetDesignParameterForElement(e.Element, 0);
                }
            }
            catch
            {

            }


            foreach (SystemTreeElement trE in e.Childs)
            {
                // A new object for each child, so counts from an earlier run are never added onto.
                PipeFixtureInformation fixInfo = new PipeFixtureInformation();
                fixInfo = CalculateTreeFixtures(trE, fixInfo);
                trE.PipeFixtureInformation = fixInfo;


                // Keyed by trE.Id rather than trE.Element.Id, so nodes without an element can
                // still get an entry.
                if (!dictionaryOfElementsAndPipeFixtureInformation.ContainsKey(trE.Id.IntegerValue))
                {
                    dictionaryOfElementsAndPipeFixtureInformation.Add(trE.Id.IntegerValue, fixInfo);
                }

                if (trE.Element != null && trE.Element.Category != null && trE.Element.Category.Id != null && trE.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    SystemGlobalParameters.SetDesignParameterForElement(trE.Element, 0);
                }

                CalculateFixtureElements(trE, ref dictionaryOfElementsAndPipeFixtureInformation);
            }
        }

        /// <summary>
        /// Entry point for marking design points: it turns the one-time missing-parameter message
        /// back on and then walks the tree. CalculateFixtureElements should have run first, because
        /// SK is read on every node visited.
        /// </summary>
        public void SetDesignPoints(SystemTreeElement e, ref List<Element> setElements)
        {
            showDesignPointParameterMissing = true;
            SetDesignPointsInTree(e, ref setElements);
        }

        /// <summary>
        /// Starts CheckLeaves from each pipe fitting whose SK is strictly above FireRatingMaxValue,
        /// then always goes deeper. A subtree below several such fittings is checked more than
        /// once, and setPointElements keeps the result lists free of duplicates.
        /// </summary>
        private void SetDesignPointsInTree(SystemTreeElement e, ref List<Element> setElements)
        {
            if (setElements == null)
            {
                setElements = new List<Element>();
            }
            foreach (SystemTreeElement trE in e.Childs)
            {
                if (trE.Element != null && trE.Element.Category != null && trE.Element.Category.Id != null && trE.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting && trE.PipeFixtureInformation.SK > AdditionalDataManager.FireRatingMaxValue)
                {
                    CheckLeaves(trE, ref setElements);
                }

                SetDesignPointsInTree(trE, ref setElements);
            }
        }

        /// <summary>
        /// Scans the children of e for the first pipe fitting at or above the limit that should be
        /// a design point. A child fitting qualifies when its SK equals the limit, or when none of
        /// its own children reach the limit. With limit L: a child at L is marked; a child at L+3
        /// whose children are all below L is marked; a child at L+3 with a child at L+1 is not
        /// marked, and CheckLeaves goes down into it instead.
        /// </summary>
        private void CheckLeaves( SystemTreeElement e, ref List<Element> setElements)
        {
            foreach (SystemTreeElement trE in e.Childs)
            {
                // Children below the limit are neither marked nor searched further down from here.
                if (trE.PipeFixtureInformation.SK >= AdditionalDataManager.FireRatingMaxValue)
                {
                    if (trE.Element != null && trE.Element.Category != null && trE.Element.Category.Id != null && trE.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                    {
                        // Stays true only when no direct child of trE reaches the limit, whatever
                        // its name suggests.
                        bool hasBiggerPointAtChild = true;

                        foreach (SystemTreeElement childELement in trE.Childs)
                        {
                            if (childELement.PipeFixtureInformation.SK >= AdditionalDataManager.FireRatingMaxValue)
                            {
                                hasBiggerPointAtChild = false;
                            }
                        }

                        // Since SK is already at least the limit here, the first test only holds
                        // when SK equals it exactly.
                        if (trE.PipeFixtureInformation.SK <= AdditionalDataManager.FireRatingMaxValue || hasBiggerPointAtChild)
                        {
                            trE.DesignPoint = true;

                            if (trE.Element != null)
                            {
                                // Only the first marked element per SetDesignPoints call is
                                // checked for the design parameter. The flag is cleared whether
                                // the parameter is found or missing.
                                if (showDesignPointParameterMissing)
                                {
                                    try
                                    {
                                        Parameter param = ParameterUtilsAc.GetParameter(trE.Element, SystemGlobalParameters.DesignPoint_ParameterName);
                                        if (param != null)
                                        {
                                            showDesignPointParameterMissing = false;
                                        }
                                        else
                                        {
                                            // The progress bar is hidden so the message box is not
                                            // covered, and it is shown again afterwards.
                                            if (Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Hide();
                                            }
                                            try
                                            {
                                                // The category name comes from the document. If that
                                                // lookup throws, the message is shown again with the
                                                // literal English category name.
                                                MessageBox.Show(string.Format(Localization.GetString("messageNoDesignPoint"), SystemGlobalParameters.DesignPoint_ParameterName, uiApp.ActiveUIDocument.Document.Settings.Categories.get_Item(BuiltInCategory.OST_PipeFitting).Name), AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            }
                                            catch
                                            {
                                                //other language
                                                MessageBox.Show(string.Format(Localization.GetString("messageNoDesignPoint"), SystemGlobalParameters.DesignPoint_ParameterName, "Pipe Fittings"), AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            }
                                            showDesignPointParameterMissing = false;
                                            if (!Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Show(false);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                }


                                SystemGlobalParameters.SetDesignParameterForElement(trE.Element, 1);
                                // The element is written and added to the caller's list only the
                                // first time its id is seen during the form's lifetime.
                                if (!setPointElements.Contains(trE.Element.Id))
                                {
                                    setPointElements.Add(trE.Element.Id);
                                    setElements.Add(trE.Element);
                                }
                            }
                            // Ends the scan of e's children after the first mark, so later
                            // siblings and the marked child's own subtree are not searched from
                            // this call.
                            break;
                        }
                    }

                    // Reached only when the child was not marked, so the search goes down through
                    // fittings that still have a child above the limit.
                    CheckLeaves(trE, ref setElements);
                }
            }
        }

        #endregion    

        #region grid service

        /// <summary>
        /// Two modes, chosen by whether Init built _dataTable. In grid mode the node's rows and all
        /// its descendants' rows are copied into a new table and shown. In tree-only mode the
        /// node's element is selected and shown in the active view. Selection errors in tree-only
        /// mode are ignored so the dialog stays usable.
        /// </summary>
        private void treeViewIn_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_dataTable != null)
            {
                // A fresh table with the full column schema of _dataTable, so the bound grid never
                // shares rows with _dataTable.
                DataTable table = new DataTable();

                foreach (DataColumn col in _dataTable.Columns)
                {
                    // Column names are unique within a DataTable, so this check only guards
                    // against repeats during the copy.
                    if (!table.Columns.Contains(col.ColumnName))
                    {
                        table.Columns.Add(col.ColumnName, _dataTable.Columns[col.ColumnName].DataType);
                        table.Columns[col.ColumnName].ReadOnly = _dataTable.Columns[col.ColumnName].ReadOnly;
                    }
                }

                // Rows are gathered in pre-order: the node's own rows first, then each child
                // subtree in tree order.
                ViewGridRows(table, e.Node);
                // The full copy is then cut down to selectedParameters, and that decides both
                // which columns appear and their order.
                ShowTmpTable(GetTmpTable(table, true));
            }
            else
            {


                // Only nodes carrying a SystemTreeElement are handled; the fixed parent node of
                // Init has one, and InitOnlyTree nodes always do.
                if (e != null && e.Node != null && e.Node.Tag != null)
                {
                    try
                    {
                        SystemTreeElement curTreeElement = (SystemTreeElement)e.Node.Tag;

                        if (curTreeElement != null && (curTreeElement.Element != null || curTreeElement.DesignPoint))
                        {
                            //show selected element in model view
                            UIDocument uiDoc = uiApp.ActiveUIDocument;
                            SelectionUtils.ClearSelection(uiDoc);

                            // A normal node selects only its own element. Design points go down
                            // the branch below, which also zooms to them with ShowElements.
                            if (!curTreeElement.DesignPoint)
                            {
                                try
                                {
                                    ElementId elementId = curTreeElement.Element.Id;
                                    SelectionUtils.SelectElementsInDocument(uiDoc, new List<Element>() { curTreeElement.Element }, false);
                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                List<ElementId> selectedIds = new List<ElementId>();
                                List<Element> selectedElements = new List<Element>();

                                // An invisible point has no element of its own, so its child pipe
                                // fittings are selected and shown in its place.
                                if (curTreeElement.InvisiblePoint)
                                {
                                    if (curTreeElement.Childs != null && curTreeElement.Childs.Count > 0)
                                    {

                                        foreach (SystemTreeElement childElement in curTreeElement.Childs)
                                        {
                                            if (childElement.Element != null && childElement.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                                            {
                                                try
                                                {
                                                    ElementId elementId = childElement.Element.Id;
                                                    selectedElements.Add(childElement.Element);
                                                    selectedIds.Add(elementId);
                                                }
                                                catch
                                                {

                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        ElementId elementId = curTreeElement.Element.Id;
                                        selectedElements.Add(curTreeElement.Element);
                                        selectedIds.Add(elementId);
                                    }
                                    catch
                                    {

                                    }
                                }

                                if (selectedElements != null && selectedElements.Count > 0)
                                {
                                    try
                                    {
                                        SelectionUtils.SelectElementsInDocument(uiDoc, selectedElements, false);
                                    }
                                    catch
                                    {

                                    }
                                }

                                if (selectedIds != null && selectedIds.Count > 0)
                                {
                                    try
                                    {
                                        // ShowElements moves the view to the given ids, so a
                                        // design point is brought into view as well as selected.
                                        uiDoc.ShowElements(selectedIds);
                                    }
                                    catch
                                    {
                                    }

                                }
                            }

                            try
                            {
                                // Refreshes the view even when nothing could be selected, so the
                                // cleared selection is drawn.
                                uiDoc.RefreshActiveView();

                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Appends copies of the rows mapped to node and to all its descendants, in pre-order, into
        /// t. t must have every column of _dataTable, because each column is copied by name.
        /// </summary>
        private void ViewGridRows(DataTable t, TreeNode node)
        {
            if (_treeRows.ContainsKey(node))
            {
                foreach (DataRow row in _treeRows[node])
                {
                    // Deleted and detached rows are skipped, because a deleted row's current
                    // values cannot be read.
                    if(row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        DataRow newRow = t.NewRow();
                        foreach (DataColumn col in _dataTable.Columns)
                        {
                            newRow[col.ColumnName] = row[col.ColumnName];
                        }
                        t.Rows.Add(newRow);
                    }
                }
            }
            // Descends through every child node, including nodes with no entry in _treeRows.
            foreach (TreeNode child in node.Nodes)
            {
                ViewGridRows(t, child);
            }
        }

        /// <summary>
        /// Returns the first row in _dataTable's default view whose AGAElementHid cell holds an
        /// ElementInfoCS with this id, or null if none does. Rows whose cell holds something else,
        /// or whose read throws, are passed over.
        /// </summary>
        public DataRow GetDataRowByElementId(int elementId)
        {
            DataRow retVal = null;
            // Goes through DefaultView, so a row filter set on the view would limit which rows can
            // be found.
            foreach (DataRowView rowView in _dataTable.DefaultView)
            {
                DataRow row = rowView.Row;

                try
                {
                    ElementInfoCS el = row["AGAElementHid"] as ElementInfoCS;
                    if (el != null)
                    {
                        if (el.Id == elementId)
                        {
                            return row;
                        }
                    }
                }
                catch
                { }

            }
            return retVal;
        }




        #endregion

        #region events

        /// <summary>
        /// Records the new width under the column name; ShowTmpTable detaches this handler while
        /// rebinding, so default widths never overwrite saved ones.
        /// </summary>
        private void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            columnsWidths[e.Column.Name] = e.Column.Width;
        }

        /// <summary>
        /// Ignores the list passed in and returns a new list that holds only the Mark parameter.
        /// </summary>
        private List<ParameterInfo> DefaultColumnsInitialization(List<ParameterInfo> list)
        {
            list = new List<ParameterInfo>();

            list.Add(ParameterInfo.GetMarkParameterInfo());

            return list;
        }

        /// <summary>
        /// Mirrors the grid selection into Revit: each row with at least one selected cell adds its
        /// element once. The Revit selection is always cleared first, so an empty grid selection
        /// also clears the model selection.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            IEnumerable<DataGridViewRow> rows = dataGridView.SelectedCells
                .Cast<DataGridViewCell>()
                .Select(cell => cell.OwningRow)
                .Distinct();

            UIDocument uiDoc = uiApp.ActiveUIDocument;
            // Cleared before the try, so even when building the list fails the model is left with
            // nothing selected rather than the old selection.
            SelectionUtils.ClearSelection(uiDoc);


            try
            {
                List<Element> selElements = new List<Element>();
                foreach (DataGridViewRow row in rows)
                {
                    ElementInfoCS elementInfo = (ElementInfoCS)row.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
                    if (elementInfo != null && elementInfo.Element != null)
                    {
                        selElements.Add(elementInfo.Element);
                    }
                }
                if (!CollectionUtils.IsNullOrEmptyIList(selElements))
                {
                    SelectionUtils.SelectElementsInDocument(uiDoc, selElements, false);
                }
            }
            catch
            {
            }

            // Outside the try so the view is redrawn on every selection change.
            uiDoc.RefreshActiveView();
        }

        /// <summary>
        /// Calculate pipe fixtures only for pipe connectors
        /// </summary>
        /// <param name="e">element</param>
        /// <param name="pipeFixtureInformation">pipe fixture info</param>
        /// <returns></returns>
        public PipeFixtureInformation CalculateTreeFixtures(SystemTreeElement e, PipeFixtureInformation pipeFixtureInformation)
        {


            // Adds to the counter passed in for every plumbing fixture or sprinkler anywhere below
            // e; e itself is not counted, and the same object is returned. SK goes up once per
            // occurrence, while FixturIdList keeps each id once. For example, a pipe with two
            // sprinklers under one child and one fixture two levels deeper ends with SK 3 and
            // three ids. Every descendant must have an Element.
            foreach (SystemTreeElement trE in e.Childs)
            {

                if (trE.Element.Category != null && (trE.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures || trE.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers))
                {
                    pipeFixtureInformation.SK += 1;

                    // The id list stays unique even if the same element appears twice in the tree,
                    // though SK counts it twice.
                    if (!pipeFixtureInformation.FixturIdList.Contains(trE.Element.Id.IntegerValue))
                    {
                        pipeFixtureInformation.FixturIdList.Add(trE.Element.Id.IntegerValue);
                    }
                }

                // The accumulated object is passed down, so counts from deeper levels add to the
                // same total.
                pipeFixtureInformation = CalculateTreeFixtures(trE, pipeFixtureInformation);
            }

            return pipeFixtureInformation;
        }

        /// <summary>
        /// Records each descendant pipe curve's existing PipeFixtureInformation by element id. The
        /// stored value is the same object the tree holds, so later recounts that replace it on the
        /// node are not reflected here.
        /// </summary>
        private void FillPipeFixtureInformationDictionary(SystemTreeElement e)
        {

            foreach (SystemTreeElement trE in e.Childs)
            {
                if (!pipeFixtureInformationDictionary.ContainsKey(trE.Element.Id.IntegerValue) && trE.Element.Category != null && trE.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                {
                    pipeFixtureInformationDictionary.Add(trE.Element.Id.IntegerValue, trE.PipeFixtureInformation);
                }

                FillPipeFixtureInformationDictionary(trE);
            }
        }

        /// <summary>
        /// For each selected pipe row, finds the largest qpt on the symbols of the fixtures
        /// recorded for that pipe, combines it with the system's qhmax and U, and writes the result
        /// into the pipe's qvz parameter. Failures per row are shown in a message; a failing Set is
        /// ignored.
        /// </summary>
        private void menuItemCalculateQvz_Click(object sender, EventArgs e)
        {
            MEPSystem system = null;
            IEnumerable<DataGridViewRow> rows = dataGridView.SelectedCells
                .Cast<DataGridViewCell>()
                .Select(cell => cell.OwningRow)
                .Distinct();

            UIDocument uiDoc = uiApp.ActiveUIDocument;
            foreach (DataGridViewRow row in rows)
            {
                ElementInfoCS elementInfo = (ElementInfoCS)row.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
                if (elementInfo != null && elementInfo.Element != null && elementInfo.Element.Category != null && elementInfo.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                {
                    try
                    {
                        MEPCurve pipeElement = elementInfo.Element as MEPCurve;
                        if (pipeElement != null)
                        {
                            // Keeps the last system until a pipe from a different system is met,
                            // then takes that pipe's system.
                            if (system == null || (system != null && system.Id.IntegerValue != pipeElement.MEPSystem.Id.IntegerValue))
                            {
                                system = pipeElement.MEPSystem;
                            }

                            // SingleOrDefault on a missing key gives a default pair whose Value is
                            // null, which the next check treats as "no data".
                            KeyValuePair<int, PipeFixtureInformation> elementPipeFixtureInformation = pipeFixtureInformationDictionary.Where(trE => trE.Key == elementInfo.Element.Id.IntegerValue).SingleOrDefault();

                            if (elementPipeFixtureInformation.Value != null)
                            {
                                PipeFixtureInformation pipeFixInfo = elementPipeFixtureInformation.Value;

                                if (pipeFixInfo.FixturIdList != null && pipeFixInfo.FixturIdList.Count > 0)
                                {
                                    double maxQPT = Double.MinValue;
                                    FamilyInstance maxQPTFamilyInstance = null;
                                    Parameter maxQPTParameter = null;

                                    Parameter qhmaxParameter = ParameterUtilsAc.GetParameter(system, "qhmax");
                                    Parameter uParameter = ParameterUtilsAc.GetParameter(system, "U");

                                    // qpt is read from each fixture's type, and the largest wins.
                                    // Ids that are no longer family instances with a symbol are
                                    // skipped.
                                    for (int j = 0; j < pipeFixInfo.FixturIdList.Count; j++)
                                    {
                                        Element collectorElement = CollectorUtils.GetElement(uiDoc.Document, pipeFixInfo.FixturIdList[j]);
                                        FamilyInstance pipeFixture = collectorElement as FamilyInstance;

                                        if (pipeFixture != null && pipeFixture.Symbol != null)
                                        {
                                            Parameter qptParameter = ParameterUtilsAc.GetParameter(pipeFixture.Symbol, "qpt");
                                            if (qptParameter != null)
                                            {
                                                double qpt = qptParameter.AsDouble();

                                                if (qpt > maxQPT)
                                                {
                                                    maxQPTFamilyInstance = pipeFixture;
                                                    maxQPTParameter = qptParameter;
                                                    maxQPT = qpt;
                                                }
                                            }
                                        }
                                    }

                                    // All four values must exist; otherwise the pipe is left
                                    // unchanged without a message.
                                    if (maxQPTFamilyInstance != null && maxQPTParameter != null && qhmaxParameter != null && uParameter != null)
                                    {
                                        int U = uParameter.AsInteger();
                                        int SK = pipeFixInfo.SK;

                                        // SK is counted again as the number of plumbing fixtures
                                        // in the whole system, not sprinklers. The pipe's own SK
                                        // is used only if the system or its element set is null.
                                        if (pipeElement.MEPSystem != null)
                                        {
                                            if (pipeElement.MEPSystem.Elements != null)
                                            {
                                                SK = 0;
                                                ElementSet systemElements = pipeElement.MEPSystem.Elements;

                                                foreach (Element systemElement in systemElements)
                                                {
                                                    if (systemElement.Category != null && systemElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures)
                                                    {
                                                        SK++;
                                                    }
                                                }
                                            }
                                        }

                                        double qhmax = qhmaxParameter.AsDouble();
                                        // For example, qhmax 2, U 3, maxQPT 0.5 and 12 fixtures in
                                        // the system give qan = 6 / 6 = 1. A system count of 0
                                        // gives an infinite or NaN qan rather than an exception.
                                        double qan = qhmax * U / (maxQPT * SK);

                                        double qa = 0;
                                        // The pipe's own downstream count scales qan; with 4
                                        // fixtures and qan 1, VPT is 4.
                                        double VPT = pipeFixInfo.SK * qan;

                                        // With VPT 4, calc is 3.985, 3.985^0.686 is about 2.58,
                                        // and qa is about 0.200 + 0.777 × 2.58 = 2.21. Below 0.015
                                        // qa is fixed at 0.200; above 10, or NaN, neither branch
                                        // applies and qa stays 0.
                                        if (0.015 <= VPT && VPT <= 10)
                                        {
                                            double calc = VPT - 0.015;
                                            qa = 0.200 + 0.777 * Math.Pow(calc, 0.686);
                                        }
                                        else if (VPT < 0.015)
                                        {
                                            qa = 0.200;
                                        }

                                        // Continuing the example, qvz = 5 × 0.5 × 2.21, about 5.5;
                                        // a qa of 0 writes 0.
                                        double qvz = 5 * maxQPT * qa;

                                        Parameter qvzParam = ParameterUtilsAc.GetParameter(elementInfo.Element, "qvz");
                                        // A missing qvz parameter or a failing Set ends up here
                                        // and is ignored without any message.
                                        try
                                        {
                                            qvzParam.Set(qvz);
                                        }
                                        catch (Exception ex)
                                        {
                                            string message = ex.Message;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Binds a new table to the grid and puts back the saved widths. Rebinding raises
        /// DataSourceChanged, which sets which columns are visible.
        /// </summary>
        private void ShowTmpTable(DataTable dt)
        {
            // Detached while rebinding, because the new columns come with default widths that
            // would otherwise overwrite columnsWidths.
            dataGridView.ColumnWidthChanged -= dataGridView_ColumnWidthChanged;
            // Setting null first makes the grid regenerate its columns even when the new table's
            // schema is the same.
            dataGridView.DataSource = null;
            dataGridView.DataSource = dt;

            // Widths saved for columns not in the new table are kept for later tables that do have
            // them.
            foreach (string colName in columnsWidths.Keys)
            {
                if (dataGridView.Columns.Contains(colName))
                {
                    dataGridView.Columns[colName].Width = columnsWidths[colName];
                }
            }
            dataGridView.ColumnWidthChanged += dataGridView_ColumnWidthChanged;
        }

        /// <summary>
        /// Builds a table holding only the selectedParameters columns that exist in table, in the
        /// order of selectedParameters. With withData false it returns just that empty schema,
        /// which the filters then fill.
        /// </summary>
        private DataTable GetTmpTable(DataTable table, bool withData)
        {
            DataTable tmpTable = new DataTable();
            // A selected name missing from the source table is skipped, so an old saved choice
            // cannot break the projection.
            foreach (string paramName in selectedParameters)
            {
                if (table.Columns.Contains(paramName))
                {
                    tmpTable.Columns.Add(paramName, table.Columns[paramName].DataType);
                }
            }

            // Each column is copied by name from the source row, so the source must have every
            // kept column.
            if (withData)
            {
                foreach (DataRow row in table.Rows)
                {
                    DataRow newRow = tmpTable.NewRow();
                    foreach (DataColumn col in tmpTable.Columns)
                    {
                        newRow[col] = row[col.ColumnName];
                    }
                    tmpTable.Rows.Add(newRow);
                }
            }
            return tmpTable;
        }

        /// <summary>
        /// Keeps the two id columns in every projected table; the editing, selection and filter
        /// handlers read them by name from each grid row. Whether they are shown is decided in
        /// dataGridView_DataSourceChanged.
        /// </summary>
        private void AddSpecialColumns()
        {
            if (!selectedParameters.Contains(SystemGlobalParameters.AGAElementHid_ParameterName))
            {
                selectedParameters.Add(SystemGlobalParameters.AGAElementHid_ParameterName);
            }
            if (!selectedParameters.Contains(SystemGlobalParameters.AGAElementHIDParameters_ParameterName))
            {
                selectedParameters.Add(SystemGlobalParameters.AGAElementHIDParameters_ParameterName);
            }
        }

        /// <summary>
        /// Pre-order walk: a node with an element comes before its children, and nodes without an
        /// element are skipped while their children are still visited.
        /// </summary>
        private void CollectElements(List<ElementInfoCS> elements, SystemTreeElement e)
        {
            if (e.Element != null)
            {
                elements.Add(new ElementInfoCS(e.Element, true));
            }

            foreach (SystemTreeElement trE in e.Childs)
            {
                CollectElements(elements, trE);
            }
        }

        /// <summary>
        /// Runs on every rebind and relies on hiddenColumns and selectedParameters, which only Init
        /// sets; in tree-only mode ShowTmpTable is never reached.
        /// </summary>
        private void dataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            DataGridView dataGridView = (DataGridView)sender;
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                // A column is shown only when it is both selected and not hidden by BuildTable.
                column.Visible = !hiddenColumns.Contains(column.Name) && selectedParameters.Contains(column.Name);
            }
        }

        /// <summary>
        /// Any failure to read or deserialize the saved file returns null, and Init then falls back
        /// to the default columns.
        /// </summary>
        private List<ParameterInfo> LoadSelectedParameters()
        {
            try
            {
                return (List<ParameterInfo>)AppDomainUtils.ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), SystemGlobalParameters.SelectedParametersRadiatorsDataFile);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Failures are reported but not rethrown, so the new choice still applies for this session
        /// even if it is not saved.
        /// </summary>
        private void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            try
            {
                AppDomainUtils.ApplicationData.SerializeXml(selectedParameters, SystemGlobalParameters.SelectedParametersRadiatorsDataFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AppDomainUtils.ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Lets the user choose the columns, saves the choice, then rebuilds the grid for the
        /// current node and reapplies the row subset that was on screen, so an active filter
        /// survives a column change.
        /// </summary>
        private void btSelectParameters_Click(object sender, EventArgs e)
        {
            // The dialog starts from the saved list on disk, not from selectedParameters in
            // memory, so the two special columns are not offered as choices.
            SelectElementsForm selCopyForm = new SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());
            selCopyForm.ShowDialog();
            if (selCopyForm.DialogResult == DialogResult.OK)
            {
                SaveSelectedParameters(selCopyForm.SelectedParameters);
                selectedParameters = new List<string>(selCopyForm.SelectedParameters.Select(x => x.Name));
                // The new list from the dialog would not contain the id columns, so they are added
                // back.
                AddSpecialColumns();
                if (treeViewIn.SelectedNode != null)
                {
                    // Taken before the node is selected again, because that replaces every grid
                    // row; rows are matched later by their ElementInfoCS.
                    HashSet<ElementInfoCS> selectedElementsFromCurrentGridView = new HashSet<ElementInfoCS>();

                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (dataGridView.Columns.Contains(SystemGlobalParameters.AGAElementHid_ParameterName))
                        {
                            ElementInfoCS elementInfo = (ElementInfoCS)row.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
                            selectedElementsFromCurrentGridView.Add(elementInfo);
                        }
                    }

                    // Rebuilds the grid from _dataTable with the new columns, dropping any filter
                    // for the moment.
                    treeViewIn_AfterSelect(treeViewIn, new TreeViewEventArgs(treeViewIn.SelectedNode));
                    // Keeps only rows whose element was on screen before, which brings back the
                    // earlier filter on the new columns.
                    FilterRows(x => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)x)[SystemGlobalParameters.AGAElementHid_ParameterName]));
                }
            }
        }

        /// <summary>
        /// Show filtered rows from datasource
        /// </summary>
        /// <param name="showRow">delegate with show condition expression</param>
        private void FilterRows(ShowRow<object> showRow)
        {
            // Works from the rows now in the grid, not from _dataTable, so filters narrow whatever
            // is already shown.
            DataTable newTable = GetTmpTable((DataTable)dataGridView.DataSource, false);
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                DataRow actualRow = ((DataRowView)row.DataBoundItem).Row;
                // A null condition keeps no rows, so the grid becomes an empty table with the same
                // columns.
                if (showRow != null)
                {
                    if (showRow(actualRow))
                    {
                        DataRow newRow = newTable.NewRow();
                        foreach (DataColumn col in newTable.Columns)
                        {
                            newRow[col.ColumnName] = actualRow[col.ColumnName];
                        }
                        newTable.Rows.Add(newRow);
                    }
                }
            }
            ShowTmpTable(newTable);
        }

        /// <summary>
        /// Closes with OK after any edits have already been written back cell by cell.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Exports the grid as it is now, with its columns and any filter applied.
        /// </summary>
        private void btExcel_Click(object sender, EventArgs e)
        {
            Excel.ExportToExcel(dataGridView);
        }

        /// <summary>
        /// Sends the grid to TableDataFormatForm. Adding rows is turned off first so no blank
        /// new-row line is passed on.
        /// </summary>
        private void btDrawTable_Click(object sender, EventArgs e)
        {
            Form frm = this.FindForm();

            dataGridView.AllowUserToAddRows = false;
            TableDataFormatForm properties = new TableDataFormatForm(dataGridView, uiApp, null);
            properties.ShowDialog();
        }

        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cleared even when nothing is selected, so an empty selection leaves the clipboard
            // empty rather than holding old data.
            Clipboard.Clear();
            if (dataGridView.SelectedCells.Count > 0)
                Clipboard.SetDataObject(dataGridView.GetClipboardContent());
        }

        /// <summary>
        /// Adds every cell of the first visible column under the selection to the current
        /// selection; cells already selected stay selected.
        /// </summary>
        private void selectColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Hidden columns such as the id columns are ignored, so the visible column is chosen.
            DataGridViewColumn column = dataGridView.SelectedCells.Cast<DataGridViewCell>()
                .Where(cell => cell.OwningColumn.Visible).Select(cell => cell.OwningColumn)
                .Distinct().FirstOrDefault();
            if (column != null)
            {
                // Detached so each cell selection does not push a Revit selection. No event fires
                // after it is attached again, so the model selection stays as it was.
                dataGridView.SelectionChanged -= dataGridView_SelectionChanged;
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    row.Cells[column.Index].Selected = true;
                }
                dataGridView.SelectionChanged += dataGridView_SelectionChanged;
            }
        }

        /// <summary>
        /// Asks for one value, seeded from the first selected cell, and assigns it to every
        /// selected cell that can be edited. Each assignment raises CellValueChanged, which writes
        /// the value into the model unless the form is read-only.
        /// </summary>
        private void changeValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count > 0)
            {
                FormGetValue formGetValue = new FormGetValue(Localization.GetString("globalCaptionChangeValue"), dataGridView.SelectedCells[0]);
                formGetValue.ShowDialog();
                if (formGetValue.DialogResult == DialogResult.OK)
                {
                    foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                    {
                        // Cells grayed by DataGridView_CellFormatting are read-only and are left
                        // unchanged.
                        if (!cell.ReadOnly)
                        {
                            cell.Value = formGetValue.ReturnValue;
                        }
                    }
                    buttonExcel.Focus();
                }
            }
        }

        /// <summary>
        /// Uses the selected cells as filter values; FilterByCells does the matching.
        /// </summary>
        private void filterBySelectedDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<DataGridViewCell> selCells = new List<DataGridViewCell>();
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                selCells.Add(cell);
            }
            FilterByCells(selCells);
        }

        /// <summary>
        /// Keeps a row when, for every column with a selected cell, the row's value equals one of
        /// the values selected in that column: OR within a column, AND across columns. For example,
        /// selecting "A" and "B" under Type and "50" under Size keeps rows with Type A or B and
        /// Size 50. No cells keeps every row.
        /// </summary>
        private void FilterByCells(List<DataGridViewCell> cells)
        {
            DataTable newTable = GetTmpTable((DataTable)dataGridView.DataSource, false);
            // Column index mapped to "matched in this row"; it is reset for each row.
            Dictionary<int, bool> colIndexes = new Dictionary<int, bool>(cells.Count);
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                // Clearing per row means a match in one row never counts for the next.
                colIndexes.Clear();
                foreach (DataGridViewCell cell in cells)
                {
                    if (!colIndexes.ContainsKey(cell.ColumnIndex))
                    {
                        colIndexes.Add(cell.ColumnIndex, false);
                    }
                    if (row.Cells[cell.ColumnIndex].Value.Equals(cell.Value))
                    {
                        colIndexes[cell.ColumnIndex] = true;
                    }
                }
                // A single column with no match rejects the row.
                bool ok = true;
                foreach (bool okCol in colIndexes.Values)
                {
                    if (!okCol)
                    {
                        ok = false;
                        break;
                    }
                }
                var actualRow = ((DataRowView)row.DataBoundItem).Row;
                if (ok)
                {
                    DataRow newRow = newTable.NewRow();
                    foreach (DataColumn col in newTable.Columns)
                    {
                        newRow[col.ColumnName] = actualRow[col.ColumnName];
                    }
                    newTable.Rows.Add(newRow);
                }
            }
            ShowTmpTable(newTable);
        }

        /// <summary>
        /// Rebuilds the grid from _dataTable for the selected node, throwing away every filter.
        /// </summary>
        private void removeAllFiltersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeViewEventArgs args = new TreeViewEventArgs(treeViewIn.SelectedNode);
            treeViewIn_AfterSelect(sender, args);
        }

        /// <summary>
        /// Collects the sorted distinct values of each selected visible column and shows them side
        /// by side. The cells chosen in that dialog are turned back into a filter through
        /// FilterByCells.
        /// </summary>
        private void distinctValuesInColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IEnumerable<DataGridViewColumn> selColumns = dataGridView.SelectedCells.Cast<DataGridViewCell>().Where(cell => cell.OwningColumn.Visible).Select(cell => cell.OwningColumn).Distinct();
            DataTable distinctValuesTable = new DataTable();
            // Columns are added in grid order rather than selection order.
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (selColumns.Contains(column))
                {
                    distinctValuesTable.Columns.Add(column.Name, column.ValueType);
                }
            }

            // Values come only from visible rows and leave out DBNull, are sorted, then made
            // distinct.
            foreach (var column in selColumns)
            {
                IEnumerable<object> uniqueValues = dataGridView.Rows.Cast<DataGridViewRow>()
                    .Where(row => row.Visible && row.Cells[column.Index].Value != DBNull.Value)
                    .OrderBy(row => row.Cells[column.Index].Value)
                    .Select(row => row.Cells[column.Index].Value).Distinct();
                int i = 0;
                foreach (var val in uniqueValues)
                {
                    DataRow row;
                    // Each column's values start at row 0, so columns of different lengths share
                    // rows. For example, 3 values in A and 1 in B give 3 rows, with B filled only
                    // in the first.
                    if (i < distinctValuesTable.Rows.Count)
                    {
                        row = distinctValuesTable.Rows[i];
                    }
                    else
                    {
                        row = distinctValuesTable.NewRow();
                        distinctValuesTable.Rows.Add(row);
                    }
                    row[column.Name] = val;
                    i++;
                }
            }


            DistinctValuesForm distinctValues = new DistinctValuesForm(distinctValuesTable);
            distinctValues.ShowDialog();
            if (distinctValues.DialogResult == DialogResult.OK)
            {
                List<DataGridViewCell> cells = new List<DataGridViewCell>();
                // Each chosen value is mapped to the first grid cell in that column that holds it;
                // FilterByCells only needs one cell per value.
                foreach (DataGridViewCell viewCell in distinctValues.SelectedCells)
                {
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (viewCell.Value.Equals(row.Cells[viewCell.OwningColumn.Name].Value))
                        {
                            cells.Add(row.Cells[viewCell.OwningColumn.Name]);
                            break;
                        }
                    }
                }
                FilterByCells(cells);
            }
        }

        /// <summary>
        /// Sets the menu each time it opens. Select Column is enabled only when the selection
        /// covers exactly one column. Change Value also needs that column to be editable and no
        /// selected cell to be read-only.
        /// </summary>
        private void cmGrid_Opening(object sender, CancelEventArgs e)
        {
            List<DataGridViewColumn> columns = GetSelectedColumns();
            menuItemChangeValue.Enabled = false;
            menuItemSelectColumn.Enabled = false;
            // Counted over all columns under the selection, hidden ones included, unlike
            // selectColumnToolStripMenuItem_Click.
            if (columns.Count == 1)
            {
                menuItemSelectColumn.Enabled = true;
                if (columns[0].ReadOnly == false)
                {
                    menuItemChangeValue.Enabled = true;
                }
            }
            // One grayed cell is enough to disable Change Value for the whole selection.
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
        /// Distinct owning columns of the selected cells, in the order the cells are listed,
        /// including hidden columns.
        /// </summary>
        private List<DataGridViewColumn> GetSelectedColumns()
        {
            return dataGridView.SelectedCells.Cast<DataGridViewCell>()
                .Select(c => c.OwningColumn)
                .Distinct().ToList();
        }

        /// <summary>
        /// When the form is shown with ShowDialog, setting DialogResult closes it.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Static, so every instance of the form shares the last closed position and size within
        /// the process.
        /// </summary>
        private static int locationX, locationY, height, width;


        /// <summary>
        /// Saves position and size on every close, whichever button or action closes the form.
        /// </summary>
        private void BalancingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = Location.X;
            locationY = Location.Y;
            height = Height;
            width = Width;
        }

        /// <summary>
        /// A saved X of 0 counts as "nothing saved", so a form closed at X 0 reopens at (100, 100)
        /// with its designer size.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                Location = new Point(locationX, locationY);
                Size = new Size(width, height);
            }
            else
            {
                Location = new Point(100, 100);
            }
        }

        /// <summary>
        /// Position is applied on Load so the saved or default location replaces where the form
        /// would otherwise open.
        /// </summary>
        private void BalancingFormForm_Load(object sender, EventArgs e)
        {
            SetPosition();
        }

        #endregion

       

        /// <summary>
        /// Wired to HelpRequested, so F1 anywhere on the form opens help.
        /// </summary>
        public void OpenHelp(Object sender, HelpEventArgs hlpevent)
        {
            AppDomainUtils.ConfigAppDomain.ShowHelp();

        }

    }
}
