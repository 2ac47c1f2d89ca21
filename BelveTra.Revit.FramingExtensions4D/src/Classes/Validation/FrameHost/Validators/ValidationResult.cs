using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators
{
    /// <summary>
    /// Outcome of a pre-frame check: the element it is about, whether it passed, and the message.
    /// </summary>
    public class ValidationResult : IValidationResultBase
    {
        public Element Element { get; set; }

        public string ElementId { get; set; }

        public string ElementName { get; set; }

        public bool IsValid { get; set; }

        public string Message { get; set; }

        public static ValidationResult GetValid()
        {
            return new ValidationResult { IsValid = true };
        }
    }
}
