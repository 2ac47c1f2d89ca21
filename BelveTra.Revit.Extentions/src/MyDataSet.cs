/*
 * Static helpers for DataTable row filters and for filtering a DataGridView from its context menu.
 * Filters are built as "[column]='value'" strings with SqlEncode and applied through
 * DataView.RowFilter. The previous filter is restored, or the filter is cleared, when a dialog is
 * cancelled or a filter fails. Most exceptions are caught and cleared through ProjectData.
 */
using Ac.Mui;
using CompilerServices = Microsoft.VisualBasic.CompilerServices;

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using static System.Convert;
using static System.Diagnostics.Debug;
using static Microsoft.VisualBasic.Interaction;
using static Microsoft.VisualBasic.CompilerServices.Operators;
using static System.Runtime.CompilerServices.RuntimeHelpers;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions
{
	public class MyDataSet
	{
		enum LogicalOperations
		{
			/// <summary>
			/// These names, padded with spaces, become the case-sensitive " And " and " Or "
			/// separators used to split a filter.
			/// </summary>
			And, Or
		}

		/// <summary>
		/// Returns the trimmed filter when every column it names exists in the table, otherwise an
		/// empty string. For example, "[A]='1' And [B]='2'" on a table without B gives "".
		/// </summary>
		public static string RemoveMissingColumnsFromFilterCaseSensitive(string rowFilter, System.Data.DataTable dataTable)
		{
			string result = string.Empty;
			if (!string.IsNullOrEmpty(rowFilter))
			{
				result = rowFilter;
				var operations = System.Enum.GetNames(typeof(LogicalOperations)).Select(s => " " + s + " ").ToArray();
				var statements = result.Split(operations, System.StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

				foreach (string statement in statements)
				{
					// Parentheses are removed so that grouped terms still yield a bare column
					// name.
					var foo = statement.Replace("(", string.Empty).Replace(")", string.Empty);
					string columnName = null;
					int startIndex = -1;
					int indexLength = 0;
					// A bracketed name runs from the first '[' to the first ']'. Otherwise the
					// name is the text before the first '='.
					if (foo.Contains("["))
					{
						startIndex = foo.IndexOf('[') + 1;
						indexLength = foo.IndexOf(']') - startIndex;
					}
					else
					{
						startIndex = 0;
						indexLength = foo.IndexOf('=');
					}
					// A statement with no name found, such as one with no bracket and no '=', is
					// not checked.
					if (indexLength > 0)
					{
						columnName = foo.Substring(startIndex, indexLength).Trim();
						if (!(dataTable.Columns.Contains(columnName)))
						{
							result = string.Empty;
							break;
						}
					}
				}
			}
			return result.Trim();
		}

		/// <summary>
		///   Create string in form
		///   [<paramref name="field"/>]='<paramref name="value"/>'
		/// </summary>
		/// <param name="field">Name of field</param>
		/// <param name="value">Value</param>
		/// <returns></returns>
		public static string GetString4RowFilter(string field, Object value)
		{
			// Both null and DBNull become an "is null" test.
			if (value is System.DBNull || value == null)
			{
				return "[" + field + "] is null";
			}
			else
			{
				return "[" + field + "]='" + DataSetUtilities.SqlEncode(Conversions.ToString(value)) + "'";
			}
		}

		/// <summary>
		/// Copies only columns present in both tables, then deletes the source row. An add that
		/// fails is swallowed and the source row is kept.
		/// </summary>
		public static void MoveDataRow(ref System.Data.DataRow oDataRow, ref System.Data.DataTable dtTo)
		{
			// NewRow is detached until Rows.Add succeeds.
			System.Data.DataRow newRow = dtTo.NewRow();
			foreach (System.Data.DataColumn oCol in oDataRow.Table.Columns)
			{
				string fieldName = oCol.ColumnName;
				if (dtTo.Columns.Contains(fieldName))
					newRow[fieldName] = GetObjectValue(oDataRow[fieldName]);
			}
			// When the add fails, the method returns before deleting, so the source row stays.
			try
			{
				dtTo.Rows.Add(newRow);
			}
			catch (Exception exc)
			{
				ProjectData.SetProjectError(exc);
				ProjectData.ClearProjectError();
				return;
			}

			try
			{
				// Delete only marks the row as Deleted unless it was newly added.
				oDataRow.Delete();
			}
			catch (Exception exc2)
			{
				ProjectData.SetProjectError(exc2);
				ProjectData.ClearProjectError();
			}
		}

		public static void DistinctFilter(ref System.Windows.Forms.ToolStripMenuItem oMenuItem, System.Windows.Forms.DataGridView dgData = null)
		{
			if (dgData == null)
			{
				// The grid is taken from the context menu that owns this item when none is passed
				// in.
				var menu = (System.Windows.Forms.ContextMenuStrip)oMenuItem.Owner;
				if (menu.SourceControl is System.Windows.Forms.DataGridView)
					dgData = ((System.Windows.Forms.DataGridView)menu.SourceControl);
				else
					return;
			}

			System.Data.DataTable data = null;
			if (dgData?.DataSource is System.Data.DataTable)
				data = (System.Data.DataTable)dgData.DataSource;
			else
				return;

			// The current filter is saved so it can be restored when the dialog is not confirmed
			// with OK.
			string rowFilter = data.DefaultView.RowFilter;
			if (dgData.SelectedCells.Count > 0)
			{
				var columns = new Dictionary<string, string>();
				// Collects each distinct string-typed column among the selected cells, mapping its
				// name to its header text.
				for (var i = 0; i <= dgData.SelectedCells.Count - 1; i++)
					if (dgData.Columns[(dgData.SelectedCells[i].ColumnIndex)].ValueType == typeof(string))
						if (!columns.ContainsKey(dgData.Columns[(dgData.SelectedCells[i].ColumnIndex)].Name))
							columns.Add(dgData.Columns[(dgData.SelectedCells[i].ColumnIndex)].Name, dgData.Columns[(dgData.SelectedCells[i].ColumnIndex)].HeaderText);
				// When no string-typed column is selected, the user gets a message and the filter
				// is left as it was.
				if (columns.Count == 0)
				{
					MsgBox(Localization.GetString("messageNoColumnsToFilterData"), MsgBoxStyle.OkOnly, ConfigAppDomain.GetComponentDisplayName());
					return;
				}

				MyFormFilterDistinct formFilterDistinct = new MyFormFilterDistinct(ref data, columns);
				try
				{
					formFilterDistinct.Text = oMenuItem.Text;
				}
				catch (Exception exc)
				{
					ProjectData.SetProjectError(exc);
					var generatedExceptionName1 = exc;
					ProjectData.ClearProjectError();
				}
				formFilterDistinct.ShowDialog();
				if (formFilterDistinct.DialogResult != System.Windows.Forms.DialogResult.OK)
					data.DefaultView.RowFilter = rowFilter;
			}
		}

		public static void FilterBySelectedData(ref System.Windows.Forms.ToolStripMenuItem oMenuItem, System.Windows.Forms.DataGridView dgData = null)
		{
			if (dgData == null)
			{
				var menu = (System.Windows.Forms.ContextMenuStrip)oMenuItem.Owner;
				if (menu.SourceControl is System.Windows.Forms.DataGridView)
					dgData = ((System.Windows.Forms.DataGridView)menu.SourceControl);
				else
					return;
			}

			// This runs only when individual cells, not whole rows, are selected.
			if (dgData.SelectedRows.Count == 0 && dgData.SelectedCells.Count > 0)
			{
				// Select rows by filter
				string rowFilter = "";

				// Filter terms are collected as Name and Value rows, as the code below reads them.
				System.Data.DataTable dtFilter = DataSetUtilities.createFilterTable();
				foreach (System.Windows.Forms.DataGridViewCell oCell in dgData.SelectedCells)
				{
					// Only string, bool and double cells become filter terms, and all other types
					// are ignored.
					if (oCell.ValueType == typeof(string))
					{
						string columnName = oCell.DataGridView.Columns[oCell.ColumnIndex].Name;
						var columnValue = oCell.Value.ToString();
						dtFilter.Rows.Add(columnName, columnValue);
					}
					else if (oCell.ValueType == typeof(bool))
					{
						string columnName = oCell.DataGridView.Columns[oCell.ColumnIndex].Name;
						var columnValue =  oCell.Value.ToString();
						dtFilter.Rows.Add(columnName, columnValue);
					}
					else if (oCell.ValueType == typeof(double))
					{
						string columnName = oCell.DataGridView.Columns[oCell.ColumnIndex].Name;
						var columnValue =  oCell.Value.ToString();
						dtFilter.Rows.Add(columnName, columnValue);
					}
				}

				if (dtFilter.Rows.Count == 0) return;

				string strFilter = "";
				string strColumnFilter = "";
				string strValue = "";

				var oView = dtFilter.DefaultView;
				var distinctedFilter = dtFilter.DefaultView.ToTable(true, "Name");
				foreach (System.Data.DataRow row in distinctedFilter.Rows)
				{
					oView.RowFilter = "Name='" + CompilerServices.Conversions.ToString(row["Name"]) + "'";
					strColumnFilter = "";
					// Builds " OR [col]='v'" for each value of this column, and Substring(4)
					// removes the first " OR ".
					for (var i = 0; i <= oView.Count - 1; i++)
						strColumnFilter = CompilerServices.Conversions.ToString(CompilerServices.Operators.AddObject(strColumnFilter, CompilerServices.Operators.ConcatenateObject(CompilerServices.Operators.AddObject(CompilerServices.Operators.ConcatenateObject(CompilerServices.Operators.ConcatenateObject(" OR [", oView[i]["Name"]), "]='"), DataSetUtilities.SqlEncode(CompilerServices.Conversions.ToString(oView[i]["Value"]))), "'")));
					strColumnFilter = "(" + strColumnFilter.Substring(4) + ")";


					// Column groups are joined with " AND ", and Substring(5) below removes the
					// leading one. For example, Level=L1, Level=L2 and Type=Wall give
					// "([Level]='L1' OR [Level]='L2') AND ([Type]='Wall')".
					rowFilter = rowFilter + " AND " + strColumnFilter;
				}

				rowFilter = rowFilter.Substring(5);

				var dt = (System.Data.DataTable)dgData.DataSource;
				try
				{
					// A filter the view rejects leaves the grid unfiltered.
					dt.DefaultView.RowFilter = rowFilter;
				}
				catch (Exception exc)
				{
					ProjectData.SetProjectError(exc);
					var generatedExceptionName = exc;
					dt.DefaultView.RowFilter = "";
					ProjectData.ClearProjectError();
				}

				var chosen = false;
				System.Windows.Forms.DataGridViewCell firstChosen = null;
				//--- magic code (do not optimize)
				foreach (System.Data.DataRow row in distinctedFilter.Rows)
				{
					oView.RowFilter = "Name='" + CompilerServices.Conversions.ToString(row["Name"]) + "'";
					for (var i = 0; i <= oView.Count - 1; i++)
						foreach (System.Windows.Forms.DataGridViewRow gridRow in dgData.Rows)
						{
							if (gridRow.Cells[oView[i]["Name"].ToString()].Value.ToString() == oView[i]["Value"].ToString())
							{
								gridRow.Cells[oView[i]["Name"].ToString()].Selected = true;
								if (firstChosen == null)
								{
									firstChosen = gridRow.Cells[oView[i]["Name"].ToString()];
									dgData.CurrentCell = firstChosen;
								}
								chosen = true;
							}
							// After a match, the row scan stops, so each value selects at most one
							// cell.
							if (chosen)
							{
								chosen = false;
								break;
							}
						}
				}

			}
		}

		public static void TranslateColumnValues(ref System.Data.DataTable dtData, string codePrefix, string[] mlCodes, string codeColumnName, string translatedColumnName)
		{
			string translatedValue = "";
			var dataView = dtData.DefaultView;
			string orgRowFilter = dataView.RowFilter;
			for (var i = 0; i <= mlCodes.Length - 1; i++)
			{
				// The view is narrowed to rows holding this code, and each of them gets the
				// localized text for prefix+code. A null lookup leaves those rows unchanged.
				dataView.RowFilter = "[" + codeColumnName + "]='" + DataSetUtilities.SqlEncode(mlCodes[i]) + "'";
				string code = codePrefix + mlCodes[i];
				translatedValue = Localization.GetString(code);
				if (translatedValue != null)
				{
					for (var j = 0; j <= dataView.Count - 1; j++)
						dataView[j][translatedColumnName] = translatedValue;
				}
			}
			// The caller's filter is restored after all codes are processed.
			dataView.RowFilter = orgRowFilter;
			return;
		}

		/// <summary>
		///   Get distinct records from table by field
		/// </summary>
		/// <param name="data"></param>
		/// <param name="distinctColumnName"></param>
		/// <param name="additionalColumns"></param>
		/// <returns></returns>
		public static System.Data.DataTable GetDistinct(System.Data.DataTable data, string distinctColumnName, string[] additionalColumns)
		{
			try
			{
				// The result holds one row per distinct value. The added columns are filled from
				// the first current row in the view that has that value.
				System.Data.DataTable result = data.DefaultView.ToTable(true, distinctColumnName);
				foreach (string columnName in additionalColumns)
				{
					System.Data.DataColumn orgColumn = data.Columns[columnName];
					// A column name missing from the source makes orgColumn null, so the catch
					// below returns null.
					result.Columns.Add(orgColumn.ColumnName, orgColumn.DataType);
				}
				foreach (System.Data.DataRow row in result.Rows)
				{
					// The value goes in quoted, and DBNull becomes an "is null" test, so text and
					// null values give a valid expression.
					var view = new System.Data.DataView(data, GetString4RowFilter(distinctColumnName, row[distinctColumnName]), "", System.Data.DataViewRowState.CurrentRows);
					if (view.Count > 0)
					{
						foreach (string columnName in additionalColumns)
							row[columnName] = GetObjectValue(view[0][columnName]);
					}
				}
				return result;
			}
			catch (Exception exc)
			{
				ProjectData.SetProjectError(exc);
				var generatedExceptionName = exc;
				ProjectData.ClearProjectError();
				// Any failure returns null instead of a partial table.
				return null;
			}
		}

		public static int GetIntegerValue(object value, int defaultValue = 0)
		{
			// DBNull gives defaultValue. Any other value goes through the Visual Basic integer
			// conversion.
			return (value is System.DBNull) ? defaultValue : Conversions.ToInteger(value);
		}
	}
}
