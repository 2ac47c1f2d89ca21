using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    // Piece of DefaultFrameInfoWPF: writes the values edited in the window back into the
    // configuration shown (callers do this before they save or copy it).
    public partial class DefaultFrameInfoWPF
    {
        /// <summary>
        /// Writes the tabs of the framing configuration (studs, common settings, plates, ridge,
        /// noggings, brace groups) into the configuration shown.
        /// </summary>
        public void PersistDefaultSettings(Document doc)
        {
            _defaultsFrameInfo.DefaultVerticalStudsInfo.UpdateFromRuleParameters(doc);
            CommonSettingsVm?.UpdateFromRuleParameters(doc);
            _plateVmsManager?.UpdateFromRuleParameters(doc);
            _ridgeVmsManager?.UpdateFromRuleParameters(doc);
            StandartNoggingsManager?.UpdateFromRuleParameters(doc);
            VerticalNoggingsManager?.UpdateFromRuleParameters(doc);
            VerticalFreeNoggingsManager?.UpdateFromRuleParameters(doc);
            CutOpeningNoggingsManager?.UpdateFromRuleParameters(doc);
            _bracingGroupInfoVM?.UpdateFromRuleParameters(doc);
        }

        /// <summary>
        /// Writes the opening tabs into the opening configuration, or the joined opening tabs into
        /// the joined opening configuration.
        /// </summary>
        public void PersistDefaultSettingsOpening(Document doc, bool updateFromRuleParameters)
        {
            if (!updateFromRuleParameters)
            {
                return;
            }

            if (_openingConfig != null)
            {
                _openingConfig.UpdateFromRuleParameters(doc);
                _openingVmsManager?.UpdateFromRuleParameters(doc);
            }

            if (_joinedOpeningConfig != null)
            {
                _joinedTrimmerVM?.UpdateFromRuleParameters();
                _joinedOpeningVmsManager?.TopCripple?.UpdateRuleParameters();
            }
        }

        /// <summary>
        /// Writes the detail tabs (details and holes on plates, details on studs, additional
        /// details) into the details configuration.
        /// </summary>
        public void UpdateDetails(Document doc)
        {
            DetailsOnPlateManager?.UpdateFromRuleParameters(doc);
            HolesOnPlateManager?.UpdateFromRuleParameters(doc);
            DetailsOnStudManager?.UpdateFromRuleParameters(doc);
            AdditionalDetailsManager?.UpdateFromRuleParameters(doc);
        }
    }
}
