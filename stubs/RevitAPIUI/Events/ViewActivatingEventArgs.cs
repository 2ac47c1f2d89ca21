// Stand-in for the Revit host (RevitAPIUI): the arguments of the ViewActivating event, raised by the
// UIApplication stand-in before another UIDocument becomes the active one.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatingEventArgs : EventArgs
    {
        public ViewActivatingEventArgs(View newActiveView, View currentActiveView)
        {
            NewActiveView = newActiveView;
            CurrentActiveView = currentActiveView;
        }

        public View NewActiveView { get; }
        public View CurrentActiveView { get; }
    }
}
