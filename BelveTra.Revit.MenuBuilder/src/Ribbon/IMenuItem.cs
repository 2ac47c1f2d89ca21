/*
 * Common shape of every ribbon entry read by MenuBuilder: Parent names the pulldown a child
 * attaches to, and Items holds the children that AddMenuItem flattens.
 */
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    /// <summary>
    /// GetMenuItemType has no case that returns Split.
    /// </summary>
    public enum MenuItemType
    {
        Push,
        Pull,
        Split,
        Stack,
        Separator
    }

    public interface IMenuItem 
    {
        string Name { get; set; }
        string Title { get; set; }
        string Parent { get; set; }
        Bitmap SmallImage { get; set; }
        Bitmap LargeImage { get; set; }
        string ToolTip { get; set; }
        string LongDescription { get; set; }
        IList<IMenuItem> Items { get; set; }
        bool IsVisible { get; set; }
    }

}
