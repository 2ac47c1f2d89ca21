/*
 * Display settings for a tree node: image key, text color and bold.
 */
using System.Drawing;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify3
{
    public class TreeViewNodeStyle
    {
        public string ImageKey;

        public Color TextColor = Color.Black;
        public bool Bold = false;
    }
}
