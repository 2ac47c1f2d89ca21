/*
 * Shows a small modal dialog with a caption, a label and a text box, and checks the entered text
 * against a requested value type when OK is pressed. Text that fails to parse keeps the dialog
 * open. Valid text closes it with DialogResult.OK and fills both return fields. The cell
 * constructor takes the type from a grid cell and prefills the box with the cell's current value.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Asks for one value as text; numbers must parse as the value type before OK closes the
    /// dialog. The entered text is handed back in ReturnValue, the value of the value type in
    /// ReturnValueObject.
    /// </summary>
    public class FormGetValue : Form
    {
        public TextBox TexBoxValue = new TextBox { Dock = DockStyle.Top };
        public TextBox tbValue => TexBoxValue;
        public Label labelValue = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
        public string ReturnValue = "";
        public object ReturnValueObject;
        private readonly Type _valueType;

        public FormGetValue(string formCaption, Type valueType, string labelCaption = "")
        {
            // A null type falls back to string, which accepts any text unchanged.
            _valueType = valueType ?? typeof(string);
            Text = formCaption;
            labelValue.Text = labelCaption;
            var buttonOK = new Button { Text = "OK", Dock = DockStyle.Bottom };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            buttonOK.Click += ButtonOK_Click;
            // Docked controls added later take the outer edges, so the label sits above the text
            // box and Cancel below OK.
            Controls.Add(TexBoxValue);
            Controls.Add(labelValue);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Height = 150;
        }

        /// <summary>
        /// The cell's ValueType chooses the check. A null cell value opens the dialog with an empty
        /// box.
        /// </summary>
        public FormGetValue(string formCaption, DataGridViewCell cell) : this(formCaption, cell.ValueType)
        {
            SetDefaultValueString(cell.Value?.ToString() ?? string.Empty);
        }

        public void SetDefaultValueString(string value)
        {
            TexBoxValue.Text = value;
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            string text = TexBoxValue.Text;
            bool valid = true;
            object value = text;
            if (_valueType == typeof(double))
            {
                // The text is parsed with the current culture; for example, "1,5" gives 1.5 under
                // a culture whose decimal separator is a comma.
                valid = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double d);
                value = d;
            }
            else if (_valueType == typeof(int) || _valueType == typeof(short))
            {
                // Short values are checked with int parsing as well, so ReturnValueObject then
                // holds an int.
                valid = int.TryParse(text, out int i);
                value = i;
            }
            else if (_valueType == typeof(bool))
            {
                // Besides "true" and "false" in any letter case, "1" gives true and "0" gives
                // false.
                valid = bool.TryParse(text, out bool b) || text == "1" || text == "0";
                value = b || text == "1";
            }
            // Invalid text returns without a message, and the fields keep their earlier values.
            if (!valid)
                return;
            ReturnValue = text;
            ReturnValueObject = value;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
