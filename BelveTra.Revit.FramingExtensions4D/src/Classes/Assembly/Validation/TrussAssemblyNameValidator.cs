/*
 * Validates a truss element's assembly name in two steps. The invalid-character validator runs
 * first, and only a Valid result lets the empty-name validator, which may prompt the user, run;
 * otherwise the character result is returned unchanged.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation
{
    public class TrussAssemblyNameValidator:IAssemblyNameValidator
    {
        private readonly IAssemblyNameValidator _emptyNameValidator;
        private readonly IAssemblyNameValidator _invalidCharactersValidator = new AssemblyNameDoesNotContainsInvalidCharactersValidator();

        public TrussAssemblyNameValidator(Element el, bool showSkipButton)
        {
            _emptyNameValidator = new TrussAssemblyNameIsNotEmptyValidator(el, showSkipButton);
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
