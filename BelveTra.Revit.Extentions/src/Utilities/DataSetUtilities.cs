/*
 * Static helpers for ADO.NET DataSet and DataTable work: building RowFilter and Sort strings from
 * field/value pairs, filtering views, reading typed cell values with defaults, comparing table
 * layouts, and copying or moving rows between tables. Filter builders wrap field names in square
 * brackets and escape string literals through SqlEncode. Composite strings are built by putting a
 * separator before every part and then cutting off the first one. Many members catch every
 * exception and return an empty string, null, false or 0 instead, so callers must treat those
 * results as possible failures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Utilities.SerializationUtils;
using Ac.Mui;
using BelveTra.Revit.Extentions.Common.Controls.Modify3.Classes;



namespace BelveTra.Revit.Extentions.Utilities
{
    public static class DataSetUtilities
    {

        #region Public Methods

        public static void AddRelation(ref DataSet dsData, string relationName, string parentTableName, string parentColumnName, string childTableName, string childColumnName)
        {
            // Create a DataRelation to relate two DataTables.
            DataColumn parentColumn = dsData.Tables[parentTableName].Columns[parentColumnName];
            // DataTableCollection and DataColumnCollection indexers return null for unknown names,
            // so a wrong table name fails here with a NullReferenceException rather than a
            // descriptive error.
            DataColumn childColumn = dsData.Tables[childTableName].Columns[childColumnName];


            // This constructor asks for constraints, so adding the relation also puts a unique
            // constraint on the parent column and a foreign key on the child column; existing data
            // that breaks them makes Add throw.
            System.Data.DataRelation relation = new System.Data.DataRelation(relationName, parentColumn, childColumn);

            dsData.Relations.Add(relation);
        }

        public static string GetString4RowFilter(List<BidBrowserTreeViewTag> list)
        {
            try
            {
                string str = "";
                // Walks the tags from last to first, so the last tag's condition comes first.
                // Example: tags (A, 1) then (B, "x") give "[B]= 'x' AND [A]= 1".
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var tag = list[i];
                    str = str + @" AND " + GetString4RowFilter(tag.FieldName, tag.FieldValue);
                }

                // Drops the leading " AND " (five characters). An empty list leaves str empty,
                // Substring throws, and the catch returns "".
                str = str.Substring(5);
                return str;
            }
            catch
            {
                return "";
            }
        }

        public static List<KeyValue> GetKeyValueList4RowFilter(List<BidBrowserTreeViewTag> list)
        {
            List<KeyValue> ret = new List<KeyValue>();
            try
            {
                // Same reverse order as the filter string. A null FieldValue throws on ToString,
                // and the catch returns the pairs gathered up to that tag.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var tag = list[i];
                    ret.Add(new KeyValue(tag.FieldName, tag.FieldValue.ToString()));
                }

                return ret;
            }
            catch
            {
                return ret;
            }
        }

        public static List<KeyValue> GetKeyValueList4RowFilter(List<TreeViewTag> list)
        {
            List<KeyValue> ret = new List<KeyValue>();
            try
            {
                // Reverse order as above; a null FieldValue ends the loop early and the pairs
                // collected so far are returned.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var tag = list[i];
                    ret.Add(new KeyValue(tag.FieldName, tag.FieldValue.ToString()));
                }

                return ret;
            }
            catch
            {
                return ret;
            }
        }

        /// <summary>
        /// Example: ("Name", "O'Hara") gives "[Name]= 'O''Hara'" and (Qty, 3) gives "[Qty]= 3".
        /// </summary>
        public static string GetString4RowFilter(string field, object value)
        {
            if (value is DBNull || value == null)
            {
                return "[" + field + "] is null";
            }

            if (value is string)
            {
                return "[" + field + "]= '" + SqlEncode(value.ToString()) + "'";
            }

            if (value is double || value is int || value is bool)
            {
                // Numbers and bools are left unquoted and formatted with the invariant culture, so a
                // double is always written with a dot as decimal separator.
                return "[" + field + "]= " + SqlEncode(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }

            // Any other value type, such as long, decimal or DateTime, falls through to this empty
            // result.
            return "";
        }

        public static string SqlEncode(string str)
        {
            // Doubling each single quote lets the text sit inside a quoted filter literal, so it's
            // becomes it''s. A null str throws.
            return str.Replace("'", "''");
        }

        public static string GetSortString4DataView(List<string> list)
        {
            try
            {
                string str = "";
                foreach (var s in list)
                {
                    // Example: ["A", "B"] builds ", [A], [B]", and Substring(2) then leaves "[A],
                    // [B]". An empty list makes Substring throw, and the catch returns
                    // string.Empty.
                    str = str + @", [" + s + "]";
                }

                str = str.Substring(2);
                return str;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }




        public static List<string> GetMissingColumns(DataTable dataTable, List<string> list)
        {
            List<string> missList = new List<string>();
            foreach (var s in list)
            {
                bool b = false;
                foreach (DataColumn item in dataTable.Columns)
                {
                    // Uses ordinal, case-sensitive ==, so "name" counts as missing when the column
                    // is "Name". Results keep the list's order and duplicates.
                    if (s == item.ColumnName)
                    {
                        b = true;
                        break;
                    }
                }

                if (!b)
                {
                    missList.Add(s);
                }
            }

            return missList;
        }

        public static void UpdateAllDoubleRows(ref DataTable dtFrom, ref DataTable dtTo, string sKeyColumn, string sReadColumn, string sWriteColumn, int iPrecision)
        {
            DataView dv = dtTo.DefaultView;

            foreach (DataRow item in dtFrom.Rows)
            {
                // The key value is not quoted and the column name is not bracketed, so this filter
                // only matches numeric keys. Example: key 7 gives "Id=7". It also changes the
                // table's DefaultView, which bound controls share.
                dv.RowFilter = sKeyColumn + "=" + item[sKeyColumn]?.ToString();

                foreach (DataRowView drv in dv)
                {
                    // A negative precision copies the raw value. Otherwise the value is parsed as
                    // a double with the current culture and rounded, so 2.456 at precision 1
                    // becomes 2.5.
                    if (iPrecision < 0)
                        drv.Row[sWriteColumn] = item[sReadColumn];
                    else
                        drv.Row[sWriteColumn] = Math.Round(double.Parse(item[sReadColumn].ToString()), iPrecision);
                }
            }

            // Clearing the filter makes the default view show all rows again once the updates are
            // done.
            dv.RowFilter = "";
        }

        public static DataView GetDataView(DataTable dataTable, string fieldName, string fieldValue)
        {
            // Matches one field by exact string comparison, over current rows only and with no
            // sort order.
            return new DataView(dataTable, "[" + fieldName + "]='" + SqlEncode(fieldValue) + "'", "", DataViewRowState.CurrentRows);
        }

        public static object GetValueObject(DataTable dataTable, string fieldName, string fieldValue, string valueField)
        {
            try
            {
                DataView dataView = GetDataView(dataTable, fieldName, fieldValue);

                // Returns a value only when exactly one row matches. No match, several matches, or
                // a bad field or value name all give null.
                if (dataView.Count == 1)
                {
                    return dataView[0][valueField];
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static DataView GetDataView(DataTable dataTable, string[] fieldNames, string[] fieldValues)
        {
            string filter = "";
            // Pairs fieldNames[i] with fieldValues[i]. A shorter values array throws
            // IndexOutOfRangeException, and empty arrays make the Substring below throw.
            for (int i = 0; i < fieldNames.Length; i++)
            {
                string fieldName = fieldNames[i];
                string fieldValue = fieldValues[i];

                filter = filter + " AND [" + fieldName + "]='" + SqlEncode(fieldValue) + "'";
            }
            filter = filter.Substring(5);

            return new DataView(dataTable, filter, "", DataViewRowState.CurrentRows);
        }

        public static bool GetValueBool(this DataRow dataRow, string fieldName)
        {
            try
            {
                // DBNull, a missing column, or a value that is not a bool all return false.
                if (dataRow[fieldName] is DBNull)
                {
                    return false;
                }
                return (bool)dataRow[fieldName];
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static bool CheckDataTableStructure(DataTable dataTable1, DataTable dataTable2)
        {
            try
            {
                // Checks the table name, column count, case sensitivity and column names only.
                // Column types and order are not compared, and Contains matches names
                // case-insensitively. A null table is caught and returns false.
                if (dataTable1.TableName != dataTable2.TableName) return false;

                if (dataTable1.Columns.Count != dataTable2.Columns.Count) return false;

                if (dataTable1.CaseSensitive != dataTable2.CaseSensitive) return false;

                foreach (DataColumn item in dataTable1.Columns)
                {
                    if (!dataTable2.Columns.Contains(item.ColumnName)) return false;
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static double GetValueDouble(DataRowView drv, string fieldName)
        {
            try
            {
                if (drv.Row[fieldName] is DBNull)
                {
                    return 0;
                }
                return Convert.ToDouble(drv.Row[fieldName]);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        public static DataTable GetDataTable4DataSource()
        {
            DataTable ret = new DataTable();
            // Columns.Add(name) creates string-typed columns, so both Value and Display hold text.
            ret.Columns.Add("Value");
            ret.Columns.Add("Display");

            return ret;
        }

        public static string GetSortString(IEnumerable<string> fields)
        {
            string str = null;
            foreach (string field in fields)
            {
                // The first non-empty field is used without brackets and later ones are bracketed.
                // Example: ["A", "B"] gives "A, [B]". No fields gives null.
                if (string.IsNullOrEmpty(str))
                {
                    str = field;
                }
                else
                {
                    str = str + ", [" + field + "]";
                }
            }

            return str;
        }

        public static string GetStringValue(object value, string defaultValue = "")
        {
            // Only DBNull maps to defaultValue; a null value throws a NullReferenceException on
            // ToString.
            if (value is DBNull)
            {
                return defaultValue;
            }
            return value.ToString();
        }

        public static DataTable createFilterTable()
        {
            // Builds a table named "Filter" with string columns Name and Value.
            DataTable dataTable = new DataTable("Filter");
            dataTable.Columns.Add("Name");
            dataTable.Columns.Add("Value");

            return dataTable;
        }

        /// <summary>
        /// Copies only columns present in both tables, then deletes the source row. Both steps
        /// swallow errors; when the add fails, such as on a constraint violation, the source row
        /// is kept.
        /// </summary>
        public static void MoveDataRow(ref DataRow oDataRow, ref DataTable dtTo)
        {
            DataRow newRow = dtTo.NewRow();

            foreach (DataColumn dc in oDataRow.Table.Columns)
            {
                string sColumnName = dc.ColumnName;

                if (dtTo.Columns.Contains(sColumnName))
                {
                    newRow[sColumnName] = oDataRow[sColumnName];
                }
            }

            try
            {
                dtTo.Rows.Add(newRow);
            }
            catch
            {
                return;
            }

            try
            {
                // Deleting a row still in the Added state removes it at once; other rows stay
                // marked Deleted until AcceptChanges.
                oDataRow.Delete();
            }
            catch
            { }
        }

        public static DataRow GetDataRow(DataTable dt, string fieldName, string fieldValue)
        {
            try
            {
                // Linear scan that returns the first row whose cell text equals fieldValue. An
                // unknown fieldName throws inside the loop and the method returns null.
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr[fieldName].ToString() == fieldValue)
                    {
                        return dr;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static void CopyDataRowData(DataRow from, ref DataRow to)
        {
            foreach (DataColumn dc in from.Table.Columns)
            {
                // Unlike MoveDataRow, every source column is written, so a target that lacks one
                // of those columns throws ArgumentException.
                to[dc.ColumnName] = from[dc.ColumnName];
            }
        }
        #endregion Public Methods
    }
}
