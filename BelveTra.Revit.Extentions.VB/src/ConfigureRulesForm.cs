/*
 * Runs a dialog that hosts a ConfigureRulesControl and sends each bottom button to that control.
 * The three-argument constructor calls Init with the UIApplication and library folder, and Load
 * then positions the form and calls InitFormData. The buttons save, reload the default rules, or
 * load from and save to a chosen file. Closing asks whether to save, unless _ask4Save has been
 * cleared. That happens only when a loaded file leaves RulesConfiguration null.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms.PropertyGridInternal;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions;
using System.ComponentModel.Design;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ConfigureRulesForm : Form // Implements IF1Help
    {
        private Autodesk.Revit.UI.UIApplication _uiApp;
        private bool _ask4Save;
        private string CoreLIBRARY_LOCATION;

        public ConfigureRulesForm() : base()
        {
            FormClosed += ConfigureRulesForm_FormClosed;
            FormClosing += ConfigureRulesForm_FormClosing;
            Load += ConfigureRulesForm_Load;

            // Starts as true so that every close prompts to save until a failed file load turns it
            // off.
            _ask4Save = true;

            this.InitializeComponent();

            // Localization and the F1 help handler are wired only outside design mode.
            if (!this.DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
                HelpRequested += OpenHelp;
            }
        }

        public ConfigureRulesForm(Autodesk.Revit.UI.UIApplication uiApp, string capture, string CoreLIBRARY_LOCATION) : this()
        {
            _uiApp = uiApp;
            this.CoreLIBRARY_LOCATION = CoreLIBRARY_LOCATION;
            // The control is initialized from the library folder before Load runs, so InitFormData
            // later sees a prepared control.
            ucConfigureRules.Init(_uiApp, this.CoreLIBRARY_LOCATION, null);
            this.Text = capture;
        }

        private void ConfigureRulesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_ask4Save)
            {

            }
        }

        private void ConfigureRulesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.buttonClose.Focus();

            if (_ask4Save)
            {
                // Yes saves and then closes, No closes without saving, and Cancel sets e.Cancel to
                // keep the form open.
                var result = Interaction.MsgBox("Save Changes ?", MsgBoxStyle.YesNoCancel, Text);
                if (result == MsgBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                else if (result == MsgBoxResult.Yes) ucConfigureRules.SaveData();
            }
        }

        private void ConfigureRulesForm_Load(object sender, EventArgs e)
        {
            MyGUI.SetFormLocationByMouse(this);

            SetMultilanguage();

            ucConfigureRules.InitFormData();
        }

        private void SetMultilanguage()
        {

        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            ucConfigureRules.SaveData();
        }

        private void btLoadDefault_Click(object sender, EventArgs e)
        {
            // If the default RulesConfiguration.xml is absent from the library folder, the button
            // does nothing.
            string default_configuration = Path.Combine(CoreLIBRARY_LOCATION, "RulesConfiguration.xml");
            if (!File.Exists(default_configuration))
                return;

            // The default file is copied to the application-data file, then the control is
            // re-initialized from the library folder.
            var xmlFileAC_Temp = ApplicationData.GetFileName("_RulesConfiguration.xml", true);
            File.Copy(default_configuration, xmlFileAC_Temp);
            ucConfigureRules.Init(_uiApp, CoreLIBRARY_LOCATION, null);
        }

        private void btLoadFile_Click(object sender, EventArgs e)
        {
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Init gets the chosen file's path here, not the library folder passed in the
                // constructor.
                ucConfigureRules.Init(_uiApp, openFileDialog.FileName, null);
                if (ucConfigureRules.RulesConfiguration == null)
                {
                    // Clearing the flag first lets Close skip the save prompt when the file
                    // produced no configuration.
                    _ask4Save = false;
                    Close();
                }
            }
        }

        private void btSaveFile_Click(object sender, EventArgs e)
        {
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var result = saveFileDialog.ShowDialog();
            // A cancelled dialog writes nothing.
            if (result == DialogResult.OK) ucConfigureRules.SaveData(saveFileDialog.FileName);
        }

        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }
    }
}
