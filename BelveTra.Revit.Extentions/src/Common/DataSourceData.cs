/*
 * Describes a lookup list backed by a DataTable: which columns give the display text, the stored
 * value, the sort order and an object value, plus the currently selected display text. Only the
 * names, the selection and the ValueStrings list are XML-serialized; the table and data set are
 * rebuilt through a constructor or SetData. The helper methods convert between display text and
 * value through views from DataSetUtilities.GetDataView. In data-set mode, SetData splits the rows
 * into a table of remaining rows and a table of rows named in ValueStrings.
 */
namespace BelveTra.Revit.Extentions.Common
{
    using System.Collections.Generic;
    using System.Data;
    using System.Xml.Serialization;
    using BelveTra.Revit.Extentions.Utilities;

    public class DataSourceData
    {
        #region xml serialization ignore properties

        /// <summary>
        /// Excluded from XML, so after deserialization both are null until SetData or a constructor
        /// assigns them.
        /// </summary>
        [XmlIgnoreAttribute()]
        public DataTable DataTable;

        [XmlIgnoreAttribute()]
        public DataSet DataSet;

        #endregion

        #region xml serialization properties

        public string DataTableName;

        public string DisplayName;

        public string ValueName;

        public string SortName;

        public string ObjectValueName;

        public string SelectedDisplayName;

        /// <summary>
        /// Display texts of the selected items; in data-set mode SetData moves the matching rows
        /// into the selected table.
        /// </summary>
        public List<string> ValueStrings;

        public DataSourceDataType DataSourceType;

        #endregion

        #region constructors

        public DataSourceData()
        {
        }

        /// <summary>
        /// Table mode: DataSourceType keeps its default value and ValueStrings stays null.
        /// </summary>
        public DataSourceData(DataTable DataTable, string DisplayName, string ValueName, string SortName, string ObjectValueName)
        {
            this.DataTable = DataTable;
            this.DataTableName = DataTable.TableName;
            this.DisplayName = DisplayName;
            this.ValueName = ValueName;
            this.SortName = SortName;
            this.ObjectValueName = ObjectValueName;
        }

        /// <summary>
        /// Data-set mode: DataTable becomes a copy of the first table and keeps its name. The sort
        /// at the next steps is therefore set on the data set's own first table, not on the copy.
        /// </summary>
        public DataSourceData(DataSet DataSet, string DisplayName, string ValueName, string SortName, string ObjectValueName)
        {
            this.DataSet = DataSet;
            this.DataTable = this.DataSet.Tables[0].Copy();
            this.DataTableName = DataTable.TableName;
            this.DisplayName = DisplayName;
            this.ValueName = ValueName;
            this.SortName = SortName;
            this.DataSet.Tables[DataTableName].DefaultView.Sort = this.SortName;
            this.ObjectValueName = ObjectValueName;
            this.ValueStrings = new List<string>();
            this.DataSourceType = DataSourceDataType.DataSet;
        }

        #endregion

        #region helper METHODS

        /// <summary>
        /// Returns the value column only when the selected display text matches exactly one row;
        /// zero matches, duplicates or an exception all give null.
        /// </summary>
        public string GetValueByDisplayName()
        {
            try
            {
                DataView dv = DataSetUtilities.GetDataView(this.DataTable, this.DisplayName, SelectedDisplayName);
                if (dv != null && dv.Count == 1)
                {
                    return dv[0][this.ValueName].ToString();
                }
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Unlike GetValueByDisplayName, this accepts several matches and returns the object value
        /// from the first row of the view.
        /// </summary>
        public object GetObjectValueByName(string fieldValue)
        {
            try
            {
                DataView dv = DataSetUtilities.GetDataView(this.DataTable, this.DisplayName, fieldValue);
                if (dv != null && dv.Count > 0)
                {
                    return dv[0][this.ObjectValueName];
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        public object GetObjectValueBySelectedDisplayName()
        {
            try
            {
                DataView dv = DataSetUtilities.GetDataView(this.DataTable, this.DisplayName, this.SelectedDisplayName);
                if (dv != null && dv.Count > 0)
                {
                    return dv[0][this.ObjectValueName];
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Appends a semicolon after each item, so ["A","B"] gives "A;B;"; a null or empty list
        /// gives "".
        /// </summary>
        public string ValueStrings_ToString()
        {
            try
            {
                string value = "";
                if (this.ValueStrings == null || this.ValueStrings.Count == 0)
                {
                    return value;
                }

                foreach (var item in this.ValueStrings)
                {
                    value = value + item + ";";
                }

                return value;
            }
            catch (System.Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// In data-set mode, builds a data set named "Data" holding a copy of the given table and
        /// an empty-schema clone named Selected_TableName. Each row whose display text appears in
        /// ValueStrings is moved into the clone. In every mode DataTable ends up as the caller's
        /// own table, not the copy.
        /// </summary>
        public void SetData(DataTable dataTable, string Selected_TableName)
        {
            if (this.DataSourceType == DataSourceDataType.DataSet)
            {
                DataSet dataSet = new DataSet("Data");
                DataTable dt1 = dataTable.Copy();
                // Clone copies only the schema, so the selected table starts empty and accepts
                // rows of the same shape.
                DataTable dt2 = dt1.Clone();
                dt2.TableName = Selected_TableName;
                foreach (var itemValue in this.ValueStrings)
                {
                    DataRow row = DataSetUtilities.GetDataRow(dt1, this.DisplayName, itemValue);
                    if (row != null)
                    {
                        DataSetUtilities.MoveDataRow(ref row, ref dt2);
                    }
                }

                dataSet.Tables.Add(dt1);
                dataSet.Tables.Add(dt2);
                // Commits the moves so the remaining rows of both tables are in the Unchanged
                // state.
                dataSet.AcceptChanges();

                this.DataSet = dataSet;

                try
                {
                    if (!string.IsNullOrEmpty(this.SortName))
                    {
                        // An invalid sort expression throws here and is ignored, leaving the
                        // remaining rows unsorted.
                        dt1.DefaultView.Sort = this.SortName;
                    }
                }
                catch
                {
                }
            }

            this.DataTable = dataTable;
        }

        /// <summary>
        /// The reverse of GetValueByDisplayName: finds the row by value and stores its display text
        /// only on exactly one match; otherwise the previous selection is kept.
        /// </summary>
        public void SetSelectedDisplayName(string value)
        {
            try
            {
                DataView dv = DataSetUtilities.GetDataView(this.DataTable, this.ValueName, value);
                if (dv != null && dv.Count == 1)
                {
                    this.SelectedDisplayName = dv[0][this.DisplayName].ToString();
                }
                return;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns the value for the selected display text. When that gives null, it falls back to
        /// the first row sorted by SortName: with no selection and rows "B" and "A" sorted by name,
        /// it returns A's value. It returns null for an empty table.
        /// </summary>
        public object GetValue4Cell()
        {
            try
            {
                var x = this.GetValueByDisplayName();
                if (x == null && this.DataTable != null)
                {
                    try
                    {
                        DataView dv = new DataView(this.DataTable, "", this.SortName, DataViewRowState.CurrentRows);
                        if (dv.Count > 0)
                        {
                            return dv[0][this.ValueName];
                        }
                    }
                    catch
                    {
                    }
                }

                return x;
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        #endregion
    }
}
