/*
 * Selects the element behind a report row in Revit and brings it into view. Both the can-execute
 * check and the action depend on SelectedElement, which raises change notification through
 * BindableBase.
 */
using System.Windows.Input;
using BelveTra.ElementUtils;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public class SelectElementInViewCommand : BindableBase
    {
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
        
        private ICommand _selectElementInProject;
        public ICommand SelectElementInProject
        {
            get
            {
                if (_selectElementInProject == null)
                {
                    _selectElementInProject = new RelayCommandWithRS(param => SelectElementInDocument(), param => SelectedElement != null);
                }

                return _selectElementInProject;
            }
            set
            {
                _selectElementInProject = value;
            }
        }

        private void SelectElementInDocument()
        {
            try
            {
                if (_selectedElement != null)
                {
                    // The UIDocument is built from the element's own Document, so this command
                    // needs no stored UIApplication.
                    var uidoc = new UIDocument(_selectedElement.Document);
                    SelectionUtils.SelectElement(uidoc, _selectedElement, true);
                    // ShowElements brings the element into view. Any Revit exception raised here
                    // or during selection is swallowed silently.
                    uidoc.ShowElements(_selectedElement.Id);
                }
            }
            catch { }
        }
    }
}
