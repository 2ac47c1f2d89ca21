// Stand-in for the Revit host's ribbon framework (AdWindows): the ribbon, its tabs and their panels.
// A tab's Id is the name it was created with; a panel's Source.Id ends with "%" and its name.
using System.Collections.Generic;

namespace Autodesk.Windows
{
    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }
}
