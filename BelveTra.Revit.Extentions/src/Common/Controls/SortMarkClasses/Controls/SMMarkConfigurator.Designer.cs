using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controls
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    internal partial class SMMarkConfigurator : UserControl
    {

        // UserControl overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            TableLayoutPanel1 = new TableLayoutPanel();
            DataGridViewMark = new DataGridView();
            DataGridViewTextBoxColumnParameter = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnNr = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnParameterName = new DataGridViewTextBoxColumn();
            DataGridViewCheckBoxColumnLetters = new DataGridViewCheckBoxColumn();
            DataGridViewTextBoxColumnSpaces = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnStartNr = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnSplitBy = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnTakeMember = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnTakeSymbols = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnRemoveSymbols = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnPrefix = new DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnSuffix = new DataGridViewTextBoxColumn();
            ListBoxParameters = new ListBox();
            ButtonRemove = new Button();
            ButtonAdd = new Button();
            LabelAvailableParameters = new Label();
            LabelParameterName = new Label();
            TableLayoutPanel2 = new TableLayoutPanel();
            ButtonMoveUp = new Button();
            ButtonMoveDown = new Button();
            CheckBoxShowAllParameters = new CheckBox();
            TableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)DataGridViewMark).BeginInit();
            TableLayoutPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // TableLayoutPanel1
            // 
            TableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            TableLayoutPanel1.ColumnCount = 3;
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35f));
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65f));
            TableLayoutPanel1.Controls.Add(DataGridViewMark, 2, 1);
            TableLayoutPanel1.Controls.Add(ListBoxParameters, 0, 1);
            TableLayoutPanel1.Controls.Add(ButtonRemove, 1, 3);
            TableLayoutPanel1.Controls.Add(ButtonAdd, 1, 2);
            TableLayoutPanel1.Controls.Add(LabelAvailableParameters, 0, 0);
            TableLayoutPanel1.Controls.Add(LabelParameterName, 2, 0);
            TableLayoutPanel1.Controls.Add(TableLayoutPanel2, 1, 5);
            TableLayoutPanel1.Controls.Add(CheckBoxShowAllParameters, 0, 5);
            TableLayoutPanel1.Location = new Point(3, 3);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 6;
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.Size = new Size(672, 231);
            TableLayoutPanel1.TabIndex = 23;
            // 
            // DataGridViewMark
            // 
            DataGridViewMark.AllowUserToAddRows = false;
            DataGridViewMark.AllowUserToDeleteRows = false;
            DataGridViewMark.AllowUserToResizeRows = false;
            DataGridViewMark.Anchor =  AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            DataGridViewMark.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            DataGridViewMark.BackgroundColor = SystemColors.Window;
            DataGridViewMark.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DataGridViewMark.Columns.AddRange(new DataGridViewColumn[] { DataGridViewTextBoxColumnParameter, DataGridViewTextBoxColumnNr, DataGridViewTextBoxColumnParameterName, DataGridViewTextBoxColumnSplitBy, DataGridViewTextBoxColumnTakeMember, DataGridViewTextBoxColumnTakeSymbols, DataGridViewTextBoxColumnRemoveSymbols, DataGridViewCheckBoxColumnLetters, DataGridViewTextBoxColumnSpaces, DataGridViewTextBoxColumnStartNr, DataGridViewTextBoxColumnPrefix, DataGridViewTextBoxColumnSuffix });
            DataGridViewMark.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            DataGridViewMark.EditMode = DataGridViewEditMode.EditOnEnter;
            DataGridViewMark.Location = new Point(288, 16);
            DataGridViewMark.MultiSelect = false;
            DataGridViewMark.Name = "DataGridViewMark";
            DataGridViewMark.RowHeadersVisible = false;
            TableLayoutPanel1.SetRowSpan(DataGridViewMark, 4);
            DataGridViewMark.SelectionMode = DataGridViewSelectionMode.CellSelect;
            DataGridViewMark.ShowCellToolTips = false;
            DataGridViewMark.Size = new Size(381, 184);
            DataGridViewMark.TabIndex = 24;
            DataGridViewMark.CellValueChanged += DataGridViewMark_CellValueChanged;
            DataGridViewMark.SelectionChanged += DataGridViewMark_SelectionChanged;
            // 
            // DataGridViewTextBoxColumnParameter
            // 
            DataGridViewTextBoxColumnParameter.DataPropertyName = "Parameter";
            DataGridViewTextBoxColumnParameter.HeaderText = "Parameter";
            DataGridViewTextBoxColumnParameter.Name = "DataGridViewTextBoxColumnParameter";
            DataGridViewTextBoxColumnParameter.ReadOnly = true;
            DataGridViewTextBoxColumnParameter.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnParameter.Visible = false;
            // 
            // DataGridViewTextBoxColumnNr
            // 
            DataGridViewTextBoxColumnNr.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            DataGridViewTextBoxColumnNr.DataPropertyName = "Nr";
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.ControlText;
            DataGridViewTextBoxColumnNr.DefaultCellStyle = dataGridViewCellStyle1;
            DataGridViewTextBoxColumnNr.HeaderText = "";
            DataGridViewTextBoxColumnNr.Name = "DataGridViewTextBoxColumnNr";
            DataGridViewTextBoxColumnNr.ReadOnly = true;
            DataGridViewTextBoxColumnNr.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnNr.Width = 5;
            // 
            // DataGridViewTextBoxColumnParameterName
            // 
            DataGridViewTextBoxColumnParameterName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            DataGridViewTextBoxColumnParameterName.DataPropertyName = "ParameterName";
            DataGridViewTextBoxColumnParameterName.HeaderText = "Parameter Name";
            DataGridViewTextBoxColumnParameterName.Name = "DataGridViewTextBoxColumnParameterName";
            DataGridViewTextBoxColumnParameterName.ReadOnly = true;
            DataGridViewTextBoxColumnParameterName.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // DataGridViewCheckBoxColumnLetters
            // 
            DataGridViewCheckBoxColumnLetters.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewCheckBoxColumnLetters.DataPropertyName = "Letters";
            DataGridViewCheckBoxColumnLetters.HeaderText = "Letters";
            DataGridViewCheckBoxColumnLetters.Name = "DataGridViewCheckBoxColumnLetters";
            DataGridViewCheckBoxColumnLetters.Width = 45;
            // 
            // DataGridViewTextBoxColumnSpaces
            // 
            DataGridViewTextBoxColumnSpaces.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnSpaces.DataPropertyName = "Spaces";
            DataGridViewTextBoxColumnSpaces.HeaderText = "Digits";
            DataGridViewTextBoxColumnSpaces.Name = "DataGridViewTextBoxColumnSpaces";
            DataGridViewTextBoxColumnSpaces.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnSpaces.Width = 39;
            // 
            // DataGridViewTextBoxColumnStartNr
            // 
            DataGridViewTextBoxColumnStartNr.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnStartNr.DataPropertyName = "StartNr";
            DataGridViewTextBoxColumnStartNr.HeaderText = "Start Nr";
            DataGridViewTextBoxColumnStartNr.Name = "DataGridViewTextBoxColumnStartNr";
            DataGridViewTextBoxColumnStartNr.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnStartNr.Width = 100;
            // 
            // DataGridViewTextBoxColumnSplitBy
            // 
            DataGridViewTextBoxColumnSplitBy.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnSplitBy.DataPropertyName = "SplitBy";
            DataGridViewTextBoxColumnSplitBy.HeaderText = "Split by";
            DataGridViewTextBoxColumnSplitBy.Name = "DataGridViewTextBoxColumnSplitBy";
            DataGridViewTextBoxColumnSplitBy.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnSplitBy.Width = 100;
            // 
            // DataGridViewTextBoxColumnTakeMember
            // 
            DataGridViewTextBoxColumnTakeMember.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnTakeMember.DataPropertyName = "TakeMember";
            DataGridViewTextBoxColumnTakeMember.HeaderText = "Take Member";
            DataGridViewTextBoxColumnTakeMember.Name = "DataGridViewTextBoxColumnTakeMember";
            DataGridViewTextBoxColumnTakeMember.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnTakeMember.Width = 100;
            // 
            // DataGridViewTextBoxColumnTakeSymbols
            // 
            DataGridViewTextBoxColumnTakeSymbols.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnTakeSymbols.DataPropertyName = "TakeSymbols";
            DataGridViewTextBoxColumnTakeSymbols.HeaderText = "Take#";
            DataGridViewTextBoxColumnTakeSymbols.Name = "DataGridViewTextBoxColumnTakeSymbols";
            DataGridViewTextBoxColumnTakeSymbols.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnTakeSymbols.Width = 44;
            // 
            // DataGridViewTextBoxColumnRemoveSymbols
            // 
            DataGridViewTextBoxColumnRemoveSymbols.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnRemoveSymbols.DataPropertyName = "RemoveSymbols";
            DataGridViewTextBoxColumnRemoveSymbols.HeaderText = "Remove#";
            DataGridViewTextBoxColumnRemoveSymbols.Name = "DataGridViewTextBoxColumnRemoveSymbols";
            DataGridViewTextBoxColumnRemoveSymbols.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnRemoveSymbols.Width = 44;
            // 
            // DataGridViewTextBoxColumnPrefix
            // 
            DataGridViewTextBoxColumnPrefix.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnPrefix.DataPropertyName = "Prefix";
            DataGridViewTextBoxColumnPrefix.HeaderText = "Prefix";
            DataGridViewTextBoxColumnPrefix.Name = "DataGridViewTextBoxColumnPrefix";
            DataGridViewTextBoxColumnPrefix.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnPrefix.Width = 39;
            // 
            // DataGridViewTextBoxColumnSuffix
            // 
            DataGridViewTextBoxColumnSuffix.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            DataGridViewTextBoxColumnSuffix.DataPropertyName = "Suffix";
            DataGridViewTextBoxColumnSuffix.HeaderText = "Suffix";
            DataGridViewTextBoxColumnSuffix.Name = "DataGridViewTextBoxColumnSuffix";
            DataGridViewTextBoxColumnSuffix.SortMode = DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnSuffix.Width = 39;
            // 
            // ListBoxParameters
            // 
            ListBoxParameters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ListBoxParameters.IntegralHeight = false;
            ListBoxParameters.Location = new Point(3, 16);
            ListBoxParameters.Name = "ListBoxParameters";
            TableLayoutPanel1.SetRowSpan(ListBoxParameters, 4);
            ListBoxParameters.SelectionMode = SelectionMode.MultiExtended;
            ListBoxParameters.Size = new Size(201, 184);
            ListBoxParameters.Sorted = true;
            ListBoxParameters.TabIndex = 16;
            ListBoxParameters.Click += ListBoxParameters_Click;
            ListBoxParameters.DoubleClick += ListBoxParameters_DoubleClick;
            // 
            // ButtonRemove
            // 
            ButtonRemove.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            ButtonRemove.AutoSize = true;
            ButtonRemove.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ButtonRemove.Location = new Point(210, 111);
            ButtonRemove.MaximumSize = new Size(0, 21);
            ButtonRemove.MinimumSize = new Size(70, 21);
            ButtonRemove.Name = "ButtonRemove";
            ButtonRemove.Size = new Size(72, 21);
            ButtonRemove.TabIndex = 15;
            ButtonRemove.Text = "<-- Remove";
            ButtonRemove.UseVisualStyleBackColor = true;
            ButtonRemove.Click += ButtonRemove_Click;
            // 
            // ButtonAdd
            // 
            ButtonAdd.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            ButtonAdd.AutoSize = true;
            ButtonAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ButtonAdd.Location = new Point(210, 84);
            ButtonAdd.MaximumSize = new Size(0, 21);
            ButtonAdd.MinimumSize = new Size(70, 21);
            ButtonAdd.Name = "ButtonAdd";
            ButtonAdd.Size = new Size(72, 21);
            ButtonAdd.TabIndex = 14;
            ButtonAdd.Text = "Add -->";
            ButtonAdd.UseVisualStyleBackColor = true;
            ButtonAdd.Click += ButtonAdd_Click;
            // 
            // LabelAvailableParameters
            // 
            LabelAvailableParameters.Anchor = AnchorStyles.Left;
            LabelAvailableParameters.AutoSize = true;
            LabelAvailableParameters.Location = new Point(3, 0);
            LabelAvailableParameters.Name = "LabelAvailableParameters";
            LabelAvailableParameters.Size = new Size(108, 13);
            LabelAvailableParameters.TabIndex = 17;
            LabelAvailableParameters.Text = "Available parameters:";
            // 
            // LabelParameterName
            // 
            LabelParameterName.Anchor = AnchorStyles.Left;
            LabelParameterName.AutoSize = true;
            LabelParameterName.Location = new Point(288, 0);
            LabelParameterName.Name = "LabelParameterName";
            LabelParameterName.Size = new Size(95, 13);
            LabelParameterName.TabIndex = 18;
            LabelParameterName.Text = "ParameterName = ";
            // 
            // TableLayoutPanel2
            // 
            TableLayoutPanel2.Anchor = AnchorStyles.Right;
            TableLayoutPanel2.AutoSize = true;
            TableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanel2.ColumnCount = 2;
            TableLayoutPanel1.SetColumnSpan(TableLayoutPanel2, 2);
            TableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            TableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            TableLayoutPanel2.Controls.Add(ButtonMoveUp, 0, 0);
            TableLayoutPanel2.Controls.Add(ButtonMoveDown, 1, 0);
            TableLayoutPanel2.Location = new Point(510, 203);
            TableLayoutPanel2.Margin = new Padding(0);
            TableLayoutPanel2.Name = "TableLayoutPanel2";
            TableLayoutPanel2.RowCount = 1;
            TableLayoutPanel2.RowStyles.Add(new RowStyle());
            TableLayoutPanel2.Size = new Size(162, 27);
            TableLayoutPanel2.TabIndex = 0;
            // 
            // ButtonMoveUp
            // 
            ButtonMoveUp.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            ButtonMoveUp.AutoSize = true;
            ButtonMoveUp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ButtonMoveUp.Location = new Point(3, 3);
            ButtonMoveUp.MaximumSize = new Size(0, 21);
            ButtonMoveUp.MinimumSize = new Size(70, 21);
            ButtonMoveUp.Name = "ButtonMoveUp";
            ButtonMoveUp.Size = new Size(75, 21);
            ButtonMoveUp.TabIndex = 16;
            ButtonMoveUp.Text = "Move Up";
            ButtonMoveUp.UseVisualStyleBackColor = true;
            ButtonMoveUp.Click += ButtonMoveUp_Click;
            // 
            // ButtonMoveDown
            // 
            ButtonMoveDown.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            ButtonMoveDown.AutoSize = true;
            ButtonMoveDown.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ButtonMoveDown.Location = new Point(84, 3);
            ButtonMoveDown.MaximumSize = new Size(0, 21);
            ButtonMoveDown.MinimumSize = new Size(70, 21);
            ButtonMoveDown.Name = "ButtonMoveDown";
            ButtonMoveDown.Size = new Size(75, 21);
            ButtonMoveDown.TabIndex = 17;
            ButtonMoveDown.Text = "Move Down";
            ButtonMoveDown.UseVisualStyleBackColor = true;
            ButtonMoveDown.Click += ButtonMoveDown_Click;
            // 
            // CheckBoxShowAllParameters
            // 
            CheckBoxShowAllParameters.AutoSize = true;
            CheckBoxShowAllParameters.Location = new Point(3, 206);
            CheckBoxShowAllParameters.Name = "CheckBoxShowAllParameters";
            CheckBoxShowAllParameters.Size = new Size(121, 17);
            CheckBoxShowAllParameters.TabIndex = 25;
            CheckBoxShowAllParameters.Text = "Show all parameters";
            CheckBoxShowAllParameters.UseVisualStyleBackColor = true;
            CheckBoxShowAllParameters.CheckedChanged += CheckBoxShowAllParameters_CheckedChanged;
            // 
            // SMMarkConfigurator
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(TableLayoutPanel1);
            Name = "SMMarkConfigurator";
            Size = new Size(678, 237);
            Load += SMMarkConfigurator2_Load;
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)DataGridViewMark).EndInit();
            TableLayoutPanel2.ResumeLayout(false);
            TableLayoutPanel2.PerformLayout();
            ResumeLayout(false);
        }

        internal TableLayoutPanel TableLayoutPanel1;
        internal ListBox ListBoxParameters;
        internal Button ButtonRemove;
        internal Button ButtonAdd;
        internal TableLayoutPanel TableLayoutPanel2;
        internal Button ButtonMoveUp;
        internal Button ButtonMoveDown;
        internal Label LabelAvailableParameters;
        internal Label LabelParameterName;
        internal DataGridView DataGridViewMark;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnParameter;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnNr;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnParameterName;
        internal DataGridViewCheckBoxColumn DataGridViewCheckBoxColumnLetters;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnSpaces;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnStartNr;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnSplitBy;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnTakeMember;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnTakeSymbols;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnRemoveSymbols;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnPrefix;
        internal DataGridViewTextBoxColumn DataGridViewTextBoxColumnSuffix;
        internal CheckBox CheckBoxShowAllParameters;
    }
}
