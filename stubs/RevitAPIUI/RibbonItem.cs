// Stand-in for the Revit host (RevitAPIUI): the buttons on a ribbon panel. Each one keeps what it was
// given (text, tooltips, images, command class, contextual help) and stands in the AdWindows ribbon
// as an item whose Id ends with "%" and its name; text and visibility are kept there.
// Images are kept untyped so that the class also loads where WPF is missing (Mono).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AdWindows = Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    public class RibbonItem
    {
        private object toolTipImage;
        private ContextualHelp contextualHelp;

        internal RibbonItem(RibbonItemData itemData, string parentId, AdWindows.RibbonItem adItem)
        {
            AdItem = adItem;
            Name = itemData.Name;
            adItem.Id = parentId + "%" + itemData.Name;
            adItem.Text = itemData.Text;
            ToolTip = itemData.ToolTip;
            LongDescription = itemData.LongDescription;
            toolTipImage = itemData.ToolTipImageObject;
            contextualHelp = itemData.ContextualHelp;
        }

        internal AdWindows.RibbonItem AdItem { get; }
        public string Name { get; }
        public string ItemText { get => AdItem.Text; set => AdItem.Text = value; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get => AdItem.IsVisible; set => AdItem.IsVisible = value; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }

        public ContextualHelp GetContextualHelp() => contextualHelp;
        public void SetContextualHelp(ContextualHelp contextualHelp) => this.contextualHelp = contextualHelp;
    }

    public class RibbonButton : RibbonItem
    {
        private object image, largeImage;

        internal RibbonButton(RibbonItemData itemData, string parentId, AdWindows.RibbonItem adItem) : base(itemData, parentId, adItem)
        {
            image = ((ButtonData)itemData).ImageObject;
            largeImage = ((ButtonData)itemData).LargeImageObject;
        }

        public ImageSource Image { get => (ImageSource)image; set => image = value; }
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData itemData, string parentId) : base(itemData, parentId, new AdWindows.RibbonButton())
        {
            AssemblyName = itemData.AssemblyName;
            ClassName = itemData.ClassName;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    /// <summary>A drop-down of push buttons and separators; a split button also shows them in its AdWindows item.</summary>
    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> items = new List<PushButton>();

        internal PulldownButton(RibbonItemData itemData, string parentId) : this(itemData, parentId, new AdWindows.RibbonButton()) { }

        internal PulldownButton(RibbonItemData itemData, string parentId, AdWindows.RibbonItem adItem) : base(itemData, parentId, adItem) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (items.Any(i => i.Name == buttonData.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The button already holds an item named \"" + buttonData.Name + "\".");
            var button = new PushButton(buttonData, AdItem.Id);
            items.Add(button);
            (AdItem as AdWindows.RibbonSplitButton)?.Items.Add(button.AdItem);
            return button;
        }

        public void AddSeparator() => (AdItem as AdWindows.RibbonSplitButton)?.Items.Add(new AdWindows.RibbonSeparator());

        public IList<PushButton> GetItems() => items.ToList();
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(RibbonItemData itemData, string parentId) : base(itemData, parentId, new AdWindows.RibbonSplitButton()) { }
    }
}
