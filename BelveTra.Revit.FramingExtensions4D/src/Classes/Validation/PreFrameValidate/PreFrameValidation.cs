using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;
using PreFrameValidatorReport = BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate.View.ValidatorReport;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate
{
    /// <summary>
    /// Step between collecting the layers to frame and framing them. Layers whose
    /// ValidationResult is not Valid are listed in a report (problem and what will happen); the
    /// user continues or cancels. On continue, layers whose configuration is missing, deleted or
    /// named wrongly in the parameter are offered a configuration pick; a picked layer is replaced
    /// by a valid one. Every other invalid layer stays invalid and the caller drops it.
    /// </summary>
    public class PreFrameValidation
    {
        private readonly FramingConfigurationProvider _configurationProvider;

        public PreFrameValidation(FramingConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Returns Cancelled when the user (or the automatic resolution settings) cancels framing;
        /// otherwise Succeeded, with picked layers replaced in <paramref name="layersToFrame"/>.
        /// </summary>
        public Result Validate(ref List<FrameLayerData> layersToFrame, ValidationSummaryInfo validationSummary, FrameLayerType[] frameLayerTypes)
        {
            if (layersToFrame == null)
            {
                return Result.Succeeded;
            }

            var invalid = layersToFrame.Where(x => x != null && x.ValidationResult != PreFrameValidationError.Valid).ToList();
            if (invalid.Count == 0)
            {
                return Result.Succeeded;
            }

            // Without a user (automatic resolution) there is nobody to pick a configuration, so
            // the invalid layers are only kept out of framing, or the whole run is cancelled.
            if (GLOBAL_SETTINGS.ResolveFramingQuestions.HasResolutions())
            {
                return GLOBAL_SETTINGS.ResolveFramingQuestions.ResolveMissingData() ? Result.Succeeded : Result.Cancelled;
            }

            var results = new ValidationResultsModel
            {
                Summary = validationSummary ?? new ValidationSummaryInfo(),
            };
            results.ValidationResults.AddRange(invalid.Select(CreateLine).Where(x => x != null));

            if (!ShowReport(results, invalid))
            {
                return Result.Cancelled;
            }

            ResolveByPicking(layersToFrame, invalid, frameLayerTypes);
            return Result.Succeeded;
        }

        /// <summary>
        /// Errors the user can fix by picking a configuration for the layer.
        /// </summary>
        public static bool CanBeResolvedByPicking(PreFrameValidationError error)
        {
            return error.IsPickFrameConfigurationAllowed()
                   || error == PreFrameValidationError.ConfigurationNameFromParameterIsInvalid;
        }

        private void ResolveByPicking(List<FrameLayerData> layersToFrame, List<FrameLayerData> invalid, FrameLayerType[] frameLayerTypes)
        {
            if (_configurationProvider == null)
            {
                return;
            }
            foreach (var layer in invalid)
            {
                if (!CanBeResolvedByPicking(layer.ValidationResult) || layer.LayerLinkInfo == null)
                {
                    continue;
                }
                FrameLayerData picked = null;
                try
                {
                    picked = _configurationProvider.PromptToSelect(layer.LayerLinkInfo, layer.FrameHost, frameLayerTypes ?? layer.FrameLayerTypes);
                }
                catch
                {
                    // A failed pick leaves the layer invalid; it is skipped, not fatal.
                }
                if (picked == null)
                {
                    continue;
                }
                int index = layersToFrame.IndexOf(layer);
                if (index >= 0)
                {
                    layersToFrame[index] = picked;
                }
            }
        }

        private static IValidationResultBase CreateLine(FrameLayerData layer)
        {
            try
            {
                var element = layer.FrameHost?.DirectFrameHost;
                return new LayerToFrameValidationLine
                {
                    Element = element,
                    ElementId = element?.Id.IntegerValue.ToString() ?? string.Empty,
                    ElementName = element?.Name ?? string.Empty,
                    Category = element?.Category?.Name ?? string.Empty,
                    Message = layer.ValidationResult.GetReportValidationString(layer.LayerLinkInfo, SafeLayerTypes(layer), layer.ConfigurationNameFromParameter),
                    Resolution = layer.ValidationResult.GetResolutionString(),
                };
            }
            catch
            {
                return null;
            }
        }

        private static string SafeLayerTypes(FrameLayerData layer)
        {
            try
            {
                return layer.GetFrameLayerTypesString() ?? string.Empty;
            }
            catch
            {
                // An empty FrameLayerTypes array makes GetFrameLayerTypesString throw.
                return string.Empty;
            }
        }

        /// <summary>
        /// Modal report; true when the user presses OK. The progress bar is hidden while it is open.
        /// </summary>
        private static bool ShowReport(ValidationResultsModel results, List<FrameLayerData> invalid)
        {
            Document doc = invalid.Select(x => x.FrameHost?.Document ?? x.FrameHost?.DirectFrameHost?.Document).FirstOrDefault(x => x != null);
            bool progressWasShown = Ac.ProgressBar.Progress.IsShown;
            try
            {
                if (progressWasShown)
                {
                    Ac.ProgressBar.Progress.Hide(false);
                }
                var window = new PreFrameValidatorReport
                {
                    Title = FramingLocalizationUtils.GetString("globalCaptionPreFrameValidation", "Framing validation"),
                    Width = 700,
                    Height = 500,
                };
                if (doc != null)
                {
                    window.DataContext = new ValidationResultsVm(new PreFrameValidationSettings(), results, window.tabControl, doc)
                    {
                        Summary = results.Summary,
                    };
                }
                else
                {
                    window.DataContext = results;
                }
                RevitOwnerWindowHandler.SetOwner(window);
                bool? dialogResult = window.ShowDialog();
                return dialogResult == true;
            }
            finally
            {
                if (progressWasShown)
                {
                    Ac.ProgressBar.Progress.Show(false);
                }
            }
        }
    }
}
