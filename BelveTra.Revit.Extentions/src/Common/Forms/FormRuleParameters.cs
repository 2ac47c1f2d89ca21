using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Edits a set of rule parameters in place in the rule parameter grid.
    /// </summary>
    public class FormRuleParameters : Form
    {
        private readonly RuleParameterSetControl _control = new RuleParameterSetControl { Dock = DockStyle.Fill };
        private readonly Document _document;

        /// <summary>The set the form edits (the one it was given).</summary>
        public RuleParameterSet ParameterSet { get; }

        public FormRuleParameters(RuleParameterSet parameterSet, string caption, bool showText, Document document)
        {
            Text = caption;
            _document = document;
            ParameterSet = parameterSet;
            _control._showText = showText;
            _control.Init(parameterSet);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(_control);
            Controls.Add(ok);
            AcceptButton = ok;
            Shown += (s, e) => _control.SetData();
        }
    }
}
