/*
 * Adjusts a chain of split segments so that a too-short segment reaches a minimum length, taking
 * the missing length plus half the gap from a neighbouring segment. The spacing type decides which
 * segment is checked: the last one for Start, End, ByMiddle and InMiddle, and every one for Both.
 * The list is changed in place and also returned. Null lists and lists with fewer than two curves
 * come back untouched.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.SplitExtentions.Enums;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
    public class SplitSegmentsByMinimalLengthFixer : ISplitSegmentsByMinimalLengthFixer
    {
        private SpacingType _spacingType;
        private double _minLenght;
        private double _gap;

        public SplitSegmentsByMinimalLengthFixer(SpacingType spacingType, double minLenght, double gap)
        {
            _spacingType = spacingType;
            _minLenght = minLenght;
            _gap = gap;
        }

        public List<Curve> Provide(List<Curve> curves)
        {
            // At least two curves are needed, because every correction moves length between
            // adjacent segments.
            if (!CollectionUtils.IsNullOrEmptyIList(curves) && curves.Count > 1)
            {
                double halfGap = _gap / 2;

                switch (_spacingType)
                {
                    case SpacingType.Start:
                        // Example: with minimum 1.0, gap 0.2 and a last length of 0.7, diffSize is
                        // 0.3 and the shift is 0.4. The last curve gets +0.4 through
                        // LenthenCurve's second argument, and the curve before it gets -0.4
                        // through its third, so the two change by equal and opposite amounts.
                        if (curves.Last()?.ApproximateLength < _minLenght)
                        {
                            var diffSize = _minLenght - curves.Last().ApproximateLength;
                            curves[curves.Count - 1] = CurveUtils.LenthenCurve(curves[curves.Count - 1], diffSize + halfGap, 0);
                            curves[curves.Count - 2] = CurveUtils.LenthenCurve(curves[curves.Count - 2], 0, -(diffSize + halfGap));
                        }
                        break;

                    case SpacingType.End:
                        // End applies exactly the same correction to the last pair as Start.
                        if (curves.Last()?.ApproximateLength < _minLenght)
                        {
                            var diffSize = _minLenght - curves.Last().ApproximateLength;
                            curves[curves.Count - 1] = CurveUtils.LenthenCurve(curves[curves.Count - 1], diffSize + halfGap, 0);
                            curves[curves.Count - 2] = CurveUtils.LenthenCurve(curves[curves.Count - 2], 0, -(diffSize + halfGap));
                        }
                        break;
                    case SpacingType.Both:

                        // Curves are visited in order. A neighbour shortened at step i is then
                        // tested at step i + 1 with its reduced length.
                        for (int i = 0; i < curves.Count; i++)
                        {
                            if (curves[i].ApproximateLength < _minLenght)
                            {
                                // The shortfall is split over both ends. With length 0.6, minimum
                                // 1.0 and gap 0.2, diffSize is 0.2, so each end moves by 0.3 and
                                // each neighbour gives up 0.3.
                                var diffSize = (_minLenght - curves[i].ApproximateLength) / 2;
                                curves[i] = CurveUtils.LenthenCurve(curves[i], diffSize + halfGap, diffSize + halfGap);
                                if (i - 1 >= 0)
                                {
                                    curves[i - 1] = CurveUtils.LenthenCurve(curves[i - 1], 0, -(diffSize + halfGap));
                                }

                                if (i + 1 < curves.Count)
                                {
                                    curves[i + 1] = CurveUtils.LenthenCurve(curves[i + 1], -(diffSize + halfGap), 0);
                                }
                            }
                        }
                        break;
                    case SpacingType.ByMiddle:
                    case SpacingType.InMiddle:
                        // Only the last segment's length is tested, yet both outer ends are
                        // adjusted by the same amount. With only two curves, indices 0 and 1 are
                        // also the last two, so they are adjusted only once.
                        if (curves.Last()?.ApproximateLength < _minLenght)
                        {
                            var diffSize = _minLenght - curves.Last().ApproximateLength;
                            // For longer chains, the first curve is extended through the third
                            // argument and the second curve shortened through the second argument,
                            // mirroring the change at the far end.
                            if (curves.Count > 2)
                            {
                                curves[0] = CurveUtils.LenthenCurve(curves[0], 0, diffSize + halfGap);
                                curves[1] = CurveUtils.LenthenCurve(curves[1], -(diffSize + halfGap), 0);
                            }
                            curves[curves.Count - 1] = CurveUtils.LenthenCurve(curves[curves.Count - 1], diffSize + halfGap, 0);
                            curves[curves.Count - 2] = CurveUtils.LenthenCurve(curves[curves.Count - 2], 0, -(diffSize + halfGap));
                        }
                        break;
                    default:
                        break;
                }
            }

            return curves;
        }
    }
}
