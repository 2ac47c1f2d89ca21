// Stand-in for the Revit host (RevitAPIUI): what an add-in gets at start-up (OnStartup).
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
        /// <summary>The id of the add-in whose OnStartup is running (the host sets it from the manifest).</summary>
        public Autodesk.Revit.DB.AddInId ActiveAddInId { get; set; } = new Autodesk.Revit.DB.AddInId(System.Guid.Empty);
    }
}
