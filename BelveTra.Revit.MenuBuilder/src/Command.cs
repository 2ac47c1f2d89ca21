/*
 * Holds the settings for one push button inside a pulldown: caption, the assembly and class to
 * run, images, tooltip and enabled state. MenuCreator reads these fields to build or update the
 * Revit button and stores that button in CreatedButton.
 */
using System.Drawing;

namespace BelveTra.Revit.MenuBuilder
{
    public class Command : Item
    {
        public string Name;
        public string Text;
        public string AssemblyPath;
        public string ClassName;
        /// <summary>
        /// Either image may be left null; MenuCreator then resizes the other one to fill the empty
        /// slot.
        /// </summary>
        public Bitmap SmallImage;
        public Bitmap LargeImage;
        public string ToolTip;
        public string LongDescription;
        public Bitmap ToolTipImage;
        public bool Enabled = true;
        public Autodesk.Revit.UI.PushButton CreatedButton = null;

        public Command(string name, string text, string assemblyPath, string className)
        {
            Name = name;
            Text = text;
            AssemblyPath = assemblyPath;
            ClassName = className;
        }

        public Command(string name, string text, string assemblyPath, string className, Bitmap largeImage)
        {
            Name = name;
            Text = text;
            AssemblyPath = assemblyPath;
            ClassName = className;
            LargeImage = largeImage;
        }

    }
}
