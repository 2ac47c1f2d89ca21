namespace BelveTra.Revit.Extentions.VB
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class ConfigureRulesForm : System.Windows.Forms.Form, BelveTra.Revit.Extentions.Utilities.IF1Help
    {
        private System.ComponentModel.IContainer components;

        [System.Diagnostics.DebuggerNonUserCode()]    protected override void Dispose(bool disposing) {
            try {
                if (disposing && components != null) {
                    components.Dispose();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonLoadDefault = new System.Windows.Forms.Button();
            this.TableLayoutPanelBottomControls = new System.Windows.Forms.TableLayoutPanel();
            this.buttonLoadFromFile = new System.Windows.Forms.Button();
            this.buttonSaveFile = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.ucConfigureRules = new BelveTra.Revit.Extentions.VB.ConfigureRulesControl();
            this.TableLayoutPanelMainControls = new System.Windows.Forms.TableLayoutPanel();
            this.TableLayoutPanelBottomControls.SuspendLayout();
            this.TableLayoutPanelMainControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.AutoSize = true;
            this.buttonClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonClose.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonClose.Location = new System.Drawing.Point(328, 3);
            this.buttonClose.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(70, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Cancel";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // buttonSave
            // 
            this.buttonSave.AutoSize = true;
            this.buttonSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonSave.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonSave.Location = new System.Drawing.Point(252, 3);
            this.buttonSave.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(70, 23);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            // 
            // buttonLoadDefault
            // 
            this.buttonLoadDefault.AutoSize = true;
            this.buttonLoadDefault.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonLoadDefault.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonLoadDefault.Location = new System.Drawing.Point(3, 3);
            this.buttonLoadDefault.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonLoadDefault.Name = "buttonLoadDefault";
            this.buttonLoadDefault.Size = new System.Drawing.Size(78, 23);
            this.buttonLoadDefault.TabIndex = 1;
            this.buttonLoadDefault.Text = "Load Default";
            this.buttonLoadDefault.UseVisualStyleBackColor = true;
            // 
            // TableLayoutPanelBottomControls
            // 
            this.TableLayoutPanelBottomControls.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.TableLayoutPanelBottomControls.AutoSize = true;
            this.TableLayoutPanelBottomControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.TableLayoutPanelBottomControls.ColumnCount = 5;
            this.TableLayoutPanelBottomControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanelBottomControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanelBottomControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanelBottomControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanelBottomControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.TableLayoutPanelBottomControls.Controls.Add(this.buttonClose, 4, 0);
            this.TableLayoutPanelBottomControls.Controls.Add(this.buttonSave, 3, 0);
            this.TableLayoutPanelBottomControls.Controls.Add(this.buttonLoadFromFile, 1, 0);
            this.TableLayoutPanelBottomControls.Controls.Add(this.buttonLoadDefault, 0, 0);
            this.TableLayoutPanelBottomControls.Controls.Add(this.buttonSaveFile, 2, 0);
            this.TableLayoutPanelBottomControls.Location = new System.Drawing.Point(360, 314);
            this.TableLayoutPanelBottomControls.Name = "TableLayoutPanelBottomControls";
            this.TableLayoutPanelBottomControls.RowCount = 1;
            this.TableLayoutPanelBottomControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayoutPanelBottomControls.Size = new System.Drawing.Size(401, 29);
            this.TableLayoutPanelBottomControls.TabIndex = 2;
            // 
            // buttonLoadFromFile
            // 
            this.buttonLoadFromFile.AutoSize = true;
            this.buttonLoadFromFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonLoadFromFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonLoadFromFile.Location = new System.Drawing.Point(87, 3);
            this.buttonLoadFromFile.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonLoadFromFile.Name = "buttonLoadFromFile";
            this.buttonLoadFromFile.Size = new System.Drawing.Size(80, 23);
            this.buttonLoadFromFile.TabIndex = 1;
            this.buttonLoadFromFile.Text = "Load from file";
            this.buttonLoadFromFile.UseVisualStyleBackColor = true;
            // 
            // buttonSaveFile
            // 
            this.buttonSaveFile.AutoSize = true;
            this.buttonSaveFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonSaveFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonSaveFile.Location = new System.Drawing.Point(173, 3);
            this.buttonSaveFile.MinimumSize = new System.Drawing.Size(70, 23);
            this.buttonSaveFile.Name = "buttonSaveFile";
            this.buttonSaveFile.Size = new System.Drawing.Size(73, 23);
            this.buttonSaveFile.TabIndex = 1;
            this.buttonSaveFile.Text = "Save to File";
            this.buttonSaveFile.UseVisualStyleBackColor = true;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "xml";
            // 
            // ucConfigureRules
            // 
            this.ucConfigureRules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucConfigureRules.Location = new System.Drawing.Point(3, 3);
            this.ucConfigureRules.Name = "ucConfigureRules";
            this.ucConfigureRules.Size = new System.Drawing.Size(758, 305);
            this.ucConfigureRules.TabIndex = 0;
            // 
            // TableLayoutPanelMainControls
            // 
            this.TableLayoutPanelMainControls.ColumnCount = 1;
            this.TableLayoutPanelMainControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayoutPanelMainControls.Controls.Add(this.ucConfigureRules, 0, 0);
            this.TableLayoutPanelMainControls.Controls.Add(this.TableLayoutPanelBottomControls, 0, 1);
            this.TableLayoutPanelMainControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayoutPanelMainControls.Location = new System.Drawing.Point(0, 0);
            this.TableLayoutPanelMainControls.Name = "TableLayoutPanelMainControls";
            this.TableLayoutPanelMainControls.RowCount = 2;
            this.TableLayoutPanelMainControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TableLayoutPanelMainControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.TableLayoutPanelMainControls.Size = new System.Drawing.Size(764, 346);
            this.TableLayoutPanelMainControls.TabIndex = 3;
            // 
            // ConfigureRulesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(764, 346);
            this.Controls.Add(this.TableLayoutPanelMainControls);
            this.Name = "ConfigureRulesForm";
            this.ShowIcon = false;
            this.Text = "ConfigureRulesForm";
            this.TableLayoutPanelBottomControls.ResumeLayout(false);
            this.TableLayoutPanelBottomControls.PerformLayout();
            this.TableLayoutPanelMainControls.ResumeLayout(false);
            this.TableLayoutPanelMainControls.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button _buttonClose;
        private System.Windows.Forms.Button _buttonSave;
        private System.Windows.Forms.Button _buttonLoadDefault;
        private System.Windows.Forms.Button _buttonLoadFromFile;
        private System.Windows.Forms.Button _buttonSaveFile;

        internal virtual ConfigureRulesControl ucConfigureRules { get; set; }
        internal virtual System.Windows.Forms.Button buttonClose
        {
            get
            {
                return _buttonClose;
            }
            set
            {
                System.EventHandler value_Click = new System.EventHandler(this.btCancel_Click);
                if (_buttonClose != null)
                {
                    _buttonClose.Click -= value_Click;
                }
                _buttonClose = value;
                if (_buttonClose != null)
                {
                    _buttonClose.Click += value_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonSave
        {
            get
            {
                return _buttonSave;
            }
            set
            {
                System.EventHandler value_Click = new System.EventHandler(this.btSave_Click);
                if (_buttonSave != null)
                {
                    _buttonSave.Click -= value_Click;
                }
                _buttonSave = value;
                if (_buttonSave != null)
                {
                    _buttonSave.Click += value_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonLoadDefault
        {
            get
            {
                return _buttonLoadDefault;
            }
            set
            {
                System.EventHandler value_Click = new System.EventHandler(this.btLoadDefault_Click);
                if (_buttonLoadDefault != null)
                {
                    _buttonLoadDefault.Click -= value_Click;
                }
                _buttonLoadDefault = value;
                if (_buttonLoadDefault != null)
                {
                    _buttonLoadDefault.Click += value_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.TableLayoutPanel TableLayoutPanelBottomControls { get; set; }
        internal virtual System.Windows.Forms.Button buttonLoadFromFile
        {
            get
            {
                return _buttonLoadFromFile;
            }
            set
            {
                System.EventHandler value_Click = new System.EventHandler(this.btLoadFile_Click);
                if (_buttonLoadFromFile != null)
                {
                    _buttonLoadFromFile.Click -= value_Click;
                }
                _buttonLoadFromFile = value;
                if (_buttonLoadFromFile != null)
                {
                    _buttonLoadFromFile.Click += value_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.Button buttonSaveFile
        {
            get
            {
                return _buttonSaveFile;
            }
            set
            {
                System.EventHandler value_Click = new System.EventHandler(this.btSaveFile_Click);
                if (_buttonSaveFile != null)
                {
                    _buttonSaveFile.Click -= value_Click;
                }
                _buttonSaveFile = value;
                if (_buttonSaveFile != null)
                {
                    _buttonSaveFile.Click += value_Click;
                }
            }
        }

        internal virtual System.Windows.Forms.OpenFileDialog openFileDialog { get; set; }
        internal virtual System.Windows.Forms.SaveFileDialog saveFileDialog { get; set; }
        internal virtual System.Windows.Forms.TableLayoutPanel TableLayoutPanelMainControls { get; set; }
    }
}
