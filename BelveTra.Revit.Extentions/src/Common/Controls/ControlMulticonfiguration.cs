/*
 * Keeps named copies of one working XML settings file in a configuration folder and lets the user
 * switch among them from a drop-down list. The list is a table built from the folder's files, a
 * caption row and any defaults the controller adds. Picking an entry copies that file over the
 * working file. Save As, Save and Rename copy the working file into the folder, and Delete removes
 * the selected file. Each open, Save As, Rename and Delete then asks the hosting form to refresh.
 * Init must run first, because selection changes are ignored until it sets IsLoaded, and every
 * handler swallows its exceptions.
 */
using Ac.Mui;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public class ControlMulticonfiguration : UserControl
    {
        /// <summary>
        /// Working file that configurations are copied to and from; Init sets it to
        /// SelectedItemPrefix + name + ".xml", e.g. "P_" and "Wall" give "P_Wall.xml", and it is
        /// resolved through ApplicationData.GetFileName.
        /// </summary>
        public string SelectedItemFileName;
        /// <summary>
        /// While null, Save As, Save and Rename stop before writing anything, and no entry is
        /// preselected in the list.
        /// </summary>
        public IMulticonfigurationController MulticonfigurationController;
        /// <summary>
        /// Applied to the name dialog only when above 10, so the default 0 keeps the dialog's own
        /// width.
        /// </summary>
        public int FormGetValue_Width;
        public int FormGetValue_tbValue_Width;
        private TableLayoutPanel _tableLayoutPanelConfigurationControls;
        private TableLayoutPanel _tableLayoutPanelTopControls;
        private Button _buttonSaveAs;
        private Button _buttonSave;
        private Button _buttonRename;
        private Button _buttonDelete;
        public ComboBox _comboBoxSavedConfiguration;
        /// <summary>
        /// Set only at the end of Init, so selection changes raised while Init binds and preselects
        /// do not copy files.
        /// </summary>
        public bool IsLoaded = false;
        /// <summary>
        /// Relative folder name, resolved through ApplicationData.GetFileName before any file
        /// access.
        /// </summary>
        public string MultiConfigurationFolder = "MC";
        /// <summary>
        /// Listing, Save As, Open, Save and Delete apply this prefix. Rename builds paths
        /// from the folder and the name alone.
        /// </summary>
        public string ConfigurationPrefix = "";
        /// <summary>
        /// Kept by Init, but in this class it is used only to build SelectedItemFileName.
        /// </summary>
        public string SelectedItemPrefix = "";
        private System.ComponentModel.IContainer components = null;
        public ControlMulticonfiguration()
        {
            InitializeComponent();
        }
        private void buttonSaveAs_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileAs();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Only when the chosen row's Value is non-empty, or the row is flagged IsDefault, is a
        /// file copied over the working file. Button states are refreshed afterwards.
        /// </summary>
        private void comboBoxSavedConfiguration_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (IsLoaded)
                {
                    // While ValueMember is not yet set, SelectedValue returns the row view itself;
                    // that transient state is skipped.
                    if (_comboBoxSavedConfiguration.SelectedValue is DataRowView) {
                        return;
                    }
                    // A DBNull Value, as on the caption row, turns into an empty string here, so
                    // those rows fall to the default-configuration branch.
                    if (!string.IsNullOrEmpty(_comboBoxSavedConfiguration.SelectedValue.ToString()))
                    {
                        OpenConfiguration1(_comboBoxSavedConfiguration.SelectedValue.ToString());
                    }
                    else
                    {
                        var r = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                        if (r != null)
                        {
                            // Default rows are opened by their FullPath column rather than by name
                            // in the folder.
                            if (r.Row.GetValueBool("IsDefault"))
                            {
                                OpenConfiguration(r["FullPath"].ToString());
                            }
                        }
                    }

                    SetConfigurationControls();
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Rebinds the list and preselects the entry whose display name equals the controller's
        /// current configuration name.
        /// </summary>
        private void SetSavedConfiguration()
        {
            try
            {
                // DataSource must be cleared first, because a ComboBox refuses Items.Clear while
                // it is data-bound.
                _comboBoxSavedConfiguration.DataSource = null;
                _comboBoxSavedConfiguration.Items.Clear();

                var source = GetSavedConfigurations(ConfigurationPrefix);
                if (source != null)
                {
                    _comboBoxSavedConfiguration.DataSource = source.DefaultView;
                    _comboBoxSavedConfiguration.DisplayMember = "Files";
                    _comboBoxSavedConfiguration.ValueMember = "Value";
                }

                if (this.MulticonfigurationController != null)
                {
                    string cfgName = MulticonfigurationController.GetConfigurationName();
                    // The first row whose Files text matches wins; with no match the selection
                    // made by binding stays, normally the caption row.
                    for (int i = 0; i < _comboBoxSavedConfiguration.Items.Count; i++)
                    {
                        var r = _comboBoxSavedConfiguration.Items[i] as DataRowView;
                        if (r[_comboBoxSavedConfiguration.DisplayMember].ToString() == cfgName)
                        {
                            _comboBoxSavedConfiguration.SelectedIndex = i;
                            break;
                        }
                    }   
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The table has four columns: FullPath, Files (shown), Value (name) and IsDefault. The
        /// caption row always comes first, then the controller's defaults, then matching files.
        /// </summary>
        private DataTable GetSavedConfigurations(string filePrefix)
        {
            try
            {
                string dirFFN = ApplicationData.GetFileName(this.MultiConfigurationFolder, ApplicationData.FileExistsAction.DoNothing);
                string[] files = null;
                try
                {
                    // A missing folder or a failed listing leaves files null, so only the caption
                    // and default rows are returned.
                    if (InputOutputUtilities.DirectoryExists(dirFFN)) {
                        files = Directory.GetFiles(dirFFN);
                    }
                } catch { }

                DataTable dt = new DataTable();
                dt.Columns.Add("FullPath");
                dt.Columns.Add("Files");
                dt.Columns.Add("Value");
                dt.Columns.Add("IsDefault", typeof(bool));

                string caption = Localization.GetString("globalCaptionPleaseSelectConfiguration");
                // Three values for four columns leave IsDefault null. The null Value becomes
                // DBNull, which elsewhere marks a row that is not a saved file.
                dt.Rows.Add(new object[] { null, caption , null});

                if (this.MulticonfigurationController != null)
                {
                    if (this.MulticonfigurationController.DefaultConfiguration != null)
                        this.MulticonfigurationController.DefaultConfiguration.AddDefaultConfigurations(ref dt);
                }

                if ((files == null || files.Length == 0) && dt.Rows.Count < 1) { return null; }
                if (files != null)
                {
                    foreach (string ffn in files)
                    {
                        try
                        {
                            string fn = Path.GetFileName(ffn);
                            // A name shorter than the prefix makes Substring throw, and the inner
                            // catch skips that file. An empty prefix matches every file.
                            if (fn.Substring(0, filePrefix.Length) == filePrefix)
                            {
                                // Prefix and extension are stripped: with prefix "A_",
                                // "A_Main.xml" yields "Main" for both Files and Value.
                                string cfgName = Path.GetFileNameWithoutExtension(fn).Substring(filePrefix.Length);
                                dt.Rows.Add(new object[] { ffn, cfgName, cfgName});
                            }
                        }
                        catch { }
                    }
                }
                System.GC.Collect();
                return dt;
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Folder and working file are set before the list is built, since building and the later
        /// selection rely on them.
        /// </summary>
        public void Init(string MultiConfigurationFolder, string SelectedItemPrefix, string SelectedItemName, IMulticonfigurationController MulticonfigurationController) {
            this.MultiConfigurationFolder = MultiConfigurationFolder;
            this.SelectedItemPrefix = SelectedItemPrefix;
            this.SelectedItemFileName = SelectedItemPrefix + SelectedItemName + ".xml";
            this.MulticonfigurationController = MulticonfigurationController;

            SetSavedConfiguration();
            SetConfigurationControls();

            IsLoaded = true;
        }
        /// <summary>
        /// Save, Rename and Delete are enabled only for rows with a Value. The caption row disables
        /// them, and with nothing selected they keep their state.
        /// </summary>
        private void SetConfigurationControls()
        {
            try
            {
                var r = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (r != null)
                {
                    if (r["Value"] is DBNull)
                    {
                        _buttonDelete.Enabled = false;
                        _buttonRename.Enabled = false;
                        _buttonSave.Enabled = false;
                    }
                    else
                    {
                        _buttonDelete.Enabled = true;
                        _buttonRename.Enabled = true;
                        _buttonSave.Enabled = true;
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The name must pass both IsFileNameValid(true) and ValidateFileName. Only the second
        /// failure shows a warning, while a cancel or a failed first check does nothing.
        /// </summary>
        private void SaveFileAs()
        {
            if (this.MulticonfigurationController == null) { return; }
            string fileName = null;
            FormGetValue fgv = new FormGetValue(_buttonSaveAs.Text, typeof(string), Localization.GetString("messageEnterConfigurationName"));
            SetSelectedValue(ref fgv);
            if (fgv.ShowDialog() == DialogResult.OK && fgv.ReturnValue.IsFileNameValid(true))
            {
                if (InputOutputUtilities.ValidateFileName(fgv.ReturnValue)) { fileName = fgv.ReturnValue; }
                else { MessageBoxUtilities.ShowText(Localization.GetString("messageNotAllowedConfigurationNames"), MessageBoxIcon.Warning); return; }
            }
            if (!string.IsNullOrEmpty(fileName))
            {
                string dspFFN = null;
                this.GetFiles(fileName, out dspFFN);
                // An existing file of that name is never overwritten here; the user is warned
                // instead.
                if (File.Exists(dspFFN))
                {
                    MessageBoxUtilities.ShowText(Localization.GetString("messageConfiguration001", fileName), MessageBoxIcon.Warning);
                    return;
                }

                // A false result from the controller stops before any file is written.
                if (!MulticonfigurationController.ChangeConfigurationName(fileName)) { return; }

                string srcFFN = ApplicationData.GetFileName(SelectedItemFileName, ApplicationData.FileExistsAction.DoNothing);

                InputOutputUtilities.CopyFile(srcFFN, dspFFN);

                this.CloseDataRefresh();
            }
        }
        /// <summary>
        /// Builds folder\prefix+name+".xml" and resolves it, e.g. "MC", "" and "Main" give
        /// "MC\Main.xml" before resolution. On an exception the out value stays null.
        /// </summary>
        private void GetFiles(string configurationName, out string dspFFN)
        {
            dspFFN = null;
            try
            {
                string directoryName = this.MultiConfigurationFolder;
                string fullFileName = Path.Combine(directoryName, this.ConfigurationPrefix + configurationName + ".xml");
                dspFFN = ApplicationData.GetFileName(fullFileName, ApplicationData.FileExistsAction.DoNothing);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only a hosting form that implements IExitCodes is asked to refresh; otherwise nothing
        /// happens.
        /// </summary>
        public void CloseDataRefresh()
        {
            IExitCodes f = this.FindForm() as IExitCodes;
            if (f != null)
            {
                f.CloseDataRefresh();
            }
        }
        /// <summary>
        /// Loads a saved configuration by name. The working file is resolved with CleanContent
        /// before the saved file is copied onto it.
        /// </summary>
        private void OpenConfiguration1(string configurationName)
        {
            this.GetFiles(configurationName, out string srcFFN);

            string dspFFN = ApplicationData.GetFileName(SelectedItemFileName, ApplicationData.FileExistsAction.CleanContent);

            InputOutputUtilities.CopyFile(srcFFN, dspFFN);

            this.CloseDataRefresh();
        }

        /// <summary>
        /// Same as loading by name, but the source is the full path taken from a default row.
        /// </summary>
        private void OpenConfiguration(string fullFileName)
        {
            string srcFileName = fullFileName;
            string srcFFN = ApplicationData.GetFileName(srcFileName, ApplicationData.FileExistsAction.DoNothing);

            string dspFFN = ApplicationData.GetFileName(SelectedItemFileName, ApplicationData.FileExistsAction.CleanContent);

            InputOutputUtilities.CopyFile(srcFFN, dspFFN);

            this.CloseDataRefresh();
        }

        /// <summary>
        /// The caption row and an empty list fall back to Save As. Otherwise the saved file is
        /// deleted and rewritten from the working file, with no host refresh.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (_comboBoxSavedConfiguration.Items.Count < 1) { SaveFileAs();return; }
                var r = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (r != null)
                {
                    if (r["Value"] is DBNull)
                    {
                        SaveFileAs(); return;
                    }

                    if (this.MulticonfigurationController == null) { return; }

                    string cfgName = r["Value"].ToString();
                    if (!MulticonfigurationController.ChangeConfigurationName(cfgName)) { return; }

                    this.GetFiles(cfgName, out string dstFFN);
                    InputOutputUtilities.DeleteFile(dstFFN);

                    string srcFFN = ApplicationData.GetFileName(SelectedItemFileName, ApplicationData.FileExistsAction.DoNothing);
                    InputOutputUtilities.CopyFile(srcFFN, dstFFN);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The controller takes the new name first. The old file is then deleted and the working
        /// file is copied under the new name, without the existence check Save As makes.
        /// </summary>
        private void buttonRename_Click(object sender, EventArgs e)
        {
            try
            {
                if (_comboBoxSavedConfiguration.Items.Count < 1) { return; }

                string configurationName = null;
                var r = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                // A null selection throws here and is swallowed by the catch below.
                if (r["Value"] is DBNull) { return; }
                configurationName = r["Value"].ToString();

                string fileName = null;
                FormGetValue fgv = new FormGetValue(_buttonRename.Text, typeof(string), Localization.GetString("messageEnterConfigurationName"));
                SetSelectedValue(ref fgv);
                if (fgv.ShowDialog() == DialogResult.OK) { fileName = fgv.ReturnValue; }

                if (fileName.IsFileNameValid(true))
                {
                    if (MulticonfigurationController == null) { return; }
                    if (!MulticonfigurationController.ChangeConfigurationName(fileName)) { return; }

                    string dstDirectoryName = this.MultiConfigurationFolder;
                    string dstFullFileName = Path.Combine(dstDirectoryName, fileName + ".xml");
                    string dstFFN = ApplicationData.GetFileName(dstFullFileName, ApplicationData.FileExistsAction.DoNothing);

                    string delDirectoryName = this.MultiConfigurationFolder;
                    string delFullFileName = Path.Combine(delDirectoryName, configurationName + ".xml");
                    string delFFN = ApplicationData.GetFileName(delFullFileName, ApplicationData.FileExistsAction.DoNothing);
                    InputOutputUtilities.DeleteFile(delFFN);

                    string srcFFN = ApplicationData.GetFileName(SelectedItemFileName, ApplicationData.FileExistsAction.DoNothing);

                    InputOutputUtilities.CopyFile(srcFFN, dstFFN);

                    this.CloseDataRefresh();
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The caption row is never deleted; with no selection at all the combo text is still used
        /// as the name.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            try
            {
                var r = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (r != null)
                {
                    if (r["Value"] is DBNull) { return; }
                }

                int selectedIndex = _comboBoxSavedConfiguration.SelectedIndex;
                // The display text equals Value for rows read from the folder, and it is read
                // before the selection moves.
                string configurationName = _comboBoxSavedConfiguration.Text;
                this.GetFiles(configurationName, out string ffn);

                // Moving to the caption row first makes the change handler disable the buttons
                // before the file disappears.
                _comboBoxSavedConfiguration.SelectedIndex = 0;

                InputOutputUtilities.DeleteFile(ffn);

                this.CloseDataRefresh();
            }
            catch (Exception) { }            
        }
        /// <summary>
        /// Prefills the dialog with the selected Value. An empty value, as on the caption row,
        /// leaves the dialog blank.
        /// </summary>
        protected void SetSelectedValue(ref FormGetValue form)
        {
            string v = GetSelectedValue();
            if (!string.IsNullOrEmpty(v))
            {
                form.SetDefaultValueString(v);
            }
            if (FormGetValue_Width > 10)
            {
                form.Width = FormGetValue_Width;
            }
            if (FormGetValue_tbValue_Width > 10)
            {
                form.tbValue.Width = FormGetValue_tbValue_Width;
            }
        }
        protected string GetSelectedValue()
        {
            try
            {
                // With no selection, SelectedValue is null, the call throws, and null is returned.
                return this._comboBoxSavedConfiguration.SelectedValue.ToString();
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Disposes the designer component container, if any, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        #region Windows]
        /// <summary>
        /// An outer one-row table holds an inner table with the list in column 0 and Save As, Save,
        /// Rename and Delete in columns 1 to 4. DropDownList style allows only listed entries to be
        /// picked.
        /// </summary>
        private void InitializeComponent()
        {
            this._tableLayoutPanelConfigurationControls = new System.Windows.Forms.TableLayoutPanel();
            this._comboBoxSavedConfiguration = new System.Windows.Forms.ComboBox();
            this._buttonSaveAs = new System.Windows.Forms.Button();
            this._buttonSave = new System.Windows.Forms.Button();
            this._buttonRename = new System.Windows.Forms.Button();
            this._buttonDelete = new System.Windows.Forms.Button();
            this._tableLayoutPanelTopControls = new System.Windows.Forms.TableLayoutPanel();
            this._tableLayoutPanelConfigurationControls.SuspendLayout();
            this._tableLayoutPanelTopControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tableLayoutPanelConfigurationControls
            // 
            this._tableLayoutPanelConfigurationControls.AutoSize = true;
            this._tableLayoutPanelConfigurationControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._tableLayoutPanelConfigurationControls.ColumnCount = 5;
            this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelConfigurationControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelConfigurationControls.Controls.Add(this._comboBoxSavedConfiguration, 0, 0);
            this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonSaveAs, 1, 0);
            this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonSave, 2, 0);
            this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonRename, 3, 0);
            this._tableLayoutPanelConfigurationControls.Controls.Add(this._buttonDelete, 4, 0);
            this._tableLayoutPanelConfigurationControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanelConfigurationControls.Location = new System.Drawing.Point(3, 3);
            this._tableLayoutPanelConfigurationControls.Name = "_tableLayoutPanelConfigurationControls";
            this._tableLayoutPanelConfigurationControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._tableLayoutPanelConfigurationControls.Size = new System.Drawing.Size(536, 30);
            this._tableLayoutPanelConfigurationControls.TabIndex = 0;
            // 
            // _comboBoxSavedConfiguration
            // 
            this._comboBoxSavedConfiguration.Dock = System.Windows.Forms.DockStyle.Left;
            this._comboBoxSavedConfiguration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxSavedConfiguration.FormattingEnabled = true;
            this._comboBoxSavedConfiguration.Location = new System.Drawing.Point(3, 3);
            this._comboBoxSavedConfiguration.Name = "_comboBoxSavedConfiguration";
            this._comboBoxSavedConfiguration.Size = new System.Drawing.Size(250, 21);
            this._comboBoxSavedConfiguration.TabIndex = 0;
            this._comboBoxSavedConfiguration.SelectedIndexChanged += new System.EventHandler(this.comboBoxSavedConfiguration_SelectedIndexChanged);
            // 
            // _buttonSaveAs
            // 
            this._buttonSaveAs.AutoSize = true;
            this._buttonSaveAs.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._buttonSaveAs.Dock = System.Windows.Forms.DockStyle.Left;
            this._buttonSaveAs.Location = new System.Drawing.Point(259, 3);
            this._buttonSaveAs.MinimumSize = new System.Drawing.Size(64, 23);
            this._buttonSaveAs.Name = "_buttonSaveAs";
            this._buttonSaveAs.Size = new System.Drawing.Size(64, 24);
            this._buttonSaveAs.TabIndex = 0;
            this._buttonSaveAs.Text = "Save As";
            this._buttonSaveAs.UseVisualStyleBackColor = true;
            this._buttonSaveAs.Click += new System.EventHandler(this.buttonSaveAs_Click);
            // 
            // _buttonSave
            // 
            this._buttonSave.AutoSize = true;
            this._buttonSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._buttonSave.Dock = System.Windows.Forms.DockStyle.Left;
            this._buttonSave.Location = new System.Drawing.Point(329, 3);
            this._buttonSave.MinimumSize = new System.Drawing.Size(64, 23);
            this._buttonSave.Name = "_buttonSave";
            this._buttonSave.Size = new System.Drawing.Size(64, 24);
            this._buttonSave.TabIndex = 0;
            this._buttonSave.Text = "Save";
            this._buttonSave.UseVisualStyleBackColor = true;
            this._buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // _buttonRename
            // 
            this._buttonRename.AutoSize = true;
            this._buttonRename.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._buttonRename.Dock = System.Windows.Forms.DockStyle.Left;
            this._buttonRename.Location = new System.Drawing.Point(399, 3);
            this._buttonRename.MinimumSize = new System.Drawing.Size(64, 23);
            this._buttonRename.Name = "_buttonRename";
            this._buttonRename.Size = new System.Drawing.Size(64, 24);
            this._buttonRename.TabIndex = 0;
            this._buttonRename.Text = "Rename";
            this._buttonRename.UseVisualStyleBackColor = true;
            this._buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // _buttonDelete
            // 
            this._buttonDelete.AutoSize = true;
            this._buttonDelete.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._buttonDelete.Dock = System.Windows.Forms.DockStyle.Left;
            this._buttonDelete.Location = new System.Drawing.Point(469, 3);
            this._buttonDelete.MinimumSize = new System.Drawing.Size(64, 23);
            this._buttonDelete.Name = "_buttonDelete";
            this._buttonDelete.Size = new System.Drawing.Size(64, 24);
            this._buttonDelete.TabIndex = 0;
            this._buttonDelete.Text = "Delete";
            this._buttonDelete.UseVisualStyleBackColor = true;
            this._buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // _tableLayoutPanelTopControls
            // 
            this._tableLayoutPanelTopControls.AutoSize = true;
            this._tableLayoutPanelTopControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._tableLayoutPanelTopControls.ColumnCount = 5;
            this._tableLayoutPanelTopControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelTopControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelTopControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelTopControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelTopControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._tableLayoutPanelTopControls.Controls.Add(this._tableLayoutPanelConfigurationControls, 0, 0);
            this._tableLayoutPanelTopControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tableLayoutPanelTopControls.Location = new System.Drawing.Point(0, 0);
            this._tableLayoutPanelTopControls.Name = "_tableLayoutPanelTopControls";
            this._tableLayoutPanelTopControls.RowCount = 1;
            this._tableLayoutPanelTopControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._tableLayoutPanelTopControls.Size = new System.Drawing.Size(550, 36);
            this._tableLayoutPanelTopControls.TabIndex = 0;
            // 
            // ControlMulticonfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._tableLayoutPanelTopControls);
            this.Name = "ControlMulticonfiguration";
            this.Size = new System.Drawing.Size(550, 36);
            this._tableLayoutPanelConfigurationControls.ResumeLayout(false);
            this._tableLayoutPanelConfigurationControls.PerformLayout();
            this._tableLayoutPanelTopControls.ResumeLayout(false);
            this._tableLayoutPanelTopControls.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows]
    }
}
