/*
 * Shows a grid of parameters a type name can be built from, each with a tick box, prefix and
 * postfix, and stores the ticked ones as the current entry of a rename configuration. The caller
 * fills AllParameters, calls InitializeData and shows the form; OK reads the grid and saves the
 * configuration to the path given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.BIDGUI.Forms.NamingConfiguration
{
    /// <summary>
    /// The type naming dialog: which parameters make up a type name, in order, each with its
    /// prefix and postfix. The choice is kept as the current configuration of the file.
    /// </summary>
    public class FormNamingConfiguration : Form
    {
        public List<ParameterInfoRename> AllParameters = new List<ParameterInfoRename>();
        /// <summary>
        /// Null until OK is pressed; after that it holds the ticked rows in grid order, each a new
        /// object with the row's prefix and postfix.
        /// </summary>
        public List<ParameterInfoRename> SelectedParametersForNumbering;
        public DataGridView dataGridViewParameters = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false };
        readonly RenameConfiguration _configuration;

        public FormNamingConfiguration(string configFilePath)
        {
            // When OpenConfiguration gives null, a new configuration for the same path is used
            // instead.
            _configuration = RenameConfiguration.OpenConfiguration(configFilePath) ?? new RenameConfiguration(configFilePath);
            _configuration.ConfigFilePath = configFilePath;
            Text = Ac.Mui.Localization.GetString("menuItemRenameTypeNameByConfiguration");
            Width = 600;
            Height = 450;
            dataGridViewParameters.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Use", HeaderText = "" });
            dataGridViewParameters.Columns.Add(new DataGridViewTextBoxColumn { Name = "Name", ReadOnly = true, HeaderText = Ac.Mui.Localization.GetString("globalCaptionParameter") });
            dataGridViewParameters.Columns.Add("Prefix", "Prefix");
            dataGridViewParameters.Columns.Add("Postfix", "Postfix");
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = Ac.Mui.Localization.GetString("globalCaptionCancel"), DialogResult = DialogResult.Cancel };
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            bottom.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(dataGridViewParameters);
            Controls.Add(bottom);
            AcceptButton = ok;
            CancelButton = cancel;
            // The button's DialogResult closes the form, and Accept runs in its Click handler, so
            // the configuration is saved before ShowDialog returns OK.
            ok.Click += (s, e) => Accept();
        }

        /// <summary>Lists the parameters, the parts of the current configuration first and ticked.</summary>
        public void InitializeData()
        {
            // These are the parts of the entry whose ConfigGuid equals CurrentConfigGuid; with no
            // configs or no match the list is empty, and every parameter is listed unticked.
            List<ParameterInfoRename> parts = _configuration.RenameConfigs?.FirstOrDefault(c => c.ConfigGuid == _configuration.CurrentConfigGuid)?.RenameParts ?? new List<ParameterInfoRename>();
            foreach (ParameterInfoRename part in parts)
            {
                // A stored part whose parameter is not in AllParameters is dropped; a found one
                // shows the stored prefix and postfix, and the ticked rows come first in stored
                // order.
                ParameterInfoRename parameter = AllParameters.FirstOrDefault(p => p.isEqual(part));
                if (parameter != null)
                    dataGridViewParameters.Rows[dataGridViewParameters.Rows.Add(true, parameter.ParameterInfo.Name, part.Prefix, part.Postfix)].Tag = parameter;
            }
            foreach (ParameterInfoRename parameter in AllParameters.Where(p => !parts.Any(p.isEqual)))
                dataGridViewParameters.Rows[dataGridViewParameters.Rows.Add(false, parameter.ParameterInfo.Name, parameter.Prefix, parameter.Postfix)].Tag = parameter;
        }

        void Accept()
        {
            // Commits a cell still in edit, so a just-typed prefix or a just-clicked tick is read
            // below.
            dataGridViewParameters.EndEdit();
            // Only a cell holding boolean true counts as ticked; an empty Prefix or Postfix cell
            // becomes an empty string.
            SelectedParametersForNumbering = dataGridViewParameters.Rows.Cast<DataGridViewRow>().Where(r => true.Equals(r.Cells["Use"].Value))
                .Select(r => new ParameterInfoRename(r.Cells["Prefix"].Value as string ?? "", r.Cells["Postfix"].Value as string ?? "", ((ParameterInfoRename)r.Tag).ParameterInfo)).ToList();
            RenameConfig config = _configuration.RenameConfigs?.FirstOrDefault(c => c.ConfigGuid == _configuration.CurrentConfigGuid) ?? new RenameConfig("Default");
            config.RenameParts = SelectedParametersForNumbering;
            _configuration.UpdateRenameCofig(config);
            _configuration.CurrentConfigGuid = config.ConfigGuid;
            _configuration.SaveConfiguration();
        }
    }
}
