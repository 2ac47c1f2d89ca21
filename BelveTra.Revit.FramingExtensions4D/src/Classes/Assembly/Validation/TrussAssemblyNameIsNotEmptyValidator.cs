/*
 * Checks that an element's assembly name is not blank. For null, empty or whitespace names it asks
 * the user whether to skip this element or cancel the operation. It follows the frame validator,
 * but always uses generic "Element" wording and identifies the element by family, type and integer
 * id.
 */
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Brite.Controls;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation
{
    public class TrussAssemblyNameIsNotEmptyValidator : IAssemblyNameValidator
    {
        private readonly bool _showSkipButton;
        private readonly Element _el;

        public TrussAssemblyNameIsNotEmptyValidator(Element el, bool showSkipButton)
        {
            _showSkipButton = showSkipButton;
            _el = el;
        }

        public ValidationResult Validate(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return PromtToSelectActionWhenNameIsEmpty();

            return ValidationResult.Valid;
        }

        public ValidationResult PromtToSelectActionWhenNameIsEmpty()
        {
            var buttons = new List<MessageBoxExButton>();
            // With the skip flag off, only Cancel is listed.
            if (_showSkipButton)
                buttons.Add(new MessageBoxExButton("SkipAndContinue", $"_Skip this Element and Continue to Create Assembly for Next Element"));
            buttons.Add(new MessageBoxExButton("Cancel", "_Cancel"));

            Progress.Hide(false);
            var res = MessageBoxEx.Show($"\"Mark\" parameter is empty.\n\n" +
                $"Element - {ElementInfoUtils.GetFamilyAndTypeName(_el, false)} , Id - {_el.Id.IntegerValue}\n\n" +
                "How do you want to procceed?\n",
                ConfigAppDomain.GetComponentDisplayName(),
                buttons,
                MessageBoxExIcons.Warning);

            switch (res)
            {
                case "Cancel":
                    return ValidationResult.InvalidAndCancelOperation;
                // Any result other than "Cancel" is treated as skip-and-continue.
                default:
                    return ValidationResult.InvalidSkipAndContinueOperation;
            }
        }
    }
}
