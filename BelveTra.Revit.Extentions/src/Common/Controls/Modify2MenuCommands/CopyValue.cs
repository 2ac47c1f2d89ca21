/*
 * Works out, from the current selection in a DataGridView of elements, which elements, category
 * and parameter name to work on, and returns them through ref arguments. Each row carries an
 * element id in its "Id" column, and each column's Name is read as a parameter name. The shape of
 * the selection picks the branch: a single cell, one row, cells in one column, or several rows.
 * When no single writable parameter applies, parameterName is replaced by the string
 * InstaceTextParametersGetter builds for the category, and mixed categories make the method return
 * false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Collections.Generic;
using System.Windows.Forms;

using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    public class CopyValue
    {

        /// <summary>
        /// The result is true only when a category was found. An exception anywhere gives false,
        /// for example an "Id" cell whose value is not a boxed int, since the (int) unboxing then
        /// throws. The category argument is not cleared first, so a non-null incoming category is
        /// kept and, in the multi-row branches, compared against each row.
        /// </summary>
        public static bool CopyValueGetDataFromDataGrid(ref Category category, ref string parameterName, ref List<Element> elements, ref DataGridView dg, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                // Tested first, because a single cell also counts as lying on one row and in one
                // column.
                if (dg.SelectedCells.Count == 1)
                {
                    bool isReadOnlyParameters = false;
                    Element el = null;
                    elements = new List<Element>();
                    // The column's Name, not its header text, is taken as the parameter name.
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    el = CollectorUtils.GetElement(doc, (int)dg.Rows[dg.SelectedCells[0].RowIndex].Cells["Id"].Value);
                    if (el.Category != null)
                    {
                        category = el.Category;
                    }

                    if (el != null)
                    {
                        Parameter parameter = el.GetParameter(parameterName);
                        if (parameter != null)
                        {
                            // An element whose parameter is read-only is still added, but the flag
                            // below swaps the column name for the getter's string. An element
                            // without the parameter is not added, and the resulting empty list
                            // sets the same flag.
                            if (!parameter.IsReadOnly)
                            {
                                category = el.Category;
                                elements.Add(el);
                            }
                            else
                            {
                                elements.Add(el);
                                isReadOnlyParameters = true;
                            }
                        }

                    }

                    if (category != null)
                    {
                        if (elements.Count == 0)
                        {
                            isReadOnlyParameters = true;
                        }
                        if (isReadOnlyParameters)
                        {
                            parameterName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(doc, category, "BID");
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }

                    return false;
                }
                else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    // For a whole row no element is added, so elements comes back empty while
                    // parameterName becomes the getter's string for the row's category.
                    Element el = null;
                    elements = new List<Element>();
                    el = CollectorUtils.GetElement(doc, (int)dg.Rows[dg.SelectedCells[0].RowIndex].Cells["Id"].Value);
                    if (el.Category != null)
                    {
                        category = el.Category;
                    }
                    if (category != null)
                    {
                        parameterName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(doc, category, "BID");
                        return true;
                    }
                    return false;
                }
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))// выделений ячеек в одном столбике
                {
                    // For cells in one column, every row's element must share one category, or the
                    // method returns false with elements only partly filled. Elements lacking the
                    // parameter are skipped, and any read-only one switches parameterName to the
                    // getter's string.
                    Element el = null;
                    bool isReadOnlyParameters = false;
                    elements = new List<Element>();
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    List<DataGridViewRow> rows = DgvUtils.GetSelectedRows(dg);
                    foreach (DataGridViewRow row in rows)
                    {
                        el = CollectorUtils.GetElement(doc, (int)row.Cells["Id"].Value);
                        if (el.Category != null)
                        {
                            if (category == null)
                            {
                                category = el.Category;
                            }
                            else
                            {
                                if (category.Id != el.Category.Id)
                                {
                                    return false;
                                }
                            }
                        }
                        if (el != null)
                        {
                            Parameter parameter = el.GetParameter(parameterName);
                            if (parameter != null)
                            {
                                if (!parameter.IsReadOnly)
                                {
                                    category = el.Category;
                                    elements.Add(el);
                                }
                                else
                                {
                                    elements.Add(el);
                                    isReadOnlyParameters = true;
                                }
                            }

                        }
                    }


                    if (category != null)
                    {
                        if (elements.Count == 0)
                        {
                            isReadOnlyParameters = true;
                        }
                        if (isReadOnlyParameters)
                        {
                            parameterName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(doc, category, "BID");
                            return true;
                        }
                        return true;
                    }
                    return false;
                }
                else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))       //выделение элементов
                {
                    // For several rows or cells across rows, every element with a category is
                    // added and mixed categories return false. parameterName here always becomes
                    // the getter's string.
                    Element el = null;
                    elements = new List<Element>();
                    List<DataGridViewRow> rows = DgvUtils.GetSelectedRows(dg);
                    foreach (DataGridViewRow row in rows)
                    {
                        el = CollectorUtils.GetElement(doc, (int)row.Cells["Id"].Value);
                        if (el.Category != null)
                        {
                            elements.Add(el);
                            if (category == null)
                            {
                                category = el.Category;
                            }
                            else
                            {
                                if (category.Id != el.Category.Id)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    if (category != null)
                    {
                        parameterName = InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(doc, category, "BID");
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
            // Reached only when none of the selection conditions held.
            return false;
        }
    }
}
