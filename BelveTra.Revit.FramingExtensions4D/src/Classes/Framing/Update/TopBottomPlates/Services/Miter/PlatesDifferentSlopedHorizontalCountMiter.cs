/*
 * Sets shared miter planes between adjacent plate segments where exactly one segment of the pair
 * has an unsymmetric empty block, as judged by
 * PlatesDifferentBlocksHelper.IsSegmentWithUnSymmetricEmptyBlock for the given plate type. Each of
 * the two ends gets a plane through its own end point whose normal is the neighbour's curve face
 * normal, with zero external flanges.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    public class PlatesDifferentSlopedHorizontalCountMiter : PlatesEndPointMiterBase, IPlatesMiter
    {
        protected readonly TotalFrame _frame;
        private readonly Func<TotalFrame, ProfileSegment, bool> _isSegmentWithEmptyBlock;
        private readonly StudType _plateType;

        public PlatesDifferentSlopedHorizontalCountMiter(TotalFrame frame, StudType plateType) : base(frame)
        {
            _plateType = plateType;
            _frame = frame;
            // The lambda captures the plate type, so every check in Miter uses the type given
            // here.
            _isSegmentWithEmptyBlock = (f, p) => PlatesDifferentBlocksHelper.IsSegmentWithUnSymmetricEmptyBlock(f, p, _plateType);
        }

        /// <summary>
        /// The two conditions exclude each other, so a pair is mitered only when exactly one of its
        /// segments has the empty block. Pairs where both or neither segment has it keep their
        /// existing ends. Lists with fewer than two segments skip the loop, and an exception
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

                    var currentIsEmptyBlockSegment = _isSegmentWithEmptyBlock(_frame, currentSegment);
                    var nextIsEmptyBlockSegment = _isSegmentWithEmptyBlock(_frame, nextSegment);

                    if (currentIsEmptyBlockSegment && !nextIsEmptyBlockSegment)
                    {
                        // The current segment's right end takes the next segment's face normal at
                        // the current end point. The next segment's left end takes the current
                        // segment's normal at the next start point, so each cut is oriented by its
                        // neighbour.
                        currentSegment.RightLengthen = new EndLengthen(nextSegment.CurveFacePlane?.Plane?.Normal, currentSegment.ProfileCurve.GetEndPoint());
                        currentSegment.EndFlange = 0;
                        currentSegment.EndFlangeType = StartFlangeType.External;

                        nextSegment.LeftLengthen = new EndLengthen(currentSegment.CurveFacePlane?.Plane?.Normal, nextSegment.ProfileCurve.GetStartPoint());
                        nextSegment.StartFlange = 0;
                        nextSegment.StartFlangeType = StartFlangeType.External;
                    }

                    if (nextIsEmptyBlockSegment && !currentIsEmptyBlockSegment)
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
