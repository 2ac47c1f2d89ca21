/*
 * Extension methods on PreFrameValidationError that turn each validation result into localized
 * text for reports and for the proposed resolution. They also tell whether the user may be offered
 * a framing configuration to pick. Message text comes from FramingLocalizationUtils keys, and some
 * messages are filled in with the layer configuration, framing type names or the configuration
 * name read from a parameter.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public static class PreFrameValidationErrorExtensions
    {
        /// <summary>
        /// True only for a missing or deleted configuration; every other value, including
        /// ConfigurationNameFromParameterIsInvalid, gives false.
        /// </summary>
        public static bool IsPickFrameConfigurationAllowed(this PreFrameValidationError validationType)
        {
            return validationType == PreFrameValidationError.LayerHasNoConfigurationAssigned
                || validationType == PreFrameValidationError.ConfigurationNoLongerExists;
        }

        public static string GetReportValidationString(this PreFrameValidationError validationType,
HostObjectLayerConfigVM layerLinkInfo,
string framingTypes,
string configurationNameFromParameter)
        {
            // Valid and any value not listed produce an empty string, so an empty result means
            // there is nothing to report.
            switch (validationType)
            {
                case PreFrameValidationError.Valid:
                    break;
                case PreFrameValidationError.LayerHasNoConfigurationAssigned:
                    return FramingLocalizationUtils.GetString("globalMessageLayerHasNoConfigurationAssigned");
                case PreFrameValidationError.ConfigurationNoLongerExists:
                    // A null layerLinkInfo passes a null name, which string.Format renders as
                    // empty text.
                    return string.Format(FramingLocalizationUtils.GetString("globalMessageConfigurationNoLongerExists"), layerLinkInfo?.ConfigurationName);
                case PreFrameValidationError.NoLayerTypeInWallType:
                    return string.Format(FramingLocalizationUtils.GetString("globalMessageNoLayerTypeInWallType"), framingTypes);
                case PreFrameValidationError.PartFramingIsDisabled:
                    return FramingLocalizationUtils.GetString("globalMessagePartFramingIsDisabled");
                case PreFrameValidationError.LayerFramingIsDisabled:
                    return FramingLocalizationUtils.GetString("globalMessageLayerFramingIsDisabled");
                case PreFrameValidationError.ConfigurationNameFromParameterIsInvalid:
                    return string.Format(FramingLocalizationUtils.GetString("globalMessageConfigurationNameFromPatrameterIsInvalid"), configurationNameFromParameter);
                case PreFrameValidationError.LayerHasNoMaterialAssigned:
                    // Defaults to layer number 1 when no layer info is attached; otherwise it uses
                    // the layer's LayerIndexByLayer.
                    string layerNr = "1";
                    if (layerLinkInfo?.TmpLayerInfo != null)
                    {
                        layerNr = layerLinkInfo.TmpLayerInfo.LayerIndexByLayer.ToString();
                    }
                    return string.Format(FramingLocalizationUtils.GetString("globalMessageLayerHasNoMaterialAssigned"), layerNr);
                default:
                    return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Groups the errors into two outcomes: configuration-related errors lead to a prompt to
        /// select a configuration, and the rest lead to skipping the frame.
        /// </summary>
        public static string GetResolutionString(this PreFrameValidationError validationType)
        {
            switch (validationType)
            {
                case PreFrameValidationError.Valid:
                    break;
                case PreFrameValidationError.LayerHasNoConfigurationAssigned:
                case PreFrameValidationError.ConfigurationNoLongerExists:
                case PreFrameValidationError.ConfigurationNameFromParameterIsInvalid:
                    return FramingLocalizationUtils.GetString("globalCaptionWillPromptToSelectConfigurationResolution");
                case PreFrameValidationError.NoLayerTypeInWallType:
                case PreFrameValidationError.PartFramingIsDisabled:
                case PreFrameValidationError.LayerFramingIsDisabled:
                case PreFrameValidationError.LayerHasNoMaterialAssigned:
                    return FramingLocalizationUtils.GetString("globalCaptionSkipFrame");
            }
            // Reached for Valid and for any value not listed in the switch.
            return string.Empty;
        }
    }
}
