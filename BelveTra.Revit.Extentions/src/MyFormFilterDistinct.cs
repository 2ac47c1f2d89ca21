/*
 * Shows the distinct non-blank values of chosen columns of a DataTable side by side in a read-only
 * grid, then turns the cells the user selects into a RowFilter on that table's default view.
 * Within one column the selected values are joined with OR, and the groups for different columns
 * are joined with AND. The table is passed by the second constructor, and the click handler later
 * filters that same object, so the caller sees the filter on its own table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using Ac.Mui;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions
{
    internal partial class MyFormFilterDistinct
    {
        public MyFormFilterDistinct() : base()
        {
            // The Load handler places the form near the mouse pointer.
            Load += MyFormFilterDistinct_Load;
            InitializeComponent();
            // Replaces the designer's button text with the localized OK text.
            btApplyFilter.Text = Localization.GetString("buttonOK");
        }

        /// <summary>
        /// Each key in saFields is a source column name and becomes a grid column; each value is
        /// its header text.
        /// </summary>
        public MyFormFilterDistinct(ref DataTable dtMain, Dictionary<string, string> saFields) : this()
        {
            this.dtMain = dtMain;
            int iIndex = -1;
            var dtFilter = new DataTable("Data");
            string strVal = "";
            // This is a new view with no row filter, so values are read from all current rows,
            // whatever filter the table's default view already has.
            var dvNew = new DataView(dtMain, "", "", DataViewRowState.CurrentRows);
            foreach (var s in saFields)
            {
                iIndex = -1;
                dtFilter.Columns.Add(s.Key);
                // Passing true makes ToTable return each value once.
                var dt = dvNew.ToTable(true, new[] { s.Key });
                dt.Columns[0].ColumnName = "FieldValue";
                var dv = dt.DefaultView;
                dv.Sort = "FieldValue";
                int i = 0;
                int loopTo = dv.Count - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    strVal = dv[i]["FieldValue"].ToString().Trim();
                    // Blank values are skipped and use no row. Column A with "", "x" and "y" fills
                    // rows 0 and 1 with x and y.
                    if ((strVal ?? "") == (@"" ?? ""))
                        strVal = "";
                    else
                    {
                        iIndex = iIndex + 1;
                        // All columns share the rows. If A has three values and B has one, there
                        // are three rows, and B fills only row 0.
                        if (iIndex >= dtFilter.Rows.Count)
                        {
                            DataRow r = dtFilter.NewRow();
                            // The value is stored untrimmed so that the filter later matches the
                            // exact text in the table.
                            r[s.Key] = dv[i]["FieldValue"].ToString();
                            dtFilter.Rows.Add(r);
                        }
                        else
                        {
                            dtFilter.Rows[iIndex][s.Key] = dv[i]["FieldValue"].ToString();
                        }
                    }
                }

                dt = null;
            }

            dgData.DataSource = dtFilter;
            foreach (var item in saFields)
            {
                try
                {
                    // If the header cannot be set, the error is recorded, cleared and ignored.
                    dgData.Columns[item.Key].HeaderText = item.Value;
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
            }
        }

        private void btApplyFilter_Click(object sender, EventArgs e)
        {
            // With nothing selected the form stays open.
            if (dgData.SelectedCells.Count == 0)
                return;
            var filterStr = "";
            var dtFilter = DataSetUtilities.createFilterTable();
            foreach (DataGridViewCell dgc in dgData.SelectedCells)
            {
                string FieldName = dgc.DataGridView.Columns[dgc.ColumnIndex].Name;
                // Cells left empty by the constructor hold DBNull, whose text is empty, so they
                // are skipped.
                string fieldValue = dgc.Value.ToString();
                if (fieldValue.Length == 0)
                    continue;
                _ = dtFilter.Rows.Add(new object[] { FieldName, fieldValue });
            }

            if (dtFilter.Rows.Count == 0)
                return;
            var dvFilter = dtFilter.DefaultView;
            bool needAdd = false;
            string fieldsFilter = "";
            var dtMainFields = dtFilter.DefaultView.ToTable(true, new[] { "Name" });
            foreach (DataRow rMain in dtMainFields.Rows)
            {
                // Limits the view to the values picked for one column.
                dvFilter.RowFilter = "Name='" + DataSetUtilities.SqlEncode(Conversions.ToString(rMain["Name"])) + "'";
                fieldsFilter = "";
                int loopTo = dvFilter.Count - 1;
                for (int i = 0, loopTo1 = loopTo; i <= loopTo1; i++)
                    fieldsFilter = Conversions.ToString(Operators.AddObject((object)fieldsFilter, Operators.ConcatenateObject(Operators.AddObject(Operators.ConcatenateObject(Operators.ConcatenateObject(" OR ", Operators.AddObject(Operators.AddObject("[", dvFilter[i]["Name"]), "]")), "='"), DataSetUtilities.SqlEncode(Conversions.ToString(dvFilter[i]["Value"]))), "'")));
                // Removes the leading " OR ". If x and y are selected in A, this gives "([A]='x'
                // OR [A]='y')".
                fieldsFilter = "(" + fieldsFilter.Substring(4) + ")";
                filterStr = filterStr + " AND " + fieldsFilter;
            }

            // Removes the leading " AND ". Adding z selected in B gives "([A]='x' OR [A]='y') AND
            // ([B]='z')".
            filterStr = filterStr.Substring(5);
            // Replaces any row filter already set on the caller's table.
            dtMain.DefaultView.RowFilter = filterStr;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void MyFormFilterDistinct_Load(object sender, EventArgs e)
        {
            MyGUI.SetFormLocationByMouse(this);
        }
    }
}
