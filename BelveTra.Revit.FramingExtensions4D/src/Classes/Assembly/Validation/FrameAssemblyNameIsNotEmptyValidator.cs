/*
 * Checks that a frame's assembly name is not blank. If it is, this hides the progress display and
 * asks the user whether to skip this host or cancel the whole run. Validate opens the dialog only
 * for null, empty or whitespace names. The caption word is "part" or the global tool host string,
 * depending on the flag given at construction.
 */
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Brite.Controls;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Validation
{
    public class FrameAssemblyNameIsNotEmptyValidator : IAssemblyNameValidator
    {
        private readonly bool _showSkipButton;
        private readonly FramingHost _frameHost;
        /// <summary>
        /// When true, the dialog text names the element as a part instead of using the tool's frame
        /// host string.
        /// </summary>
        private readonly bool _isPart;

        public FrameAssemblyNameIsNotEmptyValidator(FramingHost frameHost, bool showSkipButton, bool isPart)
        {
            _isPart = isPart;
            _showSkipButton = showSkipButton;
            _frameHost = frameHost;
        }

        public ValidationResult Validate(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return PromtToSelectActionWhenNameIsEmpty();

            return ValidationResult.Valid;
        }

        public ValidationResult PromtToSelectActionWhenNameIsEmpty()
        {
            var frameString = GLOBAL_STATE.GetToolFrameHostString();
            if (_isPart)
                frameString = FramingLocalizationUtils.GetString("globalCaptionPart", "");

            var buttons = new List<MessageBoxExButton>();
            // Without the skip button only Cancel is offered, yet any result other than "Cancel"
            // still maps to skip-and-continue through the default branch.
            if (_showSkipButton) 
                buttons.Add(new MessageBoxExButton("SkipAndContinue", $"_Skip this {frameString} and Continue Create Assembly for Next {frameString}"));
            buttons.Add(new MessageBoxExButton("Cancel", "_Cancel"));

            Progress.Hide(false);
            var res = MessageBoxEx.Show($"{frameString} parameter \"Mark\" is empty.\n\n" +
                $"{frameString} - {ElementInfoUtils.GetFamilyAndTypeName(_frameHost.DirectFrameHost, false)} , Id - {_frameHost.DirectFrameHost.Id.IntegerValue}\n\n" +
                 "How do you want to proceed?\n",
                ConfigAppDomain.GetComponentDisplayName(),
                buttons,
                MessageBoxExIcons.Warning);

            switch (res)
            {
                case "Cancel":
                    return ValidationResult.InvalidAndCancelOperation;
                // SkipAndContinue and every other non-Cancel answer end up here.
                default:
                    return ValidationResult.InvalidSkipAndContinueOperation;
            }
        }
    }
}
