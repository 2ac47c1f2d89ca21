// Stand-in for the Revit host (RevitAPIUI): what Revit hands a command: the application, the active view, journal data.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument?.ActiveView;
        public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
    }
}
