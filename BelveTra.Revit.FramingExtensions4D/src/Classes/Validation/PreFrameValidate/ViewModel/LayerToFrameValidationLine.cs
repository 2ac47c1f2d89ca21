/*
 * Holds one row of layer-to-frame validation results: the Revit element plus display strings for
 * message, category, name, id and resolution, and a selection flag.
 */
using System.ComponentModel;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate.ViewModel
{
    /// <summary>
    /// Implements the validation result interface from FrameHost, so these rows can be handled
    /// together with other validation results.
    /// </summary>
    public class LayerToFrameValidationLine : IValidationResultBase, INotifyPropertyChanged
    {
        public Element Element { get; set; }
        public string Message { get; set; }
        public string Category { get; set; }
        public string ElementName { get; set; }
        public string ElementId { get; set; }
        public bool IsSelectedInUI { get; set; }
        public string Resolution { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
