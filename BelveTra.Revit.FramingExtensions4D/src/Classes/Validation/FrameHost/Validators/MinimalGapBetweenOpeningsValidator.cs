/*
 * Reports a framing host as invalid when two of its openings that sit at the same height are
 * closer side by side than a minimal gap. Each opening is compared with every opening after it in
 * the list. The right edge of the earlier opening and the left edge of the later one, both
 * including the opening offset, are measured along the left-to-right vector. The first pair below
 * the gap returns a failure on the host element; otherwise, or on any exception, the result is
 * valid.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.Validators
{
    public class MinimalGapBetweenOpeningsValidator : IPreFrameValidator
    {
        private readonly List<FrameOpening> _frameOpenings;
        private readonly double _minimalGap;

        private readonly GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;
        private readonly Element _frameHost;

        public MinimalGapBetweenOpeningsValidator(
            List<FrameOpening> frameOpenings,
            double minimalGap, 
            Document doc, 
            GeometryAnalyzer.ValueObjects.FrameVectorBase fv,
            Element frameHost)
        {
            _frameOpenings = frameOpenings;
            _minimalGap = minimalGap;
            _fv = fv;
            _frameHost = frameHost;
        }

        public ValidationResult Validate()
        {
            try
            {
                var openingInfos = _frameOpenings.Select(x => x.OpeningInfo).ToList();
                // Only ordered pairs (i, j) with i < j are checked, always the right edge of i
                // against the left edge of j. Fewer than two openings skip the loop and give a
                // valid result.
                for (int i = 0; i < openingInfos.Count - 1; i++)
                {
                    var rightLine = openingInfos[i].GetRightCurveWithOpeningOffset(_fv);
                    for (int j = i + 1; j < openingInfos.Count; j++)
                    {
                        var leftLine = openingInfos[j].GetLeftCurveWithOpeningOffset(_fv);
                        var vector = VectorUtils.GetVector(
                            rightLine.GetEndPoint(0),
                            leftLine.GetEndPoint(0));

                        // The pair is treated as level when the vector between the two edge start
                        // points points to the left-to-right side, is zero, or is parallel to the
                        // bottom-to-top vector in either direction. Any other pair is skipped.
                        var isOpeningsOnOneHeight = vector.IsVectorPointingToSide(_fv.LeftToRight) || vector.IsTwoPointsEqual(XYZ.Zero) ||
                                                    vector.IsVectorsEqualAnySide(_fv.BottomToTop);

                        if (isOpeningsOnOneHeight)
                        {
                            var commonLine = LineUtils.GetCommonLine(rightLine, leftLine, _fv.Normal, _fv.LeftToRight, false);
                            // Pairs for which GetCommonLine returns null are skipped without a
                            // distance check.
                            if (commonLine != null)
                            {
                                // The distance is taken along the left-to-right vector only. With
                                // a minimal gap of 0.5, edges 0.3 apart fail, while edges exactly
                                // 0.5 apart pass because equality is excluded.
                                var distance = leftLine.GetEndPoint(0).GetDistance(rightLine.GetEndPoint(0), _fv.LeftToRight);
                                if (distance.IsLessAndNotEqual(_minimalGap))
                                {
                                    return new ValidationResult
                                    {
                                        Element = _frameHost,
                                        Message = FramingLocalizationUtils.GetString("globalCaptionValidationMinimalGapBetweenOpenings"),
                                        IsValid = false
                                    };
                                }
                            }
                        }
                    }
                } 
            }
            catch
            {
            }
            return ValidationResult.GetValid();
        }
    }
}
