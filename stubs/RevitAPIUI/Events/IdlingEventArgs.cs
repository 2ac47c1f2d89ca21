// Stand-in for the Revit host (RevitAPIUI): the arguments of the Idling event.
namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : System.EventArgs
    {
    }
}
