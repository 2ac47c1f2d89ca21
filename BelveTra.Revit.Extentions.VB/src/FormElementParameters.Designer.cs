using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.VB
{
    [DesignerGenerated()]
    internal class FormElementParameters : System.Windows.Forms.Form, BelveTra.Revit.Extentions.Utilities.IF1Help
    {
        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null) components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer

        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            cmInstanceParameters = new System.Windows.Forms.ContextMenuStrip(components);
            ForWorkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ForInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            NotSelectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            groupBoxMain = new System.Windows.Forms.GroupBox();
            buttonMoveDown = new System.Windows.Forms.Button();
            buttonMoveUp = new System.Windows.Forms.Button();
            buttonAddPlus1 = new System.Windows.Forms.Button();
            buttonRemovePlus = new System.Windows.Forms.Button();
            labelSelectedParameters = new System.Windows.Forms.Label();
            labelAvailableParameters = new System.Windows.Forms.Label();
            dgAvailableParameters = new System.Windows.Forms.DataGridView();
            dgSelectedParameters = new System.Windows.Forms.DataGridView();
            buttonCancel = new System.Windows.Forms.Button();
            buttonOK = new System.Windows.Forms.Button();
            cmInstanceParameters.SuspendLayout();
            groupBoxMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgAvailableParameters).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dgSelectedParameters).BeginInit();
            SuspendLayout();
            // 
            // cmInstanceParameters
            // 
            cmInstanceParameters.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { ForWorkToolStripMenuItem, ForInfoToolStripMenuItem, NotSelectedToolStripMenuItem });
            cmInstanceParameters.Name = "cmInstanceParameters";
            cmInstanceParameters.Size = new System.Drawing.Size(153, 92);
            // 
            // ForWorkToolStripMenuItem
            // 
            ForWorkToolStripMenuItem.Name = "ForWorkToolStripMenuItem";
            ForWorkToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            ForWorkToolStripMenuItem.Text = "ForWork";
            // 
            // ForInfoToolStripMenuItem
            // 
            ForInfoToolStripMenuItem.Name = "ForInfoToolStripMenuItem";
            ForInfoToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            ForInfoToolStripMenuItem.Text = "ForInfo";
            // 
            // NotSelectedToolStripMenuItem
            // 
            NotSelectedToolStripMenuItem.Name = "NotSelectedToolStripMenuItem";
            NotSelectedToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            NotSelectedToolStripMenuItem.Text = "NotSelected";
            // 
            // groupBoxMain
            // 
            groupBoxMain.Controls.Add(buttonMoveDown);
            groupBoxMain.Controls.Add(buttonMoveUp);
            groupBoxMain.Controls.Add(buttonAddPlus1);
            groupBoxMain.Controls.Add(buttonRemovePlus);
            groupBoxMain.Controls.Add(labelSelectedParameters);
            groupBoxMain.Controls.Add(labelAvailableParameters);
            groupBoxMain.Controls.Add(dgAvailableParameters);
            groupBoxMain.Controls.Add(dgSelectedParameters);
            groupBoxMain.Location = new System.Drawing.Point(12, 12);
            groupBoxMain.Name = "groupBoxMain";
            groupBoxMain.Size = new System.Drawing.Size(730, 549);
            groupBoxMain.TabIndex = 16;
            groupBoxMain.TabStop = false;
            // 
            // buttonMoveDown
            // 
            buttonMoveDown.Enabled = false;
            buttonMoveDown.Location = new System.Drawing.Point(640, 508);
            buttonMoveDown.Name = "buttonMoveDown";
            buttonMoveDown.Size = new System.Drawing.Size(75, 29);
            buttonMoveDown.TabIndex = 39;
            buttonMoveDown.Text = "Move &Down";
            buttonMoveDown.UseVisualStyleBackColor = true;
            // 
            // buttonMoveUp
            // 
            buttonMoveUp.Enabled = false;
            buttonMoveUp.Location = new System.Drawing.Point(559, 508);
            buttonMoveUp.Name = "buttonMoveUp";
            buttonMoveUp.Size = new System.Drawing.Size(75, 29);
            buttonMoveUp.TabIndex = 38;
            buttonMoveUp.Text = "Move &Up";
            buttonMoveUp.UseVisualStyleBackColor = true;
            // 
            // buttonAddPlus1
            // 
            buttonAddPlus1.Enabled = false;
            buttonAddPlus1.Location = new System.Drawing.Point(310, 285);
            buttonAddPlus1.Name = "buttonAddPlus1";
            buttonAddPlus1.Size = new System.Drawing.Size(75, 29);
            buttonAddPlus1.TabIndex = 32;
            buttonAddPlus1.Text = "&Add -->";
            buttonAddPlus1.UseVisualStyleBackColor = true;
            // 
            // buttonRemovePlus
            // 
            buttonRemovePlus.Enabled = false;
            buttonRemovePlus.Location = new System.Drawing.Point(310, 320);
            buttonRemovePlus.Name = "buttonRemovePlus";
            buttonRemovePlus.Size = new System.Drawing.Size(75, 29);
            buttonRemovePlus.TabIndex = 31;
            buttonRemovePlus.Text = "<-- &Remove";
            buttonRemovePlus.UseVisualStyleBackColor = true;
            // 
            // labelSelectedParameters
            // 
            labelSelectedParameters.AutoSize = true;
            labelSelectedParameters.Location = new System.Drawing.Point(409, 16);
            labelSelectedParameters.Name = "labelSelectedParameters";
            labelSelectedParameters.Size = new System.Drawing.Size(105, 13);
            labelSelectedParameters.TabIndex = 30;
            labelSelectedParameters.Text = "Selected Parameters";
            // 
            // labelAvailableParameters
            // 
            labelAvailableParameters.AutoSize = true;
            labelAvailableParameters.Location = new System.Drawing.Point(6, 16);
            labelAvailableParameters.Name = "labelAvailableParameters";
            labelAvailableParameters.Size = new System.Drawing.Size(106, 13);
            labelAvailableParameters.TabIndex = 1;
            labelAvailableParameters.Text = "Available Parameters";
            // 
            // dgAvailableParameters
            // 
            dgAvailableParameters.AllowUserToAddRows = false;
            dgAvailableParameters.AllowUserToDeleteRows = false;
            dgAvailableParameters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgAvailableParameters.Location = new System.Drawing.Point(9, 34);
            dgAvailableParameters.Name = "dgAvailableParameters";
            dgAvailableParameters.ReadOnly = true;
            dgAvailableParameters.RowHeadersVisible = false;
            dgAvailableParameters.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgAvailableParameters.Size = new System.Drawing.Size(270, 503);
            dgAvailableParameters.TabIndex = 0;
            // 
            // dgSelectedParameters
            // 
            dgSelectedParameters.AllowUserToAddRows = false;
            dgSelectedParameters.AllowUserToDeleteRows = false;
            dgSelectedParameters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgSelectedParameters.Location = new System.Drawing.Point(412, 34);
            dgSelectedParameters.Name = "dgSelectedParameters";
            dgSelectedParameters.ReadOnly = true;
            dgSelectedParameters.RowHeadersVisible = false;
            dgSelectedParameters.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            dgSelectedParameters.Size = new System.Drawing.Size(303, 468);
            dgSelectedParameters.TabIndex = 0;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(652, 567);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "&Cancel";
            // 
            // buttonOK
            // 
            buttonOK.Location = new System.Drawing.Point(571, 567);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "&Run";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // FormElementParameters
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(767, 602);
            Controls.Add(groupBoxMain);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Location = new System.Drawing.Point(75, 75);
            Name = "FormElementParameters";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = "Element Parameters";
            cmInstanceParameters.ResumeLayout(false);
            groupBoxMain.ResumeLayout(false);
            groupBoxMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgAvailableParameters).EndInit();
            ((System.ComponentModel.ISupportInitialize)dgSelectedParameters).EndInit();
            ResumeLayout(false);
        }

        internal virtual System.Windows.Forms.DataGridView dgAvailableParameters
        {
            get
            {
                return _dgAvailableParameters;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value3 = new EventHandler(dgInstanceParameters_SelectionChanged);
                if (_dgAvailableParameters != null)
                {
                    _dgAvailableParameters.SelectionChanged -= value3;
                }

                _dgAvailableParameters = value;
                if (_dgAvailableParameters != null)
                {
                    _dgAvailableParameters.SelectionChanged += value3;
                }
            }
        }

        internal virtual System.Windows.Forms.DataGridView dgSelectedParameters
        {
            get
            {
                return _dgSelectedParameters;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value6 = new EventHandler(dgSelectedParameters_SelectionChanged);
                DataGridViewRowsAddedEventHandler value7 = new DataGridViewRowsAddedEventHandler(dgSelectedParameters_RowsAdded);
                if (_dgSelectedParameters != null)
                {
                    _dgSelectedParameters.SelectionChanged -= value6;
                    _dgSelectedParameters.RowsAdded -= value7;
                }

                _dgSelectedParameters = value;
                if (_dgSelectedParameters != null)
                {
                    _dgSelectedParameters.SelectionChanged += value6;
                    _dgSelectedParameters.RowsAdded += value7;
                }
            }
        }

        private System.Windows.Forms.DataGridView _dgAvailableParameters;
        private System.Windows.Forms.DataGridView _dgSelectedParameters;
        internal virtual System.Windows.Forms.Label labelAvailableParameters
        {
            get
            {
                return _labelAvailableParameters;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelAvailableParameters = value;
            }
        }

        internal virtual System.Windows.Forms.ContextMenuStrip cmInstanceParameters
        {
            get
            {
                return _cmInstanceParameters;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _cmInstanceParameters = value;
            }
        }

        internal virtual System.Windows.Forms.ToolStripMenuItem ForWorkToolStripMenuItem
        {
            get
            {
                return _ForWorkToolStripMenuItem;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value22 = new EventHandler(ForWorkToolStripMenuItem_Click);
                if (_ForWorkToolStripMenuItem != null)
                {
                    _ForWorkToolStripMenuItem.Click -= value22;
                }

                _ForWorkToolStripMenuItem = value;
                if (_ForWorkToolStripMenuItem != null)
                {
                    _ForWorkToolStripMenuItem.Click += value22;
                }
            }
        }

        internal virtual System.Windows.Forms.ToolStripMenuItem ForInfoToolStripMenuItem
        {
            get
            {
                return _ForInfoToolStripMenuItem;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value23 = new EventHandler(ForInfoToolStripMenuItem_Click);
                if (_ForInfoToolStripMenuItem != null)
                {
                    _ForInfoToolStripMenuItem.Click -= value23;
                }

                _ForInfoToolStripMenuItem = value;
                if (_ForInfoToolStripMenuItem != null)
                {
                    _ForInfoToolStripMenuItem.Click += value23;
                }
            }
        }

        internal virtual System.Windows.Forms.ToolStripMenuItem NotSelectedToolStripMenuItem
        {
            get
            {
                return _NotSelectedToolStripMenuItem;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value24 = new EventHandler(NotSelectedToolStripMenuItem_Click);
                if (_NotSelectedToolStripMenuItem != null)
                {
                    _NotSelectedToolStripMenuItem.Click -= value24;
                }

                _NotSelectedToolStripMenuItem = value;
                if (_NotSelectedToolStripMenuItem != null)
                {
                    _NotSelectedToolStripMenuItem.Click += value24;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonOK
        {
            get
            {
                return _buttonOK;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value25 = new EventHandler(btRun_Click);
                if (_buttonOK != null)
                {
                    _buttonOK.Click -= value25;
                }

                _buttonOK = value;
                if (_buttonOK != null)
                {
                    _buttonOK.Click += value25;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonCancel
        {
            get
            {
                return _buttonCancel;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value27 = new EventHandler(btCancel_Click);
                if (_buttonCancel != null)
                {
                    _buttonCancel.Click -= value27;
                }

                _buttonCancel = value;
                if (_buttonCancel != null)
                {
                    _buttonCancel.Click += value27;
                }
            }
        }

        internal virtual System.Windows.Forms.GroupBox groupBoxMain
        {
            get
            {
                return _groupBoxMain;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _groupBoxMain = value;
            }
        }

        internal virtual System.Windows.Forms.Label labelSelectedParameters
        {
            get
            {
                return _labelSelectedParameters;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _labelSelectedParameters = value;
            }
        }

        internal virtual System.Windows.Forms.Button buttonAddPlus1
        {
            get
            {
                return _buttonAddPlus1;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value35 = new EventHandler(btAdd_Click);
                if (_buttonAddPlus1 != null)
                {
                    _buttonAddPlus1.Click -= value35;
                }

                _buttonAddPlus1 = value;
                if (_buttonAddPlus1 != null)
                {
                    _buttonAddPlus1.Click += value35;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonRemovePlus
        {
            get
            {
                return _buttonRemovePlus;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value38 = new EventHandler(btRemove_Click);
                if (_buttonRemovePlus != null)
                {
                    _buttonRemovePlus.Click -= value38;
                }

                _buttonRemovePlus = value;
                if (_buttonRemovePlus != null)
                {
                    _buttonRemovePlus.Click += value38;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonMoveDown
        {
            get
            {
                return _buttonMoveDown;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value41 = new EventHandler(btMoveDown_Click);
                if (_buttonMoveDown != null)
                {
                    _buttonMoveDown.Click -= value41;
                }

                _buttonMoveDown = value;
                if (_buttonMoveDown != null)
                {
                    _buttonMoveDown.Click += value41;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonMoveUp
        {
            get
            {
                return _buttonMoveUp;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler value43 = new EventHandler(btMoveUp_Click);
                if (_buttonMoveUp != null)
                {
                    _buttonMoveUp.Click -= value43;
                }

                _buttonMoveUp = value;
                if (_buttonMoveUp != null)
                {
                    _buttonMoveUp.Click += value43;
                }
            }
        }

        private System.Windows.Forms.Label _labelAvailableParameters;
        private System.Windows.Forms.ContextMenuStrip _cmInstanceParameters;
        private System.Windows.Forms.ToolStripMenuItem _ForWorkToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _ForInfoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _NotSelectedToolStripMenuItem;
        private System.Windows.Forms.Button _buttonOK;
        private System.Windows.Forms.Button _buttonCancel;
        private System.Windows.Forms.GroupBox _groupBoxMain;
        private System.Windows.Forms.Label _labelSelectedParameters;
        private System.Windows.Forms.Button _buttonAddPlus1;
        private System.Windows.Forms.Button _buttonRemovePlus;
        private System.Windows.Forms.Button _buttonMoveDown;
        private System.Windows.Forms.Button _buttonMoveUp;

        private DataSet _data;
        private DataTable _availableParameters;
        private DataTable _selectedParameters;
        private PelreLiaSerialization.agaElementViewer _elementViewer;

        public FormElementParameters() : base()
        {

            // This call is required by the Windows Form Designer.
            InitializeComponent();
            if (!DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
                groupBoxMain.Text = "";
                HelpRequested += OpenHelp;
            }
        }

        public FormElementParameters(DataSet oDataSet, ref PelreLiaSerialization.agaElementViewer _elementViewer, ref Autodesk.Revit.DB.Element oElement) : this()
        {
            _data = oDataSet;
            this._elementViewer = _elementViewer;
            init();
            init2();
            initSystemProperties1();
            Text = oElement.Category.Name;
            StartPosition = FormStartPosition.Manual;
            SetControls();
        }






        private void SetControls()
        {
            _availableParameters.DefaultView.RowFilter = "";
            _availableParameters.DefaultView.Sort = "Name, Description, ParameterType";
        }

        private static string EscapeFilterValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }




        protected void initSystemProperties1()
        {
            string RowFilter_Saved = _availableParameters.DefaultView.RowFilter;
            string SQLStr = "";
            if (_elementViewer.Elements != null)
            {
                if (_elementViewer.Elements.Parameters != null)
                {
                    foreach (BelveTra.Revit.Extentions.VB.PelreLiaSerialization.Parameter oParameter in _elementViewer.Elements.Parameters)
                    {
                        if (oParameter.IsSystem && _availableParameters.Rows.Contains(oParameter.Name))
                        {
                        }
                        else
                        {
                            SQLStr = "Name = '" + EscapeFilterValue(oParameter.Name) + "' AND ParameterType='" + oParameter.ParameterType.ToString() + "'";
                            _availableParameters.DefaultView.RowFilter = SQLStr;
                            if (_availableParameters.DefaultView.Count == 1L)
                            {
                                DataRow oRow1 = _availableParameters.DefaultView[0].Row;
                                MyDataSet.MoveDataRow(ref oRow1, ref _selectedParameters);
                            }
                            else
                            {
                                var oNewRow1 = _selectedParameters.NewRow();
                                if (oParameter.ParameterType == BelveTra.Revit.Extentions.VB.PelreLiaSerialization.ParameterType.System)
                                {
                                    oNewRow1["Name"] = oParameter.Name;
                                    oNewRow1["ParameterGroup"] = oParameter.Name;
                                    oNewRow1["ParameterType"] = oParameter.ParameterType;
                                }
                                else
                                {
                                    oNewRow1["Name"] = oParameter.Name;
                                    oNewRow1["ParameterGroup"] = oParameter.ParameterGroup;
                                    oNewRow1["DisplayUnitType"] = oParameter.DisplayUnitType;
                                    oNewRow1["StorageType"] = oParameter.StorageType;
                                    oNewRow1["IsReadOnly"] = oParameter.IsReadOnly;
                                    oNewRow1["ParameterType"] = oParameter.ParameterType;
                                    oNewRow1["Description"] = oParameter.ParameterGroup;
                                }

                                _selectedParameters.Rows.Add(oNewRow1);
                            }
                        }
                    }
                }
            }

            _availableParameters.DefaultView.RowFilter = RowFilter_Saved;
        }

        protected void init()
        {
            _availableParameters = _data.Tables["ParametersList"];
            dgAvailableParameters.DataSource = _availableParameters;
            dgAvailableParameters.Columns["ParameterGroup"].Visible = false;
            _selectedParameters = _data.Tables["SelectedParameters"];
            dgSelectedParameters.DataSource = _selectedParameters;
            dgSelectedParameters.Columns["ParameterGroup"].Visible = false;
            dgAvailableParameters.Columns["Description"].HeaderText = "Group";
            dgAvailableParameters.Columns["ParameterType"].HeaderText = "Type";
            dgSelectedParameters.Columns["Description"].HeaderText = "Group";
            dgSelectedParameters.Columns["ParameterType"].HeaderText = "Type";
            dgSelectedParameters.Columns["Name"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dgSelectedParameters.Columns["ParameterGroup"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dgSelectedParameters.Columns["Description"].SortMode = DataGridViewColumnSortMode.NotSortable;
            dgSelectedParameters.Columns["ParameterType"].SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        protected void init2()
        {
            _availableParameters.Columns.Add("TypeMl");
            MyDataSet.TranslateColumnValues(ref _availableParameters, "label", new[] { "Instance", "Type" }, "ParameterType", "TypeMl");
            dgAvailableParameters.Columns["Name"].HeaderText = Ac.Mui.Localization.GetString("labelName");
            dgAvailableParameters.Columns["Description"].HeaderText = Ac.Mui.Localization.GetString("labelGroup");
            dgAvailableParameters.Columns["TypeMl"].HeaderText = Ac.Mui.Localization.GetString("labelType");
            dgAvailableParameters.Columns["ParameterType"].Visible = false;
            dgAvailableParameters.Columns["ParameterGroup"].Visible = false;
            dgAvailableParameters.Columns["ParameterGroupEnum"].Visible = false;
            dgAvailableParameters.Columns["DisplayUnitType"].Visible = false;
            dgAvailableParameters.Columns["StorageType"].Visible = false;
            dgAvailableParameters.Columns["IsReadOnly"].Visible = false;
            _selectedParameters.Columns.Add("TypeMl");
            MyDataSet.TranslateColumnValues(ref _selectedParameters, "label", new[] { "Instance", "Type", "System" }, "ParameterType", "TypeMl");
            dgSelectedParameters.Columns["Name"].HeaderText = Ac.Mui.Localization.GetString("labelName");
            dgSelectedParameters.Columns["Description"].HeaderText = Ac.Mui.Localization.GetString("labelGroup");
            dgSelectedParameters.Columns["TypeMl"].HeaderText = Ac.Mui.Localization.GetString("labelType");
            dgSelectedParameters.Columns["ParameterType"].Visible = false;
            dgSelectedParameters.Columns["ParameterGroup"].Visible = false;
            dgSelectedParameters.Columns["ParameterGroupEnum"].Visible = false;
            dgSelectedParameters.Columns["DisplayUnitType"].Visible = false;
            dgSelectedParameters.Columns["StorageType"].Visible = false;
            dgSelectedParameters.Columns["IsReadOnly"].Visible = false;
        }

        private void ForWorkToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int k = dgAvailableParameters.SelectedRows.Count - 1;
            for (int i = 0, lastSelectedRow = k; i <= lastSelectedRow; i++)
                dgAvailableParameters.SelectedRows[i].Cells["Selected"].Value = "ForWork";
        }

        private void ForInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int k = dgAvailableParameters.SelectedRows.Count - 1;
            for (int i = 0, lastSelectedRow = k; i <= lastSelectedRow; i++)
                dgAvailableParameters.SelectedRows[i].Cells["Selected"].Value = "ForInfo";
        }

        private void NotSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int k = dgAvailableParameters.SelectedRows.Count - 1;
            for (int i = 0, lastSelectedRow = k; i <= lastSelectedRow; i++)
                dgAvailableParameters.SelectedRows[i].Cells["Selected"].Value = "NotSelected";
        }

        protected virtual void btRun_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }










        protected void dgInstanceParameters_SelectionChanged(object sender, EventArgs e)
        {
            if (dgAvailableParameters.SelectedRows.Count > 0)
                buttonAddPlus1.Enabled = true;
            else
            {
                buttonAddPlus1.Enabled = false;
            }
        }

        private void dgSelectedParameters_SelectionChanged(object sender, EventArgs e)
        {
            if (dgSelectedParameters.SelectedRows.Count > 0)
            {
                buttonRemovePlus.Enabled = true;
                buttonMoveDown.Enabled = CanMoveDown();
                buttonMoveUp.Enabled = CanMoveUp();
            }
            else
            {
                buttonRemovePlus.Enabled = false;
                buttonMoveDown.Enabled = false;
                buttonMoveUp.Enabled = false;
            }
        }

        private bool CanMoveUp()
        {
            foreach (DataGridViewRow oRow in dgSelectedParameters.SelectedRows)
            {
                if (oRow.Index == 0)
                    return false;
            }

            return true;
        }

        private bool CanMoveDown()
        {
            int MaxIndex = dgSelectedParameters.RowCount - 1;
            foreach (DataGridViewRow oRow in dgSelectedParameters.SelectedRows)
            {
                if (oRow.Index >= MaxIndex)
                    return false;
            }

            return true;
        }

        protected virtual void btAdd_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow oDataGridRow in dgAvailableParameters.SelectedRows)
            {
                var oRowView = (DataRowView)oDataGridRow.DataBoundItem;
                var oDataView = _selectedParameters.DefaultView;
                var oSelectedRow = oRowView.Row;
                oDataView.RowFilter = "Name = '" + EscapeFilterValue(oSelectedRow[0]) + "'";
                if (oDataView.Count == 0L)
                    MyDataSet.MoveDataRow(ref oSelectedRow, ref _selectedParameters);
            }

            _selectedParameters.DefaultView.RowFilter = "";
        }

        protected virtual void btRemove_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow oDataGridRow in dgSelectedParameters.SelectedRows)
            {
                var oRowView = (DataRowView)oDataGridRow.DataBoundItem;
                DataRow oSelectedRow = oRowView.Row;
                MyDataSet.MoveDataRow(ref oSelectedRow, ref _availableParameters);
            }
        }

        private void dgSelectedParameters_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            buttonMoveDown.Enabled = CanMoveDown();
            buttonMoveUp.Enabled = CanMoveUp();
        }

        private void btMoveUp_Click(object sender, EventArgs e)
        {
            var ReSelectedRows = new System.Collections.Generic.List<int>();
            foreach (DataGridViewRow oDataGridRow in dgSelectedParameters.SelectedRows)
            {
                int oDataGridRowIndex = oDataGridRow.Index;
                ReSelectedRows.Add(oDataGridRowIndex);
            }

            int GoToRow = dgSelectedParameters.SelectedRows[0].Index;
            int k = dgSelectedParameters.SelectedRows.Count - 1;
            for (int i = 0, lastSelectedRow = k; i <= lastSelectedRow; i++)
            {
                if (GoToRow > dgSelectedParameters.SelectedRows[i].Index)
                    GoToRow = dgSelectedParameters.SelectedRows[i].Index;
            }

            ReSelectedRows.Sort();
            foreach (int SelectedRow in ReSelectedRows)
            {
                var oOldRow = _selectedParameters.Rows[SelectedRow];
                var oNewRow = _selectedParameters.NewRow();
                foreach (DataColumn oColumn in oOldRow.Table.Columns)
                    oNewRow[oColumn.ColumnName] = oOldRow[oColumn.ColumnName];
                oOldRow.Delete();
                _selectedParameters.Rows.InsertAt(oNewRow, SelectedRow - 1);
            }

            dgSelectedParameters.ClearSelection();
            foreach (int SelectedRow in ReSelectedRows)
                dgSelectedParameters.Rows[SelectedRow - 1].Selected = true;
            dgSelectedParameters.FirstDisplayedScrollingRowIndex = GoToRow - 1;
        }

        private void btMoveDown_Click(object sender, EventArgs e)
        {
            var ReSelectedRows = new System.Collections.Generic.List<int>();
            foreach (DataGridViewRow oDataGridRow in dgSelectedParameters.SelectedRows)
            {
                int oDataGridRowIndex = oDataGridRow.Index;
                ReSelectedRows.Add(oDataGridRowIndex);
            }

            int GoToRow = dgSelectedParameters.SelectedRows[0].Index;
            int k = dgSelectedParameters.SelectedRows.Count - 1;
            for (int i = 0, lastSelectedRow = k; i <= lastSelectedRow; i++)
            {
                if (GoToRow > dgSelectedParameters.SelectedRows[i].Index)
                    GoToRow = dgSelectedParameters.SelectedRows[i].Index;
            }

            ReSelectedRows.Sort();
            int kk = ReSelectedRows.Count - 1;
            for (int i = kk; i >= 0; i -= 1)
            {
                var oOldRow = _selectedParameters.Rows[ReSelectedRows[i]];
                var oNewRow = _selectedParameters.NewRow();
                foreach (DataColumn oColumn in oOldRow.Table.Columns)
                    oNewRow[oColumn.ColumnName] = oOldRow[oColumn.ColumnName];
                oOldRow.Delete();
                _selectedParameters.Rows.InsertAt(oNewRow, ReSelectedRows[i] + 1);
            }

            dgSelectedParameters.ClearSelection();
            foreach (int SelectedRow in ReSelectedRows)
                dgSelectedParameters.Rows[SelectedRow + 1].Selected = true;
            dgSelectedParameters.FirstDisplayedScrollingRowIndex = GoToRow + 1;
        }

        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.ShowHelp();
        }
    }
}
