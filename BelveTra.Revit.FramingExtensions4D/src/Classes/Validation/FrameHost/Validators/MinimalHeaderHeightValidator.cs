/*
 * Checks that the space above an opening's header is at least a minimal height. From the start
 * point of the opening's top line, a vertical unbound line is passed to the injected intersection
 * provider. The nearest intersection above the header gives the distance. A distance below the
 * minimum fails on the opening element; no usable intersection or any exception yields
 * double.MaxValue and a valid result.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators
{
    public class MinimalHeaderHeightValidator : IPreFrameValidator
    {
        private readonly FrameOpening _fOpening;
        private readonly double _minimalHeaderHeight;
        private readonly Document _doc;

        private readonly GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;
        /// <summary>
        /// Supplied by the caller; maps a line to its intersection points with whatever geometry
        /// the caller chose, so this class never inspects that geometry itself.
        /// </summary>
        private readonly System.Func<Line, List<XYZ>> _intersectionProvider;

        public MinimalHeaderHeightValidator(
            FrameOpening fOpening,
            double minimalHeaderHeight, 
            Document doc,
            GeometryAnalyzer.ValueObjects.FrameVectorBase fv, 
            System.Func<Line, List<XYZ>> intersectionProvider)
        {
            _fOpening = fOpening;
            _minimalHeaderHeight = minimalHeaderHeight;
            _doc = doc;
            _fv = fv;
            _intersectionProvider = intersectionProvider;
        }

        public ValidationResult Validate()
        {
            try
            {
                var headerLine = _fOpening.OpeningInfo.GetTopLine(_fv);
                var distanceToTop = CheckDistanceToTop(headerLine.GetEndPoint(0));

                // Equality passes, so a header exactly at the minimal height is valid.
                if (distanceToTop.IsLessAndNotEqual(_minimalHeaderHeight))
                {
                    return new ValidationResult
                    {
                        Element = _fOpening.OpeningInfo.GetOpening(_doc),
                        Message = FramingLocalizationUtils.GetString("globalCaptionValidationMinimalHeaderHeight"),
                        IsValid = false
                    };
                } 
            }
            catch
            {
            }
            return ValidationResult.GetValid();
        }

        private double CheckDistanceToTop(XYZ pointOnHeader)
        {
            try
            {
                var lineToTop = LineUtils.NewLineUnbound(pointOnHeader, _fv.BottomToTop);
                var points = _intersectionProvider(lineToTop);
                // With exactly one intersection that point is used as is, without the upward
                // filter below.
                var point = points.FirstOrDefault();
                // With several hits, only points above the header are kept and the closest is
                // taken. Example: header at 2.1, hits at 0 and 2.5, so 2.5 is kept and the
                // distance is 0.4, which fails a minimum of 0.5. If no hit lies above, point
                // becomes null.
                if (points.Count > 1)
                {
                    points = points
                        .Where(x => VectorUtils.GetVector(pointOnHeader, x)
                            .IsVectorPointingToSide(_fv.BottomToTop)).ToList();
                    points.Sort(new XYZ_ByDirectionComparer(_fv.BottomToTop));
                    point = points.FirstOrDefault();
                }

                if (point != null)
                {
                    return pointOnHeader.GetDistance(point, _fv.BottomToTop);
                }
            }
            catch
            {
            }

            // Returned when nothing is hit or an exception occurs (for example a null provider),
            // so the caller's comparison always passes.
            return double.MaxValue;
        }

    }
}
