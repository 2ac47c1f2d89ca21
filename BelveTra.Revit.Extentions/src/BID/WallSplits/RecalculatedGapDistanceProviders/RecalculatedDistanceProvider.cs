/*
 * Measures the current gap between a wall and the wall across from it, using their location
 * curves. It also reports which end of the wall faces that gap. It takes a copy of each wall's
 * curve and finds the nearest pair among the four end points. The distance between that pair is
 * the gap. If the requested end of W is not in the pair, the result points to W's other end
 * instead. Any failure gives null, and no exception leaves the method.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.BID.WallSplits.RecalculatedGapDistanceProviders
{
    /// <summary>
    /// Use when recalculating gap distance for all gaps , both ends
    /// </summary>
    public class RecalculatedDistanceProvider : IValueProvider<RecalculateDistanceInfo, RecalculatedDistanceResult>
    {
        private DocumentContainer _docH;

        public RecalculatedDistanceProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public RecalculatedDistanceResult Provide(RecalculateDistanceInfo item)
        {
            try
            {
                if(item != null)
                {
                    // Works on a copy of the curve, so reading end points never touches the wall
                    // itself.
                    Curve wCurve = LocationUtils.GetLocationCurveCurveAsCopy(item.W);

                    XYZ wallUpEnd = CurveUtils.GetEndPoint(wCurve, item.End);

                    if(wallUpEnd != null)
                    {
                        Curve wallJoiningCurve = LocationUtils.GetLocationCurveCurveAsCopy(item.WallJoining);

                        XYZ wEnd0 = CurveUtils.GetEndPoint(wCurve, 0);
                        XYZ wEnd1 = CurveUtils.GetEndPoint(wCurve, 1);


                        XYZ wfEnd0 = CurveUtils.GetEndPoint(wallJoiningCurve, 0);
                        XYZ wfEnd1 = CurveUtils.GetEndPoint(wallJoiningCurve, 1);

                        

                        // Only end points are compared, never interior points. The gap is
                        // therefore measured between wall ends.
                        List<XYZ> nearestPoints = PointUtils.GetNearestTwoPoints(new List<XYZ> { wEnd0, wEnd1 }, new List<XYZ> { wfEnd0, wfEnd1 });

                        // Anything other than exactly two points falls through to the null return.
                        if(nearestPoints?.Count == 2)
                        {
                            RecalculatedDistanceResult recalculatedDistanceResult = new RecalculatedDistanceResult();

                            recalculatedDistanceResult.RecalculatedDistance = nearestPoints[0].DistanceTo(nearestPoints[1]);

                            // Example: W runs from (0,0,0) to (10,0,0) and the joining wall from
                            // (10.5,0,0) to (20,0,0), with End 0. If the pair is (10,0,0) and
                            // (10.5,0,0), the distance is 0.5. Neither point matches (0,0,0), so
                            // RecalculatedEnd becomes 1.
                            if(!nearestPoints.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, wallUpEnd, 0.0001)))
                            {
                                recalculatedDistanceResult.RecalculatedEnd = item.End == 0 ? 1 : 0;
                            }
                            else
                            {
                                recalculatedDistanceResult.RecalculatedEnd = item.End;
                            }

                            return recalculatedDistanceResult;

                        }
                        

                    }
                }
               
            }
            catch(Exception ex)
            {

            }

            // Reached when item is null, the requested end point is null, the pair is not two
            // points, or an exception was caught.
            return null;
        }
    }
}
