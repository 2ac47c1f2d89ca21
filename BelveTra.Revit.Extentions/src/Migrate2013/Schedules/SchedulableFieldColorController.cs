using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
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

        /// <summary>The fields a schedule of the shown categories can show.</summary>
        public IList<SchedulableField> SchedulableFields;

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

        /// <summary>Adds the check box to the bid data grid's top panel at the cell.</summary>
        public void RefreshControlsBidData(TableLayoutPanel panel, int column, int row)
        {
            RefreshControls(panel);
            panel.SetCellPosition(panel.Controls[panel.Controls.Count - 1], new TableLayoutPanelCellPosition(column, row));
        }

        /// <summary>The fields of a schedule of each category (a schedule made and rolled back).</summary>
        public void ExtractSchedulableFields(Document document, List<Category> categories)
        {
            var fields = new List<SchedulableField>();
            // Inside an open transaction (a modal command's) a sub-transaction is rolled back.
            var transaction = document.IsModifiable ? null : new Transaction(document, "SchedulableFields");
            var subTransaction = document.IsModifiable ? new SubTransaction(document) : null;
            transaction?.Start();
            subTransaction?.Start();
            foreach (Category category in categories)
                fields.AddRange(ViewSchedule.CreateSchedule(document, category.Id).Definition.GetSchedulableFields());
            subTransaction?.RollBack();
            transaction?.RollBack();
            SchedulableFields = fields;
        }
    }
}
