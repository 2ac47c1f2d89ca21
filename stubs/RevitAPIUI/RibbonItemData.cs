// Stand-in for the Revit host (RevitAPIUI): what an add-in fills in to add a button to a ribbon panel
// or a drop-down. Images are kept untyped so that the classes also load where WPF is missing (Mono).
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Every property is a plain store with no checks, and the image setters keep the value as an
    /// object that is cast back to ImageSource only when read.
    /// </summary>
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource ToolTipImage { get => (ImageSource)ToolTipImageObject; set => ToolTipImageObject = value; }
        internal object ToolTipImageObject { get; private set; }
        internal ContextualHelp ContextualHelp { get; private set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) => ContextualHelp = contextualHelp;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text) { }

        public ImageSource Image { get => (ImageSource)ImageObject; set => ImageObject = value; }
        public ImageSource LargeImage { get => (ImageSource)LargeImageObject; set => LargeImageObject = value; }
        internal object ImageObject { get; private set; }
        internal object LargeImageObject { get; private set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }
}
