/*
 * Describes a stack of two or three existing items named by Item1, Item2 and Item3. MakeStack
 * looks these names up in MenuItemsList and needs both Item1 and Item2; Item3 counts only
 * alongside them. Named items are kept out of standalone building, so they appear only in the
 * stack.
 */
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class StackMenuItem : MenuItemBase, IMenuItem
    {
        public string Parent { get; set; }
        public Bitmap SmallImage { get; set; }
        public Bitmap LargeImage { get; set; }
        public string Item1 { get; set; }
        public string Item2 { get; set; }
        public string Item3 { get; set; }
        public bool? IsSplitItem1 { get; set; }
        public bool? IsSplitItem2 { get; set; }
        public bool? IsSplitItem3 { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool? ShowMenuItemTitle { get; set; }
        public bool? UseMenuItemLargeImage { get; set; }
        public IList<IMenuItem> Items { get; set; } = new List<IMenuItem>();
    }
}
