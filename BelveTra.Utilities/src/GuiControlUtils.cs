using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Utilities
{
    /// <summary>
    /// Small WinForms helpers for context menus and nested controls.
    /// </summary>
    public static class GuiControlUtils
    {
        public static List<DataGridViewColumn> GetVisibleColumns(this DataGridView dataGridView) =>
            dataGridView.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToList();

        /// <summary>
        /// A menu item that was never created (null) is left alone.
        /// </summary>
        public static void SetMenuItemVisible(ref ToolStripMenuItem menuItem, bool visible)
        {
            if (menuItem != null) menuItem.Visible = visible;
        }

        public static void SetMenuItemEnabled(ref ToolStripMenuItem menuItem, bool enabled)
        {
            if (menuItem != null) menuItem.Enabled = enabled;
        }

        /// <summary>
        /// The first control of that name at any depth below parent; null when there is none.
        /// </summary>
        public static Control GetControlByName(Control parent, string name)
            => parent?.Controls.Find(name, true).FirstOrDefault();

        /// <summary>
        /// Index of the first separator in the menu; -1 when it has none.
        /// </summary>
        public static int GetFirstMenuSeparatorIndex(ToolStripItemCollection items)
            => items.Cast<ToolStripItem>().ToList().FindIndex(i => i is ToolStripSeparator);

        public static int GetLastMenuSeparatorIndex(ToolStripItemCollection items)
            => items.Cast<ToolStripItem>().ToList().FindLastIndex(i => i is ToolStripSeparator);
    }
}
