using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.BIDGUI.Utils
{
    /// <summary>
    /// Reads the elements behind the rows of a bid data or element grid. A row keeps its element in
    /// the hidden "AGAElementHid" column (ElementInfoCS); rows without it are looked up in the
    /// document by their "Id" column.
    /// </summary>
    public static class BidDataUtils
    {
        public const string ElementColumnName = "AGAElementHid";
        public const string IdColumnName = "Id";

        /// <summary>
        /// The element of the row; with onlyFromDocument set, an element of another (linked)
        /// document is not returned. idColumnName names the id column when it is not "Id".
        /// Returns null when the row holds no element.
        /// </summary>
        public static Element GetElementFromDataGridRow(DataGridViewRow row, Document doc, bool onlyFromDocument = false, string idColumnName = "")
        {
            if (row == null)
            {
                return null;
            }
            Element element = null;
            DataGridView grid = row.DataGridView;
            if (grid != null && grid.Columns.Contains(ElementColumnName) && row.Cells[ElementColumnName].Value is ElementInfoCS elementInfo)
            {
                element = elementInfo.Element;
            }
            else if (row.DataBoundItem is DataRowView view && view.Row.Table.Columns.Contains(ElementColumnName) && view.Row[ElementColumnName] is ElementInfoCS boundInfo)
            {
                element = boundInfo.Element;
            }
            string idColumn = string.IsNullOrEmpty(idColumnName) ? IdColumnName : idColumnName;
            if (element == null && doc != null && grid != null && grid.Columns.Contains(idColumn) && row.Cells[idColumn].Value is int id)
            {
                element = CollectorUtils.GetElement(doc, id);
            }
            if (element != null && onlyFromDocument && doc != null && !element.Document.Equals(doc))
            {
                return null;
            }
            return element;
        }

        /// <summary>The elements of the rows that hold a selected cell, in row order.</summary>
        public static List<Element> GetSelectedElements(this DataGridView dataGridView, Document doc = null)
        {
            List<Element> elements = new List<Element>();
            foreach (DataGridViewRow row in DgvUtils.GetSelectedRows(dataGridView))
            {
                Element element = GetElementFromDataGridRow(row, doc);
                if (element != null && !elements.Contains(element))
                {
                    elements.Add(element);
                }
            }
            return elements;
        }
        /// <summary>The element infos of the rows that hold a selected cell, in row order.</summary>
        public static List<ElementInfoCS> GetSelectedElementInfos(this DataGridView dataGridView)
        {
            return GetElementInfos(DgvUtils.GetSelectedRows(dataGridView));
        }

        /// <summary>The element infos of all rows shown.</summary>
        public static List<ElementInfoCS> GetGridViewRowsElementInfos(DataGridView dataGridView)
        {
            return GetElementInfos(dataGridView.Rows.Cast<DataGridViewRow>().Where(r => r.Visible));
        }

        static List<ElementInfoCS> GetElementInfos(IEnumerable<DataGridViewRow> rows)
        {
            return rows.Select(r => r.DataGridView.Columns.Contains(ElementColumnName) ? r.Cells[ElementColumnName].Value as ElementInfoCS : null)
                .Where(i => i != null && i.Element != null).Distinct().ToList();
        }

        /// <summary>
        /// The elements of all rows shown; elementColumnName names the element column when it is
        /// not "AGAElementHid".
        /// </summary>
        public static List<Element> GetGridViewRowsElements(this DataGridView dataGridView, string elementColumnName = "")
        {
            string column = string.IsNullOrEmpty(elementColumnName) ? ElementColumnName : elementColumnName;
            var elements = new List<Element>();
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (!row.Visible || !dataGridView.Columns.Contains(column)) continue;
                object value = row.Cells[column].Value;
                Element element = value as Element ?? (value as ElementInfoCS)?.Element;
                if (element != null && !elements.Contains(element)) elements.Add(element);
            }
            return elements;
        }

        /// <summary>The elements of the table's rows.</summary>
        public static List<Element> GetDataTableRowsElements(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                .Select(r => (r[ElementColumnName] as ElementInfoCS)?.Element).Where(e => e != null).Distinct().ToList();
        }

        /// <summary>The selected elements of the category.</summary>
        public static List<Element> GetSelectedElementsOfCategory(DataGridView dataGridView, int categoryId)
        {
            return GetSelectedElements(dataGridView).Where(e => e.Category != null && e.Category.Id.IntegerValue == categoryId).ToList();
        }

        /// <summary>The selected walls that are curtain walls.</summary>
        public static List<Element> GetSelectedCurtainWallsElements(DataGridView dataGridView)
        {
            return GetSelectedElements(dataGridView).Where(e => e is Wall wall && wall.CurtainGrid != null).ToList();
        }

        /// <summary>The row's element with the parameters of the element and its type.</summary>
        public static ElementAndParameterInfoList GetElementAndReadParameters(DataGridViewRow row)
        {
            Element element = GetElementFromDataGridRow(row, null);
            return element == null ? null : new ElementAndParameterInfoList(element, ParameterInfo.ExtractParametersFromElements(new List<Element> { element }, false));
        }

        public static List<ElementAndParameterInfoList> GetSelectedElementsAndReadParameters(DataGridView dataGridView)
        {
            return DgvUtils.GetSelectedRows(dataGridView).Select(GetElementAndReadParameters).Where(e => e != null).ToList();
        }

        /// <summary>
        /// A table of the parameters offered for a choice, as its callers read it: the name and the
        /// parameter, sorted by name (as ElementBrowserModify2's table).
        /// </summary>
        public static DataTable PrepareDataTable(List<KeyValuePair<string, Parameter>> parametersInfo)
        {
            var table = new DataTable();
            table.Columns.Add("Parameter Name", typeof(string));
            table.Columns.Add("Parameter", typeof(Parameter));
            foreach (var parameter in parametersInfo)
                table.Rows.Add(parameter.Key, parameter.Value);
            table.DefaultView.Sort = "Parameter Name";
            return table;
        }

        /// <summary>Drops the rows of the elements from the grid's table.</summary>
        public static void RemoveDataRowsFromGrid(DataGridView dataGridView, List<int> elementIds)
        {
            foreach (DataGridViewRow row in dataGridView.Rows.Cast<DataGridViewRow>().ToList())
            {
                Element element = GetElementFromDataGridRow(row, null);
                if (element != null && elementIds.Contains(element.Id.IntegerValue) && row.DataBoundItem is DataRowView view)
                    view.Row.Delete();
            }
        }

        /// <summary>The visible columns and rows shown, under their header texts.</summary>
        public static DataTable GetDataForExcel(DataGridView dataGridView)
        {
            var columns = dataGridView.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            var table = new DataTable();
            foreach (DataGridViewColumn column in columns)
                table.Columns.Add(table.Columns.Contains(column.HeaderText) ? column.Name : column.HeaderText);
            foreach (DataGridViewRow row in dataGridView.Rows)
                if (row.Visible)
                    table.Rows.Add(columns.Select(c => row.Cells[c.Index].Value?.ToString()).ToArray());
            return table;
        }
    }
}
