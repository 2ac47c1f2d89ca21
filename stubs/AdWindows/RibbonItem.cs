// Stand-in for the Revit host's ribbon framework (AdWindows): the items a ribbon panel shows.
// An item's Id ends with "%" and the name it was added under; separators and rows have none.
using System.Collections.Generic;

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Standard, Large }

    public class RibbonItem
    {
        public string Id { get; set; } = string.Empty;
        public string Text { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool ShowText { get; set; } = true;
        public RibbonItemSize Size { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
    }

    public class RibbonSplitButton : RibbonButton
    {
        public bool IsSynchronizedWithCurrentItem { get; set; } = true;
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    /// <summary>A row of stacked items.</summary>
    public class RibbonRowPanel : RibbonItem
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonSeparator : RibbonItem
    {
    }
}
