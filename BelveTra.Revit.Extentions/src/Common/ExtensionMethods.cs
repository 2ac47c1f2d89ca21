/*
 * Adds DataColumnCollection and DataGridViewCellCollection lookups by column name that can be made
 * case-sensitive.
 */
using System.Data;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Case-sensitive mode compares each column name exactly; otherwise it defers to
        /// DataColumnCollection.Contains, which ignores case.
        /// </summary>
        public static bool Contains(this DataColumnCollection dcc, string columnName, bool caseSensitive)
        {
            if (caseSensitive)
            {
                foreach (DataColumn col in dcc)
                {
                    if (col.ColumnName == columnName)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                return dcc.Contains(columnName);
            }
        }

        /// <summary>
        /// Case-sensitive mode returns the first cell whose owning column's Name matches exactly,
        /// or null; otherwise it uses the collection's name indexer.
        /// </summary>
        public static DataGridViewCell Cell(this DataGridViewCellCollection dgvcc, string columnName, bool caseSensitive)
        {
            if (caseSensitive)
            {
                foreach (DataGridViewCell cell in dgvcc)
                {
                    if (cell.OwningColumn.Name == columnName)
                    {
                        return cell;
                    }
                }

                return null;
            }
            else
            {
                return dgvcc[columnName];
            }
        }
    }
}
