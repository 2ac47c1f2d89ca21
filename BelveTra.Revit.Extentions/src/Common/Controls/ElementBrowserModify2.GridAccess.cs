/*
 * Turns the browser grid's selection and contents into rows, columns, element infos, Revit
 * elements and categories, and pushes element selections back to the active Revit document.
 * Selected rows are mapped to elements through the hidden "AGAElementHid" value of each row's
 * bound data. Saving and loading the chosen parameter columns goes through the controller when it
 * is an ElementInfoControlerModify2. RefreshAllData clears the parameter dictionaries, rebuilds
 * the table from the stored elements and re-initialises the grid with the current column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Grid access of the element browser: the rows and elements behind the selected cells, the
    /// saved parameter columns and the rebuild of the table.
    /// </summary>
    public partial class ElementBrowserModify2 : UserControl
    {
        public IEnumerable<DataGridViewRow> GetSelectedRows()
        {
            // Distinct keeps a row with several selected cells to one entry, so three selected
            // cells spread over two rows give two rows.
            return bidBrowser.dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct();
        }

        public IEnumerable<DataGridViewRow> GetAllRows()
        {
            return bidBrowser.dataGridView.Rows.Cast<DataGridViewRow>();
        }

        public List<DataGridViewColumn> GetSelectedColumns()
        {
            return bidBrowser.GetSelectedColumns();
        }

        public List<ElementInfoCS> GetSelectedElementInfoCSList()
        {
            // Rows with no bound data, or whose hidden element cell does not hold an
            // ElementInfoCS, are dropped rather than returned as null.
            return GetSelectedRows().Select(r => GetBoundRow(r)?["AGAElementHid"] as ElementInfoCS).Where(ei => ei != null).ToList();
        }

        public HashSet<ElementInfoCS> GetSelectedElementInfoCSs()
        {
            // Duplicate entries collapse according to ElementInfoCS equality.
            return new HashSet<ElementInfoCS>(GetSelectedElementInfoCSList());
        }

        public List<Element> GetSelectedElements()
        {
            return GetSelectedElementInfoCSList().Where(ei => ei.Element != null).Select(ei => ei.Element).ToList();
        }

        public List<Category> GetSelectedElementsCategories()
        {
            // Grouping by the category's integer id counts one category once even when elements
            // carry separate Category objects; the first element's Category represents each group,
            // and elements without a category are skipped.
            return GetSelectedElements().Where(e => e.Category != null).GroupBy(e => e.Category.Id.IntegerValue).Select(g => g.First().Category).ToList();
        }

        public Dictionary<int, Category> GetAllElementsCategories()
        {
            var categories = new Dictionary<int, Category>();
            // A null element list gives an empty dictionary instead of an exception, and only the
            // first category seen for each id is kept.
            foreach (ElementInfoCS ei in _allElements ?? new List<ElementInfoCS>())
                if (ei?.Element?.Category != null && !categories.ContainsKey(ei.Element.Category.Id.IntegerValue))
                    categories.Add(ei.Element.Category.Id.IntegerValue, ei.Element.Category);
            return categories;
        }

        /// <summary>
        /// The elements of the rows the grid shows now (after filters).
        /// </summary>
        public HashSet<ElementInfoCS> GetCurrentGridViewRows()
        {
            return new HashSet<ElementInfoCS>(GetGridViewElementInfos());
        }

        public List<Element> GetGridViewElements()
        {
            return GetGridViewElementInfos().Select(ei => ei.Element).ToList();
        }

        public List<ElementInfoCS> GetAllElements()
        {
            // The field itself is returned, so changes a caller makes to this list change the
            // browser's element list.
            return _allElements;
        }

        public void SelectAllElementsInRevit()
        {
            SelectionUtils.SelectElements(uiApp.ActiveUIDocument, GetAllElementsAsElements().Select(e => e.Id).ToList());
        }

        public void SelectGridViewElementsInRevit()
        {
            SelectionUtils.SelectElements(uiApp.ActiveUIDocument, GetGridViewElementInfos().Select(ei => ei.Element.Id).ToList());
        }

        public void SetRowsCountCallBack(object rowsCount, EventArgs e)
        {
            // Convert.ToString turns a null count into an empty label rather than throwing.
            labelNumberOfRowsValue.Text = Convert.ToString(rowsCount);
        }

        /// <summary>
        /// The parameter columns saved for the current configuration; null when none were saved.
        /// </summary>
        public List<ParameterInfo> LoadSelectedParameters()
        {
            ElementInfoControlerModify2 controller = controler as ElementInfoControlerModify2;
            // Null here means the same to callers as "nothing saved", because any other controller
            // type is treated as having no saved columns.
            if (controller == null)
                return null;
            return controller.LoadSelectedParameters();
        }

        /// <summary>
        /// With any other controller type the call does nothing.
        /// </summary>
        public void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            (controler as ElementInfoControlerModify2)?.SaveSelectedParameters(selectedParameters);
        }

        /// <summary>
        /// First columns of a new configuration: the form's default parameters, else Mark.
        /// </summary>
        public List<ParameterInfo> DefaultColumnsInitialization(List<ParameterInfo> list)
        {
            List<ParameterInfo> defaults = (controler as ElementInfoControlerModify2)?.FormDefaultParameters;
            // The defaults are copied into a new list so callers can change the result without
            // altering the controller's list.
            if (defaults != null && defaults.Count > 0)
                return new List<ParameterInfo>(defaults);
            return new List<ParameterInfo> { ParameterInfo.GetMarkParameterInfo() };
        }

        /// <summary>
        /// The hidden element columns the grid handlers read by name.
        /// </summary>
        public void AddSpecialColumns()
        {
            // The Contains check keeps repeated calls from adding the hidden columns twice.
            foreach (string name in new[] { "AGAElementHid", "AGAElementHIDParameters" })
                if (!selectedParameters.Contains(name))
                    selectedParameters.Add(name);
        }

        /// <summary>
        /// Rebuilds the table from the elements of the browser (re-read from the model with
        /// refreshElementInfo) and hands it to the grid.
        /// </summary>
        public void RefreshAllData(bool refreshElementInfo = false, bool removeAdditionalColumns = true)
        {
            // Infos without an Element are kept unchanged; the others are re-created from their
            // element, and their ReadOnly flag is carried over onto the new instance.
            if (refreshElementInfo)
                _allElements = _allElements.Select(ei => ei.Element == null ? ei : new ElementInfoCS(ei.Element, true) { ReadOnly = ei.ReadOnly }).ToList();
            // The dictionaries and hidden set are recreated so BuildTable fills them from scratch
            // and parameters from the previous table do not remain.
            allParameters = new Dictionary<string, ParameterInfo>();
            commonParameters = new Dictionary<string, ParameterInfo>();
            groupingParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            _dataTable = new ElementsToDataTable(false).BuildTable(_allElements, hiddenColumns, ref allParameters, ref commonParameters, _allDocuments, false, true, ref groupingParameters);
            // Extra special columns are added to the new table only when the caller asks to keep
            // them.
            if (!removeAdditionalColumns)
                AddAdditionalSpectialColumnsForTable();
            // Passing selectedParameters lets the rebuilt grid show the same chosen columns as
            // before.
            bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler, _allElements, _allDocuments);
        }

        /// <summary>
        /// Column headers in the user's language, from the mlCode of the chosen parameters.
        /// </summary>
        public void SetGridMultiLanguage()
        {
            // A null list does nothing; parameters without an mlCode, or whose column is not in
            // the grid, keep their current header.
            foreach (ParameterInfo parameterInfo in _selectedParametersInfoList ?? new List<ParameterInfo>())
                if (!string.IsNullOrEmpty(parameterInfo.mlCode) && bidBrowser.dataGridView.Columns.Contains(parameterInfo.Name))
                    bidBrowser.dataGridView.Columns[parameterInfo.Name].HeaderText = Ac.Mui.Localization.GetString(parameterInfo.mlCode);
        }

        /// <summary>
        /// Define connections is offered for a selection of structural framing only.
        /// </summary>
        private bool ManageDefineConnectionActivation(HashSet<ElementInfoCS> selectedElements)
        {
            // An empty selection gives false, and so does any single element without a category or
            // outside structural framing.
            bool active = selectedElements.Count > 0 && selectedElements.All(ei => ei.Element?.Category != null && ei.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming);
            // The result is returned even when the menu item is absent.
            if (miDefineConnections != null)
                miDefineConnections.Visible = active;
            return active;
        }
    }
}
