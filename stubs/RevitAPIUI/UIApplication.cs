// Stand-in for the Revit host (RevitAPIUI): the running session and its active document.
namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        private UIDocument _activeUIDocument;

        /// <summary>Setting another document's UIDocument raises ViewActivated.</summary>
        public UIDocument ActiveUIDocument
        {
            get => _activeUIDocument;
            set
            {
                var previous = _activeUIDocument;
                _activeUIDocument = value;
                if (value != null && value != previous)
                    ViewActivated?.Invoke(this, new Events.ViewActivatedEventArgs(value.Document, value.ActiveView, previous?.ActiveView));
            }
        }

        public event System.EventHandler<Events.ViewActivatedEventArgs> ViewActivated;
        public Autodesk.Revit.ApplicationServices.Application Application => ActiveUIDocument?.Document?.Application;
    }
}
