/*
 * Shows a RuleParameterSet as an editable grid of captions and values, and hands the edited set
 * back to the caller through ParameterSet, DialogResult and ExitCode. BindData turns the set into
 * a DataTable bound to dgData. InitalizeGridLook then walks the rows in parameter order, swapping
 * in check box, combo box and button cells and applying read-only and separator styles. Edits are
 * checked per cell through the supplied check function, copied back with RefreshParameterSet, and
 * serialized on OK when the set has a serialization name. When a virtual grid manager is supplied,
 * the lock button, the spacing button row and the Apply flag drive recalculation and locking of
 * the grid placement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using BelveTra.Global;
using BelveTra.Revit.Extentions.Common.FormSettings;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities.SerializationUtils;
using Document = Autodesk.Revit.DB.Document;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    public partial class FormExtendedRuleParameters : Form, ISettingsProvider, IF1Help
    {
        /// <summary>
        /// Receives the Value cell's Tag (the parameter name) and the parsed number; returning
        /// false makes dgData_CellValidating reject the edit.
        /// </summary>
        private Func<string, double, bool> _checkValuesFunc;
        public RuleParameterSet ParameterSet;
        /// <summary>
        /// Table behind dgData. RefreshParameterSet reads the edited values back from it, so it
        /// must be the table currently bound to the grid.
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// Static, so the column and row of the last rejected cell are shared by every instance of
        /// the form.
        /// </summary>
        private static int cValidating = -1;
        private static int rValidating = -1;
        public Document _doc;
        /// <summary>
        /// Static, so every instance shares the last closed form's bounds. FormClosing writes them
        /// and SetPosition reads them.
        /// </summary>
        private static int locationX, locationY, formHeight, formWidth;
        protected bool _isLoaded = false;
        private string format = "{0:0.##}";

        /// <summary>
        /// Set only by the constructor that takes a grid type and manager; the spacing button path
        /// copies it into the temporary VirtualGridInfo.
        /// </summary>
        private VirtualGridType gridType;
        /// <summary>
        /// Also set only by that constructor. It holds the lock state and the grid that the spacing
        /// button recalculates.
        /// </summary>
        private IVirtualGridManager vgManager;
        /// <summary>
        /// AdjustView and the button rows close the form with DialogResult.Cancel too, so only this
        /// code tells those exits apart from a plain Cancel.
        /// </summary>
        public FormExitCodes ExitCode = FormExitCodes.Ok;

        /// <summary>
        /// Called at the end of every BindData and again in Load, so it may run several times for
        /// one form and should not depend on running only once.
        /// </summary>
        public Action<FormExtendedRuleParameters> ExternalBindDataCallback;

        /// <summary>
        /// Starts true, is set false by value changes, spacing recalculation and locking, and is
        /// set true only by the Apply button.
        /// </summary>
        public bool applyPerformed = true;
        public bool LocateOnMousePoint = false;

        /// <summary>
        /// When set, it replaces the built-in handling in dgData_CellClick entirely, including the
        /// data set selection dialog.
        /// </summary>
        public DataGridViewCellEventHandler ExternalCellClickEventHandler = null;
        /// <summary>
        /// When set, it replaces the built-in check box logic, but the IsValueChanged mark and the
        /// Apply button update still run after it.
        /// </summary>
        public DataGridViewCellEventHandler ExternalCellValueChangedEventHandler = null;
        /// <summary>
        /// Called from btOK_Click with ParameterSet as sender; setting Cancel keeps the dialog
        /// open.
        /// </summary>
        public System.ComponentModel.CancelEventHandler ExternalFormValidator = null;

        #region IFormSettings

        /// <summary>
        /// Set to true only by the constructor that takes a virtual grid manager; it gates loading
        /// of saved settings in the Load handler.
        /// </summary>
        bool PersistSizeAndLocation = false;
        SerializableDictionary<string, object> ISettingsProvider.Settings
        {
            get
            {
                // Saves only the Caption column width. If the grid has no Caption column, the
                // empty catch leaves the dictionary empty.
                var rv = new SerializableDictionary<string, object>();
                try
                {
                    rv.Add("CaptionWidth", dgData.Columns["Caption"].Width);
                }
                catch
                {
                }
                return rv;
            }
            set
            {
                try
                {
                    if (value != null)
                    {
                        if (value.ContainsKey("CaptionWidth"))
                        {
                            // The unboxing cast needs a boxed int. A width stored as any other
                            // numeric type throws here and the empty catch leaves the column as it
                            // is.
                            dgData.Columns["Caption"].Width = (int)value["CaptionWidth"];
                        }
                    }
                }
                catch
                {
                }

            }
        }

        private void SetPosition()
        {
            // A stored X of zero counts as "nothing saved", so the first form opened in a session
            // keeps the position set in the Load handler.
            if (locationX != 0)
            {
                this.Location = new System.Drawing.Point(locationX, locationY);
                this.Size = new System.Drawing.Size(formWidth, formHeight);
            }
        }

        #endregion

        /// <summary>
        /// Plain constructor, which the other two chain to. It builds the controls and, outside the
        /// designer, localizes their text and wires F1 to OpenHelp.
        /// </summary>
        public FormExtendedRuleParameters()
        {
            InitializeComponent();
            if (!DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
                this.HelpRequested += OpenHelp;
            }
        }

        /// <summary>
        /// Binds the set, then applies the stored column widths and the caption. Widths of 10 or
        /// less count as unset, so a CaptionWidth of 0 keeps the width the grid generated.
        /// </summary>
        public FormExtendedRuleParameters(
                RuleParameterSet oParameterSet, string formText, bool columnHeadersVisible, Document doc, 
                Func<string, double, bool> checkValuesFunc, VirtualGridType gridType, IVirtualGridManager vgManager) : this()
        {
            // Only forms built through this constructor load saved settings when shown.
            this.PersistSizeAndLocation = true;
            this.vgManager = vgManager;
            this.gridType = gridType;

            // _doc is assigned before BindData because ToDataTable receives it.
            _checkValuesFunc = checkValuesFunc;
            this._doc = doc;

            this.ParameterSet = oParameterSet;
            BindData(this.ParameterSet);
            this.dgData.ColumnHeadersVisible = columnHeadersVisible;
            if (oParameterSet.CaptionWidth > 10)
            {
                try
                {
                    if (dgData.Columns.Contains("Caption"))
                    {
                        dgData.Columns["Caption"].Width = oParameterSet.CaptionWidth;
                    }
                }
                catch
                {
                }
            }

            if (oParameterSet.ValueWidth > 10)
            {
                try
                {
                    if (dgData.Columns.Contains("Value"))
                    {
                        dgData.Columns["Value"].Width = oParameterSet.ValueWidth;
                    }
                }
                catch
                {
                }
            }

            if (formText != null)
            {
                this.Text = formText;
            }
        }

        /// <summary>
        /// Builds the form without a grid type or manager and repurposes the lock button: it is
        /// renamed and given a localized caption instead of staying icon-only.
        /// </summary>
        public FormExtendedRuleParameters(
                RuleParameterSet oParameterSet, string formText, bool columnHeadersVisible, Document doc,
                Func<string, double, bool> checkValuesFunc) : this()
        {
            buttonLock.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonLock.BackColor = System.Drawing.SystemColors.Control;
            buttonLock.Dock = DockStyle.Fill;
            buttonLock.Location = new System.Drawing.Point(3, 3);
            buttonLock.MaximumSize = new System.Drawing.Size(60, 40);
            buttonLock.MinimumSize = new System.Drawing.Size(26, 23);
            buttonLock.Name = "buttonDelete";
            buttonLock.Size = new System.Drawing.Size(60, 23);
            buttonLock.TabIndex = 25;
            buttonLock.UseVisualStyleBackColor = false;
            buttonLock.Text = Ac.Mui.Localization.GetString("globalCaptionDelete");
            buttonLock.Refresh();
            this.Refresh();

            _checkValuesFunc = checkValuesFunc;
            this._doc = doc;

            this.ParameterSet = oParameterSet;
            BindData(this.ParameterSet);
            this.dgData.ColumnHeadersVisible = columnHeadersVisible;
            // Unlike the other constructor, this one does not check that the columns exist first;
            // the empty catch absorbs a missing column.
            if (oParameterSet.CaptionWidth > 10)
            {
                try
                {
                    dgData.Columns["Caption"].Width = oParameterSet.CaptionWidth;
                }
                catch
                {
                }
            }

            if (oParameterSet.ValueWidth > 10)
            {
                try
                {
                    dgData.Columns["Value"].Width = oParameterSet.ValueWidth;
                }
                catch
                {
                }
            }

            if (formText != null)
            {
                this.Text = formText;
            }
        }

        /// <summary>
        /// Replaces ParameterSet, rebuilds the bound table, hides the helper columns and calls
        /// ExternalBindDataCallback. Cell types and styles are applied separately by
        /// InitalizeGridLook, which callers run after this.
        /// </summary>
        public void BindData(RuleParameterSet oParameterSet)
        {
            this.ParameterSet = oParameterSet;

            #region Invert calculate_array_distance
            try
            {
                // Every call flips a parseable Calculate_Array_Distance string, so binding the
                // same set twice restores its original value. dgData_CellValueChanged relies on
                // this flip when it rebinds.
                RuleParameter _p = ParameterSet.GetRuleParameter("Calculate_Array_Distance") ;
                if (_p != null)
                {
                    bool b = false;
                    if (bool.TryParse(_p.ValueString,out b))
                    {
                        b = !b;
                        _p.ValueString = b.ToString();
                    }
                }
            }
            catch
            {

            }
            #endregion

            // The code below expects the table to supply the Name, RuleParameter, Caption and
            // Value columns; the two extra columns are added to the table itself, so they are
            // bound too.
            this._data = oParameterSet.ToDataTable(_doc);
            _data.Columns.Add("IsValueChanged", typeof(bool));
            _data.Columns.Add("Group", typeof(string));
            this.dgData.DataSource = this._data;

            // Name and RuleParameter stay in the table for lookups: dgData_CellClick reads the
            // RuleParameter object from its hidden cell.
            this.dgData.Columns["Name"].Visible = false;
            this.dgData.Columns["Name"].ReadOnly = true;

            this.dgData.Columns["RuleParameter"].Visible = false;
            this.dgData.Columns["RuleParameter"].ReadOnly = true;

            this.dgData.Columns["Caption"].ReadOnly = true;

            this.dgData.Columns["Value"].ReadOnly = false;
            // The Value column fills the remaining width, so the Caption width set by the
            // constructors and the settings is the one that matters.
            this.dgData.Columns["Value"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            this.dgData.Columns["IsValueChanged"].Visible = false;


            this.dgData.Columns["Group"].Visible = false;
            // Format is an unbound grid column; InitalizeGridLook fills it row by row and
            // dgData_CellFormatting reads it.
            if (!this.dgData.Columns.Contains("Format"))
            {
                this.dgData.Columns.Add("Format", "FormatHeader");
                this.dgData.Columns["Format"].Visible = false;
            }

            if (!dgData.Columns.Contains("Group"))
            {
                dgData.Columns.Add("Group", "GroupHeader");
                dgData.Columns["Group"].Visible = false;
            }

            if (ExternalBindDataCallback != null)
            {
                this.ExternalBindDataCallback(this);
            }
        }

        /// <summary>
        /// Cancels a pending check box edit first, so an uncommitted toggle is not written into the
        /// data before the form closes with DialogResult.Cancel.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            try
            {
                if (dgData.IsCurrentCellDirty && dgData.CurrentCell is DataGridViewDisabledCheckBoxCell)
                {
                    dgData.CancelEdit();
                }
            }
            catch
            {

            }
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Copies the grid values into ParameterSet before the external validator sees the set, so
        /// the validator judges the edited values.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            RefreshParameterSet();
            if (ExternalFormValidator != null)
            {
                var c = new System.ComponentModel.CancelEventArgs(false);
                ExternalFormValidator(this.ParameterSet, c);
                if (c.Cancel)
                {
                    return;
                }
            }

            if (!string.IsNullOrEmpty(this.ParameterSet.SerializationName))
            {
                // Serialization runs after the external validator, so a validator that cancels
                // keeps the dialog open and the saved set unchanged.
                this.ParameterSet.Serialize(this.ParameterSet.SerializationName);
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Writes the bound table's values into ParameterSet; it must run before any code reads the
        /// set after the user has edited cells.
        /// </summary>
        public void RefreshParameterSet()
        {
            this.ParameterSet.Refresh(this._data, this._doc);
        }

        /// <summary>
        /// Selects the first Value cell, styles the grid and then positions the form. Saved
        /// settings load last so that they win over the widths set earlier.
        /// </summary>
        private void FormRuleParameters_Load(object sender, EventArgs e)
        {
            if (dgData.Rows.Count > 0)
            {
                try
                {
                    dgData.CurrentCell = dgData.Rows[0].Cells["Value"];
                }
                catch
                {
                }
            }

            InitalizeGridLook();
            if (LocateOnMousePoint)
            {
                BelveTra.Revit.Extentions.Common.Controls.MyGUI.SetFormLocationByMouse(this);
                // SetFormLocationByMouse may resize the form, so the stored caption width is
                // applied again afterwards.
                if (this.ParameterSet.CaptionWidth > 10)
                {
                    this.dgData.Columns["Caption"].Width = this.ParameterSet.CaptionWidth;
                }
            }
            else
            {
                // Default bounds for the form. SetPosition then overrides them with the last
                // closed form's bounds once any have been stored.
                this.Location = new System.Drawing.Point(150, 150);
                this.Height = 627;
                int tw = this.dgData.Columns["Caption"].Width + this.dgData.Columns["Value"].Width;
                // Border and scrollbar overhead of the grid. For example, a 373-pixel grid with a
                // client width of 371 gives 2, so the form becomes 373 + 2 + 33 = 408 pixels wide.
                int v_width = this.dgData.Bounds.Width - this.dgData.ClientSize.Width;
                int formWidth = this.dgData.Width + v_width + 33;
                this.Width = formWidth;
                this.SetPosition();
            }

            this._isLoaded = true;

            if (ExternalBindDataCallback != null)
            {
                this.ExternalBindDataCallback(this);
            }

            if (PersistSizeAndLocation)
            {
                FormSettingsManager.LoadFormData(this);
            }
        }

        /// <summary>
        /// Rebuilds the table from the current set without a document and restyles it. Unlike
        /// BindData, it does not flip Calculate_Array_Distance, add IsValueChanged and Group to the
        /// table, or call the callback.
        /// </summary>
        public void PostAdjustView()
        {
            this._data = ParameterSet.ToDataTable(null);
            this.dgData.DataSource = this._data;
            InitalizeGridLook();
        }

        /// <summary>
        /// Row i is matched to ParameterSet.RuleParameters[i], so the table rows must be in
        /// parameter order. Everything runs in one try, so an exception in one row skips the rest
        /// of the rows and the lock step, but Apply is still disabled at the end.
        /// </summary>
        public void InitalizeGridLook()
        {
            try
            {
                for (int i = 0; i <= ParameterSet.RuleParameters.Count - 1; i++)
                {
                    this.dgData.Rows[i].Cells["Format"].Value = ParameterSet.RuleParameters[i].Format;
                    // The parameter name in the Tag becomes the validation key in
                    // dgData_CellValidating; cells without a Tag are never validated.
                    this.dgData.Rows[i].Cells["Value"].Tag = ParameterSet.RuleParameters[i].Name;
                    try
                    {
                        this.dgData.Rows[i].Cells["Group"].Value = ParameterSet.RuleParameters[i].Group;
                    }
                    catch
                    {
                    }

                    if (!ParameterSet.RuleParameters[i].DataType.Equals(typeof(bool)))
                    {
                        // Bool rows keep the grid's default row height; all other rows are set to
                        // 20 pixels.
                        this.dgData.Rows[i].Height = 20;
                    }

                    if (this.ParameterSet.RuleParameters[i].DataType.Equals(typeof(bool)))
                    {
                        // The replacement cell has no Tag of its own, so the name is copied onto
                        // it; dgData_CellValueChanged switches on that Tag.
                        var checkBoxCell = new DataGridViewDisabledCheckBoxCell();
                        checkBoxCell.Tag = this.ParameterSet.RuleParameters[i].Name;
                        this.dgData.Rows[i].Cells["Value"] = checkBoxCell;
                    }
                    else if (this.ParameterSet.RuleParameters[i].KeyValues != null)
                    {
                        if (ParameterSet.RuleParameters[i].KeyValues.Count > 0)
                        {
                            var comboBoxCell = this.dgData.Rows[i].Cells["Value"];
                            ParameterSet.RuleParameters[i].SetDataSource(ref comboBoxCell);
                            this.dgData.Rows[i].Cells["Value"] = comboBoxCell;
                        }
                    }
                    else if (ParameterSet.RuleParameters[i].DataType.Equals(typeof(DataGridViewButtonCell)))
                    {
                        var bCell = new DataGridViewDisableButtonCell();
                        if (ParameterSet.RuleParameters[i].ReadOnly)
                        {
                            bCell.Enabled = false;
                        }
                        this.dgData.Rows[i].Cells["Value"] = bCell;
                        bCell.Style.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
                        // The row Tag selects the click action in dgData_CellMouseClick: 15
                        // recalculates by spacing and 10 closes the form with ExitCode AutoAdjust.
                        if (ParameterSet.RuleParameters[i].Name == "calculateBySpacingButton")
                        {
                            dgData.Rows[i].Tag = 15;
                        }
                        else
                        {
                            this.dgData.Rows[i].Tag = 10;
                        }
                    }

                    if (ParameterSet.RuleParameters[i].DataSource != null)
                    {
                        if (ParameterSet.RuleParameters[i].DataSource.DataSourceType == DataSourceDataType.DataSet)
                        {
                            // For DataSet sources the cell is not reassigned after SetDataSource2;
                            // the selection dialog in dgData_CellClick sets their value instead.
                            var cl = this.dgData.Rows[i].Cells["Value"];
                            ParameterSet.RuleParameters[i].SetDataSource2(ref cl);
                        }
                        else
                        {
                            var cell =this.dgData.Rows[i].Cells["Value"];   
                            ParameterSet.RuleParameters[i].SetDataSource1(ref cell);  
                            this.dgData.Rows[i].Cells["Value"] = cell;   
                            try
                            {
                                // Shows the entry that matches the source's display name. If
                                // nothing matches, the empty catch keeps whatever the cell held.
                                this.dgData.Rows[i].Cells["Value"].Value
                                    = ParameterSet.RuleParameters[i].DataSource.GetValueByDisplayName();
                            }
                            catch { }
                        }
                    }

                    if (ParameterSet.RuleParameters[i].ReadOnly)
                    {
                        this.dgData.Rows[i].ReadOnly = true;

                        // Separator rows get a bold gray band. Their Tag becomes the string
                        // "True", which dgData_CellPainting parses to drop the right cell border
                        // and dgData_CellMouseClick ignores because it is not an integer.
                        if (ParameterSet.RuleParameters[i].Separtator)
                        {
                            var style = new DataGridViewCellStyle();
                            style.BackColor = Color.LightGray;
                            style.SelectionBackColor = Color.LightGray;


                            style.SelectionForeColor = Color.Black;
                            style.Font = new Font(this.dgData.Font, FontStyle.Bold);
                            this.dgData.Rows[i].DefaultCellStyle = style;

                            dgData.Rows[i].Tag = true.ToString();
                            this.dgData.Rows[i].Height = 22;
                        }
                        else
                        {
                            var style = new DataGridViewCellStyle();
                            style.ForeColor = Color.Gray;
                            this.dgData.Rows[i].DefaultCellStyle = style;
                        }

                        // Row-level ReadOnly is set as well as each cell, so replaced cells such
                        // as the check box also end up read-only.
                        foreach (DataGridViewCell item in this.dgData.Rows[i].Cells)
                        {
                            item.ReadOnly = true;
                        }
                    }
                    else
                    {
                        // These two count values stay read-only and gray even when their parameter
                        // is editable.
                        if (ParameterSet.RuleParameters[i].Name == "Calculater_Nr_Of_X" ||
                            ParameterSet.RuleParameters[i].Name == "Calculater_Nr_Of_Y")
                        {
                            this.dgData.Rows[i].Cells["Value"].ReadOnly = true;
                            this.dgData.Rows[i].Cells["Value"].Style.ForeColor = Color.Gray;
                        }
                    }
                } // for loop

                // Rebuilding resets the row styles, so a locked manager has its lock applied again
                // here. A form without a manager leaves the button image unchanged.
                if (vgManager != null && vgManager.IsLocked)
                {
                    Lock();
                    buttonLock.BackgroundImage = Revit.Extentions.Properties.Resources.LockIcon24x24;
                }
                else if (vgManager != null)
                {
                    buttonLock.BackgroundImage = Revit.Extentions.Properties.Resources.UnLockIcon24x30;
                }
            }
            catch
            {

            }
            // Restyling is not an edit, so Apply starts disabled until a value changes.
            buttonApply.Enabled = false;
        }

        #region Override Events

        /// <summary>
        /// Wired to HelpRequested in the plain constructor, so F1 anywhere on the form opens the
        /// application help.
        /// </summary>
        public void OpenHelp(Object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }

        private void buttonAdjustView_Click(object sender, EventArgs e)
        {
            // Closes with Cancel; the caller must read ExitEvent from ExitCode to redraw and
            // reopen the form instead of discarding the edits.
            this.ExitCode = FormExitCodes.ExitEvent; // Use this code for update
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Only updates the flags. It does not copy grid values into ParameterSet; whoever reads
        /// applyPerformed does that work.
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            buttonApply.Enabled = false;
            applyPerformed = true;
        }

        private void dgData_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                bool w = false;
                // A null Tag is read as "false". Button rows hold 10 or 15, which fail to parse as
                // bool and go to the image column branch. Only rows tagged "True", the separators,
                // lose their right border.
                if (bool.TryParse(dgData.Rows[e.RowIndex].Tag!=null?dgData.Rows[e.RowIndex].Tag.ToString():"false", out w))
                {
                    if (w)
                    {
                        e.AdvancedBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.None;
                        e.Paint(e.CellBounds, DataGridViewPaintParts.All);
                        e.Handled = true;
                    }
                }
                else
                {
                    if (dgData.Columns[e.ColumnIndex] is DataGridViewImageColumn)
                    {
                        e.AdvancedBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.None;
                        e.Paint(e.CellBounds, DataGridViewPaintParts.All);
                        e.Handled = true;
                    }
                }
            }
            catch
            {

            }

        }

        private void dgData_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
        }

       

        /// <summary>
        /// Saves the bounds into the static fields for the next instance, and saves the form
        /// settings on every close, even though they are loaded only when PersistSizeAndLocation is
        /// set.
        /// </summary>
        private void FormExtendedRuleParameters_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = this.Location.X;
            locationY = this.Location.Y;
            formHeight = this.Height;
            formWidth = this.Width;

            FormSettingsManager.SaveFormData(this);
        }

        private void dgData_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A negative row index means a header click, which has no row to act on.
            if (e.RowIndex < 0)
            {
                return;
            }

            if (e.ColumnIndex == dgData.Columns["Value"].Index && dgData.Rows[e.RowIndex].Tag != null)
            {
                try
                {
                    int tagValue = 0;
                    // Separator rows hold "True" and fail this parse, so only button rows tagged
                    // 10 or 15 act here.
                    if (int.TryParse(dgData.Rows[e.RowIndex].Tag.ToString(), out tagValue))
                    {
                        if (!dgData.Rows[e.RowIndex].ReadOnly)
                        {
                            if (tagValue == 10)
                            {
                                this.ExitCode = FormExitCodes.AutoAdjust;
                                this.DialogResult = DialogResult.Cancel;

                                this.Close();
                            }
                            else if (tagValue == 15)
                            {
                                // Calculate via Spacing Button

                                // create a copy of current VirtualGrid
                                RefreshParameterSet();
                                // A temporary info with Use_Predefined_Number off lets the grid
                                // work out the X and Y counts from the spacing. It reuses the
                                // manager's current origin and axes, so only the counts change.
                                VirtualGridInfo info = new VirtualGridInfo();
                                info.GridType = this.gridType;
                                info.UpdateFromRuleParameters(_doc, ParameterSet);
                                // The flag is captured before the manager's own info is refreshed
                                // from the same parameters and is written back afterwards.
                                bool calculateArrayDistance = info.Calculate_Array_Distance;
                                info.Use_Predefined_Number = false;
                                info.Origin = vgManager.GridInfo.Origin;
                                info.XVec = vgManager.GridInfo.XVec;
                                info.YVec = vgManager.GridInfo.YVec;

                                vgManager.VGrid.SetInfo(info);

                                // The manager's info then switches to predefined counts, using the
                                // X and Y numbers that the grid calculated from the temporary
                                // info.
                                vgManager.GridInfo.UpdateFromRuleParameters(_doc, ParameterSet);
                                vgManager.GridInfo.Use_Predefined_Number = true;
                                vgManager.GridInfo.Number_X = vgManager.VGrid.GridInfo.X_Number_True;
                                vgManager.GridInfo.Number_Y = vgManager.VGrid.GridInfo.Y_Number_True;
                                vgManager.GridInfo.Calculate_Array_Distance = calculateArrayDistance;

                                // The regenerated set replaces ParameterSet. BindData flips its
                                // Calculate_Array_Distance value as it does for every bind.
                                RuleParameterSet parSet = vgManager.GridInfo.CreateRuleParameterSet(_doc, vgManager.Space, vgManager);
                                BindData(parSet);
                                InitalizeGridLook();
                                applyPerformed = false;
                                buttonApply.Enabled = true;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            else if (dgData.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewComboBoxCell)
            {
                // Opening the editor and dropping the list down right away lets a single click on
                // a selected combo box cell show its choices.
                dgData.BeginEdit(true);
                var c = dgData.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
                if (c != null)
                {
                    if (c.Selected)
                    {
                        var ec = dgData.EditingControl as DataGridViewComboBoxEditingControl;
                        if (ec != null)
                        {
                            ec.DroppedDown = true;
                        }
                    }
                }
            }
        }

        private void dgData_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (ExternalCellValueChangedEventHandler != null)
            {
                ExternalCellValueChangedEventHandler(sender, e);
            }
            else if (dgData.Rows[e.RowIndex].Cells[e.ColumnIndex] is DataGridViewDisabledCheckBoxCell)
            {
                var cb = dgData.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewDisabledCheckBoxCell;
                bool valueChecked = false;
                // Cells from InitalizeGridLook always carry a name Tag; a check box without one
                // throws on Tag.ToString().
                switch (cb.Tag.ToString())
                {
                    case "Calculate_Array_Distance":
                        // Example of how this works with the flip in BindData: checking the box
                        // stores "False" and makes Distance_X and Distance_Y editable, then the
                        // rebind flips the stored value back to "True", so the box stays checked.
                        if (bool.TryParse(cb.Value.ToString(), out valueChecked))
                        {
                            RefreshParameterSet();
                            if (valueChecked)
                            {
                                // earlier it was checked now it is no checked
                                RuleParameter r11 = ParameterSet.GetRuleParameter("Calculate_Array_Distance");
                                if (r11 != null)
                                {
                                    r11.ValueString = false.ToString();
                                }

                                RuleParameter r22 = ParameterSet.GetRuleParameter("Distance_X");
                                if (r22 != null)
                                {
                                    r22.ReadOnly = false;
                                }

                                RuleParameter r33 = ParameterSet.GetRuleParameter("Distance_Y");
                                if (r33 != null)
                                {
                                    r33.ReadOnly = false;
                                }
                            }
                            else
                            {
                                // earlier it was not checked now it is checked
                                RuleParameter r1 = ParameterSet.GetRuleParameter("Calculate_Array_Distance");
                                if (r1 != null)
                                {
                                    r1.ValueString = true.ToString();
                                }

                                RuleParameter r2 = ParameterSet.GetRuleParameter("Distance_X");
                                if (r2 != null)
                                {
                                    r2.ReadOnly = true;
                                }

                                RuleParameter r3 = ParameterSet.GetRuleParameter("Distance_Y");
                                if (r3 != null)
                                {
                                    r3.ReadOnly = true;
                                }
                            }
                        }
                        // Rebinding and restyling are needed because the read-only changes to the
                        // distance rows only show after InitalizeGridLook runs again.
                        BindData(ParameterSet);
                        InitalizeGridLook();
                        break;
                }
            }

            try
            {
                // Marks the row as edited in the hidden IsValueChanged column. Changes in other
                // columns only enable Apply.
                if (e.ColumnIndex == dgData.Columns["Value"].Index)
                {
                    dgData.Rows[e.RowIndex].Cells["IsValueChanged"].Value = true;
                }
            }
            catch
            {

            }

            buttonApply.Enabled = true;
            applyPerformed = false;

        }

        /// <summary>
        /// Check box and combo box edits are committed as soon as the cell is dirty, so
        /// CellValueChanged fires on the click instead of when the user leaves the cell.
        /// </summary>
        private void dgData_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (dgData.IsCurrentCellDirty && dgData.CurrentCell is DataGridViewDisabledCheckBoxCell)
                {
                    dgData.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
                else if (dgData.IsCurrentCellDirty && dgData.CurrentCell is DataGridViewComboBoxCell)
                {
                    dgData.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            }
            catch
            {

            }
        }

        private void dgData_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }
        /// <summary>
        /// Checks only tagged cells that are in edit mode. Empty text and non-numeric text other
        /// than true or false show a warning. Numbers that the check function rejects are refused
        /// without a message. A rejected edit keeps focus in the cell and turns the editor red.
        /// </summary>
        private void dgData_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                if (dgData.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag != null)
                {
                    bool ret = false;
                    string validationKey = dgData.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag.ToString();
                    double result = 0;

                    // Don't try to validate the 'new row' until finished 
                    // editing since there
                    // is not any point in validating its initial value.
                    if (dgData.Rows[e.RowIndex].IsNewRow)
                    {
                        return;
                    }

                    if (dgData[e.ColumnIndex, e.RowIndex].IsInEditMode)
                    {
                        if (!string.IsNullOrWhiteSpace(e.FormattedValue.ToString())) // String is not empty
                        {
                            if (double.TryParse(e.FormattedValue.ToString(), out result))
                            {
                                // IMPORTANT: check the value via viaValidationFunc
                                if (!_checkValuesFunc(validationKey, result /* Check parameter */))
                                {
                                    cValidating = e.ColumnIndex;
                                    rValidating = e.RowIndex;
                                    e.Cancel = true;

                                    if (dgData.IsCurrentCellDirty)
                                    {
                                        dgData.CancelEdit();
                                    }

                                    try
                                    {
                                        dgData.EditingControl.BackColor = Color.Red;
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            else
                            {
                                // true and false pass this check, so tagged check box cells are
                                // not rejected here.
                                if (!bool.TryParse(e.FormattedValue.ToString(), out ret))
                                {
                                    MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageMustBePositiveNumber"),
                                        MessageBoxIcon.Warning, true);
                                    cValidating = e.ColumnIndex;
                                    rValidating = e.RowIndex;
                                    e.Cancel = true;

                                    if (dgData.IsCurrentCellDirty)
                                    {
                                        dgData.CancelEdit();
                                    }

                                    try
                                    {
                                        dgData.EditingControl.BackColor = Color.Red;
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                        else // String is empty
                        {
                            MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageMustBePositiveNumber"),
                                MessageBoxIcon.Warning, true);
                            cValidating = e.ColumnIndex;
                            rValidating = e.RowIndex;
                            e.Cancel = true;

                            if (dgData.IsCurrentCellDirty)
                            {
                                dgData.CancelEdit();
                            }

                            try
                            {
                                dgData.EditingControl.BackColor = Color.Red;
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void dgData_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Formatting changes only the displayed text. With a Format of "{0:0.##}", a stored
            // 3.14159 shows as 3.14 and 2.5 shows as 2.5.
            if (e.ColumnIndex == dgData.Columns["Value"].Index)
            {
                if (e.RowIndex != dgData.NewRowIndex)
                {
                    if (e.Value != null)
                    {

                        double result;
                        if (double.TryParse(e.Value.ToString(), out result))
                        {
                            try
                            {
                                // A row without a Format value throws here; the empty catch leaves
                                // the default text.
                                string formatValue = dgData.Rows[e.RowIndex].Cells["Format"].Value.ToString();
                                e.Value = string.Format(
                                    formatValue,
                                    result);
                                e.FormattingApplied = true;
                            }
                            catch
                            {

                            }
                        }
                    }
                }

            }
        }
        #endregion Override text and selection Events

        private void buttonLock_Click(object sender, EventArgs e)
        {
            try
            {
                // Moving focus off the grid first ends any cell edit before the lock state
                // changes.
                buttonCancel.Focus();
                if (this.vgManager.IsLocked)
                {
                    UnLock();
                }
                else
                {
                    // PerformClick raises Click only when the button can be selected, so a
                    // disabled Apply does nothing here before locking.
                    buttonApply.PerformClick();
                    Lock();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Locks the manager and the whole grid and disables the button and check box cells.
        /// Leaving Apply disabled with applyPerformed false marks the values as not applied.
        /// </summary>
        private void Lock()
        {
            vgManager.IsLocked = true;
            dgData.ReadOnly = true;
            this.dgData.ForeColor = Color.Gray;
            DisableButtonAndCheckboxCells(false);
            applyPerformed = false;
            this.buttonApply.Enabled = false;
            this.buttonLock.BackgroundImage = Revit.Extentions.Properties.Resources.LockIcon24x24;




        }

        private void UnLock()
        {
            try
            {
                // IsLocked is cleared before InitalizeGridLook runs, otherwise that method would
                // call Lock again.
                vgManager.IsLocked = false;
                dgData.ReadOnly = false;
                applyPerformed = false;
                // InitalizeGridLook runs afterwards and disables Apply again, so after unlocking
                // Apply stays disabled until a value changes.
                buttonApply.Enabled = true;
                this.dgData.ForeColor = SystemColors.ControlText;
                DisableButtonAndCheckboxCells(true);
                InitalizeGridLook();
                this.buttonLock.BackgroundImage = Revit.Extentions.Properties.Resources.UnLockIcon24x30;

            }
            catch
            {
            }
        }

        /// <summary>
        /// True enables the cells and false disables them. Button cells use their Enabled flag,
        /// while check box cells use ReadOnly.
        /// </summary>
        public void DisableButtonAndCheckboxCells(bool enable)
        {
            try
            {
                foreach (DataGridViewRow row in this.dgData.Rows)
                {
                    if (row.Cells["Value"] is DataGridViewDisableButtonCell)
                    {
                        var cL = row.Cells["Value"] as DataGridViewDisableButtonCell;
                        cL.Enabled = enable;
                    }
                    else if (row.Cells["Value"] is DataGridViewDisabledCheckBoxCell)
                    {
                        var cL = row.Cells["Value"] as DataGridViewDisabledCheckBoxCell;
                        cL.ReadOnly = !enable;
                    }
                }
            }
            catch
            {

            }
        }

        private void buttonLock_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The tooltip names the action that a click will perform, which is the opposite of
                // the current lock state.
                if (this.vgManager.IsLocked)
                {
                    toolTip.SetToolTip(sender as Control, Ac.Mui.Localization.GetString("globalCaptionUnLockPlacementPar"));
                }
                else
                {
                    toolTip.SetToolTip(sender as Control, Ac.Mui.Localization.GetString("globalCaptionLockPlacementPar"));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Leaves only OK and Cancel visible, for callers that use the form as a plain parameter
        /// dialog.
        /// </summary>
        public void HideButtons()
        {
            buttonLock.Visible = false;
            buttonAdjustView.Visible = false;
            buttonApply.Visible = false;
        }

        private void dgData_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (ExternalCellClickEventHandler != null)
                {
                    ExternalCellClickEventHandler(sender, e);
                }
                else
                {
                    // Uses the current cell's row, not the clicked column, so a click on any cell
                    // of a data set row opens the selection dialog.
                    var rp  = dgData.CurrentCell.OwningRow.Cells["RuleParameter"].Value as RuleParameter;
                    if (rp != null)
                    {
                        if (rp.DataSource != null && rp.DataSource.DataSourceType == DataSourceDataType.DataSet)
                        {
                            // The dialog edits the data set passed by ref, showing only the
                            // FamilyTypeName column under a "Material" header, and writes the
                            // picks into the Selected_TableName table.
                            var frm = new BelveTra.Revit.Extentions.Common.Controls.SelectForm(ref rp.DataSource.DataSet, rp.DataSource.DataTableName, RuleParameterSet.Selected_TableName);
                            frm.VisibleColumns = new string[]{"FamilyTypeName"};                           
                            frm.VisibleColumnsHeaders = new string[] { "Material" };
                            frm.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                            frm.HidePanelMove();
                            DialogResult dr = frm.ShowDialog();
                            if (dr == DialogResult.OK)
                            {
                                // On OK the value list is rebuilt from every selected row's
                                // display column, joined into ValueString and shown in the Value
                                // cell.
                                rp.DataSource.ValueStrings = new List<string>();
                                foreach (DataRow row in rp.DataSource.DataSet.Tables[RuleParameterSet.Selected_TableName].Rows)
                                {
                                    rp.DataSource.ValueStrings.Add(row[rp.DataSource.DisplayName].ToString());
                                }

                                rp.ValueString = rp.DataSource.ValueStrings_ToString();
                                dgData.CurrentCell.OwningRow.Cells["Value"].Value = rp.ValueString;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
