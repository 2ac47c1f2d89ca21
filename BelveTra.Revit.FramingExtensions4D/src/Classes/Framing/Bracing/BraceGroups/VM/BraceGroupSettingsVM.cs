/*
 * Extends the bracing view model with a second view model for the group's horizontal brace type.
 * Rule parameters are built by the base first and the horizontal ones appended after them, so the
 * list reads as diagonal rules followed by horizontal rules. Updates from those parameters go to
 * both models.
 */
using Autodesk.Revit.DB;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups.VM
{
    /// <summary>
    /// The rules of a brace group: those of its diagonal braces followed by those of its
    /// horizontal type.
    /// </summary>
    public class BraceGroupSettingsVM : BracingInfoVM
    {
        private readonly BracingInfoVM _horizontalTypeVm;

        public FormShowReason ShowReason { get; }

        public BraceGroupSettingsVM(BraceGroupSettings settings, FormShowReason showReason, TypesFilter typesFilter, ConfigurationType ct, bool extendEndsIsEnabled)
            : base(settings, typesFilter, ct, extendEndsIsEnabled)
        {
            ShowReason = showReason;
            // A missing HorizontalType is created and stored back on settings, so edits made
            // through the horizontal view model reach the saved settings.
            _horizontalTypeVm = new BracingInfoVM(settings.HorizontalType ?? (settings.HorizontalType = new BracingInfo()), typesFilter, ct, extendEndsIsEnabled);
        }

        public void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce beamCache, ConfigurationType ct)
        {
            // The base rule parameters must exist before the horizontal ones are appended to the
            // same list.
            CreateRuleParameters(doc, beamCache, ct);
            _horizontalTypeVm.CreateRuleParameters(doc, beamCache, ct);
            RuleParameters.AddRange(_horizontalTypeVm.RuleParameters);
        }

        /// <summary>
        /// This method hides the base method rather than overriding it. A call made through a
        /// BracingInfoVM reference runs only the base update and skips the horizontal type.
        /// </summary>
        public new void UpdateFromRuleParameters(Document doc)
        {
            base.UpdateFromRuleParameters(doc);
            _horizontalTypeVm.UpdateFromRuleParameters(doc);
        }
    }
}
