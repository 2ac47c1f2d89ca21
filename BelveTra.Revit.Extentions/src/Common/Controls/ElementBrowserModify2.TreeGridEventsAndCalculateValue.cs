/*
 * Rebuilds an interference browser's element tree and grid from a dictionary of parent elements
 * and their children, and handles the grid events that write edited values back into Revit
 * parameters. RegenerateTreeInterferenceWithTable collects each usable parent and child into
 * allElements and selectedElements, converts them to a DataTable, hands it to
 * bidBrowser.InitIntersection, and then restores the previously selected tree node by walking a
 * path of child indexes. bidBrowser_TreeAfterSelect reads selectedElements to filter the grid rows
 * to those elements once, then unsubscribes itself. The cell edit and formatting handlers read
 * each row's "AGAElementHIDParameters" set and its "AGAElementHid" ElementInfoCS to decide which
 * cells stay editable. miCalculateValue_Click gathers the values of compatible parameters for the
 * selected rows, shows a CalculateValue dialog, and writes the results both to the elements and to
 * the grid cells.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.Revit.WPFStyles;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.CalculateValue;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.WPFStyles.VIewModels;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using Autodesk.Revit.DB.Events;
using System.Diagnostics;
using BelveTra.Revit.WPFStyles.Common;

namespace BelveTra.Revit.Extentions.Common.Controls
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;

	public partial class ElementBrowserModify2 : UserControl
	{
		#region TreeView events

		/// <summary>
		/// Generated all elements for TreeView. Then gets all parameters of current element and belongs to it.Parameters are given by <see cref="ElementsToDataTable"/>
		/// Data for TreeView is then generated in bidBrowser.InitIntersection
		/// </summary>
		/// <param name="reselectTreeNode">Parameter which indicated wheter node sholl be reselected after building new treeview</param>
		public void RegenerateTreeInterferenceWithTable(bool reselectTreeNode = false)
		{
			// When the dictionary has no elements, the else branch clears the grid and tree, tells
			// the user there is no interference and closes the host form.
			if (bidBrowser.ElementsDictionary != null && (bidBrowser.ElementsDictionary.Count > 0))
			{
				// The parameter maps, hidden columns and element lists are recreated on every
				// call, so nothing from the previous build carries into the new table; BuildTable
				// later fills allParameters and commonParameters through ref.
				allParameters = new Dictionary<string, ParameterInfo>();
				hiddenColumns = new HashSet<string>();
				// commonParameters starts as a copy of the map created on the line above, which is
				// still empty at this point.
				commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
				ElementsToDataTable converter = new ElementsToDataTable(false);
				allElements = new List<ElementInfoCS>();
				// selectedElements is read later by bidBrowser_TreeAfterSelect to limit the grid
				// rows to exactly the elements gathered here.
				selectedElements = new HashSet<ElementInfoCS>();

				foreach (var parentElement in bidBrowser.ElementsDictionary)
				{
					// A failure on one parent is swallowed so that the rest of the dictionary is
					// still processed.
					try
					{
						// A parent without a category is skipped together with all of its
						// children.
						if (parentElement.Key != null && parentElement.Key.Category != null && parentElement.Key.Category.Id != null)
						{
							// The parent is added before its children, so in allElements each
							// parent precedes the children that belong to it.
							ElementInfoCS elem = new ElementInfoCS(parentElement.Key, true);
							selectedElements.Add(elem);
							allElements.Add(elem);
							if (parentElement.Value != null && parentElement.Value.Count > 0)
							{
								foreach (Element child in parentElement.Value)
								{
									try
									{
										if (child != null && child.Category != null && child.Category.Id != null)
										{
											bool isValidElement = true;
											// Reading Id is only a probe: if accessing the child
											// throws, the child is left out instead of breaking
											// the whole table.
											try
											{
												ElementId tmpId = child.Id;
											}
											catch
											{
												isValidElement = false;
											}
											if (isValidElement)
											{
												ElementInfoCS childElem = new ElementInfoCS(child, true);
												selectedElements.Add(childElem);
												allElements.Add(childElem);
											}
										}
									}
									catch { }
								}
							}
						}
					}
					catch { }
				}

				//Get path to TreeView selected node and store it. This is needed to reselect node after TreeView rebuilding.
				TreeNode selectedNode = bidBrowser.TreeView.SelectedNode;
				List<int> pathToSelectedNode = new List<int>();
				if (selectedNode != null)
				{
					pathToSelectedNode = new List<int>();
					// FindAllParentNodes collects indexes from the node up to the root, so the
					// list is reversed to read root first. Example: a node at index 2 under root
					// node 0 yields [2, 0], which reverses to [0, 2].
					FindAllParentNodes(selectedNode, ref pathToSelectedNode);
					try
					{
						pathToSelectedNode.Reverse(0, pathToSelectedNode.Count);
					}
					catch { }
				}

				// BuildTable turns the element list into rows; hiddenColumns is filled here and
				// read by DataGridView_DataSourceChanged when the grid is rebound.
				var result = converter.BuildTable(allElements, hiddenColumns, ref allParameters, ref commonParameters,
					_allDocuments, false, true, ref groupingParameters);
				
				// An empty result leaves the existing tree and grid untouched.
				if (result != null && result.Rows.Count > 0)
				{
					// added unique id for TreeView
					AddUniqueIDandRemoveDublicatedRows(ref result);
					// Layout is suspended while the table is swapped and the tree rebuilt, and is
					// resumed only after InitIntersection returns.
					bidBrowser.dataGridView.SuspendLayout();
					bidBrowser.treeView.SuspendLayout();
					_dataTable = result;
					// The old rows and nodes are cleared before InitIntersection rebuilds them
					// from the new _dataTable.
					bidBrowser._treeRows.Clear();
					bidBrowser.TreeView.Nodes.Clear();
					bidBrowser.InitIntersection(uiApp, _dataTable, selectedParameters, controler,
					uiApp.ActiveUIDocument.Document, null, bidBrowser.ElementsDictionary, 
					bidBrowser.elementSpaceDictionary, bidBrowser.InterferenceRunManagerTable, 
					bidBrowser.treeViewController);
					bidBrowser.dataGridView.ResumeLayout();
					bidBrowser.treeView.ResumeLayout();
					try
					{
						if (reselectTreeNode)
						{
							// Restoring works by position only: root nodes are matched by Index to
							// the first path entry, then ReselectTreeViewNode descends from the
							// second entry. If the rebuilt tree is ordered differently, the node
							// at the same indexes is selected even if it holds other data.
							if (selectedNode != null && pathToSelectedNode != null && pathToSelectedNode.Count > 0)
							{
								foreach (TreeNode e in bidBrowser.treeView.Nodes)
								{
									if (pathToSelectedNode[0] == e.Index)
									{
										e.Expand();
										bidBrowser.treeView.SelectedNode = e;
										if (pathToSelectedNode.Count > 1 && e.Nodes != null && e.Nodes.Count > 0)
										{
											ReselectTreeViewNode(e, 1, pathToSelectedNode);
										}
										break;
									}
								}
							}
						}
					}
					catch { }
				}
				
			}
			else
			{
				// The form is found through Parent, so the control must be hosted; if no form is
				// found, nothing is cleared or shown.
				System.Windows.Forms.Form theForm = this.Parent.FindForm();
				if (theForm != null)
				{
					_dataTable = new DataTable();
					bidBrowser.dataGridView.DataSource = null;
					bidBrowser._treeRows.Clear();
					bidBrowser.TreeView.Nodes.Clear();
					MessageBox.Show(Localization.GetString("messageNoInterference"),
						Localization.GetString("commandInterferenceCheck"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					theForm.Close();
				}
			}
		}

		/// <summary>
		/// Method accepts same node and rebuild same path in tree view.This method is called recursively
		/// </summary>
		/// <param name="node">Current Tree view node</param>
		/// <param name="indexInPaths">Current index which act as a link to node inside pathToselectedNode</param>
		/// <param name="pathToReselectNode">path to node that will be reselected</param>
		private void ReselectTreeViewNode(TreeNode node, int indexInPaths, List<int> pathToReselectNode)
		{
			// Each child whose Index equals the path entry at indexInPaths is expanded and
			// selected, and the search recurses one level deeper with indexInPaths + 1, so the
			// deepest match ends up selected. Once indexInPaths reaches the path length, no
			// further children match.
			foreach (TreeNode treeNode in node.Nodes)
			{
				if (indexInPaths < pathToReselectNode.Count)
				{
					if (pathToReselectNode[indexInPaths] == treeNode.Index)
					{
						treeNode.Expand();
						bidBrowser.treeView.SelectedNode = treeNode;
						if (treeNode.Nodes != null && treeNode.Nodes.Count > 0)
						{
							ReselectTreeViewNode(treeNode, indexInPaths + 1, pathToReselectNode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends the node's own Index and then each ancestor's Index up to the root, giving a
		/// leaf-to-root list that the caller reverses; a null node adds nothing.
		/// </summary>
		private void FindAllParentNodes(TreeNode node, ref List<int> parentIndexes)
		{
			if (node != null)
			{
				parentIndexes.Add(node.Index);
				if (node.Parent != null)
				{
					FindAllParentNodes(node.Parent, ref parentIndexes);
				}
			}
		}

		/// <summary>
		/// Applies filtering. Only rows that has same ID as <see cref="ElementInfoCS"/> with same Id as selected 
		/// <see cref="ElementInfoCS"/> remains in DataGridView rerource
		/// 
		/// </summary>
		public virtual void bidBrowser_TreeAfterSelect(object sender, EventArgs args)
		{
			// Filtering happens only while selectedElements holds the set built by
			// RegenerateTreeInterferenceWithTable. Afterwards the handler detaches itself and
			// empties the set, so later tree selections no longer filter rows.
			if (selectedElements != null && selectedElements.Count > 0)
			{
				bidBrowser.FilterRows(delegate (object a)
				{
					// A DataRow is kept when its "AGAElementHid" cell holds an ElementInfoCS
					// contained in selectedElements; membership depends on how ElementInfoCS
					// defines equality.
					return selectedElements.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"]);
				});
				bidBrowser.TreeAfterSelect -= bidBrowser_TreeAfterSelect;
				selectedElements.Clear();
			}
			else
			{
				// A fresh empty set is assigned so that later reads of selectedElements see a set
				// rather than null.
				selectedElements = new HashSet<ElementInfoCS>();
			}
		}

		#endregion

		/// <summary>
		/// With no external CellBeginEdit handler, editing is cancelled unless the column name is
		/// in the row's "AGAElementHIDParameters" set and the row's element is not read-only. An
		/// attached handler replaces this check entirely.
		/// </summary>
		public void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			if (CellBeginEdit == null)
			{
				var datagrid = (DataGridView)sender;
				var readOnlyParams = (HashSet<string>)datagrid.Rows[e.RowIndex].Cells["AGAElementHIDParameters"].Value;
				var val = (ElementInfoCS)datagrid.Rows[e.RowIndex].Cells["AGAElementHid"].Value;
				if (!readOnlyParams.Contains(datagrid.Columns[e.ColumnIndex].Name) || val.ReadOnly)
				{
					e.Cancel = true;
				}
			}
			else
			{
				CellBeginEdit(sender, e);
			}
		}

		/// <summary>
		/// Uses the same editable test as DataGridView_CellBeginEdit. For columns that are not
		/// already read-only, it paints non-editable cells with GlobalColorValues.ReadOnlyAndType
		/// and marks them read-only. Any exception, for example from a row lacking the hidden
		/// columns, is swallowed so formatting carries on.
		/// </summary>
		public virtual void DataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (CellFormatting == null)
			{
				try
				{
					var datagrid = (DataGridView)sender;
					var readOnlyParams = (HashSet<string>)datagrid.Rows[e.RowIndex].Cells["AGAElementHIDParameters"].Value;
					var val = (ElementInfoCS)datagrid.Rows[e.RowIndex].Cells["AGAElementHid"].Value;

					if ((!readOnlyParams.Contains(datagrid.Columns[e.ColumnIndex].Name) || val.ReadOnly) && !datagrid.Columns[e.ColumnIndex].ReadOnly)
					{
						e.CellStyle.BackColor = GlobalColorValues.ReadOnlyAndType;
						datagrid.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
					}
				}
				catch { }
			}
			else
			{
				try
				{
					// An attached CellFormatting handler replaces the default styling, and its
					// exceptions are swallowed as well.
					CellFormatting(sender, e);
				}
				catch { }
			}
		}

		#region Datagridview handlers

		/// <summary>
		/// Deletes Element when RowDeleted is called
		/// </summary>
		private void bidBrowser_RowDeleted(object sender, DataRowChangeEventArgs e)
		{
			// Removing a row from the table deletes the Revit element behind it from the active
			// document.
			ElementInfoCS row = (ElementInfoCS)e.Row["AGAElementHid"];
			DocumentUtils.DeleteElement(uiApp.ActiveUIDocument.Document, row.Element);
		}

		/// <summary>
		/// Suppresses any errors during data processing
		/// </summary>
		private void DataGridView_DataEror(object sender, DataGridViewDataErrorEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// Main event for saving user changes from DataGridView to Element. Implemented by <see cref="Delegate"/>.
		/// Gets Element type. Gets parameter of element type by column name. 
		/// Then saves converted value to parameter
		/// </summary>
		/// <param name="sender">DataGridView which send events</param>
		/// <param name="e">Event arguments</param>
		public void DataGridView_CellValueChangedTypeParam(object sender, DataGridViewCellEventArgs e)
		{
			// An index outside the grid leaves row null, and nothing is written.
			DataGridViewRow row = null;
			try
			{
				row = bidBrowser.DataGridView.Rows[e.RowIndex];
			}
			catch { }
			if (row == null)
			{
				return;
			}
			ElementInfoCS rowElem = (ElementInfoCS)row.Cells["AGAElementHid"].Value;
			if (rowElem.ReadOnly)
			{
				return;
			}
			var element = rowElem.Element;

			string paramName = bidBrowser.DataGridView.Columns[e.ColumnIndex].Name;
			// The value is written to the element's type, not to the instance; an element without
			// a type ends the method.
			element = element.GetObjectTypeAsElement();
			if (element == null)
			{
				return;
			}
			// The column name is used as the parameter name, so a column that does not match a
			// parameter on the type is ignored.
			Parameter parameter = element.GetParameter(paramName);
			if (parameter != null)
			{
				try
				{
					// A filled cell is converted by storage type. Doubles go through
					// Parameter_DUT_ToApi before Set, Yes/No integers map true to 1 and false to
					// 0, and other integers and strings are set as they are. ElementId parameters
					// are not written.
					if (!(row.Cells[e.ColumnIndex].Value is DBNull))
					{
						switch (parameter.StorageType)
						{
							case StorageType.Double:
								var dValue = ((double)row.Cells[e.ColumnIndex].Value).Parameter_DUT_ToApi(parameter);
								parameter.Set(dValue);
								break;
							case StorageType.Integer:
								if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
								{
									parameter.Set((bool)row.Cells[e.ColumnIndex].Value ? 1 : 0);
								}
								else
								{
									parameter.Set((int)row.Cells[e.ColumnIndex].Value);
								}
								break;
							case StorageType.String:
								parameter.Set((string)row.Cells[e.ColumnIndex].Value);
								break;
						}
					}
					else
					{
						// A cleared cell resets the parameter: converted 0.0 for doubles, 0 for
						// plain integers and an empty string for text. A cleared Yes/No value
						// leaves the parameter unchanged.
						switch (parameter.StorageType)
						{
							case StorageType.Double:
								var dValue = (0.0).Parameter_DUT_ToApi(parameter);
								parameter.Set(dValue);
								break;
							case StorageType.Integer:
								if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
								{
									return;
								}
								else
								{
									parameter.Set(0);
								}
								break;
							case StorageType.String:
								parameter.Set("");
								break;
						}
					}
				}
				catch (Exception ex)
				{
					// Failures, such as a cast from an unexpected cell type or a rejected Set, are
					// only written to the debug output.
					Debug.WriteLine("Exception in: " + ex.TargetSite.Name + ". Message: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Recomputes column visibility whenever the grid is rebound. A column is hidden when
		/// hiddenColumns lists it or, if it is still visible, when hiddenColumns4BimTree lists it.
		/// Then cells is reset to null and column captions are refreshed through
		/// SetGridMultiLanguage.
		/// </summary>
		protected virtual void DataGridView_DataSourceChanged(object sender, EventArgs e)
		{
			cells = null;
			DataGridView dataGrid = ((DataGridView)sender);

			foreach (DataGridViewColumn col in dataGrid.Columns)
			{
				col.Visible = !hiddenColumns.Contains(col.Name);
				if (col.Visible && hiddenColumns4BimTree != null)
				{
					col.Visible = !hiddenColumns4BimTree.Contains(col.Name);
				}
			}
			SetGridMultiLanguage();
		}

		/// <summary>
		/// Gets DataRow bound to the DataGridView row
		/// </summary>
		public DataRow GetBoundRow(DataGridViewRow row)
		{
			// Depending on how the grid is bound, DataBoundItem is either the DataRow itself or a
			// DataRowView wrapping it. Any other binding yields null, and callers in this class
			// index the result directly.
			if (row.DataBoundItem is DataRow)
			{
				return row.DataBoundItem as DataRow;
			}
			if (row.DataBoundItem is DataRowView)
			{
				var view = row.DataBoundItem as DataRowView;
				if (view != null)
				{
					return view.Row;
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Creates data table with default view based on sort
		/// </summary>
		/// <param name="allParameters">Parameters to be shown in data table</param>
		/// <returns>Prepared datatable</returns>
		private static DataTable PrepareDataTable(List<KeyValuePair<string, object>> allParameters)
		{
			// Builds a two-column table of parameter names and Parameter objects; any value that
			// is not a Parameter becomes null in the second column. The sort applies only to
			// DefaultView, so bound views list parameters alphabetically while Rows keep insertion
			// order.
			var dataTable = new System.Data.DataTable();

			dataTable.Columns.Add("Parameter Name", typeof(string));
			dataTable.Columns.Add("Parameter", typeof(Parameter));

			foreach (var kv in allParameters)
			{
				dataTable.Rows.Add(new object[]
				{
					kv.Key,
					kv.Value as Parameter,
				});
			}

			dataTable.DefaultView.Sort = "Parameter Name";

			return dataTable;
		}

		/// <summary>
		/// Calculates simple formula. Works only with int and double
		/// </summary>
		/// <param name="sender">Object which send the event</param>
		/// <param name="e">Event arguments </param>
		private void miCalculateValue_Click_old(object sender, EventArgs e)
		{
			// Rows are gathered from the selected cells, so a row with several selected cells
			// appears only once after Distinct.
			var selectedRows = from DataGridViewCell c in bidBrowser.DataGridView.SelectedCells
							   where !c.OwningRow.IsNewRow
							   select c.OwningRow;
			selectedRows = selectedRows.Distinct();

			var allColumns = from DataGridViewColumn col in bidBrowser.DataGridView.Columns
							 select new KeyValuePair<string, object>(col.Name, new object());

			List<List<object>> allRows = new List<List<object>>();
			List<DataGridViewCell> selectedCells = new List<DataGridViewCell>();
			// The first column, in column order, that has a selected cell in any selected row
			// becomes the target column, and only selected cells in that column receive results.
			// Example: with cells selected in columns 3 and 5, results go only to column 3.
			int columnWithSelectedItems = -1;

			foreach (DataGridViewColumn col in bidBrowser.DataGridView.Columns)
			{
				List<object> rowsVip = new List<object>();

				// For each column, one value per selected row is collected: numeric cells as their
				// value, other cells as their text wrapped in double quotes, and empty cells as 0.
				// allRows therefore holds one list per column, in column order.
				foreach (var row in selectedRows)
				{
					//Get big column of column
					if (columnWithSelectedItems == -1)
					{
						if (row.Cells[col.Index].Selected)
						{
							columnWithSelectedItems = col.Index;
						}
					}

					//Save values to lists only for one type of column
					if (columnWithSelectedItems == col.Index)
					{
						if (row.Cells[col.Index].Selected)
						{
							selectedCells.Add(row.Cells[col.Index]);
						}
					}

					//Values of selected rows for Calculate value dialog
					if (!row.IsNewRow && row.Cells[col.Index].Value != null)
					{
						double number = 0;
						string value = row.Cells[col.Index].Value.ToString();
						// When the culture groups digits with a comma, commas are stripped from
						// the text first, so "1,234" becomes "1234".
						if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator == ",")
						{
							value = value.Replace(",", "");
						}
						if (row.Cells[col.Index].ValueType == typeof(double) || row.Cells[col.Index].ValueType == typeof(int))
						{
							rowsVip.Add(row.Cells[col.Index].Value);
						}
						else
						{
							rowsVip.Add("\"" + value + "\"");
						}
					}
					else
					{
						rowsVip.Add(0);
					}
				}
				allRows.Add(rowsVip);
			}

			var calcValDialog = new CalculateValue.CalculateValue(allColumns, allRows, StorageType.Double);

			if (calcValDialog.ShowDialog() == DialogResult.OK)
			{
				var values = calcValDialog.SelectedCalculatedValues;

				// Results are assigned by position, so the dialog has to return at least as many
				// values as there are target cells.
				for (int i = 0; i < selectedCells.Count; i++)
				{
					selectedCells[i].Value = values[i];
				}
			}
		}

		/// <summary>
		/// Fills a parameter with computed values. The shared copy command first reads the
		/// category, parameter name and target elements from the grid. A CalculateValue dialog then
		/// computes one value per row from compatible parameters, and the results are written to
		/// the Revit elements and mirrored into the selected cells.
		/// </summary>
		private void miCalculateValue_Click(object sender, EventArgs e)
		{
			string paramName = null;
			List<Autodesk.Revit.DB.Element> elementsToCopy = null;
			var datagrid = bidBrowser.DataGridView;
			bool elementsAreTypes = false;
			Category category = null;
			// A false result from the copy command ends the method without any change.
			var valid = CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out elementsAreTypes, ref category, ref paramName, ref elementsToCopy, ref datagrid, uiApp.ActiveUIDocument.Document, true);
			if (valid)
			{
				// For type elements, the target parameter comes from the user's pick among
				// visible, writable text parameters of the category instead of from the grid; an
				// empty pick ends the method.
				if (elementsAreTypes)
				{
					paramName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(uiApp.ActiveUIDocument.Document, category, "", SpecTypeId.String.Text, Localization.GetString("globalCaptionSelectWhereToCopy"));
				}
				if (string.IsNullOrWhiteSpace(paramName))
				{
					return;
				}
				// Read-only rows are dropped from the computation, but focusRow comes from all
				// selected rows and so may be read-only.
				var selectedRows = GetSelectedRows().Where(r => !r.ReadOnly).ToList();

				var focusRow = GetSelectedRows().FirstOrDefault();

				//element types as one element; GetObjectTypeAsElement
				if (elementsToCopy.Count == 1)
				{
					selectedRows = GetAllRows().Where(r => !r.ReadOnly).ToList();
					elementsToCopy = selectedRows.Select(r => (GetBoundRow(r)["AGAElementHid"] as ElementInfoCS).Element).ToList();
				}

				var allColumns = from DataGridViewColumn col in bidBrowser.DataGridView.Columns
								 select new KeyValuePair<string, object>(col.Name, new object());

				if (focusRow != null)
				{
					try
					{
						List<DataGridViewCell> selectedCells = new List<DataGridViewCell>();
						int columnWithSelectedItems = -1;

						// The target column is the first column where the focus row's cell is
						// selected. For that column, the cell of every selected row is collected,
						// even when that row's own cell is not selected, so selectedCells holds
						// one cell per row in selectedRows order.
						foreach (DataGridViewColumn col in bidBrowser.DataGridView.Columns)
						{
							foreach (DataGridViewRow row in selectedRows)
							{
								//Get big column of column
								if (columnWithSelectedItems == -1)
								{
									if (focusRow.Cells[col.Index].Selected)
									{
										columnWithSelectedItems = col.Index;
									}
								}

								//Save values to lists only for one type of column
								if (columnWithSelectedItems == col.Index)
								{
									if (focusRow.Cells[col.Index].Selected)
									{
										selectedCells.Add(row.Cells[col.Index]);
									}
								}
							}
						}

						#region getting parameter for storage type and datatype and getting all parameters that can be used to calculate
						Autodesk.Revit.DB.Element firstSelectedElement = (GetBoundRow(focusRow)["AGAElementHid"] as ElementInfoCS).Element;
						Parameter selectedParameter = firstSelectedElement.GetParameter(paramName);
						// A second lookup is made because selectedParameter is reused inside the
						// row loop below, while selectedParameterOriginal keeps the focus
						// element's parameter for storage-type matching and for the dialog.
						Parameter selectedParameterOriginal = firstSelectedElement.GetParameter(paramName);

						//Get parameters also for element types to get right storage type
						Autodesk.Revit.DB.Element firstSelectedElementAbelongToType = firstSelectedElement.GetObjectTypeAsElement();
						var storageType = StorageType.None;
						if (firstSelectedElementAbelongToType != null)
						{
							try
							{
								var par = firstSelectedElementAbelongToType.GetParameter(paramName);
								if (par != null)
								{
									storageType = firstSelectedElementAbelongToType.GetParameter(paramName).StorageType;
									var dataType = firstSelectedElementAbelongToType.GetParameter(paramName).StorageType;
								}
							}
							catch { }
						}

						//_allParameters values can be bool, int, string, double, or Parameter type that is object
						if (selectedParameter != null)
						{
							List<List<object>> allRows = new List<List<object>>();
							List<KeyValuePair<string, object>> allCompatibleColumns = new List<KeyValuePair<string, object>>();

							//Get all types
							try
							{
								//the code below selects columns and combines revit parameters
								var allPars =
								from DataGridViewColumn col in bidBrowser.dataGridView.Columns
								where col.Visible == true
								select new { Name = col.Name, Param = firstSelectedElement.GetParameter(col.Name) };

								// A visible column is compatible when its parameter on the focus
								// element has the same storage type, or when integer and double
								// meet and the integer side is not Yes/No. Example: a double
								// target accepts an integer count column but not a Yes/No column.
								var allCompatiblePars = from p in allPars
														where p.Param != null && (
														p.Param.StorageType == selectedParameterOriginal.StorageType || (
														selectedParameterOriginal.StorageType == StorageType.Integer && p.Param.StorageType == StorageType.Double &&
														selectedParameterOriginal.Definition.GetDataType() != SpecTypeId.Boolean.YesNo) || (
														selectedParameterOriginal.StorageType == StorageType.Double && p.Param.StorageType == StorageType.Integer &&
														p.Param.Definition.GetDataType() != SpecTypeId.Boolean.YesNo)
														)
														select p;
								var allParsToReturn =
								from p in allCompatiblePars
								select new KeyValuePair<string, object>(p.Name, p.Param);

								allCompatibleColumns = allParsToReturn.ToList();
							}
							catch
							{
								// If building the list throws, only the target parameter itself is
								// offered.
								allCompatibleColumns = new List<KeyValuePair<string, object>>();
								allCompatibleColumns.Add(new KeyValuePair<string, object>(selectedParameterOriginal.Definition.Name, selectedParameterOriginal));
							}

							// The column-based list is then replaced by the category's visible
							// instance parameters for the target storage type, taken from the copy
							// command's category or else from the focus element's category.
							if (category != null)
							{
								allCompatibleColumns = InstaceTextParametersGetter.GetAllVisibleInstanceParametersCalculateValue(uiApp.ActiveUIDocument.Document, category, selectedParameterOriginal.StorageType, false);
							}
							else
							{
								allCompatibleColumns = InstaceTextParametersGetter.GetAllVisibleInstanceParametersCalculateValue(uiApp.ActiveUIDocument.Document, firstSelectedElement.Category, selectedParameterOriginal.StorageType, false);
							}

							//get all values from compatible columns for rows that are selected
							object val = null;
							// For each compatible parameter, one value per selected row is
							// gathered, looking first on the instance and then on its type; a
							// parameter found on neither gives DBNull. The grid cell named after
							// the parameter is preferred, and when no such column exists the value
							// is read from the parameter itself.
							for (int iii = 0; iii <= allCompatibleColumns.Count - 1; iii++)
							{
								List<object> vals = new List<object>();
								foreach (DataGridViewRow r in selectedRows)
								{
									Autodesk.Revit.DB.Element element = (GetBoundRow(r)["AGAElementHid"] as ElementInfoCS).Element;
									selectedParameter = element.GetParameter(allCompatibleColumns[iii].Key);

									//Get parameters also for element types to get right storage type
									if (selectedParameter == null)
									{
										Autodesk.Revit.DB.Element rowElementAbelongToType = element.GetObjectTypeAsElement();
										if (rowElementAbelongToType != null)
										{
											selectedParameter = rowElementAbelongToType.GetParameter(allCompatibleColumns[iii].Key);
										}
									}

									if (selectedParameter == null)
									{
										vals.Add(DBNull.Value);
										continue;
									}

									try
									{
										vals.Add(r.Cells[selectedParameter.Definition.Name].Value);
									}
									catch
									{
										val = selectedParameter.GetParameterValue();
										if (val == null)
										{
											val = DBNull.Value;
										}
										vals.Add(val);
									}
								}
								allRows.Add(vals);
							}

							// The dialog receives the parameters as columns and allRows as one
							// value list per parameter, with the target's storage type passed
							// alongside.
							CalculateValue.CalculateValue calcValDialog = new CalculateValue.CalculateValue(allCompatibleColumns, allRows, selectedParameterOriginal.StorageType);

							if (calcValDialog.ShowDialog() == DialogResult.OK)
							{
								string parameterToSet = paramName;
								var allElms = new List<Autodesk.Revit.DB.Element>();
								// The first selected row's element is used to add the target
								// parameter to allParameters and selectedParameters, if needed,
								// before any values are written.
								allElms.Add((GetBoundRow(selectedRows[0])["AGAElementHid"] as ElementInfoCS).Element);
								AddToAllParametersIfNeeded(parameterToSet, allElms);
								AddToSelectedParameters(paramName);

								List<object> values = calcValDialog.SelectedCalculatedValues;
								int i = 0;
								// Results are matched to elementsToCopy by position, so values
								// needs at least as many entries as there are elements. i advances
								// for every element, including those whose value could not be
								// parsed.
								foreach (var element in elementsToCopy)
								{
									Autodesk.Revit.DB.Parameter param = element.GetParameter(paramName);
									switch (param.StorageType)
									{
										case StorageType.Double:
											try
											{
												double number = 0;
												// Results arrive as objects and are parsed again
												// from text in the current culture, after group
												// commas are stripped. An unparsable value leaves
												// the parameter unchanged, and a parsed number is
												// passed to Set as it is.
												string value = values[i].ToString();
												if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator == ",")
												{
													value = value.Replace(",", "");
												}
												if (double.TryParse(value, out number))
												{
													param.Set(number);
												}
											}
											catch
											{

											}
											break;
										case StorageType.ElementId:
											param.Set(values[i] as ElementId);
											break;
										case StorageType.Integer:
											try
											{
												double number = 0;
												string value = values[i].ToString();
												if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator == ",")
												{
													value = value.Replace(",", "");
												}
												if (double.TryParse(value, out number))
												{
													// Integer targets are rounded before the cast, and
													// Math.Round rounds midpoints to even: 2.5 becomes 2
													// and 3.5 becomes 4.
													number = Math.Round(number, 0);
													int num = (int)number;
													param.Set(num);
												}
											}
											catch { }
											break;
										case StorageType.String:
											param.Set(values[i] as string);
											break;
									}
									i++;
								}

								//This modifies datatable not bid browser directly
								for (int ii = 0; ii < selectedCells.Count; ii++)
								{
									// selectedParameter here is the last parameter looked up in
									// the row loop. Its storage type decides whether each cell
									// gets a rounded int, a parsed double or the raw result, and
									// any parse failure falls back to the raw value.
									if (selectedParameter != null && selectedParameter.StorageType != null)
									{
										if (selectedParameter.StorageType == StorageType.Integer)
										{
											try
											{
												double number = 0;
												string value = values[ii].ToString();
												if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator == ",")
												{
													value = value.Replace(",", "");
												}
												if (double.TryParse(value, out number))
												{
													number = Math.Round(number, 0);
													int num = (int)number;
													selectedCells[ii].Value = num;
												}
												else
												{
													selectedCells[ii].Value = values[ii];
												}
											}
											catch
											{
												selectedCells[ii].Value = values[ii];
											}
										}
										else if (selectedParameter.StorageType == StorageType.Double)
										{
											try
											{
												double number = 0;
												string value = values[ii].ToString();
												if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator == ",")
												{
													value = value.Replace(",", "");
												}
												if (double.TryParse(value, out number))
												{
													selectedCells[ii].Value = number;
												}
												else
												{
													selectedCells[ii].Value = values[ii];
												}
											}
											catch
											{
												selectedCells[ii].Value = values[ii];
											}
										}
										else
										{
											selectedCells[ii].Value = values[ii];
										}
									}
									else
									{
										selectedCells[ii].Value = values[ii];
									}

								}

								// The refresh runs only after the elements and the selected cells
								// have both been updated, and it is given the changed parameter
								// name.
								RefreshDataLIGHT(paramName, null, true, true, false);
							}
						}
						#endregion
					}
					catch (Exception ex) {
						// Any exception while gathering values, showing the dialog or writing
						// results is reported to the user in an error message box.
						MessageBox.Show(ex.Message, Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}
	}
}
