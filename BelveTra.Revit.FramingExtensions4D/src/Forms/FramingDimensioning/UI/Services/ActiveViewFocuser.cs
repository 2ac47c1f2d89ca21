/*
 * Asks Revit to change to the active document's current active view, the one already shown.
 */
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Services
{
    public class ActiveViewFocuser
    {
        public void Focus(UIApplication uiApp)
        {
            uiApp.ActiveUIDocument.RequestViewChange(uiApp.ActiveUIDocument.ActiveView);
        }
    }
}
