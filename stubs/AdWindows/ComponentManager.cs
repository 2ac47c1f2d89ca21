// Stand-in for the Revit host's ribbon framework (AdWindows): the ribbon that Revit's UI shows.
namespace Autodesk.Windows
{
    public static class ComponentManager
    {
    }
}
