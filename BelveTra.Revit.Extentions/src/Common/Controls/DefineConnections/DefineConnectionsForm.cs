using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls.DefineConnections
{
    /// <summary>
    /// Asks what the beam loads are set according to and whether beam and slab cooperate well.
    /// </summary>
    public class DefineConnectionsForm : Form
    {
        public ComboBox cbAccordingTo = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        public CheckBox checkBoxGoodCooperation = new CheckBox { Dock = DockStyle.Top, Text = Localization.GetString("checkBoxGoodCooperation") };

        public DefineConnectionsForm(string caption)
        {
            Text = caption;
            cbAccordingTo.DataSource = new[] { "Slab", "Beam" };
            var buttonOk = new Button { Dock = DockStyle.Bottom, Text = "OK", DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { buttonOk, checkBoxGoodCooperation, cbAccordingTo });
            AcceptButton = buttonOk;
        }
    }
}
