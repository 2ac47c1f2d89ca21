/*
 * A settings dialog where the user picks either the default shared parameters source or a specific
 * .txt shared parameters file and one of its groups. It edits a SharedParametersSettings object in
 * place and saves it only when OK is pressed. On load and after Browse, the file's groups are read
 * through SharedParameterUtils and their names bound to the combo box. When a ParameterInfo is
 * supplied, the group is forced to the one that defines a parameter with that name and data type.
 * The Load handler reads _settings, so the form must be built through one of the constructors that
 * take a Document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;
using Ac.Mui;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.Forms
{
    public class FormSharedParameterCreationSettings : Form
    {
        /// <summary>
        /// The single settings instance that every handler writes to. Settings returns this same
        /// object, so callers see all edits after the dialog closes.
        /// </summary>
        private SharedParametersSettings _settings;
        private Document _doc;
        /// <summary>
        /// When set, group selection is locked to the group whose definitions match this
        /// parameter's name and data type.
        /// </summary>
        private ParameterInfo _parameterInfo;

        private TableLayoutPanel tableLayoutPanelControls;
        private Button buttonBrowse;
        private Label labelFile;
        private Label labelGroup;
        private ComboBox comboBoxSelectGroup;
        private TextBox textBoxFile;
        private TableLayoutPanel tableLayoutPanelMain;
        private TableLayoutPanel tableLayoutPanelOkCancel;
        private Button buttonOk;
        private Button buttonCancel;
        public RadioButton radioButtonDefault;
        public RadioButton radioButtonSelectFile;

        private IContainer components = null;

        public SharedParametersSettings Settings
        {
            get
            {
                return _settings;
            }
        }

        public FormSharedParameterCreationSettings()
        {
            InitializeComponent();

            if (!DesignMode)
            {
                Localization.SetControlsText(this);
            }

            // The designer checks radioButtonDefault before its CheckedChanged handler is
            // attached, so no event disables the file controls; this call does it explicitly.
            EnableControls(false);
        }

        public FormSharedParameterCreationSettings(SharedParametersSettings settings, Document doc) : this()
        {
            _settings = settings;
            _doc = doc;
            // A null argument is replaced by a fresh instance, which lets the ParameterInfo
            // constructor pass null and still get usable settings.
            if (_settings == null) _settings = new SharedParametersSettings();
        }

        public FormSharedParameterCreationSettings(Document doc, ParameterInfo parameterInfo) : this(null, doc)
        {
            _parameterInfo = parameterInfo;
        }

        private void FormSharedParameterCreationSettings_Load(object sender, EventArgs e)
        {
            MyGUI.SetFormLocationByMouse(this);

            // Only one radio is set, because checking one unchecks the other; their CheckedChanged
            // handlers then update UseGeneral and the enabled state of the controls.
            if (_settings.UseGeneral)
            {
                radioButtonDefault.Checked = _settings.UseGeneral;
            }
            else
            {
                radioButtonSelectFile.Checked = !_settings.UseGeneral;
            }

            // A blank or missing file falls back to the default option and clears File. An
            // existing file with no groups leaves the text box empty and the radio state
            // unchanged.
            if (!string.IsNullOrWhiteSpace(_settings.File) && File.Exists(_settings.File))
            {
                List<DefinitionGroup> groups = SharedParameterUtils.GetSharedParametersFileGroups(_settings.File, _doc);
                if (groups != null && groups.Count > 0)
                {
                    textBoxFile.Text = _settings.File;
                    // Binding a DataSource selects the first item and raises SelectedIndexChanged.
                    // Clearing the flag stops that from overwriting the saved Group before it is
                    // restored below.
                    _makeSelection = false;
                    FillComboboxWithItems(groups);
                    _makeSelection = true;

                    if (comboBoxSelectGroup.Items != null && comboBoxSelectGroup.Items.Count > 0)
                    {
                        if (_parameterInfo != null)
                        {
                            SetSelectedByPredefinedParameter(groups);
                        }
                        else
                        {
                            // For example, with groups "A" and "B" and a saved Group of "B", "B"
                            // is reselected; a saved "C" falls back to index 0.
                            if (groups != null && groups.Any(g => g.Name == _settings.Group))
                            {
                                comboBoxSelectGroup.SelectedItem = _settings.Group;
                            }
                            else
                            {
                                comboBoxSelectGroup.SelectedIndex = 0;
                            }
                        }
                    }
                }
            }
            else
            {
                radioButtonDefault.Checked = true;
                _settings.File = string.Empty;
            }
        }

        private void FillComboboxWithItems(List<DefinitionGroup> groups)
        {
            // Clearing the DataSource drops the previous file's list. Distinct keeps one entry per
            // group name, and the items are plain strings, so SelectedItem matches by name.
            comboBoxSelectGroup.DataSource = null;
            if (groups != null && groups.Count > 0)
                comboBoxSelectGroup.DataSource = groups.Select(x => x.Name).Distinct().ToList();
        }

        private void radioButtonSelectFile_CheckedChanged(object sender, EventArgs e)
        {
            EnableControls(radioButtonSelectFile.Checked);
            _settings.UseGeneral = !radioButtonSelectFile.Checked;
        }

        private void radioButtonDefault_CheckedChanged(object sender, EventArgs e)
        {
            // Both radios share this body, and a switch fires it for both of them. The result
            // depends only on radioButtonSelectFile.Checked, so the order of the two events does
            // not matter.
            EnableControls(radioButtonSelectFile.Checked);
            _settings.UseGeneral = !radioButtonSelectFile.Checked;
        }

        private void EnableControls(bool enable)
        {
            textBoxFile.Enabled = enable;
            buttonBrowse.Enabled = enable;
            comboBoxSelectGroup.Enabled = enable;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // The file dialog starts from the path currently typed in the text box.
            string filePath = BrowseUtilities.BrowseForFilePath(textBoxFile.Text.Trim(), "TXT files (*.txt)|*.txt");
            if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
            {
                List<DefinitionGroup> groups = SharedParameterUtils.GetSharedParametersFileGroups(filePath, _doc);
                if (groups != null && groups.Count > 0)
                {
                    comboBoxSelectGroup.Enabled = true;
                    // The first group is stored before binding. Here _makeSelection stays true, so
                    // the binding's own selection also writes Group.
                    _settings.File = filePath;
                    _settings.Group = groups[0].Name;
                    _settings.UseGeneral = false;

                    textBoxFile.Text = filePath;
                    FillComboboxWithItems(groups);

                    if (comboBoxSelectGroup.Items != null && comboBoxSelectGroup.Items.Count > 0)
                    {
                        if (_parameterInfo != null)
                        {
                            SetSelectedByPredefinedParameter(groups);
                        }
                        else
                        {
                            comboBoxSelectGroup.SelectedIndex = 0;
                        }
                    }
                }
            }
        }

        private void SetSelectedByPredefinedParameter(List<DefinitionGroup> availableGroups)
        {
            if (comboBoxSelectGroup.Items != null && comboBoxSelectGroup.Items.Count > 0)
            {
                if (_parameterInfo != null && availableGroups != null && availableGroups.Count > 0)
                {
                    // Definitions are matched by both name and data type. The first such group in
                    // file order wins, and the combo is disabled so the user cannot move the
                    // parameter to another group. If nothing matches, the selection made by the
                    // binding stays.
                    if (availableGroups.Any(x => x.Definitions.Any(d => d.Name == _parameterInfo.Name && d.GetDataType() == _parameterInfo.ParameterType)))
                    {
                        DefinitionGroup gr = availableGroups.Where(g => g.Definitions.Any(d => d.Name == _parameterInfo.Name && d.GetDataType() == _parameterInfo.ParameterType))
                            .Select(g => g).FirstOrDefault();
                        if (gr != null)
                        {
                            // Toggling a radio later calls EnableControls, which enables the combo
                            // again.
                            comboBoxSelectGroup.Enabled = false;
                            _settings.Group = gr.Name;
                            comboBoxSelectGroup.SelectedItem = _settings.Group;
                        }
                        else
                        {
                            comboBoxSelectGroup.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    comboBoxSelectGroup.SelectedIndex = 0;
                }
            }
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Only OK persists the settings. Cancel skips Save, but the handlers have already
            // changed the in-memory object that the caller passed in.
            _settings.Save();

            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Guards the SelectedIndexChanged handler so that selections made by the code while
        /// filling the combo are not written to settings.
        /// </summary>
        private bool _makeSelection = true;
        private void comboBoxSelectGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_makeSelection && comboBoxSelectGroup.SelectedItem != null)
            {
                if (_settings != null)
                {
                    // Items are group-name strings, so ToString returns the name itself.
                    _settings.Group = comboBoxSelectGroup.SelectedItem.ToString();
                }
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up nested table layouts: the radios, the file/group grid and the OK/Cancel row are
        /// stacked in one column. Event handlers are attached after initial values are set, so no
        /// handler runs during construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.radioButtonDefault = new RadioButton();
            this.radioButtonSelectFile = new RadioButton();
            this.tableLayoutPanelControls = new TableLayoutPanel();
            this.buttonBrowse = new Button();
            this.labelFile = new Label();
            this.labelGroup = new Label();
            this.comboBoxSelectGroup = new ComboBox();
            this.textBoxFile = new TextBox();
            this.tableLayoutPanelMain = new TableLayoutPanel();
            this.tableLayoutPanelOkCancel = new TableLayoutPanel();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.tableLayoutPanelControls.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanelOkCancel.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioButtonDefault
            // 
            this.radioButtonDefault.AutoSize = true;
            this.radioButtonDefault.Checked = true;
            this.radioButtonDefault.Location = new System.Drawing.Point(3, 3);
            this.radioButtonDefault.Name = "radioButtonDefault";
            this.radioButtonDefault.Size = new System.Drawing.Size(59, 17);
            this.radioButtonDefault.TabIndex = 0;
            this.radioButtonDefault.TabStop = true;
            this.radioButtonDefault.Text = "Default";
            this.radioButtonDefault.UseVisualStyleBackColor = true;
            this.radioButtonDefault.CheckedChanged += new EventHandler(this.radioButtonDefault_CheckedChanged);
            // 
            // radioButtonSelectFile
            // 
            this.radioButtonSelectFile.AutoSize = true;
            this.radioButtonSelectFile.Location = new System.Drawing.Point(3, 26);
            this.radioButtonSelectFile.Name = "radioButtonSelectFile";
            this.radioButtonSelectFile.Size = new System.Drawing.Size(80, 17);
            this.radioButtonSelectFile.TabIndex = 1;
            this.radioButtonSelectFile.Text = "Select File :";
            this.radioButtonSelectFile.UseVisualStyleBackColor = true;
            this.radioButtonSelectFile.CheckedChanged += new EventHandler(this.radioButtonSelectFile_CheckedChanged);
            // 
            // tableLayoutPanelControls
            // 
            this.tableLayoutPanelControls.AutoSize = true;
            this.tableLayoutPanelControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelControls.ColumnCount = 3;
            this.tableLayoutPanelControls.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelControls.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelControls.Controls.Add(this.buttonBrowse, 2, 0);
            this.tableLayoutPanelControls.Controls.Add(this.labelFile, 0, 0);
            this.tableLayoutPanelControls.Controls.Add(this.labelGroup, 0, 1);
            this.tableLayoutPanelControls.Controls.Add(this.comboBoxSelectGroup, 1, 1);
            this.tableLayoutPanelControls.Controls.Add(this.textBoxFile, 1, 0);
            this.tableLayoutPanelControls.Location = new System.Drawing.Point(3, 49);
            this.tableLayoutPanelControls.Name = "tableLayoutPanelControls";
            this.tableLayoutPanelControls.RowCount = 2;
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelControls.Size = new System.Drawing.Size(463, 56);
            this.tableLayoutPanelControls.TabIndex = 3;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = AnchorStyles.Left;
            this.buttonBrowse.AutoSize = true;
            this.buttonBrowse.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonBrowse.Location = new System.Drawing.Point(380, 3);
            this.buttonBrowse.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(80, 23);
            this.buttonBrowse.TabIndex = 4;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
            // 
            // labelFile
            // 
            this.labelFile.Anchor = AnchorStyles.Left;
            this.labelFile.AutoSize = true;
            this.labelFile.Location = new System.Drawing.Point(3, 8);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(29, 13);
            this.labelFile.TabIndex = 4;
            this.labelFile.Text = "File :";
            // 
            // labelGroup
            // 
            this.labelGroup.Anchor = AnchorStyles.Left;
            this.labelGroup.AutoSize = true;
            this.labelGroup.Location = new System.Drawing.Point(3, 36);
            this.labelGroup.Name = "labelGroup";
            this.labelGroup.Size = new System.Drawing.Size(42, 13);
            this.labelGroup.TabIndex = 0;
            this.labelGroup.Text = "Group :";
            // 
            // comboBoxSelectGroup
            // 
            this.comboBoxSelectGroup.Anchor = AnchorStyles.Left;
            this.comboBoxSelectGroup.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxSelectGroup.FormattingEnabled = true;
            this.comboBoxSelectGroup.Location = new System.Drawing.Point(51, 32);
            this.comboBoxSelectGroup.Name = "comboBoxSelectGroup";
            this.comboBoxSelectGroup.Size = new System.Drawing.Size(158, 21);
            this.comboBoxSelectGroup.TabIndex = 1;
            this.comboBoxSelectGroup.SelectedIndexChanged += new EventHandler(this.comboBoxSelectGroup_SelectedIndexChanged);
            // 
            // textBoxFile
            // 
            this.textBoxFile.Anchor = AnchorStyles.Left;
            this.textBoxFile.Location = new System.Drawing.Point(51, 4);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.Size = new System.Drawing.Size(323, 20);
            this.textBoxFile.TabIndex = 5;
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanelMain.AutoSize = true;
            this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOkCancel, 0, 3);
            this.tableLayoutPanelMain.Controls.Add(this.radioButtonDefault, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.radioButtonSelectFile, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelControls, 0, 2);
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 4;
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(469, 143);
            this.tableLayoutPanelMain.TabIndex = 4;
            // 
            // tableLayoutPanelOkCancel
            // 
            this.tableLayoutPanelOkCancel.Anchor = AnchorStyles.Right;
            this.tableLayoutPanelOkCancel.AutoSize = true;
            this.tableLayoutPanelOkCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelOkCancel.ColumnCount = 2;
            this.tableLayoutPanelOkCancel.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelOkCancel.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelOkCancel.Controls.Add(this.buttonOk, 0, 0);
            this.tableLayoutPanelOkCancel.Controls.Add(this.buttonCancel, 1, 0);
            this.tableLayoutPanelOkCancel.Location = new System.Drawing.Point(294, 111);
            this.tableLayoutPanelOkCancel.Name = "tableLayoutPanelOkCancel";
            this.tableLayoutPanelOkCancel.RowCount = 1;
            this.tableLayoutPanelOkCancel.RowStyles.Add(new RowStyle());
            this.tableLayoutPanelOkCancel.Size = new System.Drawing.Size(172, 29);
            this.tableLayoutPanelOkCancel.TabIndex = 0;
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = AnchorStyles.None;
            this.buttonOk.AutoSize = true;
            this.buttonOk.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonOk.Location = new System.Drawing.Point(3, 3);
            this.buttonOk.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(80, 23);
            this.buttonOk.TabIndex = 5;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.None;
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCancel.Location = new System.Drawing.Point(89, 3);
            this.buttonCancel.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // FormSharedParameterCreationSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(493, 162);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Name = "FormSharedParameterCreationSettings";
            this.ShowIcon = false;
            this.Text = "Shared Parameter Creation Settings";
            this.Load += new EventHandler(this.FormSharedParameterCreationSettings_Load);
            this.tableLayoutPanelControls.ResumeLayout(false);
            this.tableLayoutPanelControls.PerformLayout();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.tableLayoutPanelOkCancel.ResumeLayout(false);
            this.tableLayoutPanelOkCancel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
