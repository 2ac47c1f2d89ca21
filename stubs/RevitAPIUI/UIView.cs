// Stand-in for the Revit host (RevitAPIUI): a view open in a window.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIView
    {
        public UIView(ElementId viewId) { ViewId = viewId; }
        public ElementId ViewId { get; }
        internal bool Closed { get; private set; }
        public void Close() => Closed = true;
    }
}
