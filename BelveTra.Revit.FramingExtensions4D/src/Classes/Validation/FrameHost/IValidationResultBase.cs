using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost
{
    /// <summary>
    /// One line of a validation report: the element it is about and the message.
    /// </summary>
    public interface IValidationResultBase
    {
        Element Element { get; set; }

        string ElementId { get; set; }

        string ElementName { get; set; }

        string Message { get; set; }
    }
}
