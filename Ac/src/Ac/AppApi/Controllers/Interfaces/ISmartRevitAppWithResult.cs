using Autodesk.Revit.UI;

namespace Ac.AppApi.Controllers.Interfaces
{
    /// <summary>
    /// A tool that another program of the suite can start with the running Revit application,
    /// without a ribbon button, and that reports Revit's result.
    /// </summary>
    public interface ISmartRevitAppWithResult
    {
        Result Start(UIApplication uiApp);
    }
}
