using System.Windows.Forms;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.RulesConfiguration;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Controllers;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheck
{
    /// <summary>
    /// The sprinkler clash check: its rule grid (ConfigureRulesControl, run by the
    /// InterferenceCheckController), Save, which keeps the rules in the application data, and Run,
    /// which checks the picked sprinklers with the saved rules (the controller's RunInterferenceCheck).
    /// </summary>
    public class InterferenceCheckRulesForm : Form
    {
        public ConfigureRulesControl ucConfigureRules;
        public InterferenceCheckController Controller = new InterferenceCheckController();

        public InterferenceCheckRulesForm(UIApplication uiApp, string libraryLocation)
        {
            Name = "InterferenceCheckRulesForm";
            Text = Ac.Mui.Localization.GetString("globalCaptionInterferenceCheck", "Interference check");
            ucConfigureRules = new ConfigureRulesControl { Name = "ucConfigureRules", Dock = DockStyle.Fill };
            var buttonSave = new Button { Name = "buttonSave", Text = Ac.Mui.Localization.GetString("buttonSave", "Save") };
            buttonSave.Click += (s, e) => Controller.Serialize(ucConfigureRules.dgData);
            var buttonRun = new Button { Name = "buttonRun", Text = Ac.Mui.Localization.GetString("buttonRun", "Run") };
            buttonRun.Click += Controller.RunInterferenceCheck;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { buttonSave, buttonRun });
            Controls.AddRange(new Control[] { ucConfigureRules, buttons });
            Controller.Init(uiApp, ucConfigureRules, libraryLocation);
        }
    }
}
