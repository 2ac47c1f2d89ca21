// Stand-in for the Revit host (RevitAPI): the application as seen at start-up; keeps the library
// paths (name -> folder) listed in the host's "Places" in memory. The host runs one session, so the
// FailuresProcessing handlers added at start-up are raised by the commit of any document's transaction.
using System.Collections.Generic;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        private Dictionary<string, string> _libraryPaths = new Dictionary<string, string>();

        /// <summary>A copy: changes count only once handed back through SetLibraryPaths.</summary>
        public IDictionary<string, string> GetLibraryPaths() => new Dictionary<string, string>(_libraryPaths);

        public void SetLibraryPaths(IDictionary<string, string> paths) => _libraryPaths = new Dictionary<string, string>(paths);

        private static System.EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs> _failuresProcessing;
        public event System.EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs> FailuresProcessing
        {
            add { _failuresProcessing += value; }
            remove { _failuresProcessing -= value; }
        }
        internal static void RaiseFailuresProcessing(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs args) =>
            _failuresProcessing?.Invoke(document.Application, args);
    }
}
