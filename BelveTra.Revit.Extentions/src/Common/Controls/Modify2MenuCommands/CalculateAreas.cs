/*
 * Decides whether a selection qualifies for an area calculation, and works out from a DataGridView
 * selection which elements, category and parameter name that calculation should target.
 * SetCalculateAreasMenu is a gate: every element must belong to the active UI document and be a
 * window, door or generic model. CalculateAreasGetDataFromDataGrid fills its ref arguments
 * according to the shape of the grid selection: one cell, one row, one column, or several rows.
 * When the selected column does not give a writable area parameter, or no column applies, the
 * parameter name comes from InstaceTextParametersGetter instead.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Document = Autodesk.Revit.DB.Document;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Category = Autodesk.Revit.DB.Category;
using Element = Autodesk.Revit.DB.Element;
using Parameter = Autodesk.Revit.DB.Parameter;
using View = Autodesk.Revit.DB.View;
using BelveTra.Utilities.AppDomainUtils;


namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
	public class CalculateAreas
	{
        /// <summary>
        /// Returns true only for a non-empty list in which every element matches. An element from a
        /// non-active document, or one with no category, ends the check at once with false. For
        /// example, a door and a wall give matchingCount 1 against Count 2, so the result is false;
        /// an empty list gives 0 and also false.
        /// </summary>
        public static bool SetCalculateAreasMenu(List<Element> elements, UIApplication uiApp)
		{
			int matchingCount = 0;
            foreach(Element element in elements)
            {
                if (!DocumentUtils.IsActiveUIDocument(uiApp, element.Document))
                {
                    return false;
                }
                if (element.Category == null)
				{
					return false;
				}
				if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
				{
					matchingCount++;
				}
			}
			if (matchingCount == elements.Count && matchingCount != 0)
			{
				return true;
			}
			return false;
		}



		/// <summary>
		/// The category argument is not cleared on entry. In the column and multi-row branches, a
		/// non-null category passed in is compared with each row's category, and a mismatch returns
		/// false. Returns false when no element or no single category is found.
		/// </summary>
		public static bool CalculateAreasGetDataFromDataGrid(ref Category category, ref string parameterName, ref List<Element> elements, ref DataGridView dg, Document doc)
		{
			// The component name is passed through unchanged to
			// InstaceTextParametersGetter.GetParameter as its third argument.
			string ns = ConfigAppDomain.GetComponentName();
			try
			{
                // Single-cell case: the target parameter is the one whose name equals the column's
                // Name property, not its header text.
                if (dg.SelectedCells.Count == 1)
				{
					bool pickAreaParameter = false;
					Element element = null;
					elements = new List<Element>();
					parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
					DataGridViewRow dataGridViewRow = dg.Rows[dg.SelectedCells[0].RowIndex];
					element = BidDataUtils.GetElementFromDataGridRow(dataGridViewRow, doc, true, "");
					if (element == null)
					{
						return false;
					}
					if (element.Category != null)
					{
						category = element.Category;
					}
					// storageType is reset for every element, so the storage-type mismatch test
					// never fires; in practice only the area data-type check and the read-only
					// check set pickAreaParameter.
					StorageType storageType = StorageType.None;
					if (element != null)
					{
						// If the element has no parameter by this name, nothing is added to
						// elements, and the later empty-list check forces a parameter to be
						// picked.
						Parameter parameter = ParameterUtilsAc.GetParameter(element, parameterName);
						if (parameter != null)
						{
                            if (parameter.Definition.GetDataType() != SpecTypeId.Area)
							{
								pickAreaParameter = true;
							}
							if (storageType == StorageType.None)
							{
								storageType = parameter.StorageType;
							}
							if (parameter.StorageType != storageType)
							{
								pickAreaParameter = true;
							}
							// Writable parameters keep the selected column as the target.
							// Read-only ones still add the element but force a replacement
							// parameter name.
							if (!parameter.IsReadOnly)
							{
								category = element.Category;
								elements.Add(element);
							}
							else
							{
								elements.Add(element);
								pickAreaParameter = true;
							}
						}
					}
					if (category != null)
					{
						if (elements.Count == 0)
						{
							pickAreaParameter = true;
						}
						// Both branches return true; when pickAreaParameter is set, parameterName is replaced
						// with an instance area parameter of the category chosen by
						// InstaceTextParametersGetter.
						if (pickAreaParameter)
						{
							parameterName = InstaceTextParametersGetter.GetParameter(doc, category, ns, SpecTypeId.Area, "", 0, 0, false, false);
							return true;
						}
						return true;
					}
					return false;
				}
                else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    Element element = null;
                    elements = new List<Element>();
                    DataGridViewRow dataGridViewRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    element = BidDataUtils.GetElementFromDataGridRow(dataGridViewRow, doc, true, "");
					if (element == null)
					{
						return false;
					}
					if (element.Category != null)
					{
						category = element.Category;
					}
					if (category != null)
					{
						elements.Add(element);
						parameterName = InstaceTextParametersGetter.GetParameter(doc, category, ns, SpecTypeId.Area, "", 0, 0, false, false);
						return true;
					}
					return false;
				}
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
                {
					Element element = null;
					bool pickAreaParameter = false;
					elements = new List<Element>();
					parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
					List<DataGridViewRow> selectedRows = DgvUtils.GetSelectedRows(dg);
					foreach (DataGridViewRow dataGridViewRow in selectedRows)
					{
						element = BidDataUtils.GetElementFromDataGridRow(dataGridViewRow, doc, true, "");
						if (element != null)
						{
							if (element.Category != null)
							{
								if (category == null)
								{
									category = element.Category;
								}
								else if (category.Id != element.Category.Id)
								{
									return false;
								}
							}
							StorageType storageType = StorageType.None;
							if (element != null)
							{
								Parameter parameter = ParameterUtilsAc.GetParameter(element, parameterName);
								if (parameter != null)
								{
									if (parameter.Definition.GetDataType() != SpecTypeId.Area)
									{
										pickAreaParameter = true;
									}
									if (storageType == StorageType.None)
									{
										storageType = parameter.StorageType;
									}
									if (parameter.StorageType != storageType)
									{
										pickAreaParameter = true;
									}
									if (!parameter.IsReadOnly)
									{
										// This reassignment keeps the same category id, because
										// differing ids have already returned false above.
										category = element.Category;
										elements.Add(element);
									}
									else
									{
										elements.Add(element);
										pickAreaParameter = true;
									}
								}
							}
						}
					}
					// If any row's parameter is missing the area data type or is read-only, a
					// replacement parameter is picked for the whole selection.
					if (category != null)
					{
						if (elements.Count == 0)
						{
							pickAreaParameter = true;
						}
						if (pickAreaParameter)
						{
							parameterName = InstaceTextParametersGetter.GetParameter(doc, category, ns, SpecTypeId.Area, "", 0, 0, false, false);
							return true;
						}
						return true;
					}
					return false;
				}
                else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    bool pickAreaParameter = false;
					Element element = null;
					elements = new List<Element>();
					List<DataGridViewRow> selectedRows = DgvUtils.GetSelectedRows(dg);
					foreach (DataGridViewRow dataGridViewRow in selectedRows)
					{
						element = BidDataUtils.GetElementFromDataGridRow(dataGridViewRow, doc, true, "");
						if (element == null)
						{
						}
						else if (element.Category != null)
						{
							elements.Add(element);
							if (category == null)
							{
								category = element.Category;
							}
							else if (category.Id != element.Category.Id)
							{
								return false;
							}
						}
					}
					if (category != null)
					{
						// No column is used here, so the parameter always comes from the getter
						// for the shared category.
						parameterName = InstaceTextParametersGetter.GetParameter(doc, category, ns, SpecTypeId.Area, "", 0, 0, false, false);
						return true;
					}
					return false;
				}
			}
			catch
			{
				// Any exception yields false. The elements argument may already have been replaced
				// with a new, partly filled list by then.
				return false;
			}
			// Reached only when none of the selection-shape conditions above holds.
			return false;
		}
    }
   
}
