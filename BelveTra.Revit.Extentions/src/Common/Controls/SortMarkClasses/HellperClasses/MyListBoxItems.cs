/*
 * List-box entries built from objects or from a box's selection, then written back to a box.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses
{
    /// <summary>
    /// Entries for a list box, filled from objects or from the box's selection.
    /// </summary>
    public class MyListBoxItems : List<MyListBoxItem>
    {
        public MyListBoxItems()
        {
        }

        public MyListBoxItems(IEnumerable items)
        {
            // Entries that are not MyListBoxItem are skipped, so a mixed collection such as a
            // selection yields only the matching ones.
            foreach (var item in items)
                if (item is MyListBoxItem listBoxItem)
                    Add(listBoxItem);
        }

        public void Add(object key, string text)
        {
            Add(new MyListBoxItem(key, text));
        }

        public void ToListBoxItems(ListBox.ObjectCollection items)
        {
            // Clears the box first, so its contents are replaced.
            items.Clear();
            items.AddRange(ToArray());
        }
    }
}
