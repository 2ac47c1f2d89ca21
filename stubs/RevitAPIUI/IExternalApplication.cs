// Stand-in for the Revit host (RevitAPIUI): an add-in application Revit starts and shuts down.
namespace Autodesk.Revit.UI
{
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }
}
