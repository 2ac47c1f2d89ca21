/*
 * Replaces the base intersector's splitting-curve construction. Each end of the curve that meets
 * the outer profile is stretched to the profile's bounding planes and then 2 feet further. An end
 * whose hits include an inner profile gets only the 2 feet. Each intersection point is assigned to
 * whichever curve end lies nearer to it.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.ElementUtils;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    public class PartProfileIntersectorForNRounds : PartPofileIntersector
    {
        /// <summary>
        /// Computed lazily on first use from the outer profile's end points, then reused for every
        /// later curve on this part.
        /// </summary>
        private HeightAndWidthBoundingPlanes _heightWidthBound;

        public PartProfileIntersectorForNRounds(Part part, FrameVectorBase fv)
            : base(part, fv)
        {
        }

        public override SplittingCurve GetSplitingCurve(Curve curve, string tag, double explicitLengthenDistance = -1, Element splitCurveGeneratingElement = null)
        {
            // The out flags come from the lengthened, plane-projected copy of the curve, but the
            // lengthening below is applied to the curve as passed in.
            if (IsCurveIntersectingProfile(curve, out var start, out var end, out var startInner, out var endInner))
            {
                double endPointOneLenthen = 0; // Parameter of the CurveUtils.LenthenCurve that determines if the endpoint should be lenthened or not.
                double endPointTwoLenthen = 0;

                if (start)
                {
                    endPointOneLenthen = 2;
                }
                if (end)
                {
                    endPointTwoLenthen = 2;
                }

                curve = LengthenToMostDistantOuterProfilePoint(curve, start, end, startInner, endInner);

                return new SplittingCurve(
                    curve.
                        LenthenCurve(
                            endPointOneLenthen,
                            endPointTwoLenthen),
                    tag,
                    true,
                    false,
                    splitCurveGeneratingElement);
            }
            // With no intersection, the curve is returned unchanged and the third flag is false.
            return new SplittingCurve(curve, tag, false, false, splitCurveGeneratingElement);
        }

        Curve LengthenToMostDistantOuterProfilePoint(
            Curve curve,
            bool startIsIntersecting,
            bool endIsIntersecting,
            bool startIsIntersectingInnerProfile,
            bool endIsIntersectingInnerProfile)
        {
            if (_heightWidthBound == null)
            {
                _heightWidthBound = _partProfile.
                    GetEndPoints(true).
                    GetFromPointsByDirection(_fv.BottomToTop, _fv.LeftToRight);
            }

            // An end that also touches an inner profile is not moved to the bounds; only the later
            // 2-foot extension applies to it.
            if (startIsIntersecting && !startIsIntersectingInnerProfile)
            {
                curve = _heightWidthBound.LengthenCurveEndPointToBound(curve, 0);
            }
            if (endIsIntersecting && !endIsIntersectingInnerProfile)
            {
                curve = _heightWidthBound.LengthenCurveEndPointToBound(curve, 1);
            }

            return curve;
        }

        /// <summary>
        /// explicitLengthenDistance is ignored: -1 is passed on, and the curve overload ignores it
        /// as well, so the intersection test always uses its default extension of about 0.33 feet.
        /// </summary>
        public override SplittingCurve GetSplitingCurve(Element element, double explicitLengthenDistance = -1)
        {
            var curve = element.GetLocationCurveCurve();
            if (curve != null)
            {
                var tag = element.GetParameterValueInstaceOrTypeIntegerNotNulable("Split Part Priority").ToString();
                return GetSplitingCurve(curve, tag, -1, element);
            }
            return new SplittingCurve(curve, string.Empty, false, false, null);
        }
    }
}
