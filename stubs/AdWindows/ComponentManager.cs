// Stand-in for the Revit host's ribbon framework (AdWindows): the ribbon that Revit's UI shows.
// The RevitAPIUI stand-in adds a tab, panel or item here for each one it creates.
namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }
}
