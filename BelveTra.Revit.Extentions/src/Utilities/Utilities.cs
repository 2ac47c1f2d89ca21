/*
 * Helpers for the element browser grids and for a few Revit lookups. SortDataNumeric, one overload
 * per browser type with identical bodies, sorts the Main table of a sort event numerically
 * wherever a column holds only numbers. It then copies the sorted rows into the Temporary table
 * and moves the grid's current cell to the first sort column if the current column is not a sort
 * field. SetRowFilter builds a row filter from the tags of a tree node and its ancestors.
 * GetLabelFor returns a category's name, and SetLastKey re-keys the last entry of an int-to-double
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Data;
using BelveTra.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.EventHandlers;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Утилиты
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Сортировка по числовому значению
        /// </summary>
        /// <param name="elementBrowser">Браузер специальностей</param>
        /// <param name="e">Аргументы события сортировки данных специальностей</param>
        public static void SortDataNumeric(ElementBrowser elementBrowser, BidBrowserSortDataEventArgs e)
        {

            string sortString = "";



            // For each sort field a double helper column tmpSort_<field> is added to Main, so that
            // "9", "10", "100" sort as numbers rather than as the text order "10", "100", "9".
            foreach (string field in e.Fields)
            {
                // A helper left over from an earlier sort is dropped first, because adding a
                // column whose name already exists throws DuplicateNameException.
                if (e.Main.Columns.Contains("tmpSort_" + field))
                    e.Main.Columns.Remove("tmpSort_" + field);

                DataColumn col = e.Main.Columns.Add("tmpSort_" + field, typeof(double));

                bool isNumeric = true;
                foreach (DataRow item in e.Main.Rows)
                {
                    // DBNull cells are skipped, so their helper cells stay DBNull and the field
                    // can still count as numeric.
                    if (!(item[field] is DBNull))
                    {
                        if (item[field].ToString().IsNumeric())
                        {
                            try
                            {
                                item[col.ColumnName] = Convert.ToDouble(item[field]);
                            }
                            catch { }
                        }
                        else
                        {
                            // A single non-numeric value removes the helper column, and the field
                            // is then sorted as text by its own column.
                            e.Main.Columns.Remove(col);
                            isNumeric = false;
                            break;
                        }
                    }
                }

                // Each term is prefixed with ", " and the first two characters are cut below. For
                // fields A and B where only A is numeric, the expression becomes "tmpSort_A, B".
                if (isNumeric)
                    sortString += ", " + col.ColumnName;
                else
                    sortString += ", " + field;
            }

            if (sortString != "")
                sortString = sortString.Substring(2);

            // Setting Sort on DefaultView orders the view only; the rows of Main keep their stored
            // order.
            DataView dv = e.Main.DefaultView;
            dv.Sort = sortString;



            // The browser's Sort receives the plain field list, not the expression containing
            // helper names.
            elementBrowser.bidBrowser.Sort = e.Fields;

            // Rows are copied into Temporary in view order, for column names Temporary also has,
            // so the tmpSort helpers are not copied unless Temporary contains such columns.
            // NewOldRows maps each new row to itself.
            foreach (DataRowView item in dv)
            {
                DataRow r = e.Temporary.NewRow();
                foreach (DataColumn c in e.Main.Columns)
                {
                    if (e.Temporary.Columns.Contains(c.ColumnName))
                        r[c.ColumnName] = item[c.ColumnName];
                }

                e.Temporary.Rows.Add(r);
                e.NewOldRows.Add(r, r);
            }



            // If the grid's current column belongs to one of the sort fields, the position is
            // kept. A failed lookup for a field, such as a missing grid column, is ignored.
            bool columnFind = false;
            foreach (var item in e.Fields)
            {
                try
                {
                    DataGridViewColumn cell = elementBrowser.bidBrowser.dataGridView.Columns[item];
                    if (cell.Index == elementBrowser.bidBrowser.ColumnIndex)
                    {
                        columnFind = true;
                        break;
                    }
                }
                catch
                { }
            }

            // Otherwise the current cell moves to row 0 of the first sort field's column. An empty
            // field list makes e.Fields[0] throw, and the position is left unchanged.
            if (!columnFind)
            {
                try
                {
                    elementBrowser.bidBrowser.RowIndex = 0;
                    elementBrowser.bidBrowser.ColumnIndex = elementBrowser.bidBrowser.dataGridView.Columns[e.Fields[0]].Index;
                }
                catch
                { }
            }
            GC.Collect();
        }

        /// <summary>
        /// Same steps as the ElementBrowser overload, applied to an ElementBrowserModify2; a change
        /// to one overload has to be repeated in the other.
        /// </summary>
        public static void SortDataNumeric(ElementBrowserModify2 elementBrowser, BidBrowserSortDataEventArgs e)
        {

            string sortString = "";



            foreach (string field in e.Fields)
            {
                if (e.Main.Columns.Contains("tmpSort_" + field))
                    e.Main.Columns.Remove("tmpSort_" + field);

                DataColumn col = e.Main.Columns.Add("tmpSort_" + field, typeof(double));

                bool isNumeric = true;
                foreach (DataRow item in e.Main.Rows)
                {
                    if (!(item[field] is DBNull))
                    {
                        if (item[field].ToString().IsNumeric())
                        {
                            try
                            {
                                item[col.ColumnName] = Convert.ToDouble(item[field]);
                            }
                            catch { }
                        }
                        else
                        {
                            e.Main.Columns.Remove(col);
                            isNumeric = false;
                            break;
                        }
                    }
                }

                if (isNumeric)
                    sortString += ", " + col.ColumnName;
                else
                    sortString += ", " + field;
            }

            if (sortString != "")
                sortString = sortString.Substring(2);

            DataView dv = e.Main.DefaultView;
            dv.Sort = sortString;

            elementBrowser.bidBrowser.Sort = e.Fields;

            foreach (DataRowView item in dv)
            {
                DataRow r = e.Temporary.NewRow();
                foreach (DataColumn c in e.Main.Columns)
                {
                    if (e.Temporary.Columns.Contains(c.ColumnName))
                        r[c.ColumnName] = item[c.ColumnName];
                }

                e.Temporary.Rows.Add(r);
                e.NewOldRows.Add(r, r);
            }

            bool columnFind = false;
            foreach (var item in e.Fields)
            {
                try
                {
                    DataGridViewColumn cell = elementBrowser.bidBrowser.dataGridView.Columns[item];
                    if (cell.Index == elementBrowser.bidBrowser.ColumnIndex)
                    {
                        columnFind = true;
                        break;
                    }
                }
                catch
                { }
            }

            if (!columnFind)
            {
                try
                {
                    elementBrowser.bidBrowser.RowIndex = 0;
                    elementBrowser.bidBrowser.ColumnIndex = elementBrowser.bidBrowser.dataGridView.Columns[e.Fields[0]].Index;
                }
                catch
                { }
            }
            GC.Collect();
        }

        /// <summary>
        /// Устанавливает фильтр строк
        /// </summary>
        /// <param name="elementBrowser">Браузер специальностей</param>
        /// <param name="node">Узерл, выбирабщий фильтр строк</param>
        public static void SetRowFilter(ElementBrowser elementBrowser, TreeNode node, bool clearSelect)
        {
            try
            {
                List<BidBrowserTreeViewTag> Fields = new List<BidBrowserTreeViewTag>();

                // Collects the tags of this node and its ancestors, stopping before the root.
                // Choosing a root node therefore gives an empty list and clears the filter below.
                SetRowFilter(node, ref Fields);

                if (Fields.Count > 0)
                {
                    elementBrowser.bidBrowser.RowFilter = DataSetUtilities.GetKeyValueList4RowFilter(Fields);
                    if (clearSelect)
                        elementBrowser.bidBrowser.Sort.Clear();

                    return;
                }
            }
            catch
            { }

            // Reached when no tags were collected or an exception occurred, so the browser ends
            // with no filter rather than one left from an earlier node.
            elementBrowser.bidBrowser.RowFilter.Clear();
            if (clearSelect)
                elementBrowser.bidBrowser.Sort.Clear();

        }

        /// <summary>
        /// Mirror of the ElementBrowser overload for ElementBrowserModify2.
        /// </summary>
        public static void SetRowFilter(ElementBrowserModify2 elementBrowser, TreeNode node, bool clearSelect)
        {
            try
            {
                List<BidBrowserTreeViewTag> Fields = new List<BidBrowserTreeViewTag>();

                SetRowFilter(node, ref Fields);

                if (Fields.Count > 0)
                {
                    elementBrowser.bidBrowser.RowFilter = DataSetUtilities.GetKeyValueList4RowFilter(Fields);
                    if (clearSelect)
                        elementBrowser.bidBrowser.Sort.Clear();

                    return;
                }
            }
            catch
            { }

            elementBrowser.bidBrowser.RowFilter.Clear();
            if (clearSelect)
                elementBrowser.bidBrowser.Sort.Clear();

        }

        /// <summary>
        /// Устанавливает фильтр строк
        /// </summary>
        /// <param name="node">Узел, выбирабщий фильтр строк</param>
        /// <param name="fields">Поля</param>
        private static void SetRowFilter(TreeNode node, ref List<BidBrowserTreeViewTag> fields)
        {
            // The root's tag is never added. Each call climbs one parent, so a node three levels
            // below the root contributes three tags, deepest first.
            if (node.Parent == null)
                return;

            // A tag that is not a BidBrowserTreeViewTag is added as null by the as cast.
            fields.Add(node.Tag as BidBrowserTreeViewTag);
            SetRowFilter(node.Parent, ref fields);
        }

        /// <summary>
        /// Получение значения из категорий
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="category">Категория</param>
        /// <returns>Значение</returns>
        public static string GetLabelFor(Document document, BuiltInCategory category)
        {
            try
            {
                // Any exception while getting the category or reading its name returns null
                // instead of propagating.
                Category cat = CategoryUtils.GetCategory(document, category);
                return cat.Name;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Установка последнего ключа для последней точки в графике
        /// </summary>
        /// <param name="dictionary">График</param>
        /// <param name="lastKey">Последний ключ</param>
        public static void SetLastKey(ref Dictionary<int, double> dictionary, int lastKey)
        {
            try
            {
                // Last follows the dictionary's enumeration order. Example: {1: 5.0, 2: 7.5} with
                // lastKey 10 becomes {1: 5.0, 10: 7.5}.
                if (dictionary != null && dictionary.Count > 0)
                {
                    KeyValuePair<int, double> kv = dictionary.Last();
                    double value = kv.Value;
                    // Removing before adding lets lastKey equal the old key; the entry is then
                    // simply re-added with the same value.
                    dictionary.Remove(kv.Key);
                    dictionary.Add(lastKey, value);
                }
            }
            catch (Exception ex)
            {

            }
        }

    }
}
