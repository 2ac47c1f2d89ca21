/*
 * A fixed-size Windows Forms dialog edits one folder path, filled from the caller's value and
 * changed by typing or through a folder browser. PromptForLicenceFolder builds the form, shows it
 * modally and disposes it. It returns the text box's contents on OK and an empty string on any
 * other result.
 */
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.NetworkLicense.Forms
{
    /// <summary>
    /// Asks for the folder on the network share that holds the licence file.
    /// </summary>
    public class LicenseLocationForm : Form
    {
        /// <summary>
        /// The text box is a field so that the static prompt can read its text after the dialog
        /// closes. The buttons are only locals.
        /// </summary>
        private readonly TextBox textBoxFolder = new TextBox { Left = 12, Top = 12, Width = 300 };

        public LicenseLocationForm(string folder)
        {
            Text = Localization.GetString("messageConfigureLicencePath");
            ClientSize = new System.Drawing.Size(420, 76);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            textBoxFolder.Text = folder;
            var buttonBrowse = new Button { Left = 320, Top = 10, Width = 88, Text = "..." };
            buttonBrowse.Click += (s, e) =>
            {
                // The browser opens at the typed path. Its choice replaces the text only on OK, so
                // cancelling the browser keeps what was typed.
                using (var dialog = new FolderBrowserDialog { SelectedPath = textBoxFolder.Text })
                    if (dialog.ShowDialog(this) == DialogResult.OK) textBoxFolder.Text = dialog.SelectedPath;
            };
            // The DialogResult on each button closes the modal form with that result, so neither
            // button needs a click handler.
            var buttonOk = new Button { Left = 226, Top = 42, Width = 88, Text = "OK", DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Left = 320, Top = 42, Width = 88, Text = "Cancel", DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { textBoxFolder, buttonBrowse, buttonOk, buttonCancel });
            // Enter acts as OK and Escape as Cancel.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        /// <summary>
        /// The folder chosen, or an empty string when the user cancels.
        /// </summary>
        public static string PromptForLicenceFolder(string folder)
        {
            // The text is read inside the using block, before the form is disposed.
            using (var form = new LicenseLocationForm(folder))
                return form.ShowDialog() == DialogResult.OK ? form.textBoxFolder.Text : string.Empty;
        }
    }
}
