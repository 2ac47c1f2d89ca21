/*
 * Checks an assembly name for characters Revit does not allow in element names and, when any are
 * found, asks the user whether to skip this host or cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ac.ProgressBar;
using Brite.Controls;

using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using BelveTra.ElementUtils.ElementNameUtils;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation
{
    public class AssemblyNameDoesNotContainsInvalidCharactersValidator : IAssemblyNameValidator
    {
        public ValidationResult Validate(string name)
        {
            if (name.IsContainingInvalidRevitNameCharacters())
            {
                return PromtToSelectActionWhenNameContainsInvalidCharacters(name);
            }
            else return ValidationResult.Valid;
        }

        public ValidationResult PromtToSelectActionWhenNameContainsInvalidCharacters(string name)
        {
            var buttons = new List<MessageBoxExButton>()
            {
               new MessageBoxExButton("SkipAndContinue", FramingLocalizationUtils.GetString("globalMessageSkipThisHostAndContinue")),
                new MessageBoxExButton("Cancel", Ac.Mui.Localization.GetString("buttonCancel"))
            };

            // The progress window is hidden while the dialog is open and shown again after it
            // closes.
            Progress.Hide(false);
            // The invalid characters are joined with a space before each one, e.g. characters x
            // and y give " x y", and placed into the message together with the name.
            var message = string.Format(FramingLocalizationUtils.GetString("globalMessageAssemblyNameContainsInvalidCharacters"), name, RevitElementNameUtils.InvalidRevitElementNameCharacters.Aggregate("", (x, y) => x + " " + y));

            var res = MessageBoxEx.Show(message, ConfigAppDomain.GetComponentDisplayName(), buttons, MessageBoxExIcons.Question);
            Progress.Show(false);


            // Only the Cancel button cancels the operation; any other result, the skip button
            // included, skips and continues.
            switch (res)
            {
                case "Cancel":
                    return ValidationResult.InvalidAndCancelOperation;

                default:
                    return ValidationResult.InvalidSkipAndContinueOperation;


            }
        }
    }
}
