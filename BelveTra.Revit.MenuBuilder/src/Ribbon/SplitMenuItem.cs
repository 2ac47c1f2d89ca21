/*
 * Describes a split button whose Items become its push buttons and separators in MakeSplitButton;
 * those children are left out of the panel-level build so they are not created twice.
 */
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class SplitMenuItem : MenuItemBase, IMenuItem
    {      
        public string Parent { get; set; }
        public Bitmap SmallImage { get; set; }
        public Bitmap LargeImage { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public Bitmap ToolTipImage { get; set; }
        public bool? IsSynchronizedWithCurrentItem { get; set; }
        public IList<IMenuItem> Items { get; set; } = new List<IMenuItem>();
    }
}
