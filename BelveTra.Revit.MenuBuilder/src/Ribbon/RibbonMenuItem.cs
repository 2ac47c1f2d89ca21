/*
 * Records a tab and panel name pair registered through AddPanel; BuildMenu filters these out, and
 * MakeRibbonPanel reads TabName and PanelName from the first one.
 */
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class RibbonMenuItem : MenuItemBase, IMenuItem
    {
        public string Parent { get; set; }
        public Bitmap SmallImage { get; set; }
        public Bitmap LargeImage { get; set; }
        public string TabName { get; set; }
        public string PanelName { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public IList<IMenuItem> Items { get; set; } = new List<IMenuItem>();    
    }
}
