/*
 * Lets the user edit the mark text for each value of an enumeration-type parameter. Setting Params
 * or Enums rebuilds the left list from the SMEnum entries whose parameter exists; choosing an
 * entry loads its values and marks into a string DataTable bound to the grid. When a cell edit
 * ends, every row of the last loaded table is written back into that SMEnum's Marks, so edits go
 * straight into the supplied object. Load also replaces the label and header texts with localized
 * strings.
 */
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;
using Ac.Mui;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controls
{
   [DesignerGenerated]
internal partial class SMEnumsConfigurator : System.Windows.Forms.UserControl
    {
        private SMParameters _params = null;
        private SMEnums _enums = null;
        /// <summary>
        /// Index of the list entry whose table is now in the grid; SaveEnum writes to this entry,
        /// and -1 means nothing has been loaded yet.
        /// </summary>
        private int _lastSelectedEnumIndex = -1;
        private bool _nonCompactNumbering = false;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMParameters Params
        {
            get
            {
                return _params;
            }
            // Each setter rebuilds the list, but the list is only filled once both Params and
            // Enums are non-null.
            set
            {
                _params = value;
                RefreshEnumsList();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SMEnums Enums
        {
            get
            {
                return _enums;
            }
            set
            {
                _enums = value;
                RefreshEnumsList();
            }
        }

        public bool NonCompactNumbering
        {
            get
            {
                return _nonCompactNumbering;
            }
            set
            {
                _nonCompactNumbering = value;
            }
        }

        private void SMEnumsConfigurator_Load(object sender, EventArgs e)
        {
            SetMultiLanguage();
        }

        private void RefreshEnumsList()
        {
            // With either collection missing, the list is left as it is and LoadEnum just reloads
            // or clears the grid for the current selection.
            if (_enums is null || _params is null)
            {
                LoadEnum();
            }
            else
            {
                ListBoxEnums.Items.Clear();

                var myItems = new MyListBoxItems();
                foreach (var item in _enums)
                {
                    SMParameter param = _params.GetItem(item.Key);
                    // Enums whose key has no parameter in Params, or whose parameter does not
                    // exist, are left out of the list.
                    if (param is object)
                    {
                        if (param.Exists)
                        {
                            myItems.Add(item.Value, param.DisplayName);
                        }
                    }
                }

                myItems.ToListBoxItems(ListBoxEnums.Items);

                if (ListBoxEnums.Items.Count > 0)
                {
                    // Selecting index 0 raises SelectedIndexChanged, which already calls LoadEnum;
                    // the explicit call below also covers an empty list, where the grid is
                    // cleared.
                    ListBoxEnums.SelectedIndex = 0;
                }

                LoadEnum();
            }
        }

        private void LoadEnum()
        {
            if (ListBoxEnums.SelectedItem is null)
            {
                DataGridViewEnumMarks.DataSource = null;
            }
            else
            {
                var item = (MyListBoxItem)ListBoxEnums.SelectedItem;
                // The list item's Key holds the SMEnum itself, so edits made later reach the
                // caller's object.
                var enums = (SMEnum)item.Key;
                _lastSelectedEnumIndex = ListBoxEnums.SelectedIndex;

                var table = new DataTable("table");
                table.Columns.Add("EnumValue", typeof(string));
                table.Columns.Add("EnumName", typeof(string));
                table.Columns.Add("EnumMark", typeof(string));

                foreach (var em in enums.Names)
                {
                    DataRow row = table.NewRow();
                    row["EnumValue"] = em.Key;
                    row["EnumName"] = em.Value;
                    // Marks is read with each key taken from Names, so it needs an entry for every
                    // name.
                    row["EnumMark"] = enums.Marks[em.Key];
                    table.Rows.Add(row);
                }

                // Turning off auto-generation keeps only the designer columns, which bind by
                // DataPropertyName to these three table columns.
                DataGridViewEnumMarks.AutoGenerateColumns = false;
                DataGridViewEnumMarks.DataSource = table;
                Color selBackColor = DataGridViewEnumMarks.BackgroundColor;
                Color selForeColor = DataGridViewEnumMarks.ForeColor;

                // Painting selected cells in the normal colours hides the selection highlight on
                // the read-only name column.
                DataGridViewEnumMarks.Columns["DataGridViewTextBoxColumnEnumName"].DefaultCellStyle.SelectionBackColor = selBackColor;
                DataGridViewEnumMarks.Columns["DataGridViewTextBoxColumnEnumName"].DefaultCellStyle.SelectionForeColor = selForeColor;
            }
        }

        private void SaveEnum()
        {
            if (_lastSelectedEnumIndex < 0)
            { }
            else
            {
                var item = (MyListBoxItem)ListBoxEnums.Items[_lastSelectedEnumIndex];
                SMEnum enums = (SMEnum)item.Key;
                var table = (DataTable)DataGridViewEnumMarks.DataSource;

                foreach (DataRow row in table.Rows)
                {
                    // The key was stored as text, so it is parsed back: key 3 becomes "3" in the
                    // table and 3 again here.
                    int id = int.Parse(row["EnumValue"].ToString());
                    // An empty cell holds DBNull, which the as-cast turns into null and then into
                    // an empty string; " A1 " is saved as "A1".
                    var mark = row["EnumMark"] as string ?? string.Empty;
                    enums.Marks[id] = mark.Trim();
                }
            }
        }

        private void ListBoxEnums_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadEnum();
        }

        private void DataGridViewEnumMarks_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            SaveEnum();
        }

        private void SetMultiLanguage()
        {
            LabelEnums.Text = Localization.GetString("SMEnumsConfigurator_LabelEnums");
            LabelEnumMarks.Text = Localization.GetString("SMEnumsConfigurator_LabelEnumMarks");
            DataGridViewTextBoxColumnEnumName.HeaderText = Localization.GetString("SMEnumsConfigurator_DataGridViewTextBoxColumnEnumName");
            DataGridViewTextBoxColumnEnumName.HeaderText = Localization.GetString("SMEnumsConfigurator_DataGridViewTextBoxColumnEnumName");
        }

        public SMEnumsConfigurator()
        {
            InitializeComponent();
            Load += SMEnumsConfigurator_Load;
        }
    }
}
