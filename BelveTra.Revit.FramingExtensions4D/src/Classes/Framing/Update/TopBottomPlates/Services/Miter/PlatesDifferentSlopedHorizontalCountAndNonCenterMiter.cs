/*
 * Sets shared miter planes between adjacent plate segments where exactly one segment of the pair
 * is non-center, as judged by PlatesDifferentBlocksHelper.IsSegmentNonCenter for the given plate
 * type. Each of the two ends gets a plane through its own end point whose normal is the
 * neighbour's curve face normal, with zero external flanges.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    public class PlatesDifferentSlopedHorizontalCountAndNonCenterMiter : PlatesEndPointMiterBase, IPlatesMiter
    {
        protected readonly TotalFrame _frame;
        private readonly Func<TotalFrame, ProfileSegment, bool> _isSegmentNonCenter;
        private readonly StudType _plateType;

        public PlatesDifferentSlopedHorizontalCountAndNonCenterMiter(TotalFrame frame, StudType plateType) : base(frame)
        {
            _plateType = plateType;
            _frame = frame;
            // The lambda captures the plate type, so every check in Miter uses the type given
            // here.
            _isSegmentNonCenter = (f, p) => PlatesDifferentBlocksHelper.IsSegmentNonCenter(f, p, _plateType);
        }

        /// <summary>
        /// The two conditions exclude each other, so a pair is mitered only when exactly one of its
        /// segments is non-center. Pairs where both or neither segment is non-center keep their
        /// ends as they were. Lists with fewer than two segments skip the loop, and an exception
        /// silently stops it with earlier pairs already set.
        /// </summary>
        public void Miter<T>(List<T> segments, bool fallbackRotateBySlope) where T : ProfileSegment
        {
            try
            {
                // Miter planes
                for (int i = 0; i < segments.Count - 1; i++)
                {
                    var currentSegment = segments[i];
                    var nextSegment = segments[i + 1];

                    var currentIsNonCenter = _isSegmentNonCenter(_frame, currentSegment);
                    var nextIsNonCenter = _isSegmentNonCenter(_frame, nextSegment);

                    if (currentIsNonCenter && !nextIsNonCenter)
                    {
                        // The current segment's right end uses the next segment's face normal at
                        // the current end point. The next segment's left end uses the current
                        // segment's normal at the next start point, so each cut is oriented by its
                        // neighbour.
                        currentSegment.RightLengthen = new EndLengthen(nextSegment.CurveFacePlane?.Plane?.Normal, currentSegment.ProfileCurve.GetEndPoint());
                        currentSegment.EndFlange = 0;
                        currentSegment.EndFlangeType = StartFlangeType.External;

                        nextSegment.LeftLengthen = new EndLengthen(currentSegment.CurveFacePlane?.Plane?.Normal, nextSegment.ProfileCurve.GetStartPoint());
                        nextSegment.StartFlange = 0;
                        nextSegment.StartFlangeType = StartFlangeType.External;
                    }

                    if (nextIsNonCenter && !currentIsNonCenter)
                    {
                        currentSegment.RightLengthen = new EndLengthen(nextSegment.CurveFacePlane?.Plane?.Normal, currentSegment.ProfileCurve.GetEndPoint());
                        currentSegment.EndFlange = 0;
                        currentSegment.EndFlangeType = StartFlangeType.External;

                        nextSegment.LeftLengthen = new EndLengthen(currentSegment.CurveFacePlane?.Plane?.Normal, nextSegment.ProfileCurve.GetStartPoint());
                        nextSegment.StartFlange = 0;
                        nextSegment.StartFlangeType = StartFlangeType.External;
                    }
                }
            }
            catch { }
        }
    }
}
