/*
 * Drives the context menu of a grid-based Revit element browser. Predicates decide whether
 * wall-join, type, curtain-wall and zone items apply to the current selection. Click handlers run
 * commands through a task executor, read elements and parameter names from the browser's
 * DataGridView, write Revit parameters and refresh the grid. Each command task opens a modeless
 * transaction with StartTransactionForModeless before any model change and calls
 * CommitModelessTransaction(false) in a finally block, so the commit runs even after an early
 * return or a swallowed exception. All handlers share _elementBrowser, _uiApp and _document.
 */
#region beginning
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;

using Autodesk.Revit.DB;

using Ac.Mui;
using Ac.ProgressBar;

using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.Modify2;
using BelveTra.Revit.Extentions.BID.ModifyElementsMenuItems;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using DataSet = System.Data.DataSet;
#endregion

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
	public partial class Modify2CommonCommandsCntroller : ElementInfoControlerModify2, IModifyElementsController2
	{
        #region Methods to Modify Columns
        /// <summary>
        /// Only the first element decides the result, because every branch inside the loop returns.
        /// A non-wall first element gives false, and so does an empty list. A wall with both ends
        /// allowed gives false. A wall with at least one end disallowed gives true: with end 0
        /// allowed and end 1 disallowed, neither test matches and the method falls through to true.
        /// </summary>
        private bool SetAllowWallJoinsEndEnabled(List<Element> elements, Autodesk.Revit.UI.UIApplication uiApp)
		{
			Wall wallEnd = null;
			foreach (Element element in elements)
			{
				if (element is Wall)
				{
					wallEnd = element as Wall;
					if (wallEnd != null)
					{
						// End indexes 0 and 1 are the two ends of the wall's location curve, as
						// WallUtils numbers them.
						bool isWall0Allowed = WallUtils.IsWallJoinAllowedAtEnd(wallEnd, 0);
						bool isWall1Allowed = WallUtils.IsWallJoinAllowedAtEnd(wallEnd, 1);
						if (isWall0Allowed && isWall1Allowed) return false;
						else if (!(isWall0Allowed || isWall1Allowed)) return true;
						return true;
					}
				}
				else
				{
					return false;
				}
			}
			return false;
		}

        /// <summary>
        /// Mirrors the allow check and also decides on the first element only. A wall with both
        /// ends allowed, or with exactly one end allowed, gives true. A wall with both ends
        /// disallowed gives false, as does a non-wall or an empty list.
        /// </summary>
        private bool SetDisallowWallJoinsEndEnabled(List<Element> elements, Autodesk.Revit.UI.UIApplication uiApp)
		{
			Wall wallEnd = null;
			foreach (Element element in elements)
			{
				if (element is Wall)
				{
					wallEnd = element as Wall;
					if (wallEnd != null)
					{
						bool isWall0Allowed = WallUtils.IsWallJoinAllowedAtEnd(wallEnd, 0);
						bool isWall1Allowed = WallUtils.IsWallJoinAllowedAtEnd(wallEnd, 1);
						if (isWall0Allowed && isWall1Allowed) return true;
						else if (!(isWall0Allowed || isWall1Allowed)) return false;
						return true;
					}
				}
				else
				{
					return false;
				}
			}
			return false;
		}
        
        /// <summary>
        /// Returns true only when the list is non-empty and every element is in the active UI
        /// document with the Walls category. It stops at once with false on an element from another
        /// document or one with no category. The test is on category id, not on the Wall type used
        /// by the two predicates above.
        /// </summary>
        private bool SetAllowDisallowWallJoinsEndMenu(List<Element> elements, Autodesk.Revit.UI.UIApplication uiApp)
		{
			int wallsCount = 0;
			foreach (Element element in elements)
			{
                if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, element.Document)) return false;

				if (element.Category == null) return false;
				if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Walls)
				{
					wallsCount++;
				}
			}
			// With elements [wall, wall, floor], wallsCount is 2 against a count of 3, so the menu
			// is not offered.
			if (wallsCount == elements.Count && wallsCount != 0)
			{
				return true;
			}
			else
				return false;
		}
        
        #endregion Methods to Modify Columns

        #region Methods for changing element data
        /// <summary>
        /// Requires every element to be a FamilyInstance in the active UI document that accepts a
        /// type change; any other element returns false at once. An empty list skips the loop and
        /// returns true.
        /// </summary>
        private bool SetReplaceTypeVisible(List<Element> selectedElements, Autodesk.Revit.UI.UIApplication uiApp)
        {
            foreach (Element selectedElement in selectedElements)
            {
                if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, selectedElement.Document)) return false;
                if (selectedElement is FamilyInstance)
                {
                    Element element = selectedElement as FamilyInstance;
                    if (!element.CanHaveTypeAssigned())
                        return false;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds to the replace-type rules the need for all instances to share one family. familyId
        /// starts at -1 as "not yet set" and takes the first instance's family id. For instances
        /// from families 123, 123 and 456, the third one returns false.
        /// </summary>
        private bool SetChangeTypeVisible(List<Element> selectedElements, Autodesk.Revit.UI.UIApplication uiApp)
        {
            int familyId = -1;
            foreach (Element selectedElement in selectedElements)
            {
                if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, selectedElement.Document)) return false;
                if (selectedElement is FamilyInstance)
                {
                    Element element = selectedElement as FamilyInstance;
                    if (!element.CanHaveTypeAssigned())
                        return false;
                    if (familyId == -1)
                    {
                        FamilyInstance fi = (FamilyInstance)element;
                        familyId = fi.Symbol.Family.Id.IntegerValue;
                    }
                    else
                    {
                        FamilyInstance fi = (FamilyInstance)element;
                        if (familyId != fi.Symbol.Family.Id.IntegerValue)
                            return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when every selected element is a wall in the active document whose type kind
        /// is Curtain. A basic wall or any non-wall returns false, and an empty list returns true.
        /// </summary>
        private bool SetReplaceCurtainWallWithWindow(List<Element> selectedElements, Autodesk.Revit.UI.UIApplication uiApp)
        {
            foreach (Element selectedElement in selectedElements)
            {
                if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, selectedElement.Document)) return false;
                Wall wall = selectedElement as Wall;
                if (wall != null)
                {
                    if (wall.WallType.Kind != WallKind.Curtain)
                        return false;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        #endregion Methods for changing element data

        #region Rooms Calculations

        /// <summary>
        /// Shows room data using the LessWall wall calculation method.
        /// </summary>
        public void menuItemShowRoomDataLessWall_Click(object sender, EventArgs e)
        {
            ShowRoomsData(Common.Controls.RoomData.HellperClasses.WallCalculationMetod.LessWall);
        }

        /// <summary>
        /// Shows room data using the CeilingHeight wall calculation method.
        /// </summary>
        public void menuItemShowRoomsDataByCeilingHeight_Click(object sender, EventArgs e)
        {
            ShowRoomsData(Common.Controls.RoomData.HellperClasses.WallCalculationMetod.CeilingHeight);
        }
        /// <summary>
        /// Builds a selection table, asks RoomWalls.GetRoomsWalls to fill dataSetResult with a
        /// RoomCurves table for the chosen method, and shows it in FormShowRoomsData. Both tables
        /// are passed by ref, so the call may replace them. When nothing is selected, no form is
        /// shown.
        /// </summary>
        private void ShowRoomsData(Common.Controls.RoomData.HellperClasses.WallCalculationMetod oWallCalculationMetod)
		{
			DataTable dataTableSelection = GetSelectionIds();
			DataSet dataSetResult = new DataSet();
			if (dataTableSelection != null)
			{
				bool success = false;
				success = Common.Controls.RoomData.HellperClasses.RoomWalls.GetRoomsWalls(_uiApp,
																						ref dataSetResult,
																						ref dataTableSelection,
																						oWallCalculationMetod,
																						false,
																						true,
																						null, true);
                // A failed calculation returns before the form and before the RoomCurves cleanup
                // below.
                if (!success) return;
                Common.Controls.RoomData.Forms.FormShowRoomsData formData =
					new Common.Controls.RoomData.Forms.FormShowRoomsData(dataSetResult.Tables["RoomCurves"], dataTableSelection, _uiApp, "MultipleSegmentDataCompact");

				// The form is told to start its own transaction only when the browser's host form
				// is not shown modally.
				formData.initTransaction4Modless = !_elementBrowser.FindForm().Modal;
				formData.ShowDialog();
			}
			// Detaches RoomCurves from the result set once the dialog has closed. When the
			// selection was empty, the set has no such table and nothing happens.
			if (dataSetResult.Tables.Contains("RoomCurves"))
			{
				dataSetResult.Tables.Remove("RoomCurves");
			}
		}

		/// <summary>
		/// Returns null when nothing is selected, otherwise a table named "Selection" with one row
		/// per selected element in selection order. The "Id" column is added without a type, so
		/// DataTable gives it string type and the integer id is stored as text. "ElementObject"
		/// holds the Element itself.
		/// </summary>
		internal DataTable GetSelectionIds()
        {
            List<Element> selectedData = _elementBrowser.GetSelectedElements();
            if (selectedData == null)
            {
                return null;
            }
            if (selectedData.Count > 0)
            {
            }
            else
            {
                return null;
            }
            DataTable dtSelectionTable = new DataTable("Selection");
            dtSelectionTable.Columns.Add("Id");
            dtSelectionTable.Columns.Add("ElementObject", typeof(Element));
            foreach (Element element in selectedData)
            {
                dtSelectionTable.Rows.Add(new object[] { element.Id.IntegerValue, element });
            }
            return dtSelectionTable;
        }
        #endregion

        /// <summary>
        /// Enables the set-zone item only when every checked row holds an MEP Space. Any exception,
        /// such as a hidden cell not holding an ElementInfoCS or an element without a category,
        /// disables it. An element from a document other than the active one returns false at once.
        /// A non-space only clears the flag, so checking continues.
        /// </summary>
        private bool SetMenuItemSetZone(Autodesk.Revit.UI.UIApplication uiApp)
        {
            bool enabled = true;
            try
            {
                // This branch is taken when exactly one row or exactly one cell is selected, or
                // all selected cells lie on one row. It then checks every row of the grid, not
                // just the selected one. For example, one cell on a Space row in a grid that also
                // lists a Room gives false.
                if (!(_elementBrowser.bidBrowser.dataGridView.SelectedRows.Count != 1 &&
                    _elementBrowser.bidBrowser.dataGridView.SelectedCells.Count != 1) ||

                    BelveTra.Utilities.DgvUtils.IsSelectedCellsOnSameRow(_elementBrowser.bidBrowser.dataGridView.SelectedCells))
                {
                    // The hidden "AGAElementHid" column is cast straight to ElementInfoCS here. A
                    // cell holding anything else throws, and the catch turns that into false.
                    foreach (DataGridViewRow row in _elementBrowser.bidBrowser.dataGridView.Rows)
                    {
                        if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, ((ElementInfoCS)row.Cells["AGAElementHid"].Value).Element.Document))
                            return false;
                        if (((ElementInfoCS)row.Cells["AGAElementHid"].Value).Element.Category.Id.IntegerValue !=
                            (int)BuiltInCategory.OST_MEPSpaces)
                        {
                            enabled = false;
                        }
                    }
                }
                else if (_elementBrowser.bidBrowser.dataGridView.SelectedRows.Count > 1 ||
                    !BelveTra.Utilities.DgvUtils.IsSelectedCellsOnSameRow(_elementBrowser.bidBrowser.dataGridView.SelectedCells))
                {
                    // With several rows or cells spread over rows, both the selected rows and the
                    // owning rows of the selected cells are checked, so a row may be visited twice
                    // without changing the result.
                    foreach (DataGridViewRow row in _elementBrowser.bidBrowser.dataGridView.SelectedRows)
                    {
                        if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, ((ElementInfoCS)row.Cells["AGAElementHid"].Value).Element.Document))
                            return false;

                            if (((ElementInfoCS)row.Cells["AGAElementHid"].Value).Element.Category.Id.IntegerValue !=
                            (int)BuiltInCategory.OST_MEPSpaces)
                        {
                            enabled = false;
                        }
                    }
                    foreach (DataGridViewCell cell in _elementBrowser.bidBrowser.dataGridView.SelectedCells)
                    {
						if (!BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, ((ElementInfoCS)cell.OwningRow.Cells["AGAElementHid"].Value).Element.Document))
							return false;

						if (((ElementInfoCS)cell.OwningRow.Cells["AGAElementHid"].Value).Element.Category.Id.IntegerValue !=
                            (int)BuiltInCategory.OST_MEPSpaces)
                        {
                            enabled = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                enabled = false;
            }

            return enabled;
        }

        #region Methodss for Menu Commands

        /// <summary>
        /// Runs the area calculation through the task executor, which chooses modal or modeless
        /// execution. The click arguments are captured by the lambda.
        /// </summary>
        private void menuItemCalculateAreas_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateAreas_ClickTask(sender, e), "");
        }

        /// <summary>
        /// CalculateAreasGetDataFromDataGrid fills category, parameter name and elements by ref
        /// from the grid. When it succeeds and names a parameter, the elements are re-read from the
        /// browser selection. A single selected element with a known category widens the run to
        /// every element of that category in the browser. For example, one selected room cell
        /// recalculates all rooms in the grid.
        /// </summary>
        private void menuItemCalculateAreas_ClickTask(object sender, EventArgs e)
        {
			Category category = null;
			string parameterName = string.Empty;
			List<Element> elements = new List<Element>();
			DataGridView dataGridView = _elementBrowser.bidBrowser.DataGridView;
			try
			{
				// Must run before any parameter write, because the writes below rely on the
				// transaction it opens.
				StartTransactionForModeless(Localization.GetString("menuItemCalculateAreas"));

				Document doc = _uiApp.ActiveUIDocument.Document;
				if (Modify2MenuCommands.CalculateAreas.CalculateAreasGetDataFromDataGrid(ref category, ref parameterName, ref elements, ref dataGridView, doc))
				{
					// Returning here still runs the finally block, so the transaction is
					// committed.
					if (string.IsNullOrWhiteSpace(parameterName)) return;
					elements = _elementBrowser.GetSelectedElements();
					if (elements.Count == 1)
					{
						if (category != null)
						{
							elements = _elementBrowser.GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
						}
					}
					BID.ModifyElementsMenuItems.CalculateAreas calculateAreas = new BID.ModifyElementsMenuItems.CalculateAreas(_uiApp);
					// The calculation runs inside a sub-transaction that is rolled back. Any model
					// edits it makes while computing are discarded, and only the returned
					// element/value pairs survive to be written afterwards.
					SubTransaction subTransaction = new SubTransaction(_document);
					subTransaction.Start();
					List<ElementAndObject> calculatedResult = calculateAreas.Calculate(elements);
					subTransaction.RollBack();
					if (calculatedResult != null && calculatedResult.Count > 0)
					{
						foreach (ElementAndObject elementAndObject in calculatedResult)
						{
							try
							{
								// A failure on one element is swallowed so the remaining elements
								// are still written.
								ParameterUtilsAc.SetParameterValue(elementAndObject.Element, parameterName, elementAndObject.Value);
							}
							catch 
							{ }
						}
					}
					// Makes sure the target parameter exists as a browser column and is selected
					// before the light refresh shows the new values.
					_elementBrowser.AddToAllParametersIfNeeded(parameterName, elements);
					_elementBrowser.AddToSelectedParameters(parameterName);
					_elementBrowser.RefreshDataLIGHT(parameterName, null, true, true, false);
				}
			}
			catch
            {
            }
            finally
            {
                CommitModelessTransaction(false);
            }
        }

        /// <summary>
        /// Runs the sort-mark command through the task executor, like the other command handlers.
        /// </summary>
        private void menuItemSortMark_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSortMark_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Grids are sorted by the dedicated grid sorter. Other selections go through
        /// ToolStripMenuItemSortMarkGetData to pick the category, target parameter and elements,
        /// and then through SortMarkFunctions.Sort. The browser is refreshed only when the sort
        /// dialog exits with OK.
        /// </summary>
        private void menuItemSortMark_ClickTask(object sender, EventArgs e)
        {
			try
			{
				StartTransactionForModeless(Localization.GetString("FormSortMark_TabPageSortMark"));

				Category category = null;
				string parameterName = null;
				List<Element> elements = null;

				var selElements = _elementBrowser.GetSelectedElements();
				// A first selected element without a category throws here, and the empty catch
				// ends the command with the transaction still committed in finally.
				if (selElements.Count > 0 && selElements[0].Category.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Grids)
				{
					menuItemSortGrids_Click(null, null);
				}
				else if (ToolStripMenuItemSortMarkGetData(ref category, ref parameterName, ref elements))
				{
					#region for DataGridView
					// Zero or one collected element is passed on as null instead of a list.
					if (elements.Count == 1 || elements.Count == 0)
					{
						elements = null;
					}

					if (string.IsNullOrWhiteSpace(parameterName)) return;
					string libraryLocation = LibraryLocation;
					// elements is passed by ref, so Sort may replace the list that is later used
					// to add the parameter column.
					if (SortMarkFunctions.Sort(_uiApp,
												category,
												parameterName,
												ref elements,
												libraryLocation) == Global.FormExitCodes.OK)
					{
						_elementBrowser.AddToAllParametersIfNeeded(parameterName, elements);
						_elementBrowser.AddToSelectedParameters(parameterName);
						_elementBrowser.RefreshDataLIGHT(parameterName, null, true, true, false);
					}
					#endregion
				}
			}
			catch
			{
			}
			finally
			{
				CommitModelessTransaction(false);
			}

			// Reached only when the try block finishes without returning; the early return on an
			// empty parameter name skips it.
			Progress.Hide();
		}

		/// <summary>
		/// Turns the grid selection into a category, a parameter name and an element list, testing
		/// four shapes in order: a single cell, one row, cells in one column, and rows or cells
		/// spread over several rows. It returns false when no category is found, when categories
		/// differ, when no shape matches, or on any exception. isContinue marks that the clicked
		/// column cannot hold the mark itself. In that case the name is replaced by the text
		/// parameter that InstaceTextParametersGetter returns for "SortMark".
		/// </summary>
		private bool ToolStripMenuItemSortMarkGetData(ref Category category, ref string parameterName, ref List<Element> elements)
		{
			try
			{
				if (_elementBrowser.bidBrowser.dataGridView.SelectedCells.Count == 1)
				{
					bool isContinue = false;
					Element rowElement = null;
					elements = new List<Element>();
					// Grid columns are named after the parameters they show, so the column name is
					// used as the parameter name.
					parameterName = _elementBrowser.bidBrowser.dataGridView.Columns[_elementBrowser.bidBrowser.dataGridView.SelectedCells[0].ColumnIndex].Name;
					// The hidden "AGAElementHid" cell may hold either a raw Element or an
					// ElementInfoCS wrapper; both are handled below.
					var o = _elementBrowser.bidBrowser.dataGridView.Rows[_elementBrowser.bidBrowser.dataGridView.SelectedCells[0].OwningRow.Index].Cells["AGAElementHid"].Value;
					if (o is Element)
					{
						rowElement = o as Element;
					}
					else if (o is ElementInfoCS)
					{
						rowElement = (o as ElementInfoCS).Element;
					}

					// If the cell holds neither type, rowElement stays null and this access
					// throws, which the outer catch turns into false.
					if (rowElement.Category != null)
					{
						category = rowElement.Category;
					}

					StorageType parameterType = StorageType.None;
					if (rowElement != null)
					{
						var parameter = ParameterUtilsAc.GetParameter(rowElement, parameterName);
						if (parameter != null)
						{
							// A non-string parameter cannot take a text mark. For example,
							// clicking a cell of a double-valued area column sets isContinue, and
							// the name is swapped for the SortMark text parameter.
							if (parameter.StorageType != StorageType.String)
							{
								isContinue = true;
							}
							if (parameterType == StorageType.None)
							{
								parameterType = parameter.StorageType;
							}
							else if (parameter.StorageType != parameterType)
							{
								isContinue = true;
							}
							// A read-only parameter still adds the element, but it forces the
							// fallback to the text parameter.
							if (parameter.IsReadOnly == false)
							{
								category = rowElement.Category;
								elements.Add(rowElement);
							}
							else
							{
								elements.Add(rowElement);
								isContinue = true;
							}
						}
						else
						{
							// An element without the clicked parameter also falls back to the
							// SortMark text parameter.
							isContinue = true;
						}
					}
					if (category != null)
					{
						if (isContinue)
						{
							parameterName = InstaceTextParametersGetter.GetTextParameter(_uiApp.ActiveUIDocument.Document, category, "SortMark");
							return true;
						}
						else return true;
					}
					else return false;
				}
				else if (_elementBrowser.bidBrowser.dataGridView.SelectedRows.Count == 1 ||
								BelveTra.Utilities.DgvUtils.IsSelectedCellsOnSameRow(_elementBrowser.bidBrowser.dataGridView.SelectedCells))
				{
					// A whole-row selection uses only the first selected cell's row, always
					// targets the SortMark text parameter and leaves the element list empty. The
					// caller then passes null to Sort.
					Element rowElement = null;
					elements = new List<Element>();
					var o = _elementBrowser.bidBrowser.dataGridView.Rows[_elementBrowser.bidBrowser.dataGridView.SelectedCells[0].OwningRow.Index].Cells["AGAElementHid"].Value;
					if (o is Element)
					{
						rowElement = o as Element;
					}
					else if (o is ElementInfoCS)
					{
						rowElement = (o as ElementInfoCS).Element;
					}
					if (rowElement.Category != null)
					{
						category = rowElement.Category;
					}
					if (category != null)
					{
						parameterName = InstaceTextParametersGetter.GetTextParameter(_uiApp.ActiveUIDocument.Document, category, "SortMark");
						return true;
					}
					else return false;
				}
				else if (BelveTra.Utilities.DgvUtils.IsSelectedCellsOnSameColumn(_elementBrowser.bidBrowser.dataGridView.SelectedCells))
				{
					// Column selection: every selected row must share one category, and the
					// clicked column's parameter is checked row by row as in the single-cell case.
					Element rowElement = null;
					bool isContinue = false;
					elements = new List<Element>();
					parameterName = _elementBrowser.bidBrowser.dataGridView.Columns[_elementBrowser.bidBrowser.dataGridView.SelectedCells[0].ColumnIndex].Name;
					var dataGridViewRows = _elementBrowser.GetSelectedRows();
					foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
					{
						var o = dataGridViewRow.Cells["AGAElementHid"].Value;
						if (o is Element)
						{
							rowElement = o as Element;
						}
						else if (o is ElementInfoCS)
						{
							rowElement = (o as ElementInfoCS).Element;
						}
						if (rowElement.Category != null)
						{
							if (category == null)
							{
								category = rowElement.Category;
							}
							else if (category.Id != rowElement.Category.Id)
							{
								// Rows from different categories cannot share one sort, so the
								// whole request is rejected.
								return false;
							}
						}
						StorageType parameterType = StorageType.None;
						if (rowElement != null)
						{
							var parameter = ParameterUtilsAc.GetParameter(rowElement, parameterName);
							if (parameter != null)
							{
								if (parameter.StorageType != StorageType.String)
								{
									isContinue = true;
								}
								if (parameterType == StorageType.None)
								{
									parameterType = parameter.StorageType;
								}
								else if (parameter.StorageType != parameterType)
								{
									isContinue = true;
								}
								if (parameter.IsReadOnly == false)
								{
									category = rowElement.Category;
									elements.Add(rowElement);
								}
								else
								{
									elements.Add(rowElement);
									isContinue = true;
								}
							}
						}
					}
					if (category != null)
					{
						if (isContinue)
						{
							parameterName = InstaceTextParametersGetter.GetTextParameter(_uiApp.ActiveUIDocument.Document, category, "SortMark");
							return true;
						}
						else return true;
					}
					else return false;
				}
				else if (_elementBrowser.bidBrowser.dataGridView.SelectedRows.Count > 1 ||
					   !BelveTra.Utilities.DgvUtils.IsSelectedCellsOnSameRow(_elementBrowser.bidBrowser.dataGridView.SelectedCells))
				{
					// Multi-row selection gathers each row's element that has a category. It
					// rejects mixed categories and always targets the SortMark text parameter.
					bool isContinue = false;
					Element rowElement = null;
					elements = new List<Element>();
					var dataGridViewRows = _elementBrowser.GetSelectedRows();
					foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
					{
						var o = dataGridViewRow.Cells["AGAElementHid"].Value;
						if (o is Element)
						{
							rowElement = o as Element;
						}
						else if (o is ElementInfoCS)
						{
							rowElement = (o as ElementInfoCS).Element;
						}
						if (rowElement.Category != null)
						{
							elements.Add(rowElement);
							if (category == null)
							{
								category = rowElement.Category;
							}
							else if (category.Id != rowElement.Category.Id)
							{
								return false;
							}
						}
					}
					if (category != null)
					{
						parameterName = InstaceTextParametersGetter.GetTextParameter(_uiApp.ActiveUIDocument.Document, category, "SortMark");
						return true;
					}
					else return false;
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

        /// <summary>
        /// Shows or hides the framing location mark parent item together with its three sub-items.
        /// </summary>
        private void SetSetFramingLocationMarkMenu(bool visible)
        {
            BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemSetFramingLocationMark, visible);
            BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemSetFramingLocationMarkStart, visible);
            BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemSetFramingLocationMarkLocation, visible);
            BelveTra.Utilities.GuiControlUtils.SetMenuItemVisible(ref menuItemSetFramingLocationMarkEnd, visible);
        }

        /// <summary>
        /// Builds the framing location mark submenu with Start, Location and End entries under one
        /// parent and inserts the parent into GridContextMenu at index. The index must lie between
        /// 0 and the current item count, or the insert throws. The parent has no click handler; the
        /// Location entry is wired to menuItemSetFramingLocationMark_Click. The fields assigned
        /// here are the ones SetSetFramingLocationMarkMenu toggles.
        /// </summary>
        private void InitalizeSetFramingLocationMarkMenuItem(int index)
        {
            menuItemSetFramingLocationMarkStart = new System.Windows.Forms.ToolStripMenuItem();
            // 
            // menuItemSetFramingLocationMarkStart
            // 
            menuItemSetFramingLocationMarkStart.Name = "menuItemSetFramingLocationMarkStart";
            menuItemSetFramingLocationMarkStart.Size = new System.Drawing.Size(203, 22);
            menuItemSetFramingLocationMarkStart.Text = Localization.GetString("menuItemSetFramingLocationMarkStart");
            menuItemSetFramingLocationMarkStart.Click += new System.EventHandler(this.menuItemSetFramingLocationMarkStart_Click);
            // 
            // menuItemSetFramingLocationMarkLocation
            // 
            menuItemSetFramingLocationMarkLocation = new System.Windows.Forms.ToolStripMenuItem();
            menuItemSetFramingLocationMarkLocation.Name = "menuItemSetFramingLocationMarkLocation";
            menuItemSetFramingLocationMarkLocation.Size = new System.Drawing.Size(203, 22);
            menuItemSetFramingLocationMarkLocation.Text = Localization.GetString("menuItemSetFramingLocationMarkLocation");
            menuItemSetFramingLocationMarkLocation.Click += new System.EventHandler(this.menuItemSetFramingLocationMark_Click);
            // 
            // menuItemSetFramingLocationMarkEnd
            // 
            menuItemSetFramingLocationMarkEnd = new System.Windows.Forms.ToolStripMenuItem();
            menuItemSetFramingLocationMarkEnd.Name = "menuItemSetFramingLocationMarkEnd";
            menuItemSetFramingLocationMarkEnd.Size = new System.Drawing.Size(203, 22);
            menuItemSetFramingLocationMarkEnd.Text = Localization.GetString("menuItemSetFramingLocationMarkEnd");
            menuItemSetFramingLocationMarkEnd.Click += new System.EventHandler(this.menuItemSetFramingLocationMarkEnd_Click);
            // 
            // menuItemSetFramingLocationMark
            // 
            menuItemSetFramingLocationMark = new System.Windows.Forms.ToolStripMenuItem();
            menuItemSetFramingLocationMark.DropDownItems.AddRange(new ToolStripItem[] { menuItemSetFramingLocationMarkStart, menuItemSetFramingLocationMarkLocation, menuItemSetFramingLocationMarkEnd });
            menuItemSetFramingLocationMark.Name = "menuItemSetFramingLocationMark";
            menuItemSetFramingLocationMark.Size = new System.Drawing.Size(203, 22);
            menuItemSetFramingLocationMark.Text = Localization.GetString("menuItemSetFramingLocationMark");
            GridContextMenu.Items.Insert(index, menuItemSetFramingLocationMark);
        }

        /// <summary>
        /// Sorts the grids of the active document and then does a heavy refresh, since grid names
        /// and order may change.
        /// </summary>
        private void menuItemSortGrids_Click(object sender, EventArgs e)
        {
            SortGrids.SortGrids.Sort(_uiApp.ActiveUIDocument.Document, true, null, null);
            _elementBrowser.RefreshDataHEAVY(false, false);
        }

        /// <summary>
        /// Runs the change-value command through the task executor.
        /// </summary>
        private void menuItemChangeValue_Click(object sender, EventArgs e)
        {
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(() => menuItemChangeValue_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Picks the first handler that applies to the selection. A custom changeValueCustom
        /// delegate on the browser overrides everything. Otherwise the order is: editable
        /// parameters, material, type parameters, the optional custom subroutine, and finally the
        /// generic ChangeValue. columns[0] throws when no column is selected, and the outer catch
        /// absorbs it.
        /// </summary>
        private void menuItemChangeValue_ClickTask(object sender, EventArgs e)
        {
            try
            {
                StartTransactionForModeless(Localization.GetString("menuItemChangeValue"));

                if (_elementBrowser.bidBrowser.changeValueCustom == null)
                {
                    var elements = _elementBrowser.GetSelectedElements();
                    var columns = _elementBrowser.GetSelectedColumns();

                    // The path below prompts once for the value of the first selected cell and
                    // writes it to every selected element.
                    if (Check4ChangeParametersVisible(elements, columns[0].Name))
                    {
                        #region use executable service
                        if (isModlessForm)
                        {
                            try
                            {
                                if (_elementBrowser.bidBrowser.dataGridView.SelectedCells.Count > 0)
                                {
                                    {
                                        FormGetValue formGetValue =
                                            new FormGetValue(Localization.GetString("menuItemChangeValue"),
                                            _elementBrowser.bidBrowser.dataGridView.SelectedCells[0]);

                                        formGetValue.ShowDialog();
                                        try
                                        {
                                            if (formGetValue.DialogResult == DialogResult.OK)
                                            {
                                                // The browser's updater is switched off while the
                                                // parameters are written and switched back on after
                                                // the refresh.
                                                _elementBrowser.ExecuteUpdater = false;
                                                var parameterName = _elementBrowser.bidBrowser.dataGridView.SelectedCells[0].OwningColumn.Name;
                                                foreach (var o in elements)
                                                {
                                                    try
                                                    {
                                                        
                                                        {
                                                            // Elements from linked documents are skipped,
                                                            // because only elements of _document can be changed
                                                            // in this transaction.
                                                            if (o != null && (o is Element) && (!BelveTra.ElementUtils.DocumentUtils.IsElementLinked(o, _document)))
                                                            {
                                                                var p = ParameterUtilsAc.GetParameter(o, parameterName);
                                                                if (p != null)
                                                                {
                                                                    switch (p.StorageType)
                                                                    {
                                                                        case StorageType.Integer:
                                                                            {
                                                                                // Yes/No parameters are stored as integers, so a
                                                                                // true from the form is written as 1 and false as 0.
                                                                                if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                                                                {
                                                                                    p.Set((bool)formGetValue.ReturnValueObject ? 1 : 0);
                                                                                }
                                                                                else
                                                                                {
                                                                                    p.Set((int)formGetValue.ReturnValueObject);
                                                                                }
                                                                                break;
                                                                            }
                                                                        case StorageType.Double:
                                                                            {
                                                                                // The entered number is converted from the
                                                                                // parameter's display unit to internal API units
                                                                                // before Set.
                                                                                double val = UnitUtilities.UnitsToApiConversionExtensionMethods.Parameter_DUT_ToApi((double)formGetValue.ReturnValueObject, p);
                                                                                p.Set(val);
                                                                                break;
                                                                            }
                                                                        case StorageType.String:
                                                                            {
                                                                                // String parameters take the form's text result
                                                                                // rather than its object result.
                                                                                p.Set(formGetValue.ReturnValue);
                                                                                break;
                                                                            }
                                                                    }
                                                                }


                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                _elementBrowser.RefreshDataLIGHT(parameterName, null, true, true, false);
                                                _elementBrowser.ExecuteUpdater = true;
                                            }
                                        }
                                        catch 
                                        {
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Without the modeless form, the browser's own change-value handler
                            // does the work, and the grid is refreshed only when its host form is
                            // modeless.
                            _elementBrowser.bidBrowser.miChangeValue_Click(null, null);
                            try
                            {
                                if (!_elementBrowser.FindForm().Modal)
                                {
                                    _elementBrowser.RefreshDataLIGHT("", null, true, true, false);
                                }
                            }
                            catch
                            {
                            }
                        }
                        #endregion 
                    }
                    else if (Check4Material(elements[0]))
                    {
                        // ChangeMaterial returns the chosen material name; an empty or whitespace
                        // name means nothing changed.
                        var materialName = ChangeMaterial(elements[0], _elementBrowser.GetSelectedColumns()[0], elements);
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(materialName))
                            {
                                _elementBrowser.RefreshDataLIGHT(_elementBrowser.GetSelectedColumns()[0].Name, null, true, true, false);
                                foreach (var dataGridViewRow in _elementBrowser.GetSelectedRows())
                                {
                                    // After the refresh, the name is written straight into the
                                    // selected rows' cells so they show the new material.
                                    dataGridViewRow.Cells[_elementBrowser.GetSelectedColumns()[0].Name].Value = materialName;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    else if (CheckForTypeParameters(_uiApp) == true)
                    {
                        // Type parameters are changed by the type-parameter command; the refresh
                        // follows only in the modeless case.
                        menuItemChangeTypeParameterValue_Click(null, null);
                        if (!_elementBrowser.FindForm().Modal)
                        {
                            _elementBrowser.RefreshDataLIGHT("", null, true, true, false);
                        }
                    }
                    else if (ChangeValueCustomSubRoutine != null && 
                        ChangeValueCustomSubRoutineCheckAvailability != null &&
                        ChangeValueCustomSubRoutineCheckAvailability(elements, columns[0].Name))
                    {
                        // The optional subroutine runs only when both delegates are set and the
                        // availability check accepts the elements and column.
                        ChangeValueCustomSubRoutine(elements, columns[0].Name, _elementBrowser.uiApp);
                    }
                    else
                    {
                        bool isDataChange = false;
                        // ChangeValue reports through isDataChange whether anything was edited.
                        // With exactly one selected column, only that column is refreshed;
                        // otherwise an empty name is passed.
                        ChangeValue(_elementBrowser.bidBrowser.dataGridView, ref isDataChange);
                        if (isDataChange)
                        {
                            string parameterName = "";
                            if (columns.Count == 1)
                            {
                                parameterName = columns[0].Name;
                            }
                            _elementBrowser.RefreshDataLIGHT(parameterName, null, true, true, false);
                        }
                    }
                }
                else
                {
                    _elementBrowser.bidBrowser.changeValueCustom(_elementBrowser.bidBrowser.dataGridView);
                }
            }
            catch (Exception)
            { }
            finally
            {
                // Commits whatever was written, even when an exception was swallowed above.
                CommitModelessTransaction(false);
            }
        }

        #endregion Methodss for Menu Commands

    }
}
