using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controls
{
    [DesignerGenerated()]
    class SMWallEnumsConfigurator : UserControl
    {
        IContainer components;
        internal TableLayoutPanel TableLayoutPanel2;
        internal Label LabelEnums;
        internal DataGridView DataGridViewEnumMarks;
        internal Label LabelEnumMarks;
        internal ListBox ListBoxEnums;
        DataGridViewTextBoxColumn _dataGridViewTextBoxColumnEnumValue;
        DataGridViewTextBoxColumn _dataGridViewTextBoxColumnEnumName;
        DataGridViewTextBoxColumn _dataGridViewTextBoxColumnBearingMark;
        DataGridViewTextBoxColumn _dataGridViewTextBoxColumnNonBearingMark;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMParameters Params
        {
            get { return _params;}
            set
            {
                _params = value;
                RefreshEnumsList();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMEnums Enums
        {
            get { return _enums; }
            set
            {
                _enums = value;
                RefreshEnumsList();
            }
        }

        public bool NonCompactNumbering
        {
            get { return _nonCompactNumbering; }
            set { _nonCompactNumbering = value; }
        }

        void SMEnumsConfigurator_Load(object sender, EventArgs e)
        {
            SetMultiLanguage();
        }
        void RefreshEnumsList()
        {
            if(_enums == null | _params == null)
            {
                LoadEnum();
                return;
            }
            ListBoxEnums.Items.Clear();
            MyListBoxItems items = new MyListBoxItems();
            foreach(KeyValuePair<SMParameterId, SMEnum> e in _enums)
            {
                SMParameter p = _params.GetItem(e.Key);
                if(p != null)
                {
                    if(p.Exists) items.Add(e.Value, p.DisplayName);
                }
            }
            items.ToListBoxItems(ListBoxEnums.Items);
            if(ListBoxEnums.Items.Count > 0) ListBoxEnums.SelectedIndex = 0;
            LoadEnum();
        }
        void LoadEnum()
        {
            if(ListBoxEnums.SelectedItem == null)
            {
                DataGridViewEnumMarks.DataSource = null;
                return;
            }
            MyListBoxItem item = (MyListBoxItem)ListBoxEnums.SelectedItem;
            SMEnumWallFunction e = (SMEnumWallFunction)item.Key;
            _lastSelectedEnumIndex = ListBoxEnums.SelectedIndex;
            DataTable data = new DataTable("table");
            data.Columns.Add("EnumValue", typeof(string));
            data.Columns.Add("EnumName", typeof(string));
            data.Columns.Add("BearingMark", typeof(string));
            data.Columns.Add("NonBearingMark", typeof(string));
            foreach(KeyValuePair<int, string> k in e.Names)
            {
                DataRow r = data.NewRow();
                r["EnumValue"] = k.Key;
                r["EnumName"] = k.Value;
                r["BearingMark"] = e.Marks[k.Key];
                r["NonBearingMark"] = e.MarksNonBearing[k.Key];
                data.Rows.Add(r);
            }
            DataGridViewEnumMarks.AutoGenerateColumns = false;
            DataGridViewEnumMarks.DataSource = data;
            DataGridViewEnumMarks.Columns[_dataGridViewTextBoxColumnEnumName.Name].DefaultCellStyle.SelectionBackColor = DataGridViewEnumMarks.BackgroundColor;
            DataGridViewEnumMarks.Columns[_dataGridViewTextBoxColumnEnumName.Name].DefaultCellStyle.SelectionForeColor = DataGridViewEnumMarks.ForeColor;
        }
        void SaveEnum()
        {
            if(_lastSelectedEnumIndex < 0) return;
            MyListBoxItem boxItem = (MyListBoxItem)ListBoxEnums.Items[_lastSelectedEnumIndex];
            SMEnumWallFunction e = (SMEnumWallFunction)boxItem.Key;
            DataTable data = (DataTable)DataGridViewEnumMarks.DataSource;
            foreach(DataRow r in data.Rows)
            {
                int value = int.Parse(r["EnumValue"].ToString());
                string bearing = r["BearingMark"] as string ?? string.Empty;
                string nonBearing = r["NonBearingMark"] as string ?? string.Empty;
                e.Marks[value] = bearing.Trim();
                e.MarksNonBearing[value] = nonBearing.Trim();
            }
        }

        void ListBoxEnums_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadEnum();
        }
        void DataGridViewEnumMarks_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            SaveEnum();
        }
        void SetMultiLanguage()
        {
            LabelEnums.Text = Ac.Mui.Localization.GetString("SMEnumsConfigurator_LabelEnums");
            LabelEnumMarks.Text = Ac.Mui.Localization.GetString("SMEnumsConfigurator_LabelEnumMarks");
            _dataGridViewTextBoxColumnEnumName.HeaderText = Ac.Mui.Localization.GetString("SMEnumsConfigurator_DataGridViewTextBoxColumnEnumName");
            _dataGridViewTextBoxColumnEnumName.HeaderText = Ac.Mui.Localization.GetString("SMEnumsConfigurator_DataGridViewTextBoxColumnEnumName");
            _dataGridViewTextBoxColumnBearingMark.HeaderText = Ac.Mui.Localization.GetString("labelBearing", "Bearing.");
            _dataGridViewTextBoxColumnNonBearingMark.HeaderText = Ac.Mui.Localization.GetString("labelNonBearing", "Non-bearing.");
        }

        SMParameters _params = null;
        SMEnums _enums = null;
        int _lastSelectedEnumIndex = -1;
        bool _nonCompactNumbering = false;

        public SMWallEnumsConfigurator()
        {
            InitializeComponent();

            Load += SMEnumsConfigurator_Load;
        }

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough()]
        void InitializeComponent()
        {
            TableLayoutPanel2 = new TableLayoutPanel();
            LabelEnums = new Label();
            DataGridViewEnumMarks = new DataGridView();
            _dataGridViewTextBoxColumnEnumValue = new DataGridViewTextBoxColumn();
            _dataGridViewTextBoxColumnEnumName = new DataGridViewTextBoxColumn();
            _dataGridViewTextBoxColumnBearingMark = new DataGridViewTextBoxColumn();
            _dataGridViewTextBoxColumnNonBearingMark = new DataGridViewTextBoxColumn();
            LabelEnumMarks = new Label();
            ListBoxEnums = new ListBox();
            TableLayoutPanel2.SuspendLayout();
            ((ISupportInitialize)DataGridViewEnumMarks).BeginInit();
            SuspendLayout();
            // 
            // TableLayoutPanel2
            // 
            TableLayoutPanel2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
                        | AnchorStyles.Left) 
                        | AnchorStyles.Right));
            TableLayoutPanel2.ColumnCount = 2;
            TableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            TableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            TableLayoutPanel2.Controls.Add(LabelEnums, 0, 0);
            TableLayoutPanel2.Controls.Add(DataGridViewEnumMarks, 1, 1);
            TableLayoutPanel2.Controls.Add(LabelEnumMarks, 1, 0);
            TableLayoutPanel2.Controls.Add(ListBoxEnums, 0, 1);
            TableLayoutPanel2.Location = new Point(4, 5);
            TableLayoutPanel2.Margin = new Padding(4, 5, 4, 5);
            TableLayoutPanel2.Name = "TableLayoutPanel2";
            TableLayoutPanel2.RowCount = 2;
            TableLayoutPanel2.RowStyles.Add(new RowStyle());
            TableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            TableLayoutPanel2.Size = new Size(591, 298);
            TableLayoutPanel2.TabIndex = 6;
            // 
            // LabelEnums
            // 
            LabelEnums.AutoSize = true;
            LabelEnums.Location = new Point(4, 0);
            LabelEnums.Margin = new Padding(4, 0, 4, 0);
            LabelEnums.Name = "LabelEnums";
            LabelEnums.Size = new Size(95, 20);
            LabelEnums.TabIndex = 3;
            LabelEnums.Text = "Parameters:";
            // 
            // DataGridViewEnumMarks
            // 
            DataGridViewEnumMarks.AllowUserToAddRows = false;
            DataGridViewEnumMarks.AllowUserToDeleteRows = false;
            DataGridViewEnumMarks.AllowUserToResizeRows = false;
            DataGridViewEnumMarks.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
                        | AnchorStyles.Left) 
                        | AnchorStyles.Right));
            DataGridViewEnumMarks.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            DataGridViewEnumMarks.BackgroundColor = SystemColors.Window;
            DataGridViewEnumMarks.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DataGridViewEnumMarks.Columns.AddRange(new DataGridViewColumn[] {_dataGridViewTextBoxColumnEnumValue, _dataGridViewTextBoxColumnEnumName, _dataGridViewTextBoxColumnBearingMark, _dataGridViewTextBoxColumnNonBearingMark});
            DataGridViewEnumMarks.EditMode = DataGridViewEditMode.EditOnEnter;
            DataGridViewEnumMarks.Location = new Point(299, 25);
            DataGridViewEnumMarks.Margin = new Padding(4, 5, 4, 5);
            DataGridViewEnumMarks.MultiSelect = false;
            DataGridViewEnumMarks.Name = "DataGridViewEnumMarks";
            DataGridViewEnumMarks.RowHeadersVisible = false;
            DataGridViewEnumMarks.RowHeadersWidth = 62;
            DataGridViewEnumMarks.RowTemplate.Height = 18;
            DataGridViewEnumMarks.SelectionMode = DataGridViewSelectionMode.CellSelect;
            DataGridViewEnumMarks.ShowCellToolTips = false;
            DataGridViewEnumMarks.Size = new Size(288, 268);
            DataGridViewEnumMarks.TabIndex = 2;
            DataGridViewEnumMarks.CellEndEdit += DataGridViewEnumMarks_CellEndEdit;
            //
            //_dataGridViewTextBoxColumnEnumValue
            //
            _dataGridViewTextBoxColumnEnumValue.DataPropertyName = "EnumValue";
            _dataGridViewTextBoxColumnEnumValue.HeaderText = "ColumnEnumValue";
            _dataGridViewTextBoxColumnEnumValue.MinimumWidth = 8;
            _dataGridViewTextBoxColumnEnumValue.Name = "DataGridViewTextBoxColumnEnumValue";
            _dataGridViewTextBoxColumnEnumValue.Visible = false;
            // 
            // _dataGridViewTextBoxColumnEnumName
            // 
            _dataGridViewTextBoxColumnEnumName.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            _dataGridViewTextBoxColumnEnumName.DataPropertyName = "EnumName";
            _dataGridViewTextBoxColumnEnumName.HeaderText = "Value";
            _dataGridViewTextBoxColumnEnumName.MinimumWidth = 8;
            _dataGridViewTextBoxColumnEnumName.Name = "DataGridViewTextBoxColumnEnumName";
            _dataGridViewTextBoxColumnEnumName.ReadOnly = true;
            _dataGridViewTextBoxColumnEnumName.SortMode = DataGridViewColumnSortMode.NotSortable;
            _dataGridViewTextBoxColumnEnumName.Width = 56;
            // 
            // _dataGridViewTextBoxColumnBearingMark
            // 
            _dataGridViewTextBoxColumnBearingMark.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _dataGridViewTextBoxColumnBearingMark.DataPropertyName = "BearingMark";
            _dataGridViewTextBoxColumnBearingMark.HeaderText = "Bearing";
            _dataGridViewTextBoxColumnBearingMark.MinimumWidth = 8;
            _dataGridViewTextBoxColumnBearingMark.Name = "DataGridViewTextBoxColumnBearingMark";
            _dataGridViewTextBoxColumnBearingMark.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // _dataGridViewTextBoxColumnNonBearingMark
            // 
            _dataGridViewTextBoxColumnNonBearingMark.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _dataGridViewTextBoxColumnNonBearingMark.DataPropertyName = "NonBearingMark";
            _dataGridViewTextBoxColumnNonBearingMark.HeaderText = "Non-bearing";
            _dataGridViewTextBoxColumnNonBearingMark.MinimumWidth = 8;
            _dataGridViewTextBoxColumnNonBearingMark.Name = "DataGridViewTextBoxColumnNonBearingMark";
            _dataGridViewTextBoxColumnNonBearingMark.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // LabelEnumMarks
            // 
            LabelEnumMarks.AutoSize = true;
            LabelEnumMarks.Location = new Point(299, 0);
            LabelEnumMarks.Margin = new Padding(4, 0, 4, 0);
            LabelEnumMarks.Name = "LabelEnumMarks";
            LabelEnumMarks.Size = new Size(56, 20);
            LabelEnumMarks.TabIndex = 4;
            LabelEnumMarks.Text = "Marks:";
            // 
            // ListBoxEnums
            // 
            ListBoxEnums.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
                        | AnchorStyles.Left) 
                        | AnchorStyles.Right));
            ListBoxEnums.FormattingEnabled = true;
            ListBoxEnums.IntegralHeight = false;
            ListBoxEnums.ItemHeight = 20;
            ListBoxEnums.Location = new Point(4, 25);
            ListBoxEnums.Margin = new Padding(4, 5, 4, 5);
            ListBoxEnums.Name = "ListBoxEnums";
            ListBoxEnums.Size = new Size(287, 268);
            ListBoxEnums.TabIndex = 1;
            ListBoxEnums.SelectedIndexChanged += ListBoxEnums_SelectedIndexChanged;
            // 
            // SMWallEnumsConfigurator
            // 
            AutoScaleDimensions = new SizeF(9f, 20f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(TableLayoutPanel2);
            Margin = new Padding(4, 5, 4, 5);
            Name = "SMWallEnumsConfigurator";
            Size = new Size(600, 308);
            Load += SMEnumsConfigurator_Load;
            TableLayoutPanel2.ResumeLayout(false);
            TableLayoutPanel2.PerformLayout();
            ((ISupportInitialize)DataGridViewEnumMarks).EndInit();
            ResumeLayout(false);
        }
    }
}
