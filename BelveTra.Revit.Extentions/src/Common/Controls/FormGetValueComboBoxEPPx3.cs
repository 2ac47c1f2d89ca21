/*
 * Asks for one value in a Windows Forms dialog that also holds three public drop-down lists, whose
 * selections the code here never reads. The typed constructor turns the Type's full name into
 * _typeString, and that string decides which input is shown, how it is checked and how ReturnValue
 * is filled. On Load, the first list is disabled if it is empty and the form is placed using
 * MyGUI. OK, or Enter through AcceptButton, runs the same CheckField used on Leave, but only OK
 * blocks on failure. It then copies the input into ReturnValue and closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Dialog that returns one value as text in ReturnValue; the value type picks the tick box or
    /// the text box, and numbers are range-checked before OK closes it.
    /// </summary>
    public class FormGetValueComboBoxEPPx3 : Form, IF1Help
    {
        private System.Type _type;
        /// <summary>
        /// Set only by the typed constructors. After the parameterless constructor it stays null,
        /// so neither switch matches and OK returns "".
        /// </summary>
        private string _typeString;
        /// <summary>
        /// Bounds handed to MyGUI.CheckNumber for Double input.
        /// </summary>
        private const double DOUBLE_MIN_VALUE = -1e+18;
        private const double DOUBLE_MAX_VALUE = 1e+18;
        private TableLayoutPanel tableLayoutPanel1;
        private Button buttonOK;
        private Button buttonCancel;
        public ComboBox comboBoxValues;
        public Label labelValueSelectComboBox;
        public Label labelValue;
        internal TextBox tbValue;
        internal CheckBox checkBoxValue;
        public ComboBox comboBoxValues1;
        public Label labelValueSelectComboBox1;
        public ComboBox comboBoxValues2;
        public Label labelValueSelectComboBox2;
        /// <summary>
        /// Stays "" on Cancel and for value types not listed below.
        /// </summary>
        public string ReturnValue = "";
        /// <summary>
        /// Read only when a Double is checked, so callers may change it any time before OK.
        /// </summary>
        public int digitsAfterDecimal = 2;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Every other constructor chains here, so localization and help wiring run before any
        /// type-specific setup.
        /// </summary>
        public FormGetValueComboBoxEPPx3() : base()
        {
            // This call is required by the designer.
            this.InitializeComponent();

            // Add any initialization after the InitializeComponent() call
            if (!this.DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
                HelpRequested += OpenHelp;
            }
        }

        public FormGetValueComboBoxEPPx3(string formCaption, Type valueType, string labelCaption) : this(formCaption, valueType)
        {
            // The label shows only for text-box types, so for Boolean this caption stays hidden.
            labelValue.Text = labelCaption;
        }

        public FormGetValueComboBoxEPPx3(string formCaption, Type valueType) : this()
        {
            _type = valueType;
            // valueType must be non-null. Its full name drives the visible control, the check and
            // the returned text. Unlisted types show neither input.
            _typeString = _type.ToString();
            switch (_typeString)
            {
                case "System.Boolean":
                    checkBoxValue.Visible = true;
                    checkBoxValue.Focus();
                    checkBoxValue.Select();
                    break;
                case "System.String":
                case "System.Double":
                case "System.Int32":
                case "System.Int16":
                case "System.Integer":
                    labelValue.Visible = true;
                    tbValue.Visible = true;
                    // Grows the form by the gap from the third list's bottom to the text box's
                    // bottom. With designer sizes that is 193 + (260 − 147) = 306. The button
                    // panel is anchored bottom-right, so it moves down with the new edge.
                    this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + tbValue.Bottom - comboBoxValues2.Bottom);
                    tbValue.Focus();
                    tbValue.Select();
                    break;
            }
            this.Text = formCaption;
        }

        /// <summary>
        /// Takes the input type from the cell's ValueType, so the cell must not be null.
        /// </summary>
        public FormGetValueComboBoxEPPx3(string formCaption, DataGridViewCell oCell1) : this(formCaption, oCell1.ValueType)
        {
        }

        private void buttonOK_Click(System.Object sender, System.EventArgs e)
        {
            // On a failed check the dialog stays open and ReturnValue is unchanged.
            if (!CheckFields(true))
                return;
            switch (_typeString)
            {
                case "System.Boolean":
                    // Yields "True" or "False".
                    ReturnValue = checkBoxValue.Checked.ToString();
                    break;
                case "System.String":
                    ReturnValue = tbValue.Text;
                    break;
                case "System.Double":
                    ReturnValue = tbValue.Text;
                    break;
                case "System.Int32":
                case "System.Int16":
                case "System.Integer":
                    ReturnValue = tbValue.Text;
                    break;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(System.Object sender, System.EventArgs e)
        {
            // The designer also sets this on the button, and CancelButton routes Esc here without
            // any check.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Combines the results with AND, so adding more CheckField calls here makes all of them
        /// required.
        /// </summary>
        private bool CheckFields(bool showError)
        {
            bool CheckFieldsRet = true;
            CheckFieldsRet &= CheckField(this.tbValue, showError);
            return CheckFieldsRet;
        }

        private bool CheckField(TextBox ctrl, bool showError)
        {
            // A hidden text box, as for Boolean, always passes.
            if (!ctrl.Visible) return true;
            // UseDefault is passed on Leave and True on OK, so the error display depends on
            // showError.
            Microsoft.VisualBasic.TriState showErr = Microsoft.VisualBasic.TriState.UseDefault;
            if (showError)
                showErr = Microsoft.VisualBasic.TriState.True;
            // Switches on the control's designer Name, so renaming tbValue sends it to the failing
            // default branch.
            switch (ctrl.Name)
            {
                case "tbValue":
                    switch (_typeString)
                    {
                        case "System.Double":
                            // Limits are ±1e18 with digitsAfterDecimal decimals (2 unless the
                            // caller sets it first).
                            return MyGUI.CheckNumber(ref ctrl, DOUBLE_MIN_VALUE, DOUBLE_MAX_VALUE, showErr, digitsAfterDecimal);
                        case "System.Int32":
                        case "System.Int16":
                        case "System.Integer":
                            // Integer types allow ±1e8 and no decimals.
                            return MyGUI.CheckNumber(ref ctrl, -1e+08, 1e+08, showErr, 0);
                    }
                    // String input, and any other type reaching here, is accepted without a check.
                    break;
                default:
                    // Any other control name fails the check.
                    Microsoft.VisualBasic.Interaction.MsgBox("Error: CheckField: field '" + ctrl.Name + "' not supported", Microsoft.VisualBasic.MsgBoxStyle.Exclamation, "CheckFieldError");
                    return false;
            }
            return true;
        }

        private void tbValue_Leave(System.Object sender, System.EventArgs e)
        {
            // Relies on this handler being wired only to text boxes. Any other sender gives null
            // and fails at ctrl.Visible.
            TextBox tb = sender as TextBox;
            // The result is ignored, so leaving the box never holds focus; only OK enforces the
            // limits.
            CheckField(tb, false);
        }

        private void FormGetValue_Load(System.Object sender, System.EventArgs e)
        {
            // Only the first pick list is disabled when empty.
            if (comboBoxValues != null && comboBoxValues.Items.Count == 0)
            {
                comboBoxValues.Enabled = false;
            }
            // Runs at Load rather than in the constructor, after the caller has had a chance to
            // fill the lists.
            MyGUI.SetFormLocationByMouse(this);
        }

        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.ShowHelp();
        }

        protected override void Dispose(bool disposing)
        {
            // components is checked for null because it may never be created.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control in the hidden state the constructor expects. labelValue, tbValue
        /// and checkBoxValue start invisible, and the form's height ends at the third list until
        /// the constructor grows it.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.comboBoxValues = new ComboBox();
            this.labelValueSelectComboBox = new Label();
            this.labelValue = new Label();
            this.tbValue = new TextBox();
            this.checkBoxValue = new CheckBox();
            this.comboBoxValues1 = new ComboBox();
            this.labelValueSelectComboBox1 = new Label();
            this.comboBoxValues2 = new ComboBox();
            this.labelValueSelectComboBox2 = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.buttonOK, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 1, 0);
            this.tableLayoutPanel1.Location = new Point(91, 157);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(152, 29);
            this.tableLayoutPanel1.TabIndex = 9;
            //
            // buttonOK
            //
            this.buttonOK.AutoSize = true;
            this.buttonOK.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonOK.Location = new Point(3, 3);
            this.buttonOK.MinimumSize = new Size(70, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(70, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(79, 3);
            this.buttonCancel.MinimumSize = new Size(70, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(70, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            //
            // comboBoxValues
            //
            this.comboBoxValues.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxValues.DropDownHeight = 200;
            this.comboBoxValues.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxValues.FormattingEnabled = true;
            this.comboBoxValues.IntegralHeight = false;
            this.comboBoxValues.Location = new Point(16, 32);
            this.comboBoxValues.Name = "comboBoxValues";
            this.comboBoxValues.Size = new Size(224, 21);
            this.comboBoxValues.TabIndex = 10;
            //
            // labelValueSelectComboBox
            //
            this.labelValueSelectComboBox.Location = new Point(12, 9);
            this.labelValueSelectComboBox.Name = "labelValueSelectComboBox";
            this.labelValueSelectComboBox.Size = new Size(173, 20);
            this.labelValueSelectComboBox.TabIndex = 11;
            this.labelValueSelectComboBox.Text = "Shared parameter group:";
            this.labelValueSelectComboBox.TextAlign = ContentAlignment.MiddleLeft;
            //
            // labelValue
            //
            this.labelValue.Location = new Point(14, 217);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new Size(173, 20);
            this.labelValue.TabIndex = 7;
            this.labelValue.Text = "Label1";
            this.labelValue.TextAlign = ContentAlignment.MiddleLeft;
            this.labelValue.Visible = false;
            //
            // tbValue
            //
            this.tbValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbValue.Location = new Point(16, 240);
            this.tbValue.Name = "tbValue";
            this.tbValue.Size = new Size(226, 20);
            this.tbValue.TabIndex = 8;
            this.tbValue.Visible = false;
            this.tbValue.Leave += new EventHandler(this.tbValue_Leave);
            //
            // checkBoxValue
            //
            this.checkBoxValue.AutoSize = true;
            this.checkBoxValue.Location = new Point(18, 241);
            this.checkBoxValue.Name = "checkBoxValue";
            this.checkBoxValue.Size = new Size(81, 17);
            this.checkBoxValue.TabIndex = 6;
            this.checkBoxValue.Text = "CheckBox1";
            this.checkBoxValue.UseVisualStyleBackColor = true;
            this.checkBoxValue.Visible = false;
            //
            // comboBoxValues1
            //
            this.comboBoxValues1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxValues1.DropDownHeight = 200;
            this.comboBoxValues1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxValues1.FormattingEnabled = true;
            this.comboBoxValues1.IntegralHeight = false;
            this.comboBoxValues1.Location = new Point(16, 80);
            this.comboBoxValues1.Name = "comboBoxValues1";
            this.comboBoxValues1.Size = new Size(224, 21);
            this.comboBoxValues1.TabIndex = 10;
            //
            // labelValueSelectComboBox1
            //
            this.labelValueSelectComboBox1.Location = new Point(12, 57);
            this.labelValueSelectComboBox1.Name = "labelValueSelectComboBox1";
            this.labelValueSelectComboBox1.Size = new Size(173, 20);
            this.labelValueSelectComboBox1.TabIndex = 11;
            this.labelValueSelectComboBox1.Text = "Shared parameter group:";
            this.labelValueSelectComboBox1.TextAlign = ContentAlignment.MiddleLeft;
            //
            // comboBoxValues2
            //
            this.comboBoxValues2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxValues2.DropDownHeight = 200;
            this.comboBoxValues2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxValues2.FormattingEnabled = true;
            this.comboBoxValues2.IntegralHeight = false;
            this.comboBoxValues2.Location = new Point(16, 126);
            this.comboBoxValues2.Name = "comboBoxValues2";
            this.comboBoxValues2.Size = new Size(224, 21);
            this.comboBoxValues2.TabIndex = 10;
            //
            // labelValueSelectComboBox2
            //
            this.labelValueSelectComboBox2.Location = new Point(12, 103);
            this.labelValueSelectComboBox2.Name = "labelValueSelectComboBox2";
            this.labelValueSelectComboBox2.Size = new Size(173, 20);
            this.labelValueSelectComboBox2.TabIndex = 11;
            this.labelValueSelectComboBox2.Text = "Shared parameter group:";
            this.labelValueSelectComboBox2.TextAlign = ContentAlignment.MiddleLeft;
            //
            // FormGetValueComboBoxEPPx3
            //
            this.AcceptButton = this.buttonOK;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(255, 193);
            this.Controls.Add(this.labelValueSelectComboBox2);
            this.Controls.Add(this.labelValueSelectComboBox1);
            this.Controls.Add(this.labelValueSelectComboBox);
            this.Controls.Add(this.comboBoxValues2);
            this.Controls.Add(this.comboBoxValues1);
            this.Controls.Add(this.comboBoxValues);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.checkBoxValue);
            this.Controls.Add(this.tbValue);
            this.Controls.Add(this.labelValue);
            this.Name = "FormGetValueComboBoxEPPx3";
            this.ShowIcon = false;
            this.Text = "FormGetValue";
            this.Load += new EventHandler(this.FormGetValue_Load);
            this.HelpRequested += new HelpEventHandler(this.OpenHelp);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
