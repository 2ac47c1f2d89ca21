/*
 * Shows element counts from an AnalyzeQuantities core in a grid bound to the core's ElementCounts
 * table, next to a tree of grouping values whose levels are built only when a node is first
 * expanded. Selecting a tree node or a filter menu item sets the RowFilter of that table's
 * DefaultView, which the grid, the tree handlers and the array-table commands all share. Count
 * cells are mapped back to rows of the Elements table by a filter made of the row's grouping
 * values plus a Name term equal to the cell's column name, and those rows give the Revit elements
 * that are selected, shown, isolated or arrayed into legend annotations. Choosing new categories
 * or grouping reruns the core's load, count and fill steps, and then InitForm rebinds the grid and
 * rebuilds the tree. Closing sets ExitCode first, then saves form settings and restores hidden
 * elements unless the exit is AdjustView.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using BelveTra.Revit.Extentions.Common.FormSettings;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// Quantity dialog over AnalyzeQuantities data. ExitCode tells the caller how it closed: "" for
    /// cancel, "AdjustView" or "ArrayTable".
    /// </summary>
    internal class FormAnalyseQuantity : Form, BelveTra.Revit.Extentions.Utilities.IF1Help
    {
        private System.ComponentModel.IContainer components;
        internal TreeView tvFilterData;
        internal ContextMenuStrip cmFilter;
        internal ToolStripMenuItem miFilterBySelectedData;
        internal ToolStripMenuItem miDistinctFilter;
        internal Button buttonAdjustView;
        internal Button buttonSelectCategory;
        internal ToolStripSeparator ToolStripSeparator1;
        internal ContextMenuStrip cmTest;
        internal ToolStripMenuItem miArrayFields;
        internal ToolStripMenuItem ArrayTableToolStripMenuItem;
        internal ToolStripMenuItem miArrayTableFiltered;
        internal ToolStripMenuItem miArrayFromForm;
        internal Button buttonUpdateLegend;
        internal Button buttonExport2Excel;
        internal ToolStripMenuItem miRemoveFilter;
        internal Button buttonConfigureGrouping;
        internal Button buttonOK;
        internal ToolStripMenuItem miSelectElements;
        internal ToolStripMenuItem miShowSelectedElements;
        internal ToolStripMenuItem miIsolateSelected;
        internal ToolStripMenuItem miUnhideElements;
        internal ToolStripMenuItem miSelectColumn;
        internal SplitContainer SplitContainer1;
        internal TableLayoutPanel TableLayoutPanel1;
        internal TableLayoutPanel TableLayoutPanel2;
        internal TableLayoutPanel TableLayoutPanel3;
        internal TableLayoutPanel TableLayoutPanel4;
        internal Panel Panel1;
        internal Panel topPanel;
        internal Label labelElements;
        internal ToolStripMenuItem miRefreshView;
        internal Button buttonDrawTable;
        internal TableLayoutPanel tlpTop;
        internal Label labelNumberOfRows;
        internal Label labeNumberOfRowsValue;
        internal CheckBox checkBoxDynamicSectionBox;

        /// <summary>
        /// Set by the button and menu handlers before they call Close, because
        /// fAnalyseData_FormClosed reads it to decide whether hidden elements are restored.
        /// </summary>
        public string ExitCode;
        public DataTable InsertComponents;
        /// <summary>
        /// False until the Load handler finishes. dgData_SelectionChanged checks it so that
        /// selection changes made while the grid is bound and filled do not select anything in the
        /// model.
        /// </summary>
        protected bool _isLoaded;
        /// <summary>
        /// Supplies the data set, the UI application and the category settings, and it is asked to
        /// reload and recount when categories or grouping change.
        /// </summary>
        protected AnalyzeQuantities _core;
        protected Autodesk.Revit.UI.UIApplication _uiApp;
        /// <summary>
        /// The core's Elements table. Each row stands for one counted element and has Id, Name,
        /// Element and the grouping columns, and every count-cell filter is run against it.
        /// </summary>
        protected DataTable _elements;
        protected bool _callFromDl;
        /// <summary>
        /// Holds the grouping fields and their sort string. It is replaced after a category or
        /// grouping change, and every column-index loop that starts after the grouping columns
        /// relies on its count.
        /// </summary>
        protected BelveTra.Revit.Extentions.VB.PelreLiaSerialization.agaChoosedCategories _choosedCategories;
        private DataSet _data;
        private DataSet _dsData;
        /// <summary>
        /// The core's ElementCounts table. The grouping fields come first in it, followed by one
        /// count column per Name value, and the grid and tree both read it.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// This is _dataTable.DefaultView, the same object the bound grid displays, so filter or
        /// sort changes made through it are seen by the grid at once.
        /// </summary>
        private DataView _dataView;
        /// <summary>
        /// Distinct grouping-value combinations. BeforeExpand uses only its column names and column
        /// count, which set the name and the depth of each tree level.
        /// </summary>
        private DataTable _groupingFields;
        /// <summary>
        /// Tree root. Its tag holds an empty filter and a command to build children from grouping
        /// column 0.
        /// </summary>
        private TreeNode _mainNode;
        private ElementVisibilityControler _visibilityControl;

        /// <summary>
        /// A property rather than a field, so InitForm copies it to a local before passing it by
        /// ref and writes the result back afterwards.
        /// </summary>
        public virtual DataGridView dgData
        {
            get; set;
        }

        private ElementVisibilityControler VisibilityControl
        {
            // Created on first use for the active document and then reused, so the elements it hid
            // can be unhidden later.
            get
            {
                if (_visibilityControl is null)
                    _visibilityControl = new ElementVisibilityControler(_uiApp.ActiveUIDocument);
                return _visibilityControl;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Runs inside try so base.Dispose still runs if saving fails. FormClosing also
                // saves, so a normal close saves twice.
                FormSettingsManager.SaveFormData(this);
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Builds the control layout and wires every grid, tree, menu and button handler used
        /// below. Layout is suspended while controls are created and resumed at the end, so the
        /// form is arranged in one pass.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            dgData = new DataGridView();
            cmFilter = new ContextMenuStrip(components);
            miSelectColumn = new ToolStripMenuItem();
            miFilterBySelectedData = new ToolStripMenuItem();
            miDistinctFilter = new ToolStripMenuItem();
            miRemoveFilter = new ToolStripMenuItem();
            miRefreshView = new ToolStripMenuItem();
            ToolStripSeparator1 = new ToolStripSeparator();
            miSelectElements = new ToolStripMenuItem();
            miShowSelectedElements = new ToolStripMenuItem();
            miIsolateSelected = new ToolStripMenuItem();
            miUnhideElements = new ToolStripMenuItem();
            tvFilterData = new TreeView();
            cmTest = new ContextMenuStrip(components);
            miArrayFields = new ToolStripMenuItem();
            ArrayTableToolStripMenuItem = new ToolStripMenuItem();
            miArrayTableFiltered = new ToolStripMenuItem();
            miArrayFromForm = new ToolStripMenuItem();
            SplitContainer1 = new SplitContainer();
            TableLayoutPanel1 = new TableLayoutPanel();
            Panel1 = new Panel();
            buttonConfigureGrouping = new Button();
            TableLayoutPanel2 = new TableLayoutPanel();
            TableLayoutPanel4 = new TableLayoutPanel();
            buttonExport2Excel = new Button();
            buttonSelectCategory = new Button();
            buttonUpdateLegend = new Button();
            buttonDrawTable = new Button();
            TableLayoutPanel3 = new TableLayoutPanel();
            buttonOK = new Button();
            buttonAdjustView = new Button();
            topPanel = new Panel();
            tlpTop = new TableLayoutPanel();
            labelNumberOfRows = new Label();
            labeNumberOfRowsValue = new Label();
            checkBoxDynamicSectionBox = new CheckBox();
            labelElements = new Label();
            ((System.ComponentModel.ISupportInitialize)dgData).BeginInit();
            cmFilter.SuspendLayout();
            cmTest.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)SplitContainer1).BeginInit();
            SplitContainer1.Panel1.SuspendLayout();
            SplitContainer1.Panel2.SuspendLayout();
            SplitContainer1.SuspendLayout();
            TableLayoutPanel1.SuspendLayout();
            Panel1.SuspendLayout();
            TableLayoutPanel2.SuspendLayout();
            TableLayoutPanel4.SuspendLayout();
            TableLayoutPanel3.SuspendLayout();
            topPanel.SuspendLayout();
            tlpTop.SuspendLayout();
            SuspendLayout();
            //
            // dgData
            //
            dgData.AllowUserToAddRows = false;
            dgData.AllowUserToDeleteRows = false;
            dgData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgData.ContextMenuStrip = cmFilter;
            dgData.Dock = DockStyle.Fill;
            dgData.Location = new Point(3, 3);
            dgData.Name = "dgData";
            dgData.ReadOnly = true;
            dgData.Size = new Size(583, 365);
            dgData.TabIndex = 0;
            dgData.CellDoubleClick += dgData_CellDoubleClick;
            dgData.RowsAdded += dgData_RowsAdded;
            dgData.RowsRemoved += dgData_RowsRemoved;
            dgData.ColumnAdded += dgData_ColumnAdded;
            dgData.CellContentClick += dgData_CellContentClick;
            dgData.SelectionChanged += dgData_SelectionChanged;
            //
            // cmFilter
            //
            cmFilter.Items.AddRange(new ToolStripItem[] { miSelectColumn, miFilterBySelectedData, miDistinctFilter, miRemoveFilter, miRefreshView, ToolStripSeparator1, miSelectElements, miShowSelectedElements, miIsolateSelected, miUnhideElements });
            cmFilter.Name = "cmFilter";
            cmFilter.Size = new Size(267, 208);
            cmFilter.Opening += cmFilter_Opening;
            //
            // miSelectColumn
            //
            miSelectColumn.Name = "menuItemSelectColumn";
            miSelectColumn.Size = new Size(190, 22);
            miSelectColumn.Text = "Select Column";
            miSelectColumn.Click += miSelectColumn_Click;
            //
            // miFilterBySelectedData
            //
            miFilterBySelectedData.Name = "menuItemFilterBySelectedData";
            miFilterBySelectedData.Size = new Size(190, 22);
            miFilterBySelectedData.Text = "Filter By Selected Data";
            miFilterBySelectedData.Click += FilterBySelectedDataToolStripMenuItem_Click;
            //
            // miDistinctFilter
            //
            miDistinctFilter.Name = "menuItemDistinctValues";
            miDistinctFilter.Size = new Size(192, 22);
            miDistinctFilter.Text = "Distinct Values in Column";
            miDistinctFilter.Click += DistinctFilterToolStripMenuItem_Click;
            //
            // miRemoveFilter
            //
            miRemoveFilter.Name = "menuItemRemoveFilter";
            miRemoveFilter.Size = new Size(190, 22);
            miRemoveFilter.Text = "Remove Filter";
            miRemoveFilter.Click += RemoveFilterToolStripMenuItem_Click;
            //
            // miRefreshView
            //
            miRefreshView.Name = "menuItemRefreshView";
            miRefreshView.Size = new Size(190, 22);
            miRefreshView.Text = "Refresh View";
            miRefreshView.Click += miRefreshView_Click;
            //
            // ToolStripSeparator1
            //
            ToolStripSeparator1.Name = "ToolStripSeparator1";
            ToolStripSeparator1.Size = new Size(187, 6);
            //
            // miSelectElements
            //
            miSelectElements.Name = "menuItemShowElementById";
            miSelectElements.Size = new Size(192, 22);
            miSelectElements.Text = "Select Elements in Model";
            miSelectElements.Visible = false;
            miSelectElements.Click += miSelectElements_Click;
            //
            // miShowSelectedElements
            //
            miShowSelectedElements.Name = "menuItemShowSelectedElements";
            miShowSelectedElements.Size = new Size(192, 22);
            miShowSelectedElements.Text = "Show by Element ID";
            miShowSelectedElements.Visible = false;
            miShowSelectedElements.Click += miShowSelectedElements_Click;
            //
            // miIsolateSelected
            //
            miIsolateSelected.Name = "menuItemIsolateSelectedElementsInActiveView";
            miIsolateSelected.Size = new Size(266, 22);
            miIsolateSelected.Text = "Isolate Selected Elements in Active View";
            miIsolateSelected.Click += miIsolateSelected_Click;
            //
            // miUnhideElements
            //
            miUnhideElements.Name = "menuItemUnhideHiddenElements";
            miUnhideElements.Size = new Size(266, 22);
            miUnhideElements.Text = "Unhide Hidden Elements";
            miUnhideElements.Click += miUnhideElements_Click;
            //
            // tvFilterData
            //
            tvFilterData.Dock = DockStyle.Fill;
            tvFilterData.FullRowSelect = true;
            tvFilterData.HideSelection = false;
            tvFilterData.Location = new Point(3, 3);
            tvFilterData.Name = "tvFilterData";
            tvFilterData.Size = new Size(137, 365);
            tvFilterData.TabIndex = 1;
            tvFilterData.AfterSelect += tvFilterData_AfterSelect;
            tvFilterData.BeforeExpand += tvFilterData_BeforeExpand;
            //
            // cmTest
            //
            cmTest.Items.AddRange(new ToolStripItem[] { miArrayFields, ArrayTableToolStripMenuItem, miArrayTableFiltered, miArrayFromForm });
            cmTest.Name = "cmTest";
            cmTest.Size = new Size(170, 92);
            //
            // miArrayFields
            //
            miArrayFields.Name = "miArrayFields";
            miArrayFields.Size = new Size(169, 22);
            miArrayFields.Text = "Array Fields";
            miArrayFields.Click += miArrayFields_Click;
            //
            // ArrayTableToolStripMenuItem
            //
            ArrayTableToolStripMenuItem.Name = "ArrayTableToolStripMenuItem";
            ArrayTableToolStripMenuItem.Size = new Size(169, 22);
            ArrayTableToolStripMenuItem.Text = "Array Table";
            ArrayTableToolStripMenuItem.Click += miArrayTable_Click;
            //
            // miArrayTableFiltered
            //
            miArrayTableFiltered.Name = "miArrayTableFiltered";
            miArrayTableFiltered.Size = new Size(169, 22);
            miArrayTableFiltered.Text = "Array Table Filtered";
            miArrayTableFiltered.Click += miArrayTableFiltered_Click;
            //
            // miArrayFromForm
            //
            miArrayFromForm.Name = "miArrayFromForm";
            miArrayFromForm.Size = new Size(169, 22);
            miArrayFromForm.Text = "Array from Form";
            miArrayFromForm.Click += miArrayFromForm_Click;
            //
            // SplitContainer1
            //
            SplitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            SplitContainer1.FixedPanel = FixedPanel.Panel1;
            SplitContainer1.Location = new Point(12, 35);
            SplitContainer1.Name = "SplitContainer1";
            SplitContainer1.Panel1.Controls.Add(TableLayoutPanel1);
            SplitContainer1.Panel2.Controls.Add(TableLayoutPanel2);
            SplitContainer1.Size = new Size(736, 406);
            SplitContainer1.SplitterDistance = 143;
            SplitContainer1.TabIndex = 4;
            //
            // TableLayoutPanel1
            //
            TableLayoutPanel1.ColumnCount = 1;
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            TableLayoutPanel1.Controls.Add(tvFilterData, 0, 0);
            TableLayoutPanel1.Controls.Add(Panel1, 0, 1);
            TableLayoutPanel1.Dock = DockStyle.Fill;
            TableLayoutPanel1.Location = new Point(0, 0);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 2;
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.Size = new Size(143, 406);
            TableLayoutPanel1.TabIndex = 0;
            //
            // Panel1
            //
            Panel1.AutoSize = true;
            Panel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Panel1.Controls.Add(buttonConfigureGrouping);
            Panel1.Location = new Point(3, 374);
            Panel1.Name = "Panel1";
            Panel1.Size = new Size(114, 29);
            Panel1.TabIndex = 2;
            //
            // buttonConfigureGrouping
            //
            buttonConfigureGrouping.AutoSize = true;
            buttonConfigureGrouping.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonConfigureGrouping.Location = new Point(3, 3);
            buttonConfigureGrouping.MinimumSize = new Size(70, 23);
            buttonConfigureGrouping.Name = "buttonConfigureGrouping";
            buttonConfigureGrouping.Size = new Size(108, 23);
            buttonConfigureGrouping.TabIndex = 31;
            buttonConfigureGrouping.Text = "Configure Grouping";
            buttonConfigureGrouping.UseVisualStyleBackColor = true;
            buttonConfigureGrouping.Click += btConfigureGrouping_Click;
            //
            // TableLayoutPanel2
            //
            TableLayoutPanel2.ColumnCount = 1;
            TableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            TableLayoutPanel2.Controls.Add(dgData, 0, 0);
            TableLayoutPanel2.Controls.Add(TableLayoutPanel4, 0, 1);
            TableLayoutPanel2.Dock = DockStyle.Fill;
            TableLayoutPanel2.Location = new Point(0, 0);
            TableLayoutPanel2.Name = "TableLayoutPanel2";
            TableLayoutPanel2.RowCount = 2;
            TableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            TableLayoutPanel2.RowStyles.Add(new RowStyle());
            TableLayoutPanel2.Size = new Size(589, 406);
            TableLayoutPanel2.TabIndex = 0;
            //
            // TableLayoutPanel4
            //
            TableLayoutPanel4.Anchor = AnchorStyles.Left;
            TableLayoutPanel4.AutoSize = true;
            TableLayoutPanel4.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanel4.ColumnCount = 4;
            TableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel4.Controls.Add(buttonExport2Excel, 0, 0);
            TableLayoutPanel4.Controls.Add(buttonSelectCategory, 3, 0);
            TableLayoutPanel4.Controls.Add(buttonUpdateLegend, 2, 0);
            TableLayoutPanel4.Controls.Add(buttonDrawTable, 1, 0);
            TableLayoutPanel4.Location = new Point(3, 374);
            TableLayoutPanel4.Name = "TableLayoutPanel4";
            TableLayoutPanel4.RowCount = 1;
            TableLayoutPanel4.RowStyles.Add(new RowStyle());
            TableLayoutPanel4.Size = new Size(373, 29);
            TableLayoutPanel4.TabIndex = 2;
            //
            // buttonExport2Excel
            //
            buttonExport2Excel.AutoSize = true;
            buttonExport2Excel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonExport2Excel.Location = new Point(3, 3);
            buttonExport2Excel.MinimumSize = new Size(70, 23);
            buttonExport2Excel.Name = "buttonExport2Excel";
            buttonExport2Excel.Size = new Size(88, 23);
            buttonExport2Excel.TabIndex = 0;
            buttonExport2Excel.Text = "btExport2Excel";
            buttonExport2Excel.UseVisualStyleBackColor = true;
            buttonExport2Excel.Click += btExport2Excel_Click;
            //
            // buttonSelectCategory
            //
            buttonSelectCategory.AutoSize = true;
            buttonSelectCategory.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonSelectCategory.Location = new Point(278, 3);
            buttonSelectCategory.MinimumSize = new Size(70, 23);
            buttonSelectCategory.Name = "buttonSelectCategory";
            buttonSelectCategory.Size = new Size(92, 23);
            buttonSelectCategory.TabIndex = 30;
            buttonSelectCategory.Text = "Select Category";
            buttonSelectCategory.UseVisualStyleBackColor = true;
            buttonSelectCategory.Click += btElementFilter_Click;
            //
            // buttonUpdateLegend
            //
            buttonUpdateLegend.AutoSize = true;
            buttonUpdateLegend.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonUpdateLegend.Enabled = false;
            buttonUpdateLegend.Location = new Point(181, 3);
            buttonUpdateLegend.MinimumSize = new Size(70, 23);
            buttonUpdateLegend.Name = "buttonUpdateLegend";
            buttonUpdateLegend.Size = new Size(91, 23);
            buttonUpdateLegend.TabIndex = 29;
            buttonUpdateLegend.Text = "Update Legend";
            buttonUpdateLegend.Click += btUpdateLegend_Click;
            //
            // buttonDrawTable
            //
            buttonDrawTable.AutoSize = true;
            buttonDrawTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonDrawTable.Location = new Point(97, 3);
            buttonDrawTable.MinimumSize = new Size(70, 23);
            buttonDrawTable.Name = "buttonDrawTable";
            buttonDrawTable.Size = new Size(78, 23);
            buttonDrawTable.TabIndex = 0;
            buttonDrawTable.Text = "btDrawTable";
            buttonDrawTable.UseVisualStyleBackColor = true;
            buttonDrawTable.Click += btDrawTable_Click;
            //
            // TableLayoutPanel3
            //
            TableLayoutPanel3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            TableLayoutPanel3.AutoSize = true;
            TableLayoutPanel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanel3.ColumnCount = 2;
            TableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel3.Controls.Add(buttonOK, 1, 0);
            TableLayoutPanel3.Controls.Add(buttonAdjustView, 0, 0);
            TableLayoutPanel3.Location = new Point(591, 409);
            TableLayoutPanel3.Margin = new Padding(6);
            TableLayoutPanel3.Name = "TableLayoutPanel3";
            TableLayoutPanel3.RowCount = 1;
            TableLayoutPanel3.RowStyles.Add(new RowStyle());
            TableLayoutPanel3.Size = new Size(154, 29);
            TableLayoutPanel3.TabIndex = 1;
            //
            // buttonOK
            //
            buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonOK.AutoSize = true;
            buttonOK.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonOK.Location = new Point(81, 3);
            buttonOK.MinimumSize = new Size(70, 23);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(70, 23);
            buttonOK.TabIndex = 32;
            buttonOK.Text = "Cancel";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += btCancel_Click;
            //
            // buttonAdjustView
            //
            buttonAdjustView.AutoSize = true;
            buttonAdjustView.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonAdjustView.Location = new Point(3, 3);
            buttonAdjustView.MinimumSize = new Size(70, 23);
            buttonAdjustView.Name = "buttonAdjustView";
            buttonAdjustView.Size = new Size(72, 23);
            buttonAdjustView.TabIndex = 29;
            buttonAdjustView.Text = "Adjust View";
            buttonAdjustView.Click += btAdjustView_Click;
            //
            // topPanel
            //
            topPanel.Controls.Add(tlpTop);
            topPanel.Controls.Add(labelElements);
            topPanel.Dock = DockStyle.Top;
            topPanel.Location = new Point(0, 0);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(760, 29);
            topPanel.TabIndex = 37;
            //
            // tlpTop
            //
            tlpTop.AutoSize = true;
            tlpTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpTop.ColumnCount = 3;
            tlpTop.ColumnStyles.Add(new ColumnStyle());
            tlpTop.ColumnStyles.Add(new ColumnStyle());
            tlpTop.ColumnStyles.Add(new ColumnStyle());
            tlpTop.Controls.Add(labelNumberOfRows, 1, 0);
            tlpTop.Controls.Add(labeNumberOfRowsValue, 2, 0);
            tlpTop.Controls.Add(checkBoxDynamicSectionBox, 0, 0);
            tlpTop.Location = new Point(149, 3);
            tlpTop.Name = "tlpTop";
            tlpTop.RowCount = 1;
            tlpTop.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlpTop.Size = new Size(268, 23);
            tlpTop.TabIndex = 8;
            //
            // labelNumberOfRows
            //
            labelNumberOfRows.AutoSize = true;
            labelNumberOfRows.Dock = DockStyle.Fill;
            labelNumberOfRows.Location = new Point(136, 0);
            labelNumberOfRows.Name = "labelNumberOfRows";
            labelNumberOfRows.Padding = new Padding(10, 0, 0, 0);
            labelNumberOfRows.Size = new Size(96, 23);
            labelNumberOfRows.TabIndex = 6;
            labelNumberOfRows.Text = "Number of Rows";
            labelNumberOfRows.TextAlign = ContentAlignment.MiddleCenter;
            //
            // labeNumberOfRowsValue
            //
            labeNumberOfRowsValue.AutoSize = true;
            labeNumberOfRowsValue.Dock = DockStyle.Fill;
            labeNumberOfRowsValue.Location = new Point(238, 0);
            labeNumberOfRowsValue.Name = "labeNumberOfRowsValue";
            labeNumberOfRowsValue.Size = new Size(27, 23);
            labeNumberOfRowsValue.TabIndex = 6;
            labeNumberOfRowsValue.Text = "N/A";
            labeNumberOfRowsValue.TextAlign = ContentAlignment.MiddleCenter;
            //
            // checkBoxDynamicSectionBox
            //
            checkBoxDynamicSectionBox.AutoSize = true;
            checkBoxDynamicSectionBox.Location = new Point(3, 3);
            checkBoxDynamicSectionBox.Name = "checkBoxDynamicSectionBox";
            checkBoxDynamicSectionBox.Size = new Size(127, 17);
            checkBoxDynamicSectionBox.TabIndex = 5;
            checkBoxDynamicSectionBox.Text = "Dynamic Section Box";
            checkBoxDynamicSectionBox.UseVisualStyleBackColor = true;
            //
            // labelElements
            //
            labelElements.AutoSize = true;
            labelElements.Location = new Point(16, 9);
            labelElements.Name = "labelElements";
            labelElements.Size = new Size(50, 13);
            labelElements.TabIndex = 1;
            labelElements.Text = "Elements";
            //
            // FormAnalyseQuantity
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(760, 453);
            Controls.Add(topPanel);
            Controls.Add(TableLayoutPanel3);
            Controls.Add(SplitContainer1);
            Location = new Point(75, 75);
            MinimumSize = new Size(224, 125);
            Name = "FormAnalyseQuantity";
            ShowIcon = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Analyse Quantities";
            ((System.ComponentModel.ISupportInitialize)dgData).EndInit();
            cmFilter.ResumeLayout(false);
            cmTest.ResumeLayout(false);
            SplitContainer1.Panel1.ResumeLayout(false);
            SplitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)SplitContainer1).EndInit();
            SplitContainer1.ResumeLayout(false);
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel1.PerformLayout();
            Panel1.ResumeLayout(false);
            Panel1.PerformLayout();
            TableLayoutPanel2.ResumeLayout(false);
            TableLayoutPanel2.PerformLayout();
            TableLayoutPanel4.ResumeLayout(false);
            TableLayoutPanel4.PerformLayout();
            TableLayoutPanel3.ResumeLayout(false);
            TableLayoutPanel3.PerformLayout();
            topPanel.ResumeLayout(false);
            topPanel.PerformLayout();
            tlpTop.ResumeLayout(false);
            tlpTop.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Subscribes the form-level events before the controls exist. Load expands _mainNode,
        /// which only InitForm assigns, so a form must have run InitForm, as the other constructor
        /// does, before it is shown.
        /// </summary>
        public FormAnalyseQuantity()
        {
            FormClosed += fAnalyseData_FormClosed;
            FormClosing += FormAnalyseQuantity_FormClosing;
            Load += FormAnalyseQuantity_Load;
            // An empty ExitCode means cancel, so closing through the window frame without a button
            // is treated the same as Cancel.
            ExitCode = "";
            InsertComponents = null;
            _isLoaded = false;
            _callFromDl = false;
            InitializeComponent();
            try
            {
                if (buttonDrawTable is object)
                    buttonDrawTable.Visible = false;
            }
            catch (Exception ex)
            {
            }

            // Localization, help and saved settings are applied after InitializeComponent, because
            // they need the controls to exist.
            if (!DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
                HelpRequested += OpenHelp;
                FormSettingsManager.LoadFormData(this);
            }
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the controls, localization and saved
        /// settings exist before any data is bound.
        /// </summary>
        public FormAnalyseQuantity(AnalyzeQuantities oCore, BelveTra.Revit.Extentions.VB.PelreLiaSerialization.agaChoosedCategories oChoosedCategories, string Capture, DataTable dtSelectedElementIds = null, string Filter = "", BelveTra.Revit.Extentions.VB.PelreLiaSerialization.agaFormData oFormData = null, BelveTra.Revit.Extentions.VB.PelreLiaSerialization.agaBidLegendBlock oLegendBlock = null) : this()
        {
            Text = Capture;
            _core = oCore;
            // The grid and tree use the core's own tables through InitForm. _data is a separate
            // copy, and changes to its views do not reach them.
            _dsData = oCore._dsData;
            _data = oCore._dsData.Copy();
            // Every later model call goes through _uiApp.ActiveUIDocument, so an open active
            // document is required for the life of the form.
            _uiApp = oCore._uiApp;
            _choosedCategories = oChoosedCategories;
            // InitForm clears the view's RowFilter, so it must run before the id-based and text
            // filters below or it would wipe them.
            InitForm();
            // The id filter is applied only for fewer than 10 ids. With 10 or more, the grid opens
            // without it.
            if (dtSelectedElementIds is object && dtSelectedElementIds.Rows.Count < 10)
                SetFilter(dtSelectedElementIds);
            // This runs after SetFilter, so a non-empty Filter replaces the id-based filter rather
            // than combining with it.
            if (Filter != "")
                _dataTable.DefaultView.RowFilter = Filter;
            // A null active view skips the legend check, and Update Legend stays disabled.
            if (_uiApp.ActiveUIDocument.Document.ActiveView is object)
            {
                if (_uiApp.ActiveUIDocument.Document.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.Legend)
                {
                    // Update Legend is enabled only in a legend view that oLegendBlock has not
                    // already recorded. Elsewhere it keeps its designer default, disabled.
                    if (oLegendBlock is object && oLegendBlock.CheckDuplicateView(_uiApp.ActiveUIDocument.Document.ActiveView))
                        buttonUpdateLegend.Enabled = false;
                    else
                        buttonUpdateLegend.Enabled = true;
                }
            }

            // This runs after the parameterless constructor has loaded saved settings, so explicit
            // form data takes precedence.
            if (oFormData is object)
            {
                Location = new Point(oFormData.X, oFormData.Y);
                Width = oFormData.Width;
                Height = oFormData.Height;
            }
        }

        /// <summary>
        /// Binds the grid and tree to the core's current tables and is called both from the
        /// constructor and after a regroup. Each call resets the filter, applies the grouping sort,
        /// rebuilds the tree from its root, and recreates the grid columns.
        /// </summary>
        protected void InitForm()
        {
            // Removes the columns from a previous binding. Manually built columns are not removed
            // when DataSource changes, so without this step a rebind would stack a second set.
            dgData.Columns.Clear();
            // Both tables are looked up by name in the core's data set. If a name is missing the
            // lookup gives null, and the next line that uses the table throws.
            _elements = _core._dsData.Tables["Elements"];
            _dataTable = _core._dsData.Tables["ElementCounts"];
            _dataView = _dataTable.DefaultView;
            _dataView.RowFilter = "";
            // The sort string is set before ToTable below, so the distinct grouping table is built
            // in the same order as the grid.
            _dataView.Sort = _choosedCategories.GetGroupingFieldsSortString();
            string[] fieldNames = _choosedCategories.GetGroupingFieldsFieldNames();
            // Distinct combinations of the grouping fields, sorted like the grid. The tree is
            // built level by level from these columns.
            _groupingFields = _dataView.ToTable(true, fieldNames);
            _groupingFields.DefaultView.Sort = _choosedCategories.GetGroupingFieldsSortString();
            _groupingFields.TableName = "GroupingFields";
            tvFilterData.Nodes.Clear();
            string Title = "Document";
            // The root label is the project name when project information exists, and otherwise
            // stays "Document".
            if (_uiApp.ActiveUIDocument.Document.ProjectInformation is object)
                Title = _uiApp.ActiveUIDocument.Document.ProjectInformation.Name;
            _mainNode = tvFilterData.Nodes.Add(Title);
            object commandValue = "";
            // The root node has an empty filter, which shows all rows, and starts the children at
            // grouping column 0. commandValue is reassigned after the first command is built, so
            // the second command gets 0 while the first keeps the empty string.
            var oCommands = new TreeViewNodeCommands(TreeViewNodeCommandType.Filter, ref commandValue);
            commandValue = 0;
            oCommands.AddCommand(TreeViewNodeCommandType.GetChildFields, ref commandValue);
            _mainNode.Tag = oCommands;
            // A placeholder child makes the tree draw an expand marker. BeforeExpand replaces it
            // with the real children.
            var oNode = _mainNode.Nodes.Add("*****");
            // Expanding here raises BeforeExpand at once, so the first grouping level is already
            // built when the constructor returns.
            _mainNode.Expand();
            // Below 650 columns the grid generates its own columns from the binding. At 650 or
            // more, they are built by SetDataSourceManual.
            if (_dataTable.Columns.Count < 650)
                dgData.DataSource = _dataTable;
            else
            {
                // dgData is a property and cannot be passed by ref, so it is copied to a local and
                // written back after the call.
                var grid = dgData;
                SetDataSourceManual(ref grid, _dataTable);
                dgData = grid;
            }
            // Runs after binding because it relabels the grid columns that the binding has just
            // created.
            SetMultilanguage();
        }

        /// <summary>
        /// Turns a table of selected element ids into a RowFilter on the count table that shows
        /// only the grouping combinations those elements belong to. The constructor calls it only
        /// for fewer than 10 ids.
        /// </summary>
        private void SetFilter(DataTable dtSelectedElementIds)
        {
            string strFilter = "";
            foreach (DataRow oRow in dtSelectedElementIds.Rows)
            {
                // This borrows the Elements table's DefaultView for the lookup. It is reset at the
                // end so other readers of that view see no filter.
                _elements.DefaultView.RowFilter = "Id=" + oRow["Id"].ToString();
                // Only ids that match exactly one Elements row contribute. Unknown ids and ids
                // with duplicate rows are skipped without notice.
                if (_elements.DefaultView.Count == 1)
                {
                    string strFilter_ = "";
                    // At least one grouping field is required. With none, strFilter_ stays empty
                    // and the Substring(5) below throws ArgumentOutOfRangeException.
                    foreach (var f in _choosedCategories.GroupingFields)
                        strFilter_ = strFilter_ + " AND " + MyDataSet.GetString4RowFilter(f.FieldName, _elements.DefaultView[0][f.FieldName]);
                    // Each matched id adds one bracketed AND group joined by OR. Two ids on
                    // different levels give "(Level=A AND ...) OR (Level=B AND ...)". Substring(5)
                    // drops the first " AND " inside the group.
                    strFilter = strFilter + " OR (" + strFilter_.Substring(5) + ")";
                }
            }

            // Substring(4) drops the leading " OR ". If no id matched exactly one element, the
            // filter stays empty and every count row is shown.
            if (strFilter != "")
                strFilter = strFilter.Substring(4);

            // This writes the same DefaultView the grid shows, so the grid opens already filtered.
            _dataTable.DefaultView.RowFilter = strFilter;
            _elements.DefaultView.RowFilter = "";
        }

        /// <summary>
        /// Builds the Elements-table filter that reproduces one count cell: the grouping values of
        /// the cell's grid row joined with AND, followed by the Name term. The value of the cell
        /// itself plays no part in the filter.
        /// </summary>
        protected string GetDataGridCellFilter(DataGridViewCell oCell)
        {
            int intRowsNumber = Conversions.ToInteger(oCell.Value);
            string strFilter = "";
            // Grouping values are read from the grid row by column name, so every grouping field
            // must exist as a grid column even when it is hidden.
            foreach (var f in _choosedCategories.GroupingFields)
                strFilter = strFilter + " AND " + MyDataSet.GetString4RowFilter(f.FieldName, dgData.Rows[oCell.RowIndex].Cells[f.FieldName].Value);
            // Count columns are named after values of the Elements table's Name column. This term
            // ties a count cell back to the element rows it counted.
            strFilter = strFilter + " AND " + MyDataSet.GetString4RowFilter("Name", dgData.Columns[oCell.ColumnIndex].Name);
            // Substring(5) strips the leading " AND ". At least one term always exists because the
            // Name term is always appended, so this holds even with no grouping fields. Example:
            // grouping fields Level and Type give "Level term AND Type term AND Name term". The
            // Name term matches the cell's column name.
            strFilter = strFilter.Substring(5);
            // Every caller passes the result to a new DataView over _elements. Rows that match it
            // are the elements counted in that cell.
            return strFilter;
        }

        private string GetRoomFilterWithoutId(DataGridViewCell oCell, DataTable roomsTable)
        {
            string strFilter = "";
            foreach (var f in _choosedCategories.GroupingFields)
            {
                if (roomsTable.Columns.Contains(f.FieldName))
                {
                    if (string.IsNullOrEmpty(strFilter))
                        strFilter = MyDataSet.GetString4RowFilter(f.FieldName, dgData.Rows[oCell.RowIndex].Cells[f.FieldName].Value);
                    else
                    {
                        strFilter += " AND " + MyDataSet.GetString4RowFilter(f.FieldName, dgData.Rows[oCell.RowIndex].Cells[f.FieldName].Value);
                    }
                }
            }

            return strFilter;
        }

        private string GetRoomFilterWithoutId(DataGridViewCell oCell)
        {
            string strFilter = "";
            foreach (var f in _choosedCategories.GroupingFields)
            {
                // Only these four fields enter the room filter. Other grouping fields are dropped,
                // and with none of them the filter is empty.
                string[] roomGroupingFilters = new[] { "RoomNumber", "RoomName", "Level", "Department" };
                if (roomGroupingFilters.Contains(f.FieldName))
                {
                    string currWhereCondition = MyDataSet.GetString4RowFilter(f.FieldName, dgData.Rows[oCell.RowIndex].Cells[f.FieldName].Value);
                    if (string.IsNullOrEmpty(strFilter))
                        strFilter = currWhereCondition;
                    else
                    {
                        strFilter += " AND " + currWhereCondition;
                    }
                }
            }

            // Level terms are renamed to LevelName for the table this filter is applied to. The
            // other room fields keep their names.
            strFilter = strFilter.Replace("[Level]", "[LevelName]");
            return strFilter;
        }

        private void initInsertComponents()
        {
            InsertComponents = new System.Data.DataTable();
            InsertComponents.Columns.Add("RoomFilter");
            InsertComponents.Columns.Add("FamilyAndType");
            InsertComponents.Columns.Add("FamilySymbolId", typeof(int));
            InsertComponents.Columns.Add("ElementObject", typeof(Autodesk.Revit.DB.Element));
            var oComponentsData = MyBid.GetFamilySymbolsData(_uiApp);
            oComponentsData.AcceptChanges();
            // One entry per selected cell. A column that names a family type adds one row per
            // matching symbol. Any other column adds a row holding only the room filter.
            for (int i = 0, lastSelectedCell = dgData.SelectedCells.Count - 1; i <= lastSelectedCell; i++)
            {
                string roomFilter = GetRoomFilterWithoutId(dgData.SelectedCells[i]);
                var componentsView = new DataView(oComponentsData, string.Format("FamilyAndType = '{0}'", BelveTra.Revit.Extentions.Utilities.DataSetUtilities.SqlEncode(dgData.Columns[dgData.SelectedCells[i].ColumnIndex].Name)), "", DataViewRowState.CurrentRows);
                if (componentsView.Count > 0)
                {
                    foreach (DataRowView oRow in componentsView)
                    {
                        var r = InsertComponents.NewRow();
                        r["FamilyAndType"] = dgData.Columns[dgData.SelectedCells[i].ColumnIndex].Name;
                        r["FamilySymbolId"] = oRow.Row["Id"];
                        r["ElementObject"] = oRow["ElementObject"];
                        InsertComponents.Rows.Add(r);
                    }
                }
                else
                {
                    var r = InsertComponents.NewRow();
                    r["RoomFilter"] = roomFilter;
                    InsertComponents.Rows.Add(r);
                }
            }
        }

        private void SetTotal(ref Dictionary<int, Autodesk.Revit.DB.Element> TextList, ref int textObjectNum, ref DataTable dtTotal)
        {
            ClearRow(ref TextList, ref textObjectNum);
            ClearRow(ref TextList, ref textObjectNum);
            textObjectNum += 1;
            AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "");
            textObjectNum += 1;
            // The label row writes three cells ("", "Total", "") before the counts. It spans a
            // full row only when there are exactly three grouping fields. Example: 3 grouping
            // fields and 5 count columns give 8 slots per row, so this method uses 40 slots (two
            // blank rows, the total row, two blank rows).
            AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "Total");
            textObjectNum += 1;
            AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "");
            int cols1 = _choosedCategories.GroupingFields.Count;
            for (int i = cols1, lastCol = _dataTable.Columns.Count - 1; i <= lastCol; i++)
            {
                textObjectNum += 1;
                string c = _dataTable.Columns[i].ColumnName;
                // Reads only the first row of dtTotal, which must have at least one row. Missing
                // values are written as "0".
                AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetStringValue(dtTotal.Rows[0][c], "0"));
            }

            ClearRow(ref TextList, ref textObjectNum);
            ClearRow(ref TextList, ref textObjectNum);
        }

        private void SetLevelSubtotal(ref Dictionary<int, Autodesk.Revit.DB.Element> TextList, ref int textObjectNum, ref DataTable dtLevels, ref string oldLevel)
        {
            ClearRow(ref TextList, ref textObjectNum);
            ClearRow(ref TextList, ref textObjectNum);
            textObjectNum += 1;
            AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "");
            textObjectNum += 1;
            AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "Subtotal");
            textObjectNum += 1;
            AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "");
            var subtotalView = new DataView(dtLevels, string.Format("[Level]='{0}'", BelveTra.Revit.Extentions.Utilities.DataSetUtilities.SqlEncode(oldLevel)), "", DataViewRowState.CurrentRows);
            // Counts are written only when exactly one subtotal row matches the level. Otherwise
            // the count cells are skipped and textObjectNum advances by fewer slots than a full
            // row.
            if (subtotalView.Count == 1)
            {
                int cols1 = _choosedCategories.GroupingFields.Count;
                for (int i = cols1, lastCol = _dataTable.Columns.Count - 1; i <= lastCol; i++)
                {
                    textObjectNum += 1;
                    string c = _dataTable.Columns[i].ColumnName;
                    AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetStringValue(subtotalView[0][c], "0"));
                }
            }

            ClearRow(ref TextList, ref textObjectNum);
            ClearRow(ref TextList, ref textObjectNum);
        }

        /// <summary>
        /// Writes one blank per grid column: the grouping fields followed by the count columns.
        /// textObjectNum is raised before each write, so slot numbers start at 1.
        /// </summary>
        private void ClearRow(ref Dictionary<int, Autodesk.Revit.DB.Element> TextList, ref int textObjectNum)
        {
            foreach (var f in _choosedCategories.GroupingFields)
            {
                textObjectNum += 1;
                AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "");
            }

            int cols1 = _choosedCategories.GroupingFields.Count;
            for (int i = cols1, lastCol = _dataTable.Columns.Count - 1; i <= lastCol; i++)
            {
                textObjectNum += 1;
                AnalyzeQuantities.SetLegendAnnotationParameters(ref TextList, ref textObjectNum, "");
            }
        }

        private void SetMultilanguage()
        {
            _choosedCategories.SetMultilanguage(dgData);
            BelveTra.Revit.Extentions.Utilities.TranslationUtilities.Translate(cmFilter);
        }

        private void HideEmptyColumns()
        {
            // Starts after the grouping columns, which are assumed to come first in the grid. The
            // whole grid is rescanned on every row add or remove.
            int firstCol = _choosedCategories.GroupingFields.Count;
            for (int i = firstCol, lastCol = dgData.ColumnCount - 1; i <= lastCol; i++)
            {
                var col = dgData.Columns[i];
                bool colHasValue = false;
                foreach (DataGridViewRow row in dgData.Rows)
                {
                    if (!(row.Cells[col.Name].Value is DBNull) || !string.IsNullOrEmpty(row.Cells[col.Name].Value.ToString()))
                    {
                        colHasValue = true;
                        break;
                    }
                }

                col.Visible = colHasValue;
            }
        }

        /// <summary>
        /// Collects the elements behind the selected count cells and has Revit show them. Nothing
        /// happens when they span several documents or come from a document whose path differs from
        /// the active one.
        /// </summary>
        private void ShowSelectedElements()
        {
            var selectedElements = GetSelectedElements();
            var docs = selectedElements.Select(el => el.Document).Distinct();
            // SingleOrDefault returns null when nothing is selected. It throws if the elements
            // come from more than one document. Only elements of the active document are shown.
            var document = docs.SingleOrDefault();
            if (document is object && string.Compare(document.PathName, _uiApp.ActiveUIDocument.Document.PathName) == 0)
            {
                var elSet = new Autodesk.Revit.DB.ElementSet();
                // The current model selection is cleared before the elements are shown, so the
                // shown set is not mixed with an older selection.
                BelveTra.ElementUtils.SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                foreach (var el in selectedElements)
                    elSet.Insert(el);
                // The form is hidden before the view moves to the elements and is not shown again
                // here.
                Hide();
                // The form stays hidden afterwards. Showing it again is left to the caller.
                _uiApp.ActiveUIDocument.ShowElements(elSet);
            }
        }

        private void dgData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (dgData.Rows[e.RowIndex].Cells[e.ColumnIndex].Value is DBNull)
                {
                }
                else
                {
                    string TextToCopy = "";
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void miCopyToClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            if (dgData.SelectedCells.Count > 0)
                Clipboard.SetDataObject(dgData.GetClipboardContent());
        }

        /// <summary>
        /// Applies the Filter command stored on the selected node to the shared view, optionally
        /// refits the section box, and refreshes the row-count label.
        /// </summary>
        private void tvFilterData_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag is object)
            {
                if (e.Node.Tag is TreeViewNodeCommands)
                {
                    var oNodeCommands = (TreeViewNodeCommands)e.Node.Tag;
                    if (oNodeCommands.Commands is object)
                    {
                        foreach (var oCommand in oNodeCommands.Commands)
                        {
                            // The grid is bound to _dataTable, and a bound DataTable shows its
                            // DefaultView. Setting this RowFilter therefore filters the grid
                            // directly. The last Filter command on the node wins.
                            if (oCommand.Type == TreeViewNodeCommandType.Filter)
                                _dataView.RowFilter = Conversions.ToString(oCommand.Value);
                        }
                    }
                }

                if (checkBoxDynamicSectionBox.Checked)
                {
                    var filter = e.Node.Tag as ElementFilterInfo;
                    // This runs after the filter above has been applied, so only elements counted
                    // in the rows still visible in the grid are used.
                    var grids = GetGridElements();
                    var gridsInfo = grids.Select(el => new ElementInfo(el, true, null, null));
                    DynamicSectionBox.BoxLevelsWithSelectedElements(_uiApp.ActiveUIDocument, filter, gridsInfo);
                }
            }

            // Runs on every selection, including nodes without a tag, so the label always matches
            // the grid's current row count.
            BelveTra.Utilities.DgvUtils.SetDataGridViewRowCount(dgData, labeNumberOfRowsValue);
        }

        /// <summary>
        /// The filtering itself is done by MyDataSet from the grid's selected cells. The row-count
        /// label is refreshed afterwards because the grid's visible rows change.
        /// </summary>
        private void FilterBySelectedDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var menuItem = (ToolStripMenuItem)sender;
            MyDataSet.FilterBySelectedData(ref menuItem, dgData);
            BelveTra.Utilities.DgvUtils.SetDataGridViewRowCount(dgData, labeNumberOfRowsValue);
        }

        private void DistinctFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var menuItem = (ToolStripMenuItem)sender;
            MyDataSet.DistinctFilter(ref menuItem, dgData);
            BelveTra.Utilities.DgvUtils.SetDataGridViewRowCount(dgData, labeNumberOfRowsValue);
        }

        /// <summary>
        /// _dataTable.DefaultView is _dataView, so this also clears a filter set through the tree,
        /// even though the tree node stays selected.
        /// </summary>
        private void RemoveFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _dataTable.DefaultView.RowFilter = "";
            BelveTra.Utilities.DgvUtils.SetDataGridViewRowCount(dgData, labeNumberOfRowsValue);
        }

        /// <summary>
        /// Closes with an empty ExitCode, so the caller treats it as a cancel and FormClosed
        /// restores hidden elements.
        /// </summary>
        protected virtual void btClose_Click(object sender, EventArgs e)
        {
            ExitCode = "";
            Close();
        }

        /// <summary>
        /// This is the only exit that keeps isolated elements hidden, because FormClosed skips
        /// UnhideHiddenElements for it.
        /// </summary>
        protected virtual void btAdjustView_Click(object sender, EventArgs e)
        {
            ExitCode = "AdjustView";
            Close();
        }

        /// <summary>
        /// Opens the category chooser seeded with the current settings. If it returns an element,
        /// the new settings are applied and the form is rebuilt.
        /// </summary>
        protected virtual void btElementFilter_Click(object sender, EventArgs e)
        {
            var oIsform = new BelveTra.Revit.Extentions.VB.InsertElements.InsertElements(_uiApp, "vz", "") { categoriesAndGroups = _choosedCategories };

            Dictionary<string, object> parameters = null;
            var element = oIsform.ChooseCategory(null, ref parameters, true, true, null);
            // A null result from ChooseCategory leaves the data and the form unchanged.
            if (element is object)
            {
                // The new choice is stored on the core before the reload, so the core and the form
                // share one settings object.
                _core.categoriesAndGroups = oIsform.categoriesAndGroups;
                _choosedCategories = _core.categoriesAndGroups;
                // Order matters: elements are reloaded and counted before the data set is filled,
                // and InitForm then rebinds to the refreshed tables.
                _core.LoadElementsFromModel();
                _core.CountElements();
                _core.FillGlobalDataSet();
                _choosedCategories = _core.categoriesAndGroups;
                // Rebinds to the refreshed tables. Any earlier grid or tree filter is dropped here
                // because InitForm resets RowFilter.
                InitForm();
            }
        }

        /// <summary>
        /// Maps selected count cells to Revit elements by running each cell's filter against
        /// Elements and taking the Element column. Example: two selected cells with counts 3 and 2
        /// give 5 elements, in selection order.
        /// </summary>
        internal IEnumerable<Autodesk.Revit.DB.Element> GetSelectedElements()
        {   
            var result = new List<Autodesk.Revit.DB.Element>();
            for (int i = 0, lastSelectedCell = dgData.SelectedCells.Count - 1; i <= lastSelectedCell; i++)
            {
                // Only integer cells, which hold counts, yield elements. An element counted by two
                // selected cells is added twice.
                if (dgData.SelectedCells[i].Value is int)
                {
                    string strFilter = GetDataGridCellFilter(dgData.SelectedCells[i]);
                    var oView = new DataView(_elements, strFilter, "", DataViewRowState.CurrentRows);
                    foreach (DataRowView oRow in oView)
                    {
                        result.Add((Autodesk.Revit.DB.Element)oRow.Row["Element"]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Like GetSelectedElements, but it expands each selected row to all of its count cells.
        /// dgData_SelectionChanged uses it to drive model selection.
        /// </summary>
        private IEnumerable<Autodesk.Revit.DB.Element> GetSelectedElementsByRow()
        {
            List<Autodesk.Revit.DB.Element> result = new List<Autodesk.Revit.DB.Element>();

            // Any selected cell in a visible column brings in the count cells of its whole row.
            var cellRows = dgData.SelectedCells.Cast<object>()
                .Select(cell => (DataGridViewCell)cell)
                .Where(cell => cell.OwningColumn.Visible)
                .Select(cell => cell.OwningRow)
                .Distinct();

            // cellRows is a deferred query, so Count() and ElementAtOrDefault(i) evaluate it again
            // on each pass. The selection must not change while this loop runs.
            for (int i = 0; i <= cellRows.Count() - 1; i++)
            {
                int rowIndex = cellRows.ElementAtOrDefault(i).Index;
                for (int j = 0; j <= dgData.Rows[rowIndex].Cells.Count - 1; j++)
                {
                    // Only integer cells, which hold counts, map to elements. Grouping text and
                    // DBNull cells are skipped.
                    if (dgData.Rows[rowIndex].Cells[j].Value is int)
                    {
                        string strFilter = GetDataGridCellFilter(dgData.Rows[rowIndex].Cells[j]);
                        var oView = new DataView(_elements, strFilter, "", DataViewRowState.CurrentRows);
                        foreach (DataRowView oRow in oView)
                        {
                            result.Add((Autodesk.Revit.DB.Element)oRow.Row["Element"]);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the elements behind every count cell in the grid. A bound grid lists only the
        /// rows that pass the view's filter, so filtered-out rows contribute nothing.
        /// </summary>
        public List<Autodesk.Revit.DB.Element> GetGridElements()
        {
            List<Autodesk.Revit.DB.Element> result = new List<Autodesk.Revit.DB.Element>();
            for (int row = 0, lastRow = dgData.Rows.Count - 1; row <= lastRow; row++)
            {
                for (int col = 0, lastCol = dgData.Rows[row].Cells.Count - 1; col <= lastCol; col++)
                {
                    if (dgData.Rows[row].Cells[col].Value is int)
                    {
                        string strFilter = GetDataGridCellFilter(dgData.Rows[row].Cells[col]);
                        var oView = new DataView(_elements, strFilter, "", DataViewRowState.CurrentRows);
                        foreach (DataRowView oRow in oView)
                            result.Add((Autodesk.Revit.DB.Element)oRow.Row["Element"]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same lookup as GetSelectedElements, but it returns the Id column as integers.
        /// cmFilter_Opening and miIsolateSelected_Click use it.
        /// </summary>
        private IEnumerable<int> GetSelectedElementIds()
        {   
            var result = new List<int>();
            for (int i = 0, lastSelectedCell = dgData.SelectedCells.Count - 1; i <= lastSelectedCell; i++)
            {
                if (dgData.SelectedCells[i].Value is int)
                {
                    string strFilter = GetDataGridCellFilter(dgData.SelectedCells[i]);
                    var oView = new DataView(_elements, strFilter, "", DataViewRowState.CurrentRows);
                    foreach (DataRowView oRow in oView)
                    {
                        result.Add(Conversions.ToInteger(oRow.Row["Id"]));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces a node's placeholder child with real children the first time it expands. It
        /// uses the node's GetChildFields command, or else a GetChildRoomNumbers command.
        /// </summary>
        private void tvFilterData_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Tag is object)
            {
                if (e.Node.Tag is TreeViewNodeCommands)
                {
                    var oNodeCommands = (TreeViewNodeCommands)e.Node.Tag;
                    if (oNodeCommands.Commands is object)
                    {
                        string strFilter = "";
                        var oCommand = oNodeCommands.GetCommand(TreeViewNodeCommandType.Filter);
                        if (oCommand is object)
                            strFilter = Conversions.ToString(oCommand.Value);
                        var getChildFieldsCommand = oNodeCommands.GetCommand(TreeViewNodeCommandType.GetChildFields);
                        if (getChildFieldsCommand is object)
                        {
                            // A new DataView over _dataTable is independent of the grid's
                            // DefaultView, so the grid's current filter has no effect on which
                            // children the tree lists.
                            var oView = new DataView(_dataTable, strFilter, "", DataViewRowState.CurrentRows);
                            e.Node.Nodes.Clear();
                            int ColIndex = Conversions.ToInteger(getChildFieldsCommand.Value);
                            // The child level is chosen by column position in _groupingFields. Its
                            // column order must match the order of the grouping fields.
                            string strColName = _groupingFields.Columns[ColIndex].ColumnName;
                            // Distinct values of the child column among the parent's rows, sorted
                            // by value, give one child node each. Example: parent rows on Level 1
                            // with types A, A and B give children A and B.
                            var dt = oView.ToTable(true, new[] { strColName });
                            dt.DefaultView.Sort = strColName;
                            foreach (DataRowView oRow in dt.DefaultView)
                            {
                                string strElementFilter = MyDataSet.GetString4RowFilter(strColName, oRow[strColName]);
                                oView.RowFilter = strElementFilter;
                                string ColValue;
                                // A null value is shown as "<Empty>", but the node's filter is
                                // still built from the DBNull value, not from that label.
                                if (oRow[strColName] is DBNull)
                                    ColValue = "<Empty>";
                                else
                                {
                                    ColValue = Conversions.ToString(oRow[strColName]);
                                }

                                // A child's filter is its parent's filter plus its own value term.
                                // The root's filter is empty, so first-level children get no
                                // leading " AND ". Example: parent "Level term", child "Level term
                                // AND Type term".
                                var oLocalCommand = strFilter;
                                if (strFilter != "")
                                    oLocalCommand += " AND ";
                                oLocalCommand += strElementFilter;
                                var oNode = e.Node.Nodes.Add(ColValue);
                                object commandValue = oLocalCommand;
                                var oCommands = new TreeViewNodeCommands(TreeViewNodeCommandType.Filter, ref commandValue);
                                // Only levels above the last grouping field get a placeholder and
                                // a GetChildFields command. Nodes for the last field have no
                                // expand marker and stay leaves.
                                if (ColIndex < _groupingFields.Columns.Count - 1)
                                {
                                    object childIndex = ColIndex + 1;
                                    oCommands.AddCommand(TreeViewNodeCommandType.GetChildFields, ref childIndex);
                                    var oChildNode = oNode.Nodes.Add("*****");
                                }

                                oNode.Tag = oCommands;
                            }

                            // The command is removed after the first expansion, so children are
                            // built once. Collapsing and re-expanding keeps the existing nodes.
                            oNodeCommands.RemoveCommand(getChildFieldsCommand);
                        }
                        else
                        {
                            // Room numbers are listed only for nodes carrying this command and no
                            // GetChildFields command.
                            var getChildRoomNumbersCommand = oNodeCommands.GetCommand(TreeViewNodeCommandType.GetChildRoomNumbers);
                            if (getChildRoomNumbersCommand is object)
                            {
                                e.Node.Nodes.Clear();
                                // The command value is a filter string over the count table and
                                // selects the rows whose rooms are listed.
                                var roomsNumbersView = new DataView(_dataTable, Conversions.ToString(getChildRoomNumbersCommand.Value), "", DataViewRowState.CurrentRows);
                                foreach (DataRowView oRow in roomsNumbersView)
                                {
                                    var dr = oRow.Row;
                                    foreach (DataColumn dc in dr.Table.Columns)
                                    {
                                        // Only cells holding Int32 values are treated as count
                                        // columns. Their column name is matched against Name in
                                        // Elements. Grouping text cells and DBNull cells are
                                        // skipped.
                                        if (string.Compare(dr[dc.ColumnName].GetType().ToString(), "System.Int32") == 0)
                                        {
                                            // The stored filter is extended with a Name term for
                                            // this count column, so the rows found in Elements are
                                            // the elements counted in that cell.
                                            object strFiltr = Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(getChildRoomNumbersCommand.Value, " AND [Name]='"), BelveTra.Revit.Extentions.Utilities.DataSetUtilities.SqlEncode(dc.ColumnName)), "'");
                                            var roomsView = new DataView(_elements, Conversions.ToString(strFiltr), "", DataViewRowState.CurrentRows);
                                            foreach (DataRowView oRoomRow in roomsView)
                                            {
                                                var r = oRoomRow.Row;
                                                // Ids are resolved in the active document. Elements
                                                // that are not rooms give null and are skipped.
                                                var roomObj = BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, Conversions.ToInteger(r["Id"])) as Autodesk.Revit.DB.Architecture.Room;
                                                if (roomObj is object)
                                                {
                                                    var roomNumberParam = roomObj.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ROOM_NUMBER);
                                                    if (roomNumberParam is object)
                                                    {
                                                        if (roomNumberParam.StorageType == Autodesk.Revit.DB.StorageType.String)
                                                        {
                                                            // Room-number nodes get no tag, so selecting one
                                                            // changes no filter and expanding it does nothing.
                                                            var node = e.Node.Nodes.Add(roomNumberParam.AsString());
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                oNodeCommands.RemoveCommand(getChildRoomNumbersCommand);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the element by id in the given document and returns its type as an element. The
        /// result is null when no type is found.
        /// </summary>
        private Autodesk.Revit.DB.Element GetElementObjectType(Autodesk.Revit.DB.Document oDocument, int id)
        {   
            var element = BelveTra.ElementUtils.CollectorUtils.GetElement(oDocument, id);
            var objType = BelveTra.ElementUtils.ElementInfoUtils.GetObjectTypeAsElement(element, null);
            if (objType is object)
                return objType;
            return null;
        }

        /// <summary>
        /// Closes with ExitCode "ArrayTable", so the caller builds the table after the dialog has
        /// closed.
        /// </summary>
        private void miArrayFromForm_Click(object sender, EventArgs e)
        {
            ExitCode = "ArrayTable";
            Close();
        }

        /// <summary>
        /// Uses the same ArrayTable exit as miArrayFromForm_Click. Legend elements are left to the
        /// caller after close.
        /// </summary>
        private void btUpdateLegend_Click(object sender, EventArgs e)
        {
            ExitCode = "ArrayTable";
            Close();
        }

        private void fAnalyseData_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Hidden elements are restored on every close except AdjustView. That exit keeps the
            // isolation in place for the caller.
            if (!Operators.ConditionalCompareObjectEqual(ExitCode, "AdjustView", false))
                VisibilityControl.UnhideHiddenElements();
        }

        private void FormAnalyseQuantity_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves the form's settings on each close, before FormClosed runs.
            FormSettingsManager.SaveFormData(this);
        }

        /// <summary>
        /// Runs once the form is shown. _isLoaded is set last, so selection changes raised while
        /// the grid first fills do not reach the model.
        /// </summary>
        private void FormAnalyseQuantity_Load(object sender, EventArgs e)
        {
            // The root is already expanded by InitForm, so this only keeps it open. Its children
            // are not rebuilt because the GetChildFields command is gone.
            _mainNode.Expand();
            SetMultilanguage();
            BelveTra.Utilities.DgvUtils.SetDataGridViewRowCount(dgData, labeNumberOfRowsValue);
            _isLoaded = true;
        }

        private void btExport2Excel_Click(object sender, EventArgs e)
        {
            // Exports from the grid itself, so only the rows and columns currently shown are
            // written.
            BelveTra.Revit.Extentions.Export.Excel.ExportToExcel(dgData);
        }

        /// <summary>
        /// Runs after rows are added, including when a filter change rebinds rows, so column
        /// visibility follows the rows currently shown.
        /// </summary>
        private void dgData_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            HideEmptyColumns();
        }

        private void dgData_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            HideEmptyColumns();
        }

        /// <summary>
        /// Opens the grouping dialog on the core's current settings. When it returns true, the core
        /// is reloaded and recounted in the same order as btElementFilter_Click, and the form is
        /// rebuilt.
        /// </summary>
        protected virtual void btConfigureGrouping_Click(object sender, EventArgs e)
        {
            var oIsform = new BelveTra.Revit.Extentions.VB.InsertElements.InsertElements(_uiApp, _core._transactionGroupName, "") { categoriesAndGroups = _core.categoriesAndGroups };
            if (oIsform.ConfigureGrouping(0, 0, "", null))
            {
                _core.categoriesAndGroups = oIsform.categoriesAndGroups;
                _choosedCategories = _core.categoriesAndGroups;
                _core.LoadElementsFromModel();
                _core.CountElements();
                _core.FillGlobalDataSet();
                // InitForm rebuilds the tree and grid because the grouping fields and counted
                // columns may have changed.
                InitForm();
            }
        }

        /// <summary>
        /// This is the handler of buttonOK, whose text is "Cancel", so that button always leaves
        /// with an empty ExitCode.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            ExitCode = "";
            Close();
        }

        /// <summary>
        /// Enables or disables each context-menu item from the current cell selection, and cancels
        /// the menu when no selected cell lies in a visible column.
        /// </summary>
        private void cmFilter_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool hasVisibleColumn = dgData.SelectedCells.Cast<object>()
                    .Select(cell => (DataGridViewCell)cell)
                    .Select(cell => cell.OwningColumn)
                    .Distinct()
                    .Any(c => c.Visible);

            if (hasVisibleColumn)
            {
                // A cell counts as a grouping cell when its column name equals a grouping field
                // name. The query is deferred and is evaluated by Count() below.
                var selectedCells = dgData.SelectedCells.Cast<object>().Select(cell => (DataGridViewCell)cell)
                .Where(cell => _choosedCategories.GroupingFields.AsEnumerable().Count(f => string.Equals(f.FieldName, cell.OwningColumn.Name)) != 0);

                // The filter items need at least one selected cell in a grouping column. Count
                // cells alone leave them disabled.
                if (selectedCells.Count() > 0)
                {
                    miFilterBySelectedData.Enabled = true;
                    miDistinctFilter.Enabled = true;
                    miRemoveFilter.Enabled = true;
                }
                else
                {
                    miFilterBySelectedData.Enabled = false;
                    miDistinctFilter.Enabled = false;
                    miRemoveFilter.Enabled = false;
                }

                // Unhide is offered only when the visibility controller has hidden elements in
                // this session.
                miUnhideElements.Enabled = VisibilityControl.HiddenElementCount > 0;
                // An id is found only when a selected count cell matches element rows. Selected
                // grouping cells alone leave the model actions disabled.
                if (GetSelectedElementIds().Count() > 0)
                {
                    var elements = GetSelectedElements();
                    var docs = elements.Select(el => el.Document).Distinct();
                    // Model actions are enabled only when every counted element belongs to one
                    // document with the active document's path.
                    var canSelect = docs.Count() == 1 && string.Compare(docs.Single().PathName, _uiApp.ActiveUIDocument.Document.PathName) == 0;
                    miSelectElements.Enabled = canSelect;
                    miIsolateSelected.Enabled = canSelect;
                    miShowSelectedElements.Enabled = canSelect;
                }
                else
                {
                    miSelectElements.Enabled = false;
                    miIsolateSelected.Enabled = false;
                    miShowSelectedElements.Enabled = false;
                }
            }
            else
            {
                // The menu does not open unless at least one selected cell lies in a visible
                // column.
                e.Cancel = true;
            }

            var cols = dgData.SelectedCells.Cast<object>().Select(cell => (DataGridViewCell)cell)
                .Where(cell => cell.OwningColumn.Visible)
                .Select(cell => cell.OwningColumn)
                .Distinct();
            // Select Column needs exactly one visible column among the selected cells. This is
            // evaluated even when the menu is cancelled.
            miSelectColumn.Enabled = cols.Count() == 1;
        }

        private void dgData_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            // Grouping columns get a light background so they stand apart from the count columns.
            if (_choosedCategories.GroupingFields.Where(f => string.Compare(f.FieldName, e.Column.Name) == 0).Select(f => f.FieldName).Count() > 0)
                e.Column.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255, 128);
        }

        /// <summary>
        /// Selects in the model the elements behind the selected count cells, keeping only those
        /// whose document path matches the active document.
        /// </summary>
        private void miSelectElements_Click(object sender, EventArgs e)
        {
            var elements = GetSelectedElements()
                .Where(el => string.Compare(el.Document.PathName, _uiApp.ActiveUIDocument.Document.PathName) == 0)
                .Select(el => el);
            try
            {
                // The list is materialized here, so the path comparison runs once per element
                // inside the try block.
                BelveTra.ElementUtils.SelectionUtils.SelectElements(_uiApp.ActiveUIDocument, elements.ToList(), true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shares its logic with ShowSelectedElements, which also hides the form.
        /// </summary>
        private void miShowSelectedElements_Click(object sender, EventArgs e)
        {
            ShowSelectedElements();
        }

        /// <summary>
        /// Isolates the elements behind the selected count cells in the active view. The ids are
        /// resolved in the active document, and cmFilter_Opening enables this item only when every
        /// counted element comes from a document with the active document's path.
        /// </summary>
        private void miIsolateSelected_Click(object sender, EventArgs e)
        {
            var elemenIds = GetSelectedElementIds();
            var elements = elemenIds.Select(id => BelveTra.ElementUtils.CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, id));
            var elsToHide = new List<Autodesk.Revit.DB.Element>();
            foreach (var el in elements)
                elsToHide.Add(el);
            // The controller records what it hides, so Unhide and FormClosed can restore it later.
            VisibilityControl.IsolateElements(elsToHide);
        }

        private void miUnhideElements_Click(object sender, EventArgs e)
        {
            // Restores what the shared controller has hidden. FormClosed does the same on any exit
            // other than AdjustView.
            VisibilityControl.UnhideHiddenElements();
        }

        /// <summary>
        /// Extends the current selection to a whole column instead of replacing it. Cells selected
        /// elsewhere stay selected.
        /// </summary>
        private void miSelectColumn_Click(object sender, EventArgs e)
        {
            var cols = dgData.SelectedCells.Cast<object>().Select(cell => (DataGridViewCell)cell)
                .Where(cell => cell.OwningColumn.Visible)
                .Select(cell => cell.OwningColumn);

            // Uses the first visible column among the selected cells and adds all its cells to the
            // current selection.
            var col = cols.Distinct().FirstOrDefault();
            if (col != null)
            {
                foreach (DataGridViewRow r in dgData.Rows)
                    r.Cells[col.Index].Selected = true;
            }
        }

        private void dgData_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void dgData_SelectionChanged(object sender, EventArgs e)
        {
            // The guard keeps row selections made while the form is being built from reaching the
            // model before Load has run.
            if (_isLoaded)
                VisibilityControl.SelectElementInModel(GetSelectedElementsByRow());
        }

        private void miRefreshView_Click(object sender, EventArgs e)
        {
            // Redraws the active view, for example after isolating or unhiding elements from the
            // context menu.
            _uiApp.ActiveUIDocument.RefreshActiveView();
        }

        private void btDrawTable_Click(object sender, EventArgs e)
        {
            // Passes the grid with its current filter and sort. The button text is passed along
            // and is set by localization.
            BelveTra.Revit.Extentions.BidInterface.BidInterface.DrawTableModal(dgData, _uiApp, buttonDrawTable.Text);
        }

        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.ShowHelp();
        }

        /// <summary>
        /// Builds text columns one to one with the table for wide tables, where the grid's own
        /// column generation is not used.
        /// </summary>
        private void SetDataSourceManual(ref DataGridView dataGridView, DataTable dataTable)
        {
            // AutoGenerateColumns is turned off before DataSource is assigned, so binding creates
            // no columns of its own. The loop then adds exactly one text column per table column,
            // with the same name and order.
            dataGridView.AutoGenerateColumns = false;
            dataGridView.DataSource = dataTable;
            for (int i = 0, lastCol = dataTable.Columns.Count - 1; i <= lastCol; i++)
            {
                var col = new DataGridViewTextBoxColumn();
                col.Name = dataTable.Columns[i].ColumnName;
                col.DataPropertyName = dataTable.Columns[i].ColumnName;
                col.HeaderText = dataTable.Columns[i].ColumnName;
                // The grid rejects columns whose FillWeight values add up to more than 65535. The
                // default weight is 100, so 700 columns would total 70000. A weight of 1 per
                // column keeps a very wide table under that limit.
                col.FillWeight = 1f;
                dataGridView.Columns.Add(col);
            }
        }

        /// <summary>
        /// Arrays the elements selected in the model once per count column. Text notes among the
        /// copies get the count-column names, and matching tag elements get the element type for
        /// their column.
        /// </summary>
        private void miArrayFields_Click(object sender, EventArgs e)
        {
            var activeView = _uiApp.ActiveUIDocument.Document.ActiveView;
            var selectedElements = BelveTra.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            List<Autodesk.Revit.DB.Element> arrayedElements = null;
            // One copy per count column (all columns minus the grouping fields), spaced 3000 mm to
            // the right.
            int firstCol = _dataTable.Columns.Count - _choosedCategories.GroupingFields.Count;
            // 3000 mm is converted to internal units before being used as the spacing between
            // copies.
            double width = BelveTra.Revit.UnitUtilities.UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(3000d);
            string arrayDir = "H";
            // arrayDir is fixed to "H", so only the horizontal case runs here and the copies step
            // along positive X.
            switch (arrayDir ?? "")
            {
                case "H":
                    {
                        arrayedElements = BelveTra.ElementUtils.TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView, selectedElements, firstCol, new Autodesk.Revit.DB.XYZ(width, 0d, 0d));
                        break;
                    }

                case "V":
                    {
                        arrayedElements = BelveTra.ElementUtils.TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView, selectedElements, firstCol, new Autodesk.Revit.DB.XYZ(0d, width * -1, 0d));
                        break;
                    }
            }

            // The column index is reset to the first count column, so the copies are labelled from
            // left to right in array order.
            firstCol = _choosedCategories.GroupingFields.Count;
            foreach (var el in arrayedElements)
            {
                try
                {
                    if (el is Autodesk.Revit.DB.TextNote)
                    {
                        var txt = (Autodesk.Revit.DB.TextNote)el;
                        // Text notes get column names in array order, starting at the first count
                        // column.
                        txt.Text = _dataTable.Columns[firstCol].ColumnName;
                        firstCol += 1;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            int typeTagCID = -2000575;
            // Reset again so that the tag pass walks the count columns from the start,
            // independently of the text-note pass.
            firstCol = _choosedCategories.GroupingFields.Count;
            foreach (var el in arrayedElements)
            {
                try
                {
                    if (el.Category is object)
                    {
                        // For matching tags, the legend component is set to the type of the first
                        // element whose Name equals the column. The column index moves on only
                        // when the parameter exists.
                        if (el.Category.Id.IntegerValue == typeTagCID)
                        {
                            var typeTagP = el.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.LEGEND_COMPONENT);
                            if (typeTagP is object)
                            {
                                // The index advances only for matching tags that have the
                                // parameter, so the nth such tag gets the nth count column.
                                string currColName = _dataTable.Columns[firstCol].ColumnName;
                                var filterView = new DataView(_elements, string.Format("[Name] = '{0}'", BelveTra.Revit.Extentions.Utilities.DataSetUtilities.SqlEncode(currColName)), "", DataViewRowState.CurrentRows);
                                foreach (DataRowView oRow in filterView)
                                {
                                    var oInstanceElement = GetElementObjectType(activeView.Document, Conversions.ToInteger(oRow.Row["Id"]));
                                    if (oInstanceElement is object)
                                    {
                                        typeTagP.Set(oInstanceElement.Id);
                                        break;
                                    }
                                }

                                firstCol += 1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Arrays the model selection once per grid row and writes the grid's values into the
        /// copies' legend slots, row by row.
        /// </summary>
        private void miArrayTableFiltered_Click(object sender, EventArgs e)
        {
            var activeView = _uiApp.ActiveUIDocument.Document.ActiveView;
            var selectedElements = BelveTra.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            List<Autodesk.Revit.DB.Element> arrayedElements = null;
            // Uses the rows currently visible in the grid, so the tree or menu filter applies. The
            // copies are spaced 500 mm downward (negative Y).
            int rowsCount = dgData.Rows.Count;
            double width = BelveTra.Revit.UnitUtilities.UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(500d);
            // Fixed to "V", so the copies step 500 mm downward, one for each visible grid row.
            string arrayDir = "V";
            switch (arrayDir ?? "")
            {
                case "H":
                    {
                        arrayedElements = BelveTra.ElementUtils.TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView, selectedElements, rowsCount, new Autodesk.Revit.DB.XYZ(width, 0d, 0d));
                        break;
                    }

                case "V":
                    {
                        arrayedElements = BelveTra.ElementUtils.TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView, selectedElements, rowsCount, new Autodesk.Revit.DB.XYZ(0d, width * -1, 0d));
                        break;
                    }
            }

            if (arrayedElements is object)
            {
                var TextList = new Dictionary<int, Autodesk.Revit.DB.Element>();
                var FakeList = new Dictionary<int, Autodesk.Revit.DB.Element>();
                var DividingLines = new Dictionary<int, Autodesk.Revit.DB.Element>();
                // Sorts the arrayed copies into text, fake and dividing-line lists keyed by slot
                // number. Only FakeList receives values below.
                AnalyzeQuantities.GetLegendElements(_uiApp, arrayedElements, ref TextList, ref FakeList, ref DividingLines);
                // Sorting the shared view also reorders the grid, so the rows read below follow
                // the grouping order.
                _dataView.Sort = _choosedCategories.GetGroupingFieldsSortString();
                int textObjectNum = 0;
                // Each grid row fills Columns.Count consecutive slots, grouping values first. With
                // 2 grouping fields and 6 columns, row 0 uses slots 1–6 and row 1 uses 7–12.
                foreach (DataGridViewRow row in dgData.Rows)
                {
                    foreach (var f in _choosedCategories.GroupingFields)
                    {
                        textObjectNum += 1;
                        AnalyzeQuantities.SetLegendAnnotationParameters(ref FakeList, ref textObjectNum, BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetStringValue(row.Cells[f.FieldName].Value, ""));
                    }

                    int firstCol = _choosedCategories.GroupingFields.Count;
                    for (int i = firstCol, lastCol = _dataTable.Columns.Count - 1; i <= lastCol; i++)
                    {
                        textObjectNum += 1;
                        // Cells are read by table column index. The grid's columns must be in the
                        // table's order for the values to line up with the grouping fields above.
                        AnalyzeQuantities.SetLegendAnnotationParameters(ref FakeList, ref textObjectNum, BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetStringValue(row.Cells[i].Value, ""));
                    }
                }
            }
        }

        /// <summary>
        /// Arrays the model selection once per row of the count table and fills the copies' legend
        /// slots from the whole table, ignoring any grid filter.
        /// </summary>
        private void miArrayTable_Click(object sender, EventArgs e)
        {
            var activeView = _uiApp.ActiveUIDocument.Document.ActiveView;
            var selectedElements = BelveTra.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            List<Autodesk.Revit.DB.Element> arrayedElements = null;
            // Array count comes from all table rows, matching the unfiltered view iterated below.
            int rowsCount = _dataTable.Rows.Count;
            double width = BelveTra.Revit.UnitUtilities.UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(500d);
            string arrayDir = "V";
            switch (arrayDir ?? "")
            {
                case "H":
                    {
                        arrayedElements = BelveTra.ElementUtils.TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView, selectedElements, rowsCount, new Autodesk.Revit.DB.XYZ(width, 0d, 0d));
                        break;
                    }

                case "V":
                    {
                        arrayedElements = BelveTra.ElementUtils.TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView, selectedElements, rowsCount, new Autodesk.Revit.DB.XYZ(0d, width * -1, 0d));
                        break;
                    }
            }

            if (arrayedElements is object)
            {
                var TextList = new Dictionary<int, Autodesk.Revit.DB.Element>();
                var FakeList = new Dictionary<int, Autodesk.Revit.DB.Element>();
                var DividingLines = new Dictionary<int, Autodesk.Revit.DB.Element>();
                AnalyzeQuantities.GetLegendElements(_uiApp, arrayedElements, ref TextList, ref FakeList, ref DividingLines);
                // Clearing the filter on the shared DefaultView also unfilters the grid. The
                // legend then gets every table row.
                _dataView.RowFilter = "";
                _dataView.Sort = _choosedCategories.GetGroupingFieldsSortString();
                int textObjectNum = 0;
                // Each row fills Columns.Count consecutive slots, starting with the grouping
                // values. The slot count matches the rows of the unfiltered view, which are also
                // the copies made above.
                foreach (DataRowView oRow in _dataView)
                {
                    var row = oRow.Row;
                    foreach (var f in _choosedCategories.GroupingFields)
                    {
                        textObjectNum += 1;
                        AnalyzeQuantities.SetLegendAnnotationParameters(ref FakeList, ref textObjectNum, BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetStringValue(row[f.FieldName], ""));
                    }

                    int firstCol = _choosedCategories.GroupingFields.Count;
                    for (int i = firstCol, lastCol = _dataTable.Columns.Count - 1; i <= lastCol; i++)
                    {
                        textObjectNum += 1;
                        // Values are read from the DataRow by table column index, so no grid
                        // column order is involved here. Missing values are written as empty
                        // strings.
                        AnalyzeQuantities.SetLegendAnnotationParameters(ref FakeList, ref textObjectNum, BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetStringValue(row[i], ""));
                    }
                }
            }
        }
    }
}
