/*
 * Combines the invalid-character check with the frame empty-name check. The character check runs
 * first, and the empty check runs only when it passes, so the user prompt appears only for names
 * without bad characters.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation
{
    public class FrameAssemblyNameValidator:IAssemblyNameValidator
    {
        private readonly IAssemblyNameValidator _emptyNameValidator;
        private readonly IAssemblyNameValidator _invalidCharactersValidator = new AssemblyNameDoesNotContainsInvalidCharactersValidator();

        public FrameAssemblyNameValidator(FramingHost frameHost, bool showSkipButton)
        {
            // isPart is true only when the host's direct element is a Revit Part; a null host
            // gives false.
            _emptyNameValidator = new FrameAssemblyNameIsNotEmptyValidator(frameHost,showSkipButton, frameHost?.DirectFrameHost is Autodesk.Revit.DB.Part);
        }

        public ValidationResult Validate(string value)
        {
            var result = _invalidCharactersValidator.Validate(value);
            if (result == ValidationResult.Valid)
            {
                result = _emptyNameValidator.Validate(value);
            }
            return result;
        }
    }
}
