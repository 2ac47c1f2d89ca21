using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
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
        public static List<Element> GetSelectedElements(DataGridView dataGridView, Document doc = null)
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
    }
}
