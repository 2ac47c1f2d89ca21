/*
 * Works out, from the current DataGridView selection, which Revit parameter a grid command should
 * act on and which elements and category it applies to. Each resolver first takes the column name
 * when every selected cell sits in one column. It then looks that name up on the selected elements
 * through GetParameter or GetParameterElementsInfo, and opens a chooser dialog only when no usable
 * parameter turns up. In both lookups the first element that has the parameter wins, and a
 * one-element list is widened to all the grid's rows. Results come back through ref arguments, so
 * the caller's name, parameter, list and category may all be replaced.
 */
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.BIDGUI.Utils
{
    public class ParameterSelectionUtils
    {
        /// <summary>
        /// Get Parameter name for sort mark
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public static bool GetParameterForSortMark(DataGridView dgv,
            Document doc,
            ref string parameterName, ref Parameter parameter,            
            List<Element> elements)
        {
            // A null or empty element list returns false without touching parameterName or
            // parameter, and no dialog is shown.
            if (elements != null && elements.Count > 0)
            {
                // Stays true unless the name found below already gives a writable parameter with
                // integer storage. A missing, read-only, text or double parameter all lead to the
                // chooser.
                var callGetParameter = true;

                //Если выделены ячейки - попробуем там поискать параметр
                if (dgv.SelectedCells != null && dgv.SelectedCells.Count > 0)
                {
                    // A column name is taken only when every selected cell shares one column.
                    // Otherwise the incoming parameterName is kept, so a name passed in by the
                    // caller survives a mixed selection.
                    if (DgvUtils.IsSelectedCellsOnSameColumn(dgv.SelectedCells))
                        parameterName = dgv.SelectedCells[0].OwningColumn.Name;
                }

                if (!String.IsNullOrWhiteSpace(parameterName))
                {
                    // GetParameter may swap this local list for the elements of all grid rows when
                    // only one element was given and it lacks the parameter. The caller's list is
                    // untouched, because elements is not passed by ref into this method.
                    parameter = GetParameter(dgv, parameterName, ref elements);

                    if (parameter != null && !parameter.IsReadOnly
                        && parameter.StorageType == StorageType.Integer)
                        callGetParameter = false;
                }
                
                // The chooser is filtered by the category of elements[0] as the list stands after
                // the first lookup, which may already be the widened grid list. Whatever the
                // chooser returns replaces parameterName.
                if (callGetParameter)
                {
                    //Если не указано или не найдено параметра - выбираем вручную                    
                    parameterName = InstaceTextParametersGetter
                        .GetTextParameter(doc, elements[0].Category, //required category of first element
                        elementCategoryForSortMarkCombobox: "SortMark");
                }

                // Runs after either path, so parameter matches the final name. If the chooser
                // returned a blank name, parameter keeps its earlier value, but the final check
                // still fails on the blank name.
                if (!String.IsNullOrWhiteSpace(parameterName))
                {
                    parameter = GetParameter(dgv, parameterName, ref elements);
                }

                // The same writable-integer test decides the result. For example, a text parameter
                // picked in the dialog still makes the method return false, while parameterName
                // and parameter are left set.
                if (!String.IsNullOrWhiteSpace(parameterName) && parameter != null
                    && !parameter.IsReadOnly 
                    && parameter.StorageType == StorageType.Integer)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get Parameter name for copy.
        /// </summary>
        public static bool GetParameterNameFrom(DataGridView dgv, Document doc,
            ref string parameterName, ref Parameter parameter,
            ref List<Element> elements, ref Category category)
        {            
            // The grid selection replaces whatever list the caller passed, so on return elements
            // holds the selected elements or the widened list.
            elements = dgv.GetSelectedElements();
            if (elements != null && elements.Count > 0)
            {
                var callGetParameter = true;
                // Category is read before any lookup can widen the list, so it stays the first
                // selected element's category even if elements is later replaced by all grid rows.
                category = elements[0].Category;

                //Если выделены ячейки - попробуем там поискать параметр
                if (dgv.SelectedCells != null && dgv.SelectedCells.Count > 0)
                {
                    if (DgvUtils.IsSelectedCellsOnSameColumn(dgv.SelectedCells))
                        parameterName = dgv.SelectedCells[0].OwningColumn.Name;
                }

                if (!String.IsNullOrWhiteSpace(parameterName))
                {
                    // Unlike the sort-mark resolver, any found parameter is accepted here, with no
                    // check of read-only state or storage type.
                    parameter = GetParameter(dgv, parameterName, ref elements);
                    if (parameter != null)
                        callGetParameter = false;
                }
                
                // The chooser lists the category's visible, non-read-only parameters under a
                // localized caption. A blank result makes the final check fail.
                if (callGetParameter)
                {   
                    //Если не указано или не найдено параметра - выбираем вручную                    
                    parameterName = InstaceTextParametersGetter
                        .GetAllVisibleNotReadOnlyParameters(doc,
                        category,
                        captionMessage: Ac.Mui.Localization
                                .GetString("globalCaptionSelectWhereToCopy"));

                    if (!String.IsNullOrWhiteSpace(parameterName))
                    {
                        parameter = GetParameter(dgv, parameterName, ref elements);
                    }
                }

                // True needs both a non-blank name and a parameter found on at least one element
                // of the possibly widened list.
                if (!String.IsNullOrWhiteSpace(parameterName) 
                    && parameter != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get parameters from list of elements.
        /// </summary>
        /// <param name="elements">Input list of selected elements</param>
        /// <returns></returns>
        public static Parameter GetParameter(DataGridView dgv, string parameterName, ref List<Element> elements)
        {
            // Convenience overload that throws away the flag produced by the full overload.
            var instance = false;
            return GetParameter(dgv, parameterName, ref elements, ref instance);
        }

        /// <summary>
        /// Scans the list in order and returns the first parameter that GetParameter_InstanceOrType
        /// finds by name, so the earliest element that has it decides the result. The ref list may
        /// be replaced by the fallback below, and any exception inside is swallowed, giving null.
        /// </summary>
        public static Parameter GetParameter(DataGridView dgv, string parameterName, ref List<Element> elements, ref bool instance)
        {
            Parameter p = null;

            // An empty list skips both searches and returns null. A null list throws inside the
            // try and also returns null.
            try
            {
                //Шукаємо параметр в усіх відібраних елементах
                foreach (var pp in elements)
                {
                    var isInstanceParam = false;
                    p = ParameterUtilsAc.GetParameter_InstanceOrType(pp, parameterName, ref isInstanceParam);
                    if (p != null)
                    {
                        // instance receives the negation of the lookup's own flag and is written
                        // only on a match. When nothing is found it keeps the caller's value.
                        instance = !isInstanceParam;
                        break;
                    }
                }

                //Якщо нічого не знайшли і обрали тільки один елемент - треба пошукати інші елемети інщої системи
                if (p == null && elements.Count == 1)
                {
                    // Fallback for a single element without the parameter: the ref list becomes
                    // all elements from the grid's rows. It stays replaced even when the new
                    // search also fails or the grid returns null.
                    elements = BidDataUtils.GetGridViewRowsElements(dgv, "");
                    // Only a widened list of two or more elements is searched. A null or
                    // one-element result leaves p null.
                    if (elements != null && elements.Count > 1)
                    {
                        foreach (var pp in elements)
                        {
                            var isInstanceParam = false;
                            p = ParameterUtilsAc.GetParameter_InstanceOrType(pp, parameterName, ref isInstanceParam);
                            if (p != null)
                            {
                                instance = !isInstanceParam;
                                break;
                            }
                        }
                    }
                }

            }
            catch { }

            return p;
        }


        /// <summary>
        /// Get elements and system name from selected cell in tab;e
        /// </summary>
        /// <param name="dgv">Datagrid</param>
        /// <param name="doc">Document</param>
        /// <param name="parameterName">Name of parameter</param>
        /// <param name="elements">List of elements</param>
        /// <param name="category">Category</param>
        /// <returns></returns>
        public static bool GetParameterNameBySelectionFromDgv(DataGridView dgv, Document doc,
            ref string parameterName,
            ref List<Element> elements, ref Category category)
        {
            bool pasteToParameter = false;
            try
            {
                Element element = null;
                Parameter param = null;
                // elements is always replaced with a fresh list, so the caller's list is discarded
                // even when the method returns false. category and parameterName come in from the
                // caller and are overwritten only on some paths.
                elements = new List<Element>();

                //Если выделена одна ячейка - выделим одну строку
                if (dgv.SelectedCells.Count == 1)
                {
                    // Single cell: the column names the parameter and the cell's row gives the
                    // element. The element is returned whether or not its value for that parameter
                    // is valid.
                    parameterName = dgv.SelectedCells[0].OwningColumn.Name;

                    DataGridViewRow row = dgv.SelectedCells[0].OwningRow;
                    element = BidDataUtils.GetElementFromDataGridRow(row, doc, true);

                    #region Check if selected row without a value of parameter
                    // If the row yields no element, the later branches are skipped by the else-if
                    // chain and the method ends with false.
                    if (element != null)
                    {
                        param = ParameterUtilsAc.GetParameter(element, parameterName);
                        elements.Add(element);
                        if (!ParameterUtilsAc.IsParameterValid(param))
                        {
                            category = element.Category;
                            pasteToParameter = true;
                        }
                        if (element.Category != null)
                            category = element.Category;

                        return true; ;
                    }
                    #endregion
                }
                //Если выделенно несколько строк или одна строка - выделяем данные построчно
                else if (dgv.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dgv.SelectedCells))
                {
                    // Whole row, or cells within one row: only the row of the first selected cell
                    // is used, and parameterName keeps the caller's value.
                    DataGridViewRow row = dgv.SelectedCells[0].OwningRow;
                    element = BidDataUtils.GetElementFromDataGridRow(row, doc, true);

                    if (element != null)
                    {
                        category = element.Category;
                        elements.Add(element);
                        pasteToParameter = true;
                        return true;
                    }
                }
                //Если выделены ячейки по столбцам
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dgv.SelectedCells))
                {
                    // Cells down one column over several rows: each row's element is kept only if
                    // it has the column's parameter at all, whether its value is valid or not.
                    parameterName = dgv.SelectedCells[0].OwningColumn.Name;
                    List<DataGridViewRow> rows = DgvUtils.GetSelectedRows(dgv);
                    foreach (DataGridViewRow row in rows)
                    {
                        element = BidDataUtils.GetElementFromDataGridRow(row, doc, true);

                        #region Check if selected row without a value of sortmark
                        if (element != null)
                        {
                            param = ParameterUtilsAc.GetParameter(element, parameterName);
                            if(param != null)
                            {
                                elements.Add(element);
                                // An incoming category counts as already set, so a caller passing
                                // a category forces every kept element to match it. The first
                                // mismatch returns false with elements partly filled.
                                if (category == null)
                                    category = element.Category;
                                else if (category.Id.IntegerValue != element.Category.Id.IntegerValue)
                                    return false;

                                if (!ParameterUtilsAc.IsParameterValid(param))
                                {
                                    pasteToParameter = true;
                                } 
                            }
                        }
                        #endregion
                    }
                    // Returns false when no selected row's element had the parameter.
                    if (elements.Count > 0) { return true; }
                }
                //Остальные выделения
                else if (dgv.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dgv.SelectedCells))
                {
                    // Reached when the selection is neither one cell, one row nor one column.
                    // Every selected row's element is taken regardless of parameters, and
                    // parameterName is left as passed.
                    List<DataGridViewRow> rows = DgvUtils.GetSelectedRows(dgv);
                    foreach (DataGridViewRow row in rows)
                    {
                        element = BidDataUtils.GetElementFromDataGridRow(row, doc, true);
                        if (element != null)
                        {
                            // Same category rule as the column branch. An element with no
                            // category, met after category is set, throws in the comparison, and
                            // the catch turns that into false.
                            if (category == null)
                                category = element.Category;
                            else if (category.Id.IntegerValue != element.Category.Id.IntegerValue)
                                return false;
                            elements.Add(element);
                        }
                    }
                    if (elements.Count != 0)
                    {
                        pasteToParameter = true;
                        return true;
                    }
                }
            }
            catch { pasteToParameter = false; }
            // Any exception from the grid or Revit lookups lands in the catch, and the method
            // returns false.
            return false;
        }
        #region ElementInfo

        /// <summary>
        /// Get Parameter name for copy.
        /// </summary>
        public static bool GetParameterNameFrom(DataGridView dgv, Document doc,
            ref string parameterName, ref Parameter parameter,
            ref List<ElementInfoCS> elements, ref Category category)
        {
            // Same flow as the Element-based overload, but working on ElementInfoCS wrappers and
            // reading each wrapped Element.
            elements = dgv.GetSelectedElementInfos();
            if (elements != null && elements.Count > 0) //if you have no selected elements
            {
                var callGetParameter = true;
                // Taken before GetParameterElementsInfo can widen the list, so it stays the first
                // selected wrapper's category.
                category = elements[0].Element.Category; //required category of first element

                //Если выделены ячейки - попробуем там поискать параметр
                if (dgv.SelectedCells != null && dgv.SelectedCells.Count > 0)
                {
                    if (DgvUtils.IsSelectedCellsOnSameColumn(dgv.SelectedCells))
                        parameterName = dgv.SelectedCells[0].OwningColumn.Name;
                }


                if (!String.IsNullOrWhiteSpace(parameterName))
                {
                    var instance = false; //if not instance is parameter type;
                    // Any found parameter is accepted, with no read-only or storage check. The
                    // lookup may replace elements with the wrappers of all grid rows.
                    parameter = GetParameterElementsInfo(dgv, parameterName, ref elements, ref instance);
                    if (parameter != null)
                        callGetParameter = false;
                }

                if(callGetParameter)
                {
                    //Если не указано или не найдено параметра - выбираем вручную
                    parameterName = InstaceTextParametersGetter
                       .GetAllVisibleNotReadOnlyParameters(doc,
                       category, //required category of first element
                       captionMessage: Ac.Mui.Localization
                               .GetString("globalCaptionSelectWhereToCopy"));

                    if (!String.IsNullOrWhiteSpace(parameterName))
                    {
                        var instance = false; //if not instance is parameter type;
                        parameter = GetParameterElementsInfo(dgv, parameterName, ref elements, ref instance);
                    }
                }

                // True needs both a non-blank name and a parameter, so a blank chooser result or
                // no matching element returns false.
                if (!String.IsNullOrWhiteSpace(parameterName) && parameter != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get parameters from list of elements ElementInfo.
        /// </summary>
        /// <param name="elements">Input list of selected elements ElementInfo</param>
        /// <returns></returns>
        public static Parameter GetParameterElementsInfo(DataGridView dgv, string parameterName,
            ref List<ElementInfoCS> elements, ref bool instance)
        {
            // Mirrors GetParameter: the first wrapper whose Element has the parameter wins,
            // instance gets the negated lookup flag, and exceptions give null.
            Parameter p = null;

            try
            {
                //Шукаємо параметр в усіх відібраних елементах
                foreach (var pp in elements) //for item in elements
                {
                    var instanceParameter = false;
                    p = pp.Element.GetParameter_InstanceOrType(parameterName, ref instanceParameter);
                    if (p != null)
                    {
                        instance = !instanceParameter;
                        break;
                    }
                }

                //Якщо нічого не знайшли і обрали тільки один елемент - треба пошукати інші елемети інщої системи
                if (p == null && elements.Count == 1)
                {
                    // A single wrapper without the parameter is replaced by the wrappers of all
                    // grid rows, and the list stays replaced even if that search also fails.
                    elements = BidDataUtils.GetGridViewRowsElementInfos(dgv);
                    if (elements != null && elements.Count > 1)
                    {
                        foreach (var pp in elements)
                        {
                            var instanceParameter = false;
                            p = pp.Element.GetParameter_InstanceOrType(parameterName, ref instanceParameter);
                            if (p != null)
                            {
                                instance = !instanceParameter;
                                break;
                            }
                        }
                    }
                }

            }
            catch { }

            return p;
        }
        #endregion ElementInfo
    }
}
