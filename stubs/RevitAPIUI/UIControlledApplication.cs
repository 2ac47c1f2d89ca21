// Stand-in for the Revit host (RevitAPIUI): what an add-in gets at start-up (OnStartup).
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
    }
}
