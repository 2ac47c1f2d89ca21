using System;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Properties;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    partial class BidBrowser : UserControl
    {
        System.ComponentModel.IContainer components = null;

        public SplitContainer splitContainer1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TreeView treeView;
        private ToolStripMenuItem menuItemCopyToClipboard;
        private ToolStripMenuItem menuItemSelectColumn;
        private ToolStripMenuItem menuItemFilterBySelectedData;
        private ToolStripMenuItem menuItemRemoveFilter;
        private ToolStripMenuItem menuItemDistinctValues;
        public DataGridView dataGridView;
        public ContextMenuStrip cmGrid;
        private ToolStripMenuItem menuItemChangeValue;
        private ToolStripMenuItem menuItemDeleteRows;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        public Button buttonExportToExcel;
        public Button buttonDrawTable;
        public Button buttonConfigureGrouping;
        private ToolStripMenuItem menuItemSort;
        public Button btGeneric;
        public Button btGeneric1;
        private ToolStripMenuItem menuItemCopyDataRow;
        private ToolStripMenuItem menuItemInsertNewDataRow;
        private ToolStripMenuItem menuItemSearch;
        public TableLayoutPanel tableLayoutPanel4;
        public TableLayoutPanel tableLayoutPanelGrid;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            splitContainer1 = new SplitContainer();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            buttonConfigureGrouping = new Button();
            treeView = new TreeView();
            tableLayoutPanelGrid = new TableLayoutPanel();
            dataGridView = new DataGridView();
            cmGrid = new ContextMenuStrip(components);
            menuItemChangeValue = new ToolStripMenuItem();
            menuItemCopyDataRow = new ToolStripMenuItem();
            menuItemDeleteRows = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            menuItemSelectColumn = new ToolStripMenuItem();
            menuItemSearch = new ToolStripMenuItem();
            menuItemSort = new ToolStripMenuItem();
            menuItemFilterBySelectedData = new ToolStripMenuItem();
            menuItemDistinctValues = new ToolStripMenuItem();
            menuItemRemoveFilter = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            menuItemCopyToClipboard = new ToolStripMenuItem();
            menuItemInsertNewDataRow = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            tableLayoutPanel4 = new TableLayoutPanel();
            buttonExportToExcel = new Button();
            buttonDrawTable = new Button();
            btGeneric = new Button();
            btGeneric1 = new Button();

            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanelGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(dataGridView)).BeginInit();
            cmGrid.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            SuspendLayout();

            // splitContainer1
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel1;
            splitContainer1.Location = new System.Drawing.Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(tableLayoutPanel1);
            splitContainer1.Panel2.Controls.Add(tableLayoutPanelGrid);
            splitContainer1.Size = new System.Drawing.Size(774, 371);
            splitContainer1.SplitterDistance = 177;
            splitContainer1.TabIndex = 0;

            // tableLayoutPanel1
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 1);
            tableLayoutPanel1.Controls.Add(treeView, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(177, 371);
            tableLayoutPanel1.TabIndex = 0;

            // tableLayoutPanel2
            tableLayoutPanel2.AutoSize = true;
            tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.Controls.Add(buttonConfigureGrouping, 0, 0);
            tableLayoutPanel2.Location = new System.Drawing.Point(3, 339);
            tableLayoutPanel2.MinimumSize = new System.Drawing.Size(1, 29);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 29F));
            tableLayoutPanel2.Size = new System.Drawing.Size(114, 29);
            tableLayoutPanel2.TabIndex = 0;

            // buttonConfigureGrouping
            buttonConfigureGrouping.AutoSize = true;
            buttonConfigureGrouping.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonConfigureGrouping.Location = new System.Drawing.Point(3, 3);
            buttonConfigureGrouping.Name = "buttonConfigureGrouping";
            buttonConfigureGrouping.Size = new System.Drawing.Size(108, 23);
            buttonConfigureGrouping.TabIndex = 0;
            buttonConfigureGrouping.Text = "Configure Grouping";
            buttonConfigureGrouping.UseVisualStyleBackColor = true;
            buttonConfigureGrouping.Click += new EventHandler(buttonConfigureGrouping_Click);

            // treeView
            treeView.Dock = DockStyle.Fill;
            treeView.HideSelection = false;
            treeView.Location = new System.Drawing.Point(3, 3);
            treeView.Name = "treeView";
            treeView.Size = new System.Drawing.Size(171, 330);
            treeView.TabIndex = 1;
            treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);
            treeView.MouseClick += new MouseEventHandler(treeView_MouseClick);

            // tableLayoutPanelGrid
            tableLayoutPanelGrid.ColumnCount = 2;
            tableLayoutPanelGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelGrid.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanelGrid.Controls.Add(dataGridView, 0, 0);
            tableLayoutPanelGrid.Controls.Add(tableLayoutPanel4, 0, 1);
            tableLayoutPanelGrid.Dock = DockStyle.Fill;
            tableLayoutPanelGrid.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanelGrid.Name = "tableLayoutPanelGrid";
            tableLayoutPanelGrid.RowCount = 2;
            tableLayoutPanelGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanelGrid.RowStyles.Add(new RowStyle());
            tableLayoutPanelGrid.Size = new System.Drawing.Size(593, 371);
            tableLayoutPanelGrid.TabIndex = 0;

            // dataGridView
            dataGridView.AllowUserToAddRows = false;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView.ContextMenuStrip = cmGrid;
            dataGridView.Dock = DockStyle.Fill;
            dataGridView.Location = new System.Drawing.Point(3, 3);
            dataGridView.Name = "dataGridView";
            dataGridView.Size = new System.Drawing.Size(587, 330);
            dataGridView.TabIndex = 1;
            dataGridView.CellBeginEdit += new DataGridViewCellCancelEventHandler(dataGridView_CellBeginEdit);
            dataGridView.CellDoubleClick += new DataGridViewCellEventHandler(dataGridView_CellDoubleClick);
            dataGridView.CellValueChanged += new DataGridViewCellEventHandler(dataGridView_CellValueChanged);
            dataGridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(dataGridView_ColumnHeaderMouseClick);
            dataGridView.ColumnWidthChanged += new DataGridViewColumnEventHandler(dataGridView_ColumnWidthChanged);
            dataGridView.CurrentCellDirtyStateChanged += new EventHandler(dataGridView_CurrentCellDirtyStateChanged);
            dataGridView.DataError += new DataGridViewDataErrorEventHandler(dataGridView_DataError);
            dataGridView.Sorted += new EventHandler(dataGridView_Sorted);

            // cmGrid
            cmGrid.Items.AddRange(new ToolStripItem[] {
            menuItemChangeValue,
            menuItemCopyDataRow,
            menuItemDeleteRows,
            toolStripSeparator1,
            menuItemSelectColumn,
            menuItemSearch,
            menuItemSort,
            menuItemFilterBySelectedData,
            menuItemDistinctValues,
            menuItemRemoveFilter,
            toolStripSeparator2,
            menuItemCopyToClipboard,
            menuItemInsertNewDataRow,
            toolStripSeparator3});
            cmGrid.Name = "cmGrid";
            cmGrid.Size = new System.Drawing.Size(210, 264);
            cmGrid.Opening += new System.ComponentModel.CancelEventHandler(cmGrid_Opening);

            // menuItemChangeValue
            menuItemChangeValue.Name = "menuItemChangeValue";
            menuItemChangeValue.Size = new System.Drawing.Size(209, 22);
            menuItemChangeValue.Text = "Change Value";
            menuItemChangeValue.Click += new EventHandler(miChangeValue_Click);

            // menuItemCopyDataRow
            menuItemCopyDataRow.Name = "menuItemCopyDataRow";
            menuItemCopyDataRow.Size = new System.Drawing.Size(209, 22);
            menuItemCopyDataRow.Text = "Dublicate Data Row";
            menuItemCopyDataRow.Click += new EventHandler(menuItemCopyDataRow_Click);

            // menuItemDeleteRows
            menuItemDeleteRows.Name = "menuItemDeleteRows";
            menuItemDeleteRows.Size = new System.Drawing.Size(209, 22);
            menuItemDeleteRows.Text = "Delete Selected Elements";
            menuItemDeleteRows.Click += new EventHandler(miDeleteRows_Click);

            // toolStripSeparator1
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(206, 6);

            // menuItemSelectColumn
            menuItemSelectColumn.Name = "menuItemSelectColumn";
            menuItemSelectColumn.Size = new System.Drawing.Size(209, 22);
            menuItemSelectColumn.Text = "Select Column";
            menuItemSelectColumn.Click += new EventHandler(miSelectColumn_Click);

            // menuItemSearch
            menuItemSearch.Name = "menuItemSearch";
            menuItemSearch.Size = new System.Drawing.Size(209, 22);
            menuItemSearch.Text = "Search";
            menuItemSearch.Click += new EventHandler(menuItemSearch_Click);

            // menuItemSort
            menuItemSort.Name = "menuItemSort";
            menuItemSort.Size = new System.Drawing.Size(209, 22);
            menuItemSort.Text = "Sort";
            menuItemSort.Click += new EventHandler(miSort_Click);

            // menuItemFilterBySelectedData
            menuItemFilterBySelectedData.Name = "menuItemFilterBySelectedData";
            menuItemFilterBySelectedData.Size = new System.Drawing.Size(209, 22);
            menuItemFilterBySelectedData.Text = "Filter by Selected Data";
            menuItemFilterBySelectedData.Click += new EventHandler(miFilterBySelectedData_Click);

            // menuItemDistinctValues
            menuItemDistinctValues.Name = "menuItemDistinctValues";
            menuItemDistinctValues.Size = new System.Drawing.Size(209, 22);
            menuItemDistinctValues.Text = "Distinct Values in Column";
            menuItemDistinctValues.Click += new EventHandler(miDistinctValues_Click);

            // menuItemRemoveFilter
            menuItemRemoveFilter.Name = "menuItemRemoveFilter";
            menuItemRemoveFilter.Size = new System.Drawing.Size(209, 22);
            menuItemRemoveFilter.Text = "Remove All Filters";
            menuItemRemoveFilter.Click += new EventHandler(miRemoveFilter_Click);

            // toolStripSeparator2

            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(206, 6);

            // menuItemCopyToClipboard
            menuItemCopyToClipboard.Name = "menuItemCopyToClipboard";
            menuItemCopyToClipboard.Size = new System.Drawing.Size(209, 22);
            menuItemCopyToClipboard.Text = "Copy to Clipboard";
            menuItemCopyToClipboard.Click += new EventHandler(miCopyToClipboard_Click);

            // menuItemInsertNewDataRow
            menuItemInsertNewDataRow.Name = "menuItemInsertNewDataRow";
            menuItemInsertNewDataRow.Size = new System.Drawing.Size(209, 22);
            menuItemInsertNewDataRow.Text = "Insert New Data Row";
            menuItemInsertNewDataRow.Click += new EventHandler(menuItemInsertNewDataRow_Click);

            // toolStripSeparator3
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(206, 6);

            // tableLayoutPanel4
            tableLayoutPanel4.AutoSize = true;
            tableLayoutPanel4.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel4.ColumnCount = 5;
            tableLayoutPanelGrid.SetColumnSpan(tableLayoutPanel4, 2);
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel4.Controls.Add(buttonExportToExcel, 0, 0);
            tableLayoutPanel4.Controls.Add(buttonDrawTable, 1, 0);
            tableLayoutPanel4.Controls.Add(btGeneric, 2, 0);
            tableLayoutPanel4.Controls.Add(btGeneric1, 3, 0);

            tableLayoutPanel4.Dock = DockStyle.Fill;
            tableLayoutPanel4.Location = new System.Drawing.Point(3, 339);
            tableLayoutPanel4.MinimumSize = new System.Drawing.Size(1, 29);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel4.Size = new System.Drawing.Size(587, 29);
            tableLayoutPanel4.TabIndex = 0;
           
            // buttonExportToExcel
            buttonExportToExcel.Anchor = ((AnchorStyles)((AnchorStyles.Left)));
            buttonExportToExcel.AutoSize = true;
            buttonExportToExcel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonExportToExcel.Image = Resources.ExporttoExcel16;
            buttonExportToExcel.Location = new System.Drawing.Point(3, 3);
            buttonExportToExcel.Name = "buttonExportToExcel";
            buttonExportToExcel.Size = new System.Drawing.Size(23, 23);
            buttonExportToExcel.MinimumSize = new System.Drawing.Size(23,23);
            buttonExportToExcel.TabIndex = 0;
            buttonExportToExcel.UseVisualStyleBackColor = true;
            buttonExportToExcel.Click += new EventHandler(buttonExport2Excel_Click);

            // buttonDrawTable
            buttonDrawTable.Anchor = ((AnchorStyles)((AnchorStyles.Left)));
            buttonDrawTable.AutoSize = true;
            buttonDrawTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonDrawTable.Location = new System.Drawing.Point(31, 3);
            buttonDrawTable.Name = "buttonDrawTable";
            buttonDrawTable.Size = new System.Drawing.Size(72, 23);
            buttonDrawTable.TabIndex = 0;
            buttonDrawTable.Text = "Draw Table";
            buttonDrawTable.UseVisualStyleBackColor = true;
            buttonDrawTable.Click += new EventHandler(buttonDrawTable_Click);

            // btGeneric
            btGeneric.Anchor = ((AnchorStyles)((AnchorStyles.Left)));
            btGeneric.AutoSize = true;
            btGeneric.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btGeneric.Location = new System.Drawing.Point(109, 3);
            btGeneric.Name = "btGeneric";
            btGeneric.Size = new System.Drawing.Size(54, 23);
            btGeneric.TabIndex = 1;
            btGeneric.Text = "Generic";
            btGeneric.UseVisualStyleBackColor = true;
            btGeneric.Visible = false;


            // btGeneric1
            btGeneric1.Anchor = ((AnchorStyles)((AnchorStyles.Left)));
            btGeneric1.AutoSize = true;
            btGeneric1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btGeneric1.Location = new System.Drawing.Point(169, 3);
            btGeneric1.Name = "btGeneric1";
            btGeneric1.Size = new System.Drawing.Size(60, 23);
            btGeneric1.TabIndex = 1;
            btGeneric1.Text = "Generic1";
            btGeneric1.UseVisualStyleBackColor = true;
            btGeneric1.Visible = false;


            // BidBrowser
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            Controls.Add(splitContainer1);
            Name = "BidBrowser";
            Size = new System.Drawing.Size(774, 371);
            Load += new EventHandler(BidBrowser_Load);

            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).EndInit();
            splitContainer1.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            tableLayoutPanelGrid.ResumeLayout(false);
            tableLayoutPanelGrid.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(dataGridView)).EndInit();
            cmGrid.ResumeLayout(false);
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            ResumeLayout(false);
        }
    }
}
