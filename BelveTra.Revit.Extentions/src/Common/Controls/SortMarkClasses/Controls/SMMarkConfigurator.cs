/*
 * Lets the user build a mark as an ordered list of parts, one per parameter, picked from a list
 * box and edited as rows in a grid. The Mark setter copies the SMMark's parts into grid rows, and
 * every add, remove, move or cell edit then rebuilds that same SMMark from the rows through
 * SaveMark, so the grid order becomes the part order. UsedParameters and AllParameters feed the
 * list box, and the "show all" check box picks which set is shown. RefreshRow decides per row
 * which option cells are editable, and the CellValueChanged handler corrects typed values before
 * each save.
 */
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controls
{
    internal partial class SMMarkConfigurator : UserControl
    {

        #region Properties

        /// <summary>
        /// Sort marks (Bluebeam Parameter from Revit)
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMMark Mark
        {
            get { return _mark; }
            set
            {
                // The stored part list is replaced and the grid is rebuilt from it; assigning null
                // keeps the current rows, because LoadMark returns early on null.
                _mark = value;
                LoadMark();
            }
        }
        private SMMark _mark = null;
        /// <summary>
        /// Set while LoadMark inserts rows, so that cell writes made by RefreshRow, which raise
        /// CellValueChanged, do not make SaveMark clear and refill _mark while LoadMark is still
        /// enumerating it with only part of the rows in the grid.
        /// </summary>
        private bool _loadingMark = false;

        /// <summary>
        /// Parameter list of Revit families
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMParameters UsedParameters
        {
            get { return _usedParams; }
            set
            {
                // The list box stays unfilled until both this and AllParameters have been
                // assigned.
                _usedParams = value;
                LoadParams();
            }
        }
        private SMParameters _usedParams = null;

        /// <summary>
        /// All possible shared parameters in current project
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMParameters AllParameters
        {
            get { return _allParams; }
            set
            {
                _allParams = value;
                LoadParams();
            }
        }
        private SMParameters _allParams = null;

        /// <summary>
        /// Selected Bluebeam parameter to configure
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMParameter Parameter
        {
            get { return _parameter; }
            set
            {
                _parameter = value;
                // Only the label text is updated here; the grid rows do not read this property.
                LabelParameterName.Text = _parameter.InternalDisplayName + " = ";
            }
        }
        private SMParameter _parameter = null;

        #endregion

        #region Constructor
        public SMMarkConfigurator()
        {

            //Этот вызов является обязательным для конструктора.

            InitializeComponent();

        }

        #endregion


        #region Methods

        /// <summary>
        /// Refreshes the parameter list in the parameter selector
        /// </summary>
        private void LoadParams()
        {
            // Both sets must be present before either can be shown, whichever one the check box
            // selects.
            if (_usedParams == null | _allParams == null)
            {
                return;
            }
            // The items come from whichever set the check box chooses and are passed through
            // ToMyListBoxItems into ListBoxParameters.Items.
            if (CheckBoxShowAllParameters.Checked)
            {
                _allParams.ToMyListBoxItems().ToListBoxItems(ListBoxParameters.Items);
            }
            else
            {
                _usedParams.ToMyListBoxItems().ToListBoxItems(ListBoxParameters.Items);
            }
            // The list box is sorted, so index 0 is the first parameter in sorted order.
            if (ListBoxParameters.Items.Count > 0)
            {
                ListBoxParameters.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Reloads the DataGridView from scratch
        /// </summary>
        private void LoadMark()
        {
            if (_mark == null)
            {
                return;
            }
            // The old rows are removed first, so loading a second mark does not append to the
            // first one's rows.
            DataGridViewMark.Rows.Clear();
            _loadingMark = true;
            try
            {
                foreach (SMMarkPart part in _mark)
                {
                    MarkPartToRow(part);
                }
            }
            finally
            {
                _loadingMark = false;
            }
            // This runs after the flag is cleared, so each Nr write raises CellValueChanged and
            // SaveMark, with every row already in the grid.
            RenumberMarkParts();
        }

        /// <summary>
        /// Saves the selected mark
        /// </summary>
        private void SaveMark()
        {
            if (_mark == null || _loadingMark)
            {
                return;
            }
            // _mark is cleared before the rows are read, so an exception from RowToMarkPart leaves
            // it holding only the parts from rows before the failing one.
            _mark.Clear();
            // Parts are added in the grid's row order, which is the order a maintainer sees on
            // screen.
            foreach (DataGridViewRow row in DataGridViewMark.Rows)
            {
                _mark.Add(RowToMarkPart(row));
            }
        }

        /// <summary>
        /// Add parts from the parameter list to the DataGridView
        /// </summary>
        private void AddMarkPart()
        {
            MyListBoxItems lbis = new MyListBoxItems(ListBoxParameters.SelectedItems);
            SMParameters parameters = new SMParameters(lbis);
            // The parts go to the end of the grid unless a row is selected, in which case they go
            // below the last row that GetSelectedRows returns.
            int insertIndex = DataGridViewMark.RowCount;
            List<DataGridViewRow> rows = GetSelectedRows();
            foreach (DataGridViewRow row in rows)
            {
                // The variable is overwritten on each pass, so only the last returned row sets the
                // position; for example, a selected cell in row 2 gives insertIndex 3.
                insertIndex = row.Index + 1;
            }
            foreach (SMParameter parameter in parameters)
            {
                // Following the constructor order used in RowToMarkPart, a new part starts with
                // Digits 0, Start Nr 1, empty prefix and suffix, letters off, empty split text and
                // 0 for Take Member, Take# and Remove#.
                SMMarkPart mp = new SMMarkPart(parameter, 0, 1, "", "", false, "", 0, 0, 0);
                MarkPartToRow(mp, insertIndex);
                SelectRow(insertIndex);
                // Each further parameter lands just below the one added before it, so a
                // multi-selection keeps its list box order; two parameters added at index 3 end up
                // at rows 3 and 4.
                insertIndex++;
            }
            RenumberMarkParts();
            SaveMark();
        }

        /// <summary>
        /// Removes the selected mark part and deletes the row in the list
        /// </summary>
        private void RemoveMarkPart()
        {
            List<DataGridViewRow> rows = GetSelectedRows();
            int selectIndex = 0;
            foreach (DataGridViewRow row in rows)
            {
                // After the loop this holds the index of the last removed row, which is where the
                // selection goes next.
                selectIndex = row.Index;
                DataGridViewMark.Rows.Remove(row);
            }
            // Removing the last row leaves the index one past the end; with 3 rows, removing row 2
            // gives index 2, which is clamped to 1.
            if (selectIndex > DataGridViewMark.Rows.Count - 1)
            {
                selectIndex = DataGridViewMark.Rows.Count - 1;
            }
            // An empty grid gives -1 here, and then nothing is selected.
            if (selectIndex >= 0)
            {
                SelectRow(selectIndex);
            }
            RenumberMarkParts();
            SaveMark();
        }

        /// <summary>
        /// Move the selected parameter up 
        /// </summary>
        private void MoveUpMarkPart()
        {
            List<DataGridViewRow> rows = GetSelectedRows();
            foreach (DataGridViewRow row in rows)
            {
                // The top row cannot move up and is skipped.
                if (row.Index < 1)
                {
                    continue;
                }
                // A copy is inserted above the row before the original is removed; for a row at
                // index 3 the copy goes to 2, the original shifts to 4 and is then removed.
                int insertIndex = row.Index - 1;
                SMMarkPart mp = RowToMarkPart(row);
                MarkPartToRow(mp, insertIndex);
                SelectRow(insertIndex);
                DataGridViewMark.Rows.Remove(row);
            }
            RenumberMarkParts();
            SaveMark();
        }

        /// <summary>
        /// Move the selected parameter down
        /// </summary>
        private void MoveDownMarkPart()
        {
            List<DataGridViewRow> rows = GetSelectedRows();
            foreach (DataGridViewRow row in rows)
            {
                // The last row cannot move down and is skipped.
                if (row.Index > DataGridViewMark.Rows.Count - 2)
                {
                    continue;
                }
                // The offset is 2, not 1, because the copy is inserted while the original is still
                // in the grid; for row 1 of 4 the copy goes in at 3, and removing row 1 leaves it
                // at index 2.
                int insertIndex = row.Index + 2;
                SMMarkPart mp = RowToMarkPart(row);
                MarkPartToRow(mp, insertIndex);
                SelectRow(insertIndex);
                DataGridViewMark.Rows.Remove(row);
            }
            RenumberMarkParts();
            SaveMark();
        }

        /// <summary>
        /// Convert part to row and insert in it to the DataGridview
        /// </summary>
        /// <param name="insertAt">Insert index. -1 == last</param>
        private void MarkPartToRow(SMMarkPart part, int insertAt = -1)
        {
            // A negative index means the row is appended, because inserting at Rows.Count adds it
            // after the last row.
            int index = insertAt;
            if (index < 0)
            {
                index = DataGridViewMark.Rows.Count;
            }
            // The values must follow the column order set in InitializeComponent: hidden
            // Parameter, Nr, name, Split by, Take Member, Take#, Remove#, Letters, Digits, Start
            // Nr, Prefix, Suffix. Nr is a placeholder that RenumberMarkParts overwrites.
            DataGridViewMark.Rows.Insert(index, new object[]
                {
                    part.Parameter, 
                    0, 
                    part.Parameter.DisplayName,
                    part.SplitBy,
                    part.TakeMember,
                    part.TakeSymbols,
                    part.RemoveSymbols,
                    part.Letters,
                    part.Spaces,
                    part.StartNr,
                    part.Prefix,
                    part.Suffix
                });
            // Editability and resets are applied at once, so a new row never shows options that
            // its parameter does not allow.
            RefreshRow(index);
        }

        /// <summary>
        /// Convert row to part
        /// </summary>
        /// <returns></returns>
        private SMMarkPart RowToMarkPart(DataGridViewRow row)
        {
            // The cells are read by column name, so their order does not matter here, but the
            // numeric cells must hold values whose text int.Parse accepts and the Letters cell
            // must hold a bool. Non-string text cells become null.
            SMMarkPart part = new SMMarkPart(
                (SMParameter)row.Cells[DataGridViewTextBoxColumnParameter.Name].Value,
                int.Parse(row.Cells[DataGridViewTextBoxColumnSpaces.Name].Value.ToString()),
                int.Parse(row.Cells[DataGridViewTextBoxColumnStartNr.Name].Value.ToString()),
                row.Cells[DataGridViewTextBoxColumnPrefix.Name].Value as string, 
                row.Cells[DataGridViewTextBoxColumnSuffix.Name].Value as string, 
                (bool)row.Cells[DataGridViewCheckBoxColumnLetters.Name].Value,
                row.Cells[DataGridViewTextBoxColumnSplitBy.Name].Value as string, 
                int.Parse(row.Cells[DataGridViewTextBoxColumnTakeMember.Name].Value.ToString()),
                int.Parse(row.Cells[DataGridViewTextBoxColumnTakeSymbols.Name].Value.ToString()), 
                int.Parse(row.Cells[DataGridViewTextBoxColumnRemoveSymbols.Name].Value.ToString())
                );
            return part;
        }

        /// <summary>
        /// Renumbers all parts
        /// </summary>
        private void RenumberMarkParts()
        {
            foreach (DataGridViewRow row in DataGridViewMark.Rows)
            {
                // The numbers are 1-based, and each write raises CellValueChanged, which saves the
                // mark again.
                row.Cells[DataGridViewTextBoxColumnNr.Name].Value = row.Index + 1;
            }
        }

        /// <summary>
        /// Select row with index
        /// </summary>
        /// <param name="index"></param>
        private void SelectRow(int index)
        {
            // Only the parameter name cell is selected, not the whole row, because the grid uses
            // cell selection; GetSelectedRows maps the cell back to its row.
            DataGridViewMark.Rows[index].Cells[2].Selected = true;
        }

        /// <summary>
        /// Retusn selected and highlighted rows
        /// </summary>
        /// <returns></returns>
        private List<DataGridViewRow> GetSelectedRows()
        {
            // Each row appears at most once in the result, even when it is selected as a row and
            // through several of its cells.
            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in DataGridViewMark.SelectedRows)
            {
                rows.Add(row);
            }
            foreach (DataGridViewCell cell in DataGridViewMark.SelectedCells)
            {
                // A selected Nr cell is moved to the name cell of the same row, so the read-only
                // number column never keeps the selection.
                if (cell.ColumnIndex == 1)
                {
                    cell.Selected = false;
                    SelectRow(cell.RowIndex);
                }
                if (!rows.Contains(DataGridViewMark.Rows[cell.RowIndex]))
                {
                    rows.Add(DataGridViewMark.Rows[cell.RowIndex]);
                }
            }
            return rows;
        }

        /// <summary>
        /// Set enabled state of the buttons
        /// </summary>
        private void RefreshParameterButtons()
        {
            ButtonAdd.Enabled = ListBoxParameters.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Set enabled state of the buttons
        /// </summary>
        private void RefreshMarkPartButtons()
        {
            List<DataGridViewRow> rows = GetSelectedRows();
            // All three buttons follow the same test and do not check whether the selected row is
            // already first or last; the move methods skip such rows.
            ButtonRemove.Enabled = rows.Count > 0;
            ButtonMoveUp.Enabled = rows.Count > 0;
            ButtonMoveDown.Enabled = rows.Count > 0;
        }

        /// <summary>
        /// Returns true, if part has either Integer DisplayType 
        /// or EnableLettersAndDigits ModifiyOption (both allow enabling digits and letters)
        /// </summary>
        /// <param name="param">Parameter</param>
        /// <returns></returns>
        private bool AreDigitsAndLettersAvailable(SMParameter param)
        {
            // For example, an Integer parameter qualifies whatever its modify option is, while a
            // text parameter qualifies only with EnableLettersAndDigits.
            return param.DisplayType == SMParameter.ParameterStorageType.Integer ||
                param.ModifyOption == SMParameter.ParameterModificationOption.EnableLettersAndDigits;
        }

        /// <summary>
        /// Refreshes the row values depending on the selected letter checkbox status
        /// </summary>
        /// <param name="index">Index of row to refresh</param>
        private void RefreshRow(int index)
        {
            DataGridViewRow row = DataGridViewMark.Rows[index];
            // The hidden Parameter cell holds the SMParameter object itself, as inserted by
            // MarkPartToRow.
            SMParameter param = (SMParameter)row.Cells[DataGridViewTextBoxColumnParameter.Name].Value;

            //Letters checkbox
            if (AreDigitsAndLettersAvailable(param))
            {
                row.Cells[DataGridViewCheckBoxColumnLetters.Name].ReadOnly = false;
            }
            else
            {
                row.Cells[DataGridViewCheckBoxColumnLetters.Name].ReadOnly = true;
            }

            //Text options are locked for Integer and Double parameters
            if (param.DisplayType == SMParameter.ParameterStorageType.Integer
                || param.DisplayType == SMParameter.ParameterStorageType.Double)
            {
                // These cells are only ever locked here, which works because the method is first
                // called on rows that MarkPartToRow has just inserted.
                row.Cells[DataGridViewTextBoxColumnSplitBy.Name].ReadOnly = true;
                row.Cells[DataGridViewTextBoxColumnSplitBy.Name].Style.ForeColor = Color.Gray;
                row.Cells[DataGridViewTextBoxColumnTakeMember.Name].ReadOnly = true;
                row.Cells[DataGridViewTextBoxColumnTakeMember.Name].Style.ForeColor = Color.Gray;
                row.Cells[DataGridViewTextBoxColumnTakeSymbols.Name].ReadOnly = true;
                row.Cells[DataGridViewTextBoxColumnTakeSymbols.Name].Style.ForeColor = Color.Gray;
                row.Cells[DataGridViewTextBoxColumnRemoveSymbols.Name].ReadOnly = true;
                row.Cells[DataGridViewTextBoxColumnRemoveSymbols.Name].Style.ForeColor = Color.Gray;
            }

            //Digits are available only when the parameter allows them and letters are off
            bool b = false;
            // b is true only when the parameter allows digits and letters and the Letters box is
            // unticked; Convert.ToBoolean treats an empty cell as unticked.
            if (AreDigitsAndLettersAvailable(param))
            {
                if (!Convert.ToBoolean(row.Cells[DataGridViewCheckBoxColumnLetters.Name].Value))
                {
                    b = true;
                }
            }

            //Digits
            row.Cells[DataGridViewTextBoxColumnSpaces.Name].ReadOnly = !b;
            row.Cells[DataGridViewTextBoxColumnSpaces.Name].Style.ForeColor = b ? row.DefaultCellStyle.ForeColor : Color.Gray;

            //Start Nr
            if (param.InternalName == "BID_SortMarkNumber")
            {
                // For an Integer BID_SortMarkNumber parameter with Letters unticked, b is true and
                // both Digits and Start Nr are editable.
                row.Cells[DataGridViewTextBoxColumnStartNr.Name].ReadOnly = !b;
                row.Cells[DataGridViewTextBoxColumnStartNr.Name].Style.ForeColor = b ? row.DefaultCellStyle.ForeColor : Color.Gray;
            }
            else
            {
                row.Cells[DataGridViewTextBoxColumnStartNr.Name].ReadOnly = true;
                row.Cells[DataGridViewTextBoxColumnStartNr.Name].Style.ForeColor = Color.Gray;
            }

            //Reset digits and start number based on letters checkbox
            if (!b)
            {
                // Reached only when b is false, so a qualifying parameter here has Letters ticked,
                // which means Digits is reset to 0 but Start Nr keeps its value.
                if (AreDigitsAndLettersAvailable(param))
                {
                    if ((bool)row.Cells[DataGridViewCheckBoxColumnLetters.Name].Value)
                    {
                        row.Cells[DataGridViewTextBoxColumnSpaces.Name].Value = 0;
                    }
                }
                else
                {
                    // A parameter without digits and letters support is forced back to Digits 0
                    // and Start Nr 1 on every refresh.
                    row.Cells[DataGridViewTextBoxColumnSpaces.Name].Value = 0;
                    row.Cells[DataGridViewTextBoxColumnStartNr.Name].Value = 1;
                }
            }

            //But enable start number, if digits are not available and letters are on
            if (AreDigitsAndLettersAvailable(param))
            {
                // This runs after the name check above, so with Letters ticked Start Nr becomes
                // editable for any qualifying parameter, not only BID_SortMarkNumber.
                if ((bool)row.Cells[DataGridViewCheckBoxColumnLetters.Name].Value)
                {
                    row.Cells[DataGridViewTextBoxColumnStartNr.Name].ReadOnly = false;
                    row.Cells[DataGridViewTextBoxColumnStartNr.Name].Style.ForeColor = row.DefaultCellStyle.ForeColor;
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The buttons start in states that match the empty selection, and the designer texts are
        /// replaced by localized ones.
        /// </summary>
        private void SMMarkConfigurator2_Load(object sender, EventArgs e)
        {
            RefreshParameterButtons();
            RefreshMarkPartButtons();
            SetMultiLanguage();
        }

        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            AddMarkPart();
        }

        private void ButtonRemove_Click(object sender, EventArgs e)
        {
            RemoveMarkPart();
        }

        private void ButtonMoveUp_Click(object sender, EventArgs e)
        {
            MoveUpMarkPart();
        }

        private void ButtonMoveDown_Click(object sender, EventArgs e)
        {
            MoveDownMarkPart();
        }

        private void DataGridViewMark_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Header cells report index -1 and carry no part data.
                if (e.ColumnIndex == -1)
                {
                    return;
                }
                if (e.RowIndex == -1)
                {
                    return;
                }
                DataGridViewColumn col = DataGridViewMark.Columns[e.ColumnIndex];
                if (DataGridViewTextBoxColumnSpaces.Index == e.ColumnIndex)
                {
                    //For 'Digits' check for number
                    try
                    {
                        // A typed value such as "12" passes and stays as text, which RowToMarkPart
                        // later parses; "abc" throws and is replaced by 0.
                        Convert.ToInt32(DataGridViewMark[e.ColumnIndex, e.RowIndex].Value);
                    }
                    catch (Exception)
                    {
                        // Writing the value raises CellValueChanged again, and the second pass
                        // finds a valid number and saves.
                        DataGridViewMark[e.ColumnIndex, e.RowIndex].Value = 0;
                    }
                }
                else if (DataGridViewTextBoxColumnStartNr.Index == e.ColumnIndex)
                {
                    //For 'Start Nr' check for number
                    try
                    {
                        Convert.ToInt32(DataGridViewMark[e.ColumnIndex, e.RowIndex].Value);
                    }
                    catch (Exception)
                    {
                        // Start Nr falls back to 1, not 0, matching the default given to new
                        // parts.
                        DataGridViewMark[e.ColumnIndex, e.RowIndex].Value = 1;
                    }
                }
                else if (DataGridViewCheckBoxColumnLetters.Index == e.ColumnIndex)
                {
                    //For 'Letters' refresh row
                    RefreshRow(e.RowIndex);
                }
                //For 'Take member', 'Take Symbols' and 'Remove Symbols' check for non-empty and number
                else if (DataGridViewTextBoxColumnTakeMember.Index == e.ColumnIndex
                        || DataGridViewTextBoxColumnTakeSymbols.Index == e.ColumnIndex
                        || DataGridViewTextBoxColumnRemoveSymbols.Index == e.ColumnIndex)
                    try
                    {
                        // A cleared cell becomes 0, because RowToMarkPart cannot parse an empty
                        // value.
                        if (DataGridViewMark[e.ColumnIndex, e.RowIndex].Value == null)
                        {
                            DataGridViewMark[e.ColumnIndex, e.RowIndex].Value = 0;
                        }
                        else
                        {
                            Convert.ToInt32(DataGridViewMark[e.ColumnIndex, e.RowIndex].Value);
                        }
                    }
                    catch (Exception)
                    {
                        DataGridViewMark[e.ColumnIndex, e.RowIndex].Value = 0;
                    }
                // The save runs for every column, including Prefix, Suffix and Split by, which are
                // not checked.
                SaveMark();
            }
            catch
            {

            }
        }

        private void DataGridViewMark_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void ListBoxParameters_DoubleClick(object sender, EventArgs e)
        {
            // A double-click adds the parameter in the same way as the Add button.
            AddMarkPart();
        }

        private void ListBoxParameters_Click(object sender, EventArgs e)
        {
            RefreshParameterButtons();
        }

        private void DataGridViewMark_SelectionChanged(object sender, EventArgs e)
        {
            // When GetSelectedRows moves the selection off an Nr cell, this event is raised again
            // and the buttons are recomputed for the new cell.
            RefreshMarkPartButtons();
        }

        private void CheckBoxShowAllParameters_CheckedChanged(object sender, EventArgs e)
        {
            // The list box is rebuilt from the other parameter set; the grid rows are not changed.
            LoadParams();
        }

        #endregion
        private void SetMultiLanguage()
        {
            // Each key is the control's name with an SMMarkConfigurator_ prefix; the hidden
            // Parameter column and the untitled Nr column are left unchanged.
            LabelAvailableParameters.Text = Localization.GetString("SMMarkConfigurator_LabelAvailableParameters");
            CheckBoxShowAllParameters.Text = Localization.GetString("SMMarkConfigurator_CheckBoxShowAllParameters");
            ButtonAdd.Text = Localization.GetString("SMMarkConfigurator_ButtonAdd");
            ButtonRemove.Text = Localization.GetString("SMMarkConfigurator_ButtonRemove");
            ButtonMoveUp.Text = Localization.GetString("SMMarkConfigurator_ButtonMoveUp");
            ButtonMoveDown.Text = Localization.GetString("SMMarkConfigurator_ButtonMoveDown");

            //Table columns
            DataGridViewTextBoxColumnParameterName.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnParameterName");
            DataGridViewCheckBoxColumnLetters.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewCheckBoxColumnLetters");
            DataGridViewTextBoxColumnSpaces.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnSpaces");
            DataGridViewTextBoxColumnPrefix.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnPrefix");
            DataGridViewTextBoxColumnSuffix.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnSuffix");
            DataGridViewTextBoxColumnStartNr.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnStartNr");
            DataGridViewTextBoxColumnSplitBy.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnSplitBy");
            DataGridViewTextBoxColumnTakeMember.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnTakeMember");
            DataGridViewTextBoxColumnTakeSymbols.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnTakeSymbols");
            DataGridViewTextBoxColumnRemoveSymbols.HeaderText = Localization.GetString("SMMarkConfigurator_DataGridViewTextBoxColumnRemoveSymbols");
        }
    }
}
