/*
 * Marks a separator: MakeSeparator adds it to the panel when Parent is empty or to the named
 * pulldown otherwise, and split buttons add one for each such child.
 */
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class SeparatorMenuItem : MenuItemBase, IMenuItem
    {
        public string Parent { get; set; }
        public Bitmap SmallImage { get; set; }
        public Bitmap LargeImage { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public IList<IMenuItem> Items { get; set; } = new List<IMenuItem>();

    }
}
