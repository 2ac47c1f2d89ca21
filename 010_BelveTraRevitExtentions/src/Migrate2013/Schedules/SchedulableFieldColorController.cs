using System;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Migrate2013.Schedules
{
    /// <summary>
    /// The check box of the element grids that colours the columns a schedule cannot show.
    /// </summary>
    public class SchedulableFieldColorController
    {
        public static bool _isChecked;

        private readonly Action<bool> _checkedChanged;

        public SchedulableFieldColorController(Action<bool> checkedChanged)
        {
            _checkedChanged = checkedChanged;
        }

        /// <summary>
        /// Adds the check box to the top panel of the grid's form.
        /// </summary>
        public void RefreshControls(TableLayoutPanel panel)
        {
            CheckBox checkBox = new CheckBox { AutoSize = true, Checked = _isChecked, Text = Ac.Mui.Localization.GetString("globalCaptionShowNotSchedulableFields") };
            checkBox.CheckedChanged += (s, e) => { _isChecked = checkBox.Checked; _checkedChanged?.Invoke(_isChecked); };
            panel.Controls.Add(checkBox);
        }
    }
}
