/*
 * Opens Revit's Type Properties dialog for an element picked in the report. It first makes that
 * element the active selection, then posts the built-in Type Properties command, which Revit runs
 * after the current API call returns.
 */
using System.Windows.Input;
using BelveTra.ElementUtils;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public class OpenTypePropertiesCommand : BindableBase
    {
        private UIApplication _uiApp;

        private Element _selectedElement;
        public Element SelectedElement
        {
            get
            {
                return _selectedElement;
            }
            set
            {
                SetProperty(ref _selectedElement, value);
            }
        }

        public OpenTypePropertiesCommand(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        private ICommand _openTypeProperties;
        public ICommand OpenTypeProperties
        {
            get
            {
                if (_openTypeProperties == null)
                {
                    // Created lazily once; it is enabled only while SelectedElement is non-null.
                    _openTypeProperties = new RelayCommandWithRS(param => PostOpenTypePropertiesRevitCommand(), param => SelectedElement != null);
                }

                return _openTypeProperties;
            }
            set
            {
                _openTypeProperties = value;
            }
        }

        private void PostOpenTypePropertiesRevitCommand()
        {
            if (_uiApp != null)
            {
                // Selecting first gives the posted command the element whose type it should open.
                SelectionUtils.SelectElement(_uiApp.ActiveUIDocument, SelectedElement, true);

                var revitCommandId = RevitCommandId.LookupPostableCommandId(PostableCommand.TypeProperties);

                // When Revit reports that the command cannot be posted now, nothing happens and no
                // error is raised.
                if (_uiApp.CanPostCommand(revitCommandId))
                {
                    _uiApp.PostCommand(revitCommandId);
                }
            }
        }
    }
}
