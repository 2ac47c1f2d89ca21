/*
 * Shows a set of rule parameters as an editable two-column grid of captions and values inside a
 * captioned group box, with an optional group picture on the left and an element-type preview on
 * the right. Init binds the set's table and sizes the three panes, and SetData then swaps in check
 * box, pick list or data-set cells row by row. After that, selection and value changes redraw the
 * preview, and clicks open picker dialogs. GetRuleParameterSet writes the grid values back into
 * the same parameter objects. Owners can replace or extend behaviour through the three public
 * handler fields.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Shows one rule parameter set as a captioned grid with an optional group picture and type
    /// preview. Call Init, then SetData, then read values back with GetRuleParameterSet.
    /// </summary>
    public class RuleParameterSetControl : UserControl
    {
        /// <summary>
        /// Optional hooks set by the owner. The image hook replaces the built-in picker, while the
        /// validation and preview hooks are only forwarded to and have no default action.
        /// </summary>
        public DataGridViewCellValidatingEventHandler ExternalCellValidating;
        public EventHandler ExternalGroupImageDoubleClick;
        public EventHandler ExternalVisualizationDoubleClick;

        /// <summary>
        /// The set shown by the grid; every handler reads it, so Init must run before any grid or
        /// picture event.
        /// </summary>
        public RuleParameterSet _parameterSet;
        /// <summary>
        /// Passed to the picture picker dialog as its show-text option.
        /// </summary>
        public bool _showText = false;
        /// <summary>
        /// Stays false from construction until SetData finishes.
        /// </summary>
        protected bool _isLoaded = false;
        /// <summary>
        /// Table bound to the grid, built by Init from the parameter set.
        /// </summary>
        DataTable _data;

        /// <summary>
        /// Exposed so owners can reach the child controls directly.
        /// </summary>
        public PictureBox pictureBoxVisualization;
        public PictureBox pictureBoxGroupImage;
        public DataGridView dataGrid;
        private GroupBox groupBoxData;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;

        /// <summary>
        /// Designer container released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public RuleParameterSetControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the set and lays out the panes. The set's table must have Name, RuleParameter,
        /// Caption and Value columns, or the column lookups below fail. Each hidden picture box
        /// hands its width to the grid, so with no resource and no preview size the grid grows by
        /// 85 + 85 = 170 from the designer widths.
        /// </summary>
        public void Init(RuleParameterSet parameterSet)
        {
            _parameterSet = parameterSet;

            groupBoxData.Text = parameterSet.Caption;
            _data = _parameterSet.ToDataTable(null);

            // Clearing the source first makes the grid drop the previous set's columns and rebuild
            // them from the new table.
            dataGrid.DataSource = null;
            dataGrid.DataSource = _data;

            // These columns stay in the table but are hidden. The RuleParameter column carries the
            // parameter object that the click, preview and refresh code read back from each row.
            dataGrid.Columns["Name"].Visible = false;
            dataGrid.Columns["Name"].ReadOnly = true;
            dataGrid.Columns["RuleParameter"].Visible = false;
            dataGrid.Columns["RuleParameter"].ReadOnly = true;

            dataGrid.Columns["Caption"].ReadOnly = true;
            dataGrid.Columns["Value"].ReadOnly = false;
            dataGrid.ColumnHeadersVisible = false;
            dataGrid.RowHeadersVisible = false;

            // A width of 10 or less counts as unset, and the designer width is kept.
            if (_parameterSet.CaptionWidth > 10)
                dataGrid.Columns["Caption"].Width = _parameterSet.CaptionWidth;

            if (_parameterSet.ValueWidth > 10)
                dataGrid.Columns["Value"].Width = _parameterSet.ValueWidth;

            if (_parameterSet.Resource == null)
            {
                // The grid takes over the space of the hidden image box so the row keeps its total
                // width.
                dataGrid.Width += pictureBoxGroupImage.Width;
                pictureBoxGroupImage.Visible = false;
            }
            else
                pictureBoxGroupImage.Image = _parameterSet.Resource.GetImageDefault();

            if (_parameterSet.VisualisationSize == null)
            {
                dataGrid.Width += pictureBoxVisualization.Width;
                pictureBoxVisualization.Visible = false;
            }
            else
            {
                pictureBoxVisualization.Visible = true;

                // The old size is read before resizing, because the grid adjustment below needs
                // the difference.
                int w_original = pictureBoxVisualization.Width;
                int h_original = pictureBoxVisualization.Height;

                pictureBoxVisualization.Size = new System.Drawing.Size(_parameterSet.VisualisationSize.Width, _parameterSet.VisualisationSize.Height);
                // The grid absorbs the change in preview width. For example, going from 85 to 120
                // wide shrinks the grid by 35.
                dataGrid.Width += (w_original - pictureBoxVisualization.Width);
            }
        }

        /// <summary>
        /// Opens the picture picker for the set's resource and stores the picked image key. With no
        /// external handler, Resource must be non-null here, since its members are read without a
        /// check.
        /// </summary>
        public void PictureBoxGroupImage_DoubleClick(object sender, EventArgs e)
        {
            // A subscribed handler replaces the built-in picture picker entirely.
            if (ExternalGroupImageDoubleClick != null)
                ExternalGroupImageDoubleClick.Invoke(sender, e);
            else
            {
                // The set supplies the display order for the pictures in the dialog.
                List<string> sort = _parameterSet.GetPictureSort();
                FormShowImages form = new FormShowImages(_parameterSet.Resource.Resource,
                    pictureBoxGroupImage.Size, _parameterSet.Resource.Value, _showText,
                    sort);
                // The dialog takes its title from the hosting form, so the control is expected to
                // sit on a form.
                form.Text = this.FindForm().Text;

                // Fixed dialog size in pixels, applied before the dialog is shown.
                form.Width = 552;
                form.Height = 434;

                form.ShowDialog();

                if (form.DialogResult == DialogResult.OK)
                {
                    // An OK result is expected to come with one selected picture, and its key
                    // becomes the stored value.
                    _parameterSet.Resource.Value = form.ListViewImages.SelectedItems[0].ImageKey;
                    pictureBoxGroupImage.Image = form.GetImage();
                }
            }
        }

        /// <summary>
        /// Fits each row's value cell to its parameter. It must follow Init, and rows must line up
        /// one-to-one with RuleParameters, since rows are reached by index.
        /// </summary>
        public void SetData()
        {
            if (dataGrid.Rows.Count > 0)
            {
                // Puts focus on the first value cell. Any failure to do so is ignored.
                try { dataGrid.CurrentCell = dataGrid.Rows[0].Cells["Value"]; } catch { }
            }

            // Row i is taken to belong to parameter i, so the table must keep the parameter order.
            for (int i = 0; i <= _parameterSet.RuleParameters.Count - 1; i++)
            {
                RuleParameter parameter = _parameterSet.RuleParameters[i];

                // Hidden parameters keep their row and value, so they are still read back by
                // RefreshParameterSet.
                if (parameter.Hidden)
                    dataGrid.Rows[i].Visible = false;

                // Boolean parameters get a check box cell in place of the bound text cell. The
                // branches are exclusive, so a boolean with key values still gets only the check
                // box.
                if (parameter.DataType != null && parameter.DataType.Equals(typeof(bool)))
                {
                    dataGrid.Rows[i].Cells["Value"] = new DataGridViewCheckBoxCell();
                }
                else if (parameter.KeyValues != null && parameter.KeyValues.Count > 0)
                {
                    DataGridViewCell cellValue = dataGrid.Rows[i].Cells["Value"];
                    // The cell is passed by reference because the call may replace it with a new
                    // cell, which is then put back into the row.
                    parameter.SetDataSource(ref cellValue);
                    dataGrid.Rows[i].Cells["Value"] = cellValue;
                }
                else if (parameter.DataSource != null)
                {
                    if (parameter.DataSource.DataSourceType == DataSourceDataType.DataSet)
                    {
                        DataGridViewCell cellValue = dataGrid.Rows[i].Cells["Value"];
                        parameter.SetDataSource2(ref cellValue);
                    }
                    else
                    {
                        // With no pipe types to list, the cell shows a grey read-only message
                        // instead of an empty pick list.
                        if (parameter.Name == "SprinklerPipeType" && parameter.DataSource.DataTable.Rows.Count == 0)
                        {
                            // The text comes from the localization resources under that key.
                            dataGrid.Rows[i].Cells["Value"].Value = Ac.Mui.Localization.GetString("labelNoSprinklerPipeTypesWithTee");
                            dataGrid.Rows[i].Cells["Value"].Style.BackColor = System.Drawing.Color.Gray;
                            dataGrid.Rows[i].Cells["Value"].ReadOnly = true;
                        }
                        else
                        {
                            DataGridViewCell cellValue = dataGrid.Rows[i].Cells["Value"];
                            parameter.SetDataSource1(ref cellValue);
                            dataGrid.Rows[i].Cells["Value"] = cellValue;

                            try
                            {
                                // The value matching the stored display name wins. An empty cell
                                // falls back to the first row of the list. An empty list throws
                                // here, and the catch leaves the cell as it is.
                                string s = parameter.DataSource.GetValueByDisplayName();
                                if (!String.IsNullOrEmpty(s))
                                    dataGrid.Rows[i].Cells["Value"].Value = s;
                                else if (dataGrid.Rows[i].Cells["Value"].Value is DBNull)
                                    dataGrid.Rows[i].Cells["Value"].Value = parameter.DataSource.DataTable.DefaultView[0][parameter.DataSource.ValueName];

                            }
                            catch { }
                        }
                    }
                }
            }
            // This is set only after setup, so cell changes made while filling the grid are not
            // passed to the external validator.
            _isLoaded = true;
        }

        private void pictureBoxGroupImage_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the shared combo box click helper for every click, then for data-set parameters
        /// opens a multi-select dialog. Any exception, including a missing current cell, is
        /// swallowed.
        /// </summary>
        private void dataGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                BelveTra.Utilities.DgvUtils.DataGridViewComboBox_CellClick(sender, e);

                // Rows whose RuleParameter cell holds no RuleParameter end the handler here.
                RuleParameter uir = dataGrid.CurrentCell.OwningRow.Cells["RuleParameter"].Value as RuleParameter;
                if (uir == null)
                    return;

                if (uir.DataSource != null && uir.DataSource.DataSourceType == DataSourceDataType.DataSet)
                {
                    // Data-set sources open a multi-select dialog. The chosen rows end up in the
                    // Selected_TableName table of the same data set.
                    SelectForm form = new SelectForm(ref uir.DataSource.DataSet, uir.DataSource.DataTableName, RuleParameterSet.Selected_TableName);
                    // Only the family type name column is shown, under the header Material.
                    form.VisibleColumns = new string[] { "FamilyTypeName" };
                    form.VisibleColumnsHeaders = new string[] { "Material" };
                    form.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    DialogResult r = form.ShowDialog();
                    if (r == DialogResult.OK)
                    {
                        // The list is rebuilt from scratch, so the previous selection is replaced,
                        // not extended.
                        uir.DataSource.ValueStrings = new List<string>();
                        foreach (DataRow row in uir.DataSource.DataSet.Tables[RuleParameterSet.Selected_TableName].Rows)
                        {
                            // Each selected row contributes its display-name column, in table
                            // order.
                            uir.DataSource.ValueStrings.Add(row[uir.DataSource.DisplayName].ToString());
                        }

                        // The joined string is stored on the parameter and shown in the cell, so
                        // the grid and the parameter agree.
                        uir.ValueString = uir.DataSource.ValueStrings_ToString();
                        dataGrid.CurrentCell.OwningRow.Cells["Value"].Value = uir.ValueString;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Forwards validation to the owner's handler, if one is attached.
        /// </summary>
        private void dataGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Until SetData has run, validation events are dropped.
            if (_isLoaded)
            {
                if (ExternalCellValidating != null)
                    ExternalCellValidating.Invoke(sender, e);
            }

        }

        /// <summary>
        /// Having a handler attached stops the grid from showing its default error dialog. Bad
        /// values are dropped without notice.
        /// </summary>
        private void dataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Moving to another row can change which parameter's type is previewed.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, EventArgs e)
        {
            RefreshVisualisation();
        }

        /// <summary>
        /// Looks up the current row's parameter, turns the cell text into an object through the
        /// parameter, and shows that element type's preview image at the set's size. It does
        /// nothing when no preview size is set or the value is not an ElementType. Failures keep
        /// the old image.
        /// </summary>
        private void RefreshVisualisation()
        {
            try
            {
                if (_parameterSet.VisualisationSize != null)
                {
                    RuleParameter rp = dataGrid.CurrentCell.OwningRow.Cells["RuleParameter"].Value as RuleParameter;
                    if (rp != null)
                    {
                        // A null cell value throws here. The catch then leaves the previous
                        // preview in place.
                        ElementType tm = rp.GetValueObject(dataGrid.CurrentCell.OwningRow.Cells["Value"].Value.ToString()) as ElementType;
                        if (tm != null)
                        {
                            System.Drawing.Size s = _parameterSet.GetSize();
                            // Revit renders the type preview as a bitmap of the requested size.
                            Bitmap image = tm.GetPreviewImage(s);
                            pictureBoxVisualization.Image = image;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Fires on every edit keystroke as well as on check box and list changes.
        /// </summary>
        private void dataGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            try
            {
                // Committing at once makes check box and pick list changes raise CellValueChanged
                // immediately, rather than when the cell loses focus.
                if (dataGrid.IsCurrentCellDirty) dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            catch { }
        }

        /// <summary>
        /// Values committed early by the dirty-state handler arrive here and redraw the preview.
        /// </summary>
        private void dataGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            RefreshVisualisation();
        }

        /// <summary>
        /// Without an owner handler, a double click on the preview does nothing.
        /// </summary>
        private void pictureBoxVisualization_DoubleClick(object sender, EventArgs e)
        {
            if (ExternalVisualizationDoubleClick != null)
                ExternalVisualizationDoubleClick.Invoke(sender, e);
        }

        /// <summary>
        /// Copies grid values back into the set's parameters. The document is used only for unit
        /// conversion.
        /// </summary>
        public void RefreshParameterSet(Document doc)
        {
            try
            {
                DataGridView dg = dataGrid;

                for (int i = 0; i < _parameterSet.RuleParameters.Count; i++)
                {
                    RuleParameter rp = _parameterSet.RuleParameters[i];
                    // If the grid has fewer rows than parameters, this throws and the outer catch
                    // ends the loop, keeping the updates already made.
                    DataGridViewRow rw = dg.Rows[i];
                    RuleParameter rp2 = rw.Cells["RuleParameter"].Value as RuleParameter;

                    // The name check skips rows whose parameter does not match the list position.
                    if (rp2 != null && rp2.Name == rp.Name)
                    {
                        // A DBNull or null cell becomes an empty string here.
                        rp.ValueString = Convert.ToString(rw.Cells["Value"].Value);

                        double val1;
                        // Parsing uses the current culture, so the decimal separator must match
                        // the user's locale.
                        if (MyUnit.IsValidUnitType(rp.UnitType) && double.TryParse(rp.ValueString, out val1))
                        {
                            // A non-numeric value skips this block, and ValueDouble keeps its
                            // earlier value.
                            double val2 = val1;

                            // If unit conversion fails, the entered number is stored unconverted.
                            try
                            {
                                // Converts from display units into Revit's internal units for the
                                // parameter's unit type.
                                val2 = MyUnit.CovertToAPI(val1, doc, rp.UnitType);
                            }
                            catch { }

                            rp.ValueDouble = val2;
                        }

                        if (rp.DataSource != null)
                            rp.DataSource.SelectedDisplayName = rw.Cells["Value"].FormattedValue.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Returns the live set after copying the grid values into it, so callers and the control
        /// share the same objects.
        /// </summary>
        public RuleParameterSet GetRuleParameterSet(Autodesk.Revit.DB.Document document)
        {
            try
            {
                // The set returned is the same instance the control holds, updated in place with
                // the grid values.
                RefreshParameterSet(document);
                return _parameterSet;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Standard designer disposal of the component container before the base control.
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
        /// Builds a group box holding a three-column table: group picture, grid and preview. The
        /// outer columns size to their controls and the grid takes the remaining width. Both
        /// picture boxes start at 85 by 123, the widths Init adds to or subtracts from the grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxData = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBoxGroupImage = new System.Windows.Forms.PictureBox();
            this.dataGrid = new System.Windows.Forms.DataGridView();
            this.pictureBoxVisualization = new System.Windows.Forms.PictureBox();
            this.groupBoxData.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGroupImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxVisualization)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxData
            // 
            this.groupBoxData.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxData.Location = new System.Drawing.Point(0, 0);
            this.groupBoxData.Name = "groupBoxData";
            this.groupBoxData.Size = new System.Drawing.Size(537, 155);
            this.groupBoxData.TabIndex = 0;
            this.groupBoxData.TabStop = false;
            this.groupBoxData.Text = "groupBox1";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(531, 136);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.pictureBoxGroupImage, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.dataGrid, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.pictureBoxVisualization, 2, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(525, 130);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // pictureBoxGroupImage
            // 
            this.pictureBoxGroupImage.BackColor = System.Drawing.Color.White;
            this.pictureBoxGroupImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxGroupImage.Image = BelveTra.Revit.Extentions.Properties.Resources._Blank128;
            this.pictureBoxGroupImage.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxGroupImage.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxGroupImage.Name = "pictureBoxGroupImage";
            this.pictureBoxGroupImage.Size = new System.Drawing.Size(85, 123);
            this.pictureBoxGroupImage.TabIndex = 7;
            this.pictureBoxGroupImage.TabStop = false;
            this.pictureBoxGroupImage.Click += new System.EventHandler(this.pictureBoxGroupImage_Click);
            this.pictureBoxGroupImage.DoubleClick += new System.EventHandler(this.PictureBoxGroupImage_DoubleClick);
            // 
            // dataGrid
            // 
            this.dataGrid.AllowUserToAddRows = false;
            this.dataGrid.AllowUserToDeleteRows = false;
            this.dataGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid.Location = new System.Drawing.Point(88, 0);
            this.dataGrid.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.Size = new System.Drawing.Size(349, 127);
            this.dataGrid.TabIndex = 2;
            this.dataGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellClick);
            this.dataGrid.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGrid_CellValidating);
            this.dataGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGrid_CellValueChanged);
            this.dataGrid.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGrid_CurrentCellDirtyStateChanged);
            this.dataGrid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGrid_DataError);
            this.dataGrid.SelectionChanged += new System.EventHandler(this.dataGrid_SelectionChanged);
            // 
            // pictureBoxVisualization
            // 
            this.pictureBoxVisualization.BackColor = System.Drawing.Color.White;
            this.pictureBoxVisualization.Image = BelveTra.Revit.Extentions.Properties.Resources._Blank128;
            this.pictureBoxVisualization.Location = new System.Drawing.Point(440, 0);
            this.pictureBoxVisualization.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxVisualization.Name = "pictureBoxVisualization";
            this.pictureBoxVisualization.Size = new System.Drawing.Size(85, 123);
            this.pictureBoxVisualization.TabIndex = 6;
            this.pictureBoxVisualization.TabStop = false;
            this.pictureBoxVisualization.Visible = false;
            this.pictureBoxVisualization.DoubleClick += new System.EventHandler(this.pictureBoxVisualization_DoubleClick);
            // 
            // RuleParameterSetControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxData);
            this.Name = "RuleParameterSetControl";
            this.Size = new System.Drawing.Size(537, 155);
            this.groupBoxData.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGroupImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxVisualization)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
