using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Forms;

namespace BelveTra.Revit.Extentions.Common.RulesConfiguration
{
    /// <summary>
    /// The rules grid with the parameter panel of the selected rule below it. The controller that
    /// Init attaches builds the columns and receives the grid's events.
    /// </summary>
    public class ConfigureRulesControl : UserControl
    {
        public RuleParameterConfigurationController Controller;
        public DataGridView dgData;
        public RuleParameterSetControl ruleParameterSetControlMain;

        public ConfigureRulesControl()
        {
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            dgData = new DataGridView { Name = "dgData", Dock = DockStyle.Fill };
            ruleParameterSetControlMain = new RuleParameterSetControl { Name = "ruleParameterSetControlMain", Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(dgData);
            split.Panel2.Controls.Add(ruleParameterSetControlMain);
            Controls.Add(split);

            dgData.SelectionChanged += (s, e) => Controller?.SelectionChanged(s, e);
            dgData.CellValueChanged += (s, e) => Controller?.CellValueChanged(s, e);
            dgData.RowsAdded += (s, e) => Controller?.RowsAdded(s, e);
        }
    }
}
