/*
 * Shows one RuleParameterSet as an editable name/value grid, with an optional group picture on the
 * left and an optional element-type preview on the right. Init must run first: it binds the table
 * built from the set, hides the helper columns and hands the width of any hidden picture box to
 * the grid. SetData runs next and swaps each Value cell for a checkbox or combo cell. When it ends
 * it sets _isLoaded, and from then on cell validation is passed to ExternalCellValidating.
 * Selection changes and committed value changes both redraw the preview from the current row's
 * RuleParameter.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    public class RuleParameterSetControl1 : UserControl
    {
        #region Logic
        /// <summary>
        /// Outside validation hook; dataGrid_CellValidating calls it only after SetData has
        /// finished, so validation fired while cells are bound or replaced never reaches it.
        /// </summary>
        public DataGridViewCellValidatingEventHandler ExternalCellValidating;
        /// <summary>
        /// Raised on a double-click of the visualization picture; the control itself does nothing
        /// else with that gesture.
        /// </summary>
        public EventHandler ExternalVisualizationDoubleClick;
        /// <summary>
        /// Becomes true only at the end of SetData and gates the forwarding of
        /// ExternalCellValidating.
        /// </summary>
        protected bool _isLoaded = false;
        private RuleParameterSet _parameterSet;
        private DataTable _data;
        /// <summary>
        /// Passed unchanged to FormShowImages; nothing in this class sets it to true.
        /// </summary>
        protected bool _showText = false;
        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelParameterSet;
        internal System.Windows.Forms.PictureBox pictureBoxGroupImage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        public System.Windows.Forms.DataGridView dataGrid;
        private System.Windows.Forms.GroupBox groupBoxData;
        internal System.Windows.Forms.PictureBox pictureBoxVisualization;
        private System.ComponentModel.IContainer components = null;

        public RuleParameterSetControl1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before SetData and before any grid event reaches a handler that reads
        /// _parameterSet.
        /// </summary>
        internal void Init(RuleParameterSet parameterSet)
        {
            _parameterSet = parameterSet;

            groupBoxData.Text = parameterSet.Caption;

            // The lines below index the columns Name, RuleParameter, Caption and Value by name, so
            // the table built here has to contain all four.
            _data = _parameterSet.ToDataTable(null);

            dataGrid.DataSource = _data;

            dataGrid.Columns["Name"].Visible = false;
            dataGrid.Columns["Name"].ReadOnly = true;
            dataGrid.Columns["RuleParameter"].Visible = false;
            dataGrid.Columns["RuleParameter"].ReadOnly = true;
            dataGrid.Columns["Caption"].ReadOnly = true;
            dataGrid.Columns["Value"].ReadOnly = false;

            dataGrid.ColumnHeadersVisible = false;
            dataGrid.RowHeadersVisible = false;

            // A width of 10 or less counts as unset and keeps the current column width; a
            // CaptionWidth of 150 sets the Caption column to 150.
            if (_parameterSet.CaptionWidth > 10)
            {
                dataGrid.Columns["Caption"].Width = _parameterSet.CaptionWidth;
            }
            if (_parameterSet.ValueWidth > 10)
            {
                dataGrid.Columns["Value"].Width = _parameterSet.ValueWidth;
            }

            // With no group image the grid takes over the picture's width: with the designer's 85,
            // a 349-wide grid becomes 434.
            if (_parameterSet.Resource == null)
            {
                dataGrid.Width = dataGrid.Width + pictureBoxGroupImage.Width;
                pictureBoxGroupImage.Visible = false;
            }
            else
            {
                pictureBoxGroupImage.Image = _parameterSet.Resource.GetImageDefault();
            }

            if (_parameterSet.VisualisationSize == null)
            {
                dataGrid.Width = dataGrid.Width + pictureBoxVisualization.Width;
                pictureBoxVisualization.Visible = false;
            }
            else
            {
                pictureBoxVisualization.Visible = true;

                // The old width is kept so the grid changes by the difference: going from 85 to a
                // 200-wide preview changes the grid width by 85 - 200 = -115.
                int w = pictureBoxVisualization.Width;
                pictureBoxVisualization.Size = new Size(_parameterSet.VisualisationSize.Width, _parameterSet.VisualisationSize.Height);
                dataGrid.Width = dataGrid.Width + (w - pictureBoxVisualization.Width);
            }
        }

        private void PictureBoxGroupImage_DoubleClick(object sender, EventArgs e)
        {
            List<string> sortByName = _parameterSet.GetPictureSort();


            FormShowImages f = new FormShowImages(_parameterSet.Resource.Resource, pictureBoxGroupImage.Size, _parameterSet.Resource.Value, _showText, sortByName);
            f.Text = this.FindForm().Text;
            f.Width = 552;
            f.Height = 434;
            f.ShowDialog();
            // Only an OK result is taken: the first selected item's ImageKey becomes the resource
            // value, and the dialog's image replaces the one shown here.
            if (f.DialogResult == DialogResult.OK)
            {
                _parameterSet.Resource.Value = f.ListViewImages.SelectedItems[0].ImageKey;
                pictureBoxGroupImage.Image = f.GetImage();
            }
        }

        /// <summary>
        /// Grid row i is treated as RuleParameters[i], so the table rows must keep the order of the
        /// parameter list and the grid must not be re-sorted before this runs.
        /// </summary>
        public void SetData()
        {
            if (dataGrid.Rows.Count > 0)
            {
                // Any failure while moving the current cell is swallowed, so the cell replacement
                // below still runs.
                try
                {
                    dataGrid.CurrentCell = dataGrid.Rows[0].Cells["Value"];
                }
                catch
                {
                }
            }

            for (int i = 0; i <= _parameterSet.RuleParameters.Count - 1; i++)
            {
                // Boolean parameters get a checkbox cell; when both KeyValues and DataSource are
                // set, KeyValues wins.
                if (_parameterSet.RuleParameters[i].DataType.Equals(typeof(Boolean)))
                {
                    dataGrid.Rows[i].Cells["Value"] = new DataGridViewCheckBoxCell();
                }
                else
                {
                    if (_parameterSet.RuleParameters[i].KeyValues != null && _parameterSet.RuleParameters[i].KeyValues.Count > 0)
                    {
                        //adding new combo box
                        DataGridViewCell c = dataGrid.Rows[i].Cells["Value"];
                        // The cell is passed by ref, so SetDataSource may hand back a different
                        // cell object; the next line puts that object back into the row.
                        _parameterSet.RuleParameters[i].SetDataSource(ref c);
                        dataGrid.Rows[i].Cells["Value"] = c;
                    }
                    else if (_parameterSet.RuleParameters[i].DataSource != null)
                    {
                        //adding new combo box
                        DataGridViewCell c = dataGrid.Rows[i].Cells["Value"];
                        _parameterSet.RuleParameters[i].SetDataSource1(ref c);
                        dataGrid.Rows[i].Cells["Value"] = c;

                        // A non-empty display-name lookup fills the cell first; only if it is
                        // empty and the cell still holds DBNull does the first row of the source's
                        // default view (ValueName column) become the value. Any exception, such as
                        // an empty view, leaves the cell as it is.
                        try
                        {
                            string text = _parameterSet.RuleParameters[i].DataSource.GetValueByDisplayName();
                            if (!string.IsNullOrEmpty(text))
                            {
                                dataGrid.Rows[i].Cells["Value"].Value = text;
                            }
                            else if (dataGrid.Rows[i].Cells["Value"].Value is System.DBNull)
                            {
                                dataGrid.Rows[i].Cells["Value"].Value = _parameterSet.RuleParameters[i].DataSource.DataTable.DefaultView[0]
                                    [_parameterSet.RuleParameters[i].DataSource.ValueName];
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            _isLoaded = true;
        }

        private void pictureBoxGroupImage_Click(object sender, EventArgs e)
        {
        }

        private void dataGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            DgvUtils.DataGridViewComboBox_CellClick(sender, e);
        }

        private void dataGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (_isLoaded)
            {
                if (ExternalCellValidating != null)
                {
                    ExternalCellValidating(sender, e);
                }
            }
        }

        /// <summary>
        /// Handling DataError with an empty body stops DataGridView from showing its default error
        /// dialog for values the cell cannot accept.
        /// </summary>
        private void dataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        private void dataGrid_SelectionChanged(object sender, EventArgs e)
        {
            RefreshVisualisation();
        }

        /// <summary>
        /// Reads the hidden RuleParameter column of the current row and turns the Value text into
        /// an object through GetValueObject. Only an ElementType result replaces the preview, drawn
        /// at the set's GetSize; any other result leaves the old image. Exceptions, such as a
        /// missing current cell or a null Value, are swallowed.
        /// </summary>
        private void RefreshVisualisation()
        {
            try
            {
                if (_parameterSet.VisualisationSize != null)
                {
                    RuleParameter ruleParameter = dataGrid.CurrentCell.OwningRow.Cells["RuleParameter"].Value as RuleParameter;
                    if (ruleParameter != null)
                    {
                        ElementType o = ruleParameter.GetValueObject(dataGrid.CurrentCell.OwningRow.Cells["Value"].Value.ToString()) as ElementType;

                        if (o != null)
                        {
                            var size = _parameterSet.GetSize();
                            Bitmap bitmap = o.GetPreviewImage(size);
                            pictureBoxVisualization.Image = bitmap;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void dataGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (dataGrid.IsCurrentCellDirty)
                {
                    // Committing as soon as the cell turns dirty makes checkbox and combo edits
                    // take effect at once, which raises CellValueChanged and so refreshes the
                    // preview without leaving the cell.
                    dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit); //here is the mighty trick
                }
            }
            catch
            {
            }
        }

        private void dataGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            RefreshVisualisation();
        }

        /// <summary>
        /// Used only for forwarding; with no outside handler the double-click has no effect.
        /// </summary>
        private void pictureBoxVisualization_DoubleClick(object sender, EventArgs e)
        {
            if (ExternalVisualizationDoubleClick != null)
            {
                ExternalVisualizationDoubleClick(sender, e);
            }
        }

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
            this.tableLayoutPanelParameterSet = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBoxGroupImage = new System.Windows.Forms.PictureBox();
            this.dataGrid = new System.Windows.Forms.DataGridView();
            this.pictureBoxVisualization = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxData = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelParameterSet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGroupImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxVisualization)).BeginInit();
            this.tableLayoutPanelMain.SuspendLayout();
            this.groupBoxData.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelParameterSet
            // 
            this.tableLayoutPanelParameterSet.ColumnCount = 3;
            this.tableLayoutPanelParameterSet.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelParameterSet.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelParameterSet.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelParameterSet.Controls.Add(this.pictureBoxGroupImage, 0, 0);
            this.tableLayoutPanelParameterSet.Controls.Add(this.dataGrid, 1, 0);
            this.tableLayoutPanelParameterSet.Controls.Add(this.pictureBoxVisualization, 2, 0);
            this.tableLayoutPanelParameterSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelParameterSet.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelParameterSet.Name = "tableLayoutPanelParameterSet";
            this.tableLayoutPanelParameterSet.RowCount = 1;
            this.tableLayoutPanelParameterSet.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelParameterSet.Size = new System.Drawing.Size(525, 183);
            this.tableLayoutPanelParameterSet.TabIndex = 0;
            // 
            // pictureBoxGroupImage
            // 
            this.pictureBoxGroupImage.BackColor = System.Drawing.Color.White;
            this.pictureBoxGroupImage.Image = global::BelveTra.Revit.Extentions.Properties.Resources._Blank128;
            this.pictureBoxGroupImage.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxGroupImage.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxGroupImage.Name = "pictureBoxGroupImage";
            this.pictureBoxGroupImage.Size = new System.Drawing.Size(85, 123);
            this.pictureBoxGroupImage.TabIndex = 3;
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
            this.dataGrid.Location = new System.Drawing.Point(88, 3);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.Size = new System.Drawing.Size(349, 177);
            this.dataGrid.TabIndex = 4;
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
            this.pictureBoxVisualization.Image = global::BelveTra.Revit.Extentions.Properties.Resources._Blank128;
            this.pictureBoxVisualization.Location = new System.Drawing.Point(440, 0);
            this.pictureBoxVisualization.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxVisualization.Name = "pictureBoxVisualization";
            this.pictureBoxVisualization.Size = new System.Drawing.Size(85, 123);
            this.pictureBoxVisualization.TabIndex = 5;
            this.pictureBoxVisualization.TabStop = false;
            this.pictureBoxVisualization.Visible = false;
            this.pictureBoxVisualization.DoubleClick += new System.EventHandler(this.pictureBoxVisualization_DoubleClick);
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelParameterSet, 0, 0);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 1;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 176F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 176F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(531, 189);
            this.tableLayoutPanelMain.TabIndex = 0;
            // 
            // groupBoxData
            // 
            this.groupBoxData.Controls.Add(this.tableLayoutPanelMain);
            this.groupBoxData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxData.Location = new System.Drawing.Point(0, 0);
            this.groupBoxData.Name = "groupBoxData";
            this.groupBoxData.Size = new System.Drawing.Size(537, 208);
            this.groupBoxData.TabIndex = 1;
            this.groupBoxData.TabStop = false;
            this.groupBoxData.Text = "groupBoxData";
            // 
            // RuleParameterSetControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.groupBoxData);
            this.Name = "RuleParameterSetControl";
            this.Size = new System.Drawing.Size(537, 208);
            this.tableLayoutPanelParameterSet.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGroupImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxVisualization)).EndInit();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.groupBoxData.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
