/*
 * Describes a pulldown button: MakePullDownButton reads its name, title, images and tips, and
 * child items attach to it by naming it in their Parent. Items starts empty, so AddMenuItem can
 * flatten it directly.
 */
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class PulldownMenuItem : MenuItemBase, IMenuItem
    {        
        public string Parent { get; set; }
        public Bitmap SmallImage { get; set; }
        public Bitmap LargeImage { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public Bitmap ToolTipImage { get; set; }
        public bool? IsSplitButton { get; set; }
        public bool? UseSmallImagesForChildItems { get; set; }
        public IList<IMenuItem> Items { get; set; } = new List<IMenuItem>();
    }
}
