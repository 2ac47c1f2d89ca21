/*
 * Small dialog, built in code, for the swing-direction texts. The constructor copies MarkLeft,
 * MarkRight and InversedSwingDirection from the given config into the controls, and the OK click
 * copies them back into the kept reference before the dialog closes; Cancel copies nothing. The
 * title is the config's ParameterName, and a label shows how many elements are affected.
 */
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Config;

namespace BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Forms
{
    /// <summary>
    /// Settings of the swing direction write: the texts written for a left and a right swing and
    /// whether the sides are swapped. OK stores them in the config it was given.
    /// </summary>
    public class FormSDConfig : Form
    {
        public Label LabelMarkLeft = new Label { Text = "Left", Left = 10, Top = 12, Width = 100 };
        public Label LabelMarkRight = new Label { Text = "Right", Left = 10, Top = 42, Width = 100 };
        public TextBox TextBoxMarkLeft = new TextBox { Left = 115, Top = 10, Width = 150 };
        public TextBox TextBoxMarkRight = new TextBox { Left = 115, Top = 40, Width = 150 };
        public CheckBox CheckBoxInversed = new CheckBox { Text = "Inversed", Left = 10, Top = 70, Width = 255 };
        public Label LabelElements = new Label { Left = 10, Top = 95, Width = 255 };
        /// <summary>
        /// Read in the Load handler, so it has to be set before the form is shown.
        /// </summary>
        public bool SetFormLocationByMouse = false;

        private readonly SDConfig _config;

        /// <summary>
        /// isFormParameter: the category is not doors, so the swap option does not apply.
        /// </summary>
        public FormSDConfig(ref SDConfig config, bool isElementsByDocument, int elementsCount, bool isFormParameter)
        {
            _config = config;
            Text = config.ParameterName;
            ClientSize = new System.Drawing.Size(280, 155);
            TextBoxMarkLeft.Text = config.MarkLeft;
            TextBoxMarkRight.Text = config.MarkRight;
            CheckBoxInversed.Checked = config.InversedSwingDirection;
            CheckBoxInversed.Visible = !isFormParameter;
            // Prefixes "* " when the elements come from the whole document, so 12 such elements
            // show "* 12".
            LabelElements.Text = (isElementsByDocument ? "* " : string.Empty) + elementsCount;
            Button buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 110, Top = 122 };
            Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 190, Top = 122 };
            Controls.AddRange(new Control[] { LabelMarkLeft, LabelMarkRight, TextBoxMarkLeft, TextBoxMarkRight, CheckBoxInversed, LabelElements, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            // Runs on the click, before the DialogResult of OK closes the dialog.
            buttonOk.Click += (s, e) =>
            {
                _config.MarkLeft = TextBoxMarkLeft.Text;
                _config.MarkRight = TextBoxMarkRight.Text;
                _config.InversedSwingDirection = CheckBoxInversed.Checked;
            };
            Load += (s, e) =>
            {
                if (SetFormLocationByMouse)
                {
                    // StartPosition must be Manual for the Location set next to take effect,
                    // putting the top-left corner at the mouse pointer.
                    StartPosition = FormStartPosition.Manual;
                    Location = Cursor.Position;
                }
            };
        }
    }
}
