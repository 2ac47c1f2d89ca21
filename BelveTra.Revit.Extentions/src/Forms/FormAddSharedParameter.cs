/*
 * Dialog for defining a new shared parameter: a trimmed name, a data type picked from a flattened
 * map of spec types, a built-in parameter group and an instance flag. Clicking OK runs Accept.
 * Accept rejects an empty name, a name already in the existing dictionary, or no type, and
 * otherwise fills ParameterForCreation and closes with OK. Callers read ParameterForCreation only
 * after an OK result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// Asks for a new shared parameter: its name (one not yet among the existing shared
    /// parameters), its type, its group and whether it is an instance parameter.
    /// </summary>
    public class FormAddSharedParameter : Form
    {
        public TextBox textBoxName = new TextBox { Dock = DockStyle.Top };
        public ComboBox comboBoxType = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        public ComboBox comboBoxGroup = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        public CheckBox checkBoxInstance = new CheckBox { Dock = DockStyle.Top, Checked = true, Text = Localization.GetString("globalCaptionInstance") };
        /// <summary>
        /// A null dictionary is replaced with an empty one, so no name is then rejected as a
        /// duplicate.
        /// </summary>
        private readonly Dictionary<string, SharedParameterInfo> _existing;

        /// <summary>
        /// Stays null until Accept succeeds.
        /// </summary>
        public ParameterInfo ParameterForCreation { get; private set; }
        public SharedParametersSettings Settings { get; set; }

        public FormAddSharedParameter(Document document, Dictionary<string, SharedParameterInfo> existingSharedParameters, Dictionary<ForgeTypeId, Dictionary<string, ForgeTypeId>> specTypeIds)
        {
            _existing = existingSharedParameters ?? new Dictionary<string, SharedParameterInfo>();
            Text = Localization.GetString("globalCaptionCreateNewSharedParameter");
            comboBoxType.DisplayMember = "Key";
            // Every inner dictionary is merged into one list of name-to-type pairs showing the
            // name. A name found in two inner dictionaries is listed twice.
            comboBoxType.DataSource = specTypeIds.Values.SelectMany(d => d).ToList();
            comboBoxGroup.DisplayMember = "Value";
            // Each built-in group is paired with its Revit label, which is what the list displays;
            // the group id is the key.
            comboBoxGroup.DataSource = ParameterUtils.GetAllBuiltInGroups().Select(g => new KeyValuePair<ForgeTypeId, string>(g, LabelUtils.GetLabelForGroup(g))).ToList();
            var buttonOk = new Button { Dock = DockStyle.Bottom, Text = "OK" };
            buttonOk.Click += (s, e) => Accept();
            // Docking lays out the last-added control first. Adding in this reverse order stacks
            // the name on top, then type, group and the checkbox, with OK at the bottom.
            Controls.AddRange(new Control[] { buttonOk, checkBoxInstance, comboBoxGroup, comboBoxType, textBoxName });
            AcceptButton = buttonOk;
        }

        /// <summary>Closes with OK only for a name that is filled in and not a shared parameter yet.</summary>
        public void Accept()
        {
            string name = textBoxName.Text.Trim();
            // Checks the trimmed name against the existing keys using the dictionary's own
            // comparer. For example, " Area " is checked as "Area".
            if (name.Length == 0 || _existing.ContainsKey(name) || comboBoxType.SelectedItem == null)
            {
                MessageBox.Show(Localization.GetString("messageParameterNameIsNotValid"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ParameterForCreation = new ParameterInfo
            {
                Name = name,
                ParameterType = ((KeyValuePair<string, ForgeTypeId>)comboBoxType.SelectedItem).Value,
                ParameterGroup = ((KeyValuePair<ForgeTypeId, string>)comboBoxGroup.SelectedItem).Key,
                Instance = checkBoxInstance.Checked
            };
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }
    }
}
