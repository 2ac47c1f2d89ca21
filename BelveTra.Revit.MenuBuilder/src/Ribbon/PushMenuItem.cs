/*
 * Describes one command button: ClassName together with the builder's assembly path tells Revit
 * which command to run, and a non-empty Parent places it inside the pulldown with that Name.
 */
using System;
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class PushMenuItem : MenuItemBase, IMenuItem
    {
        public Type ClassType { get; set; } = null;
        public string Parent { get; set; }
        public Bitmap SmallImage { get; set; }
        public Bitmap LargeImage { get; set; }
        public string ToolTip { get; set; }
        public string ClassName { get; set; }
        public string LongDescription { get; set; }
        public Bitmap ToolTipImage { get; set; }
        public IList<IMenuItem> Items { get; set; } = new List<IMenuItem>();
    }
}
