/*
 * Rejects a framing host whose base profile is taller than an allowed maximum. Validate computes
 * the parent host's profile curves and gathers their end points. It sorts them along the host's
 * bottom-to-top vector and measures the span from the first to the last point along that vector. A
 * span above the limit gives an invalid result on the parent host; a missing profile or a span
 * within the limit gives a valid result.
 */
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators
{
    public class MaxProfileHeightValidator : IPreFrameValidator
    {
        private readonly double _maxWallHeight;
        private readonly FramingHost _host;

        public MaxProfileHeightValidator(FramingHost host, double maxWallHeight)
        {
            _maxWallHeight = maxWallHeight;
            _host = host;
        }

        public ValidationResult Validate()
        {
            var profileCurves = BaseProfileManager.CalculateProfile(_host.ParentHost, null, null);
            if (profileCurves != null)
            {
                // After sorting by the bottom-to-top direction the first point is the lowest and
                // the last the highest, so end points at heights 0, 1.2 and 3.2 give a height of
                // 3.2.
                var listPoints = profileCurves.Cast<Curve>().ToList().GetEndPoints().ToList();
                listPoints.Sort(new XYZ_ByDirectionComparer(_host.Fv.BottomToTop));
                var wallHeight = listPoints.FirstOrDefault().GetDistance(listPoints.LastOrDefault(), _host.Fv.BottomToTop);
                // Equality passes: with a limit of 3.0 a height of 3.0 is valid while 3.2 fails.
                if (wallHeight.IsMoreAndNotEqual(_maxWallHeight))
                {
                    return new ValidationResult
                    {
                        Element = _host.ParentHost,
                        IsValid = false,
                        Message = FramingLocalizationUtils.GetString("globalCaptionValidationMaxProfileHeight")
                    };
                }
            }

            return ValidationResult.GetValid();
        }
    }
}
