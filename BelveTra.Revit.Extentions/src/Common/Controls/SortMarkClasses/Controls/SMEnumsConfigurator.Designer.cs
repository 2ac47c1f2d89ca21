using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controls
{
    internal partial class SMEnumsConfigurator
    {
        private System.ComponentModel.IContainer components;

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is not null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            TableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            LabelEnums = new System.Windows.Forms.Label();
            DataGridViewEnumMarks = new System.Windows.Forms.DataGridView();
            DataGridViewTextBoxColumnEnumValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnEnumName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            DataGridViewTextBoxColumnEnumMark = new System.Windows.Forms.DataGridViewTextBoxColumn();
            LabelEnumMarks = new System.Windows.Forms.Label();
            ListBoxEnums = new System.Windows.Forms.ListBox();
            TableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)DataGridViewEnumMarks).BeginInit();
            SuspendLayout();

            TableLayoutPanel2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            TableLayoutPanel2.ColumnCount = 2;
            TableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0f));
            TableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0f));
            TableLayoutPanel2.Controls.Add(LabelEnums, 0, 0);
            TableLayoutPanel2.Controls.Add(DataGridViewEnumMarks, 1, 1);
            TableLayoutPanel2.Controls.Add(LabelEnumMarks, 1, 0);
            TableLayoutPanel2.Controls.Add(ListBoxEnums, 0, 1);
            TableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            TableLayoutPanel2.Name = "TableLayoutPanel2";
            TableLayoutPanel2.RowCount = 2;
            TableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
            TableLayoutPanel2.Size = new System.Drawing.Size(394, 194);
            TableLayoutPanel2.TabIndex = 6;

            LabelEnums.AutoSize = true;
            LabelEnums.Location = new System.Drawing.Point(3, 0);
            LabelEnums.Name = "LabelEnums";
            LabelEnums.Size = new System.Drawing.Size(63, 13);
            LabelEnums.TabIndex = 3;
            LabelEnums.Text = "Parameters:";

            DataGridViewEnumMarks.AllowUserToAddRows = false;
            DataGridViewEnumMarks.AllowUserToDeleteRows = false;
            DataGridViewEnumMarks.AllowUserToResizeRows = false;
            DataGridViewEnumMarks.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            DataGridViewEnumMarks.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            DataGridViewEnumMarks.BackgroundColor = System.Drawing.SystemColors.Window;
            DataGridViewEnumMarks.ColumnHeadersHeight = 21;
            DataGridViewEnumMarks.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            DataGridViewEnumMarks.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[]
            {
                DataGridViewTextBoxColumnEnumValue,
                DataGridViewTextBoxColumnEnumName,
                DataGridViewTextBoxColumnEnumMark
            });
            DataGridViewEnumMarks.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            DataGridViewEnumMarks.Location = new System.Drawing.Point(200, 16);
            DataGridViewEnumMarks.MultiSelect = false;
            DataGridViewEnumMarks.Name = "DataGridViewEnumMarks";
            DataGridViewEnumMarks.RowHeadersVisible = false;
            DataGridViewEnumMarks.RowTemplate.Height = 18;
            DataGridViewEnumMarks.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            DataGridViewEnumMarks.ShowCellToolTips = false;
            DataGridViewEnumMarks.Size = new System.Drawing.Size(191, 175);
            DataGridViewEnumMarks.TabIndex = 2;
            DataGridViewEnumMarks.CellEndEdit += DataGridViewEnumMarks_CellEndEdit;

            DataGridViewTextBoxColumnEnumValue.DataPropertyName = "EnumValue";
            DataGridViewTextBoxColumnEnumValue.HeaderText = "ColumnEnumValue";
            DataGridViewTextBoxColumnEnumValue.Name = "DataGridViewTextBoxColumnEnumValue";
            DataGridViewTextBoxColumnEnumValue.Visible = false;

            DataGridViewTextBoxColumnEnumName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            DataGridViewTextBoxColumnEnumName.DataPropertyName = "EnumName";
            DataGridViewTextBoxColumnEnumName.HeaderText = "Value";
            DataGridViewTextBoxColumnEnumName.Name = "DataGridViewTextBoxColumnEnumName";
            DataGridViewTextBoxColumnEnumName.ReadOnly = true;
            DataGridViewTextBoxColumnEnumName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            DataGridViewTextBoxColumnEnumName.Width = 40;

            DataGridViewTextBoxColumnEnumMark.DataPropertyName = "EnumMark";
            DataGridViewTextBoxColumnEnumMark.HeaderText = "Mark";
            DataGridViewTextBoxColumnEnumMark.Name = "DataGridViewTextBoxColumnEnumMark";
            DataGridViewTextBoxColumnEnumMark.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;

            LabelEnumMarks.AutoSize = true;
            LabelEnumMarks.Location = new System.Drawing.Point(200, 0);
            LabelEnumMarks.Name = "LabelEnumMarks";
            LabelEnumMarks.Size = new System.Drawing.Size(39, 13);
            LabelEnumMarks.TabIndex = 4;
            LabelEnumMarks.Text = "Marks:";

            ListBoxEnums.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            ListBoxEnums.FormattingEnabled = true;
            ListBoxEnums.IntegralHeight = false;
            ListBoxEnums.Location = new System.Drawing.Point(3, 16);
            ListBoxEnums.Name = "ListBoxEnums";
            ListBoxEnums.Size = new System.Drawing.Size(191, 175);
            ListBoxEnums.TabIndex = 1;
            ListBoxEnums.SelectedIndexChanged += ListBoxEnums_SelectedIndexChanged;

            AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(TableLayoutPanel2);
            Name = "SMEnumsConfigurator";
            Size = new System.Drawing.Size(400, 200);
            Load += SMEnumsConfigurator_Load;
            TableLayoutPanel2.ResumeLayout(false);
            TableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)DataGridViewEnumMarks).EndInit();
            ResumeLayout(false);
        }

        internal System.Windows.Forms.TableLayoutPanel TableLayoutPanel2;
        internal System.Windows.Forms.Label LabelEnums;
        internal System.Windows.Forms.DataGridView DataGridViewEnumMarks;
        internal System.Windows.Forms.Label LabelEnumMarks;
        internal System.Windows.Forms.ListBox ListBoxEnums;
        internal System.Windows.Forms.DataGridViewTextBoxColumn DataGridViewTextBoxColumnEnumValue;
        internal System.Windows.Forms.DataGridViewTextBoxColumn DataGridViewTextBoxColumnEnumName;
        internal System.Windows.Forms.DataGridViewTextBoxColumn DataGridViewTextBoxColumnEnumMark;
    }
}
