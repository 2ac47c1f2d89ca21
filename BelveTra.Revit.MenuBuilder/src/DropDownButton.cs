/*
 * Holds the settings for one pulldown button and the ordered list of commands and separators it
 * contains. MenuCreator reuses or creates the Revit pulldown matching Name, copies these values
 * onto it, stores it in CreatedButton and then adds Items in list order.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BelveTra.Revit.MenuBuilder
{
    public class DropDownButton
    {
        public string Name;
        public string Text;
        public Bitmap SmallImage;
        public Bitmap LargeImage;
        public string ToolTip;
        public string LongDescription;
        public Bitmap ToolTipImage;
        public bool Enabled = true;
        public List<Item> Items = new List<Item>();
        public Autodesk.Revit.UI.PulldownButton CreatedButton = null;

        public DropDownButton(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public DropDownButton(string name, string text, Bitmap largeImage)
        {
            Name = name;
            Text = text;
            LargeImage = largeImage;
        }
    }
}
