// Stand-in for the Revit host (RevitAPIUI): the result of a command or application call.
namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
}
