using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.CalculateValue
{
    /// <summary>
    /// Picks one item (a parameter or a function name) from a list; <see cref="SelectedId"/> is its index,
    /// or -1 when none is chosen.
    /// </summary>
    public class SelectParameterListForm : Form
    {
        private readonly ListBox _listBox = new ListBox { Dock = DockStyle.Fill };

        public int SelectedId => _listBox.SelectedIndex;

        public SelectParameterListForm(List<string> items)
        {
            var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            _listBox.Items.AddRange(items.ToArray());
            _listBox.DoubleClick += (s, e) => { if (SelectedId >= 0) { DialogResult = DialogResult.OK; Close(); } };
            Controls.Add(_listBox);
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
