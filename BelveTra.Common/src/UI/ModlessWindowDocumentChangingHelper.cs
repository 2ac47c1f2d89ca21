using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace BelveTra.Common.UI
{
    /// <summary>
    /// Closes a modeless window, which works on the document active when it opened, as soon as a
    /// view of another document is activated.
    /// </summary>
    public class ModlessWindowDocumentChangingHelper
    {
        private readonly Window _window;
        private readonly Document _document;

        public ModlessWindowDocumentChangingHelper(Window window, UIApplication uiApp)
        {
            _window = window;
            _document = uiApp.ActiveUIDocument?.Document;
            uiApp.ViewActivated += OnViewActivated;
            window.Closed += (sender, e) => uiApp.ViewActivated -= OnViewActivated;
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (e.Document != _document)
                _window.Close();
        }
    }
}
