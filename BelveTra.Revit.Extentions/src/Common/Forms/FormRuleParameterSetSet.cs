/*
 * Shows a rule parameter set collection as a tabbed form, with one tab per set. The constructor
 * builds one control per set and fills it from that set. RefreshSets later writes each control's
 * values back into the set at the same position.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>Shows each set of a RuleParameterSetSet in its own RuleParameterSetControl, one tab a set.</summary>
    public class FormRuleParameterSetSet : Form
    {
        /// <summary>
        /// Kept as passed in, so RefreshSets changes the caller's sets in place.
        /// </summary>
        public RuleParameterSetSet RuleParameterSetSet;
        private readonly Document _doc;
        /// <summary>
        /// Holds one control per set, in the same order as set.Items; RefreshSets relies on this to
        /// pair control i with item i.
        /// </summary>
        private readonly List<RuleParameterSetControl> _controls = new List<RuleParameterSetControl>();

        public FormRuleParameterSetSet(RuleParameterSetSet set, Document doc)
        {
            RuleParameterSetSet = set;
            _doc = doc;
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (RuleParameterSet rps in set.Items)
            {
                var control = new RuleParameterSetControl { Dock = DockStyle.Fill };
                control.Init(rps);
                _controls.Add(control);
                // The tab title falls back to the set's Name when its Caption is null, but not
                // when the Caption is an empty string.
                var page = new TabPage(rps.Caption ?? rps.Name);
                page.Controls.Add(control);
                tabs.TabPages.Add(page);
            }
            Controls.Add(tabs);
        }

        /// <summary>Takes the values shown in the controls into their sets.</summary>
        public void RefreshSets()
        {
            // Walks the controls, not the items, by index. If items are added to or removed from
            // the set after construction, the control and item positions no longer match.
            for (int i = 0; i < _controls.Count; i++)
                RuleParameterSetSet.Items[i].Refresh(_controls[i], _doc);
        }
    }
}
