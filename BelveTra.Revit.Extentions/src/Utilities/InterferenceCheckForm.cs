/*
 * Shows a DataTable of interference results in a read-only grid that fills the form, under a
 * localized caption.
 */
using System.Data;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>The clashes an interference check found, one row a clash.</summary>
    public class InterferenceCheckForm : Form
    {
        public DataGridView dgData;

        public InterferenceCheckForm(DataTable interferenceData)
        {
            Name = "InterferenceCheckForm";
            Text = Ac.Mui.Localization.GetString("globalCaptionInterferenceCheck", "Interference check");
            // The grid is bound through DataSource, so its columns come from the table's columns.
            // Turning off AllowUserToAddRows hides the blank new-row line.
            dgData = new DataGridView { Name = "dgData", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, DataSource = interferenceData };
            Controls.Add(dgData);
        }
    }
}
