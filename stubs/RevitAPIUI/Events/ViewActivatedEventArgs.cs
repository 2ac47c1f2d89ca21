// Stand-in for the Revit host (RevitAPIUI): the arguments of the ViewActivated event, raised by the
// UIApplication stand-in when another UIDocument becomes the active one.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, View currentActiveView, View previousActiveView)
        {
            Document = document;
            CurrentActiveView = currentActiveView;
            PreviousActiveView = previousActiveView;
        }

        public Document Document { get; }
        public View CurrentActiveView { get; }
        public View PreviousActiveView { get; }
    }
}
