/*
 * Checks a framing host's wall profile before framing and rejects it unless it is a plain
 * rectangle lined up with the frame's axes. The profile is recalculated from the parent host, and
 * the curve model analyzer sorts its curves into side groups using the frame's LeftToRight and
 * BottomToTop vectors. Every failed condition falls through to one shared invalid result that
 * carries a localized message.
 */
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.GeometryAnalyzer.Analyzers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators
{
    /// <summary>
    /// Passes only when the profile has exactly four curves, one on each side, and its top and
    /// bottom run parallel to LeftToRight. A missing profile fails the check.
    /// </summary>
    public class SimpleRectangleProfileValidator : IPreFrameValidator
    {
        private readonly FramingHost _host;

        public SimpleRectangleProfileValidator(FramingHost host)
        {
            _host = host;
        }

        public ValidationResult Validate()
        {
            var profileCurves = BaseProfileManager.CalculateProfile(_host.ParentHost, null, null);
            if (profileCurves != null)
            {
                var curveModel = ProfileCurveModelAnalyzer.GetProfileCurveModel(profileCurves, null, _host.Fv.LeftToRight, _host.Fv.BottomToTop);
                if (curveModel.AllCurves.Count == 4)
                {
                    if (curveModel.LeftSideCurves.Count == 1 &&
                        curveModel.RightSideCurves.Count == 1 &&
                        curveModel.TopCurves.Count == 1 &&
                        curveModel.BottomCurves.Count == 1)
                    {
                        // IsVectorsEqualAnySide accepts either orientation, so a top curve drawn
                        // right to left still counts as parallel. The left and right curves are
                        // not checked for direction.
                        if (curveModel.TopCurves
                                .FirstOrDefault().GetVectorOfCurve().IsVectorsEqualAnySide(_host.Fv.LeftToRight)
                            && curveModel.BottomCurves
                                .FirstOrDefault().GetVectorOfCurve().IsVectorsEqualAnySide(_host.Fv.LeftToRight))
                        {
                            return ValidationResult.GetValid();
                        }
                    }
                }
            }

            // Reached from any failed level, including a null profile, so every rejection reports
            // the same element and message.
            return new ValidationResult
            {
                Element = _host.ParentHost,
                IsValid = false,
                Message = FramingLocalizationUtils.GetString("globalCaptionValidationProfileIsNotRectangle")
            };
        }
    }
}
