// Stand-in for the Revit host (RevitAPIUI): the running session and its active document.
namespace Autodesk.Revit.UI
{
    public partial class UIApplication
    {
        private UIDocument _activeUIDocument;

        /// <summary>Setting another document's UIDocument raises ViewActivating, then ViewActivated.</summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                // A session made from the application shows the application's open document.
                if (_activeUIDocument == null && _application != null)
                    foreach (Autodesk.Revit.DB.Document document in _application.Documents) { _activeUIDocument = new UIDocument(document); break; }
                return _activeUIDocument;
            }
            set
            {
                var previous = _activeUIDocument;
                if (value != null && value != previous)
                    ViewActivating?.Invoke(this, new Events.ViewActivatingEventArgs(value.ActiveView, previous?.ActiveView));
                _activeUIDocument = value;
                if (value != null && value != previous)
                    ViewActivated?.Invoke(this, new Events.ViewActivatedEventArgs(value.Document, value.ActiveView, previous?.ActiveView));
            }
        }

        public event System.EventHandler<Events.ViewActivatedEventArgs> ViewActivated;
        public event System.EventHandler<Events.ViewActivatingEventArgs> ViewActivating;
        public Autodesk.Revit.ApplicationServices.Application Application => _application ?? ActiveUIDocument?.Document?.Application;
        private readonly Autodesk.Revit.ApplicationServices.Application _application;

        public UIApplication() { }

        /// <summary>Opens the file (or finds it open) and makes it the active document.</summary>
        public UIDocument OpenAndActivateDocument(string fileName) =>
            ActiveUIDocument = new UIDocument((Application ?? ActiveUIDocument.Document.Application).OpenDocumentFile(fileName));
        public UIDocument OpenAndActivateDocument(Autodesk.Revit.DB.ModelPath modelPath, Autodesk.Revit.DB.OpenOptions openOptions, bool detachAndPrompt) =>
            OpenAndActivateDocument(Autodesk.Revit.DB.ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath));
        /// <summary>A session of the application, its open document active.</summary>
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { _application = application; }

        public event System.EventHandler<Events.IdlingEventArgs> Idling;
        /// <summary>Raised by the host before it shows a dialog (the stand-in shows none).</summary>
        public event System.EventHandler<Events.DialogBoxShowingEventArgs> DialogBoxShowing;
        /// <summary>Host side: Revit has nothing to do and raises Idling.</summary>
        public void RaiseIdling() => Idling?.Invoke(this, new Events.IdlingEventArgs());
        /// <summary>The id of the add-in whose command or application is running.</summary>
        public Autodesk.Revit.DB.AddInId ActiveAddInId { get; set; } = new Autodesk.Revit.DB.AddInId(System.Guid.Empty);
    }
}
