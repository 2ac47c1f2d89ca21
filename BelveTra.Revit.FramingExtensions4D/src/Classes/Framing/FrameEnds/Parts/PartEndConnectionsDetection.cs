/*
 * Infers a divided part's end join types from the curves that split its volume. GetJoinTypes reads
 * the part maker's split sketch curves and tests them against the first left-side curve and the
 * first right-side curve of the host frame profile, which is taken from the framing manager at
 * construction. A split curve forms a frame end when it is parallel to that end curve and its
 * start lies within the division gap of the end curve's start. A match makes the left end Interval
 * and the right end Cross; otherwise ALL remains.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Linq;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Parts
{
    public class PartEndConnectionsDetection
    {
        private readonly WallFramingManager _frameManager;
        private readonly Part _part;
        private readonly ProfileCurveModel _partProfile;

        public PartEndConnectionsDetection(Part part, WallFramingManager frameManager)
        {
            _part = part; 
            _frameManager = frameManager;
            _partProfile = _frameManager.FrameHostProfileCurveModel;
        }

        public PartEndConnectionBySplitLineResults GetJoinTypes()
        {
            // Created before the try, so any exception thrown while reading the part maker or its
            // curves is swallowed and returns both ends as ALL.
            PartEndConnectionBySplitLineResults results = new PartEndConnectionBySplitLineResults();
            try
            {
                PartMakerMethodToDivideVolumes splitProfile = PartUtils.GetPartMakerMethodToDivideVolumeFW(_part.PartMaker);
                if (splitProfile?.ProfileType != ElementId.InvalidElementId)
                {
                    splitProfile.GetSketchCurves(out IList<Curve> splitCurves);

                    // The left side fills StartJoinType and the right side fills EndJoinType; a
                    // missing profile or side curve passes null, which leaves that end at ALL.
                    results.StartJoinType = GetJoinType(splitCurves, splitProfile, _partProfile?.LeftSideCurves?.FirstOrDefault(), FrameSide.Left);
                    results.EndJoinType = GetJoinType(splitCurves, splitProfile, _partProfile?.RightSideCurves?.FirstOrDefault(), FrameSide.Right);
                }
               
            }
            catch
            {

            }
            return results;
        }

        private WallJoinType GetJoinType(IList<Curve> splitCurves, PartMakerMethodToDivideVolumes volumePartMaker, Curve frameEnd, FrameSide side)
        {
            WallJoinType resultInitialValue = WallJoinType.ALL;
            if (frameEnd != null)
            {
                if (IsAnyPartSplitCurvesIsFormingFrameEnd(frameEnd, splitCurves, _frameManager.FramesVectors.LeftToRight, volumePartMaker.DivisionGap))
                {
                    resultInitialValue = side == FrameSide.Left ? WallJoinType.Interval : WallJoinType.Cross;
                }
            }
            return resultInitialValue;
        }

        private bool IsAnyPartSplitCurvesIsFormingFrameEnd(Curve frameEnd, IList<Curve> splitCurves, XYZ frameLeftToRightDirection, double splitProfileOffset)
        {
            try
            {
                XYZ vectorOfFrameEndCurve = VectorUtils.GetVectorOfCurve(frameEnd);
                // Parallelism uses a tolerance of 0.0001, and the start distance uses the frame's
                // left-to-right vector. Example: with a DivisionGap of 0.05, a parallel split
                // curve whose start is 0.03 away by PointUtils.GetDistance counts, and one at 0.07
                // does not.
                IEnumerable<Curve> parallelCurves = splitCurves.Where(splitCurve => VectorUtils.IsParallel(vectorOfFrameEndCurve, VectorUtils.GetVectorOfCurve(splitCurve), 0.0001)). 
                    Where(parallelSplitCurve => DoubleUtilities.IsLessOrEqual(PointUtils.GetDistance(CurveUtils.GetEndPoint(parallelSplitCurve, 0), frameEnd.GetEndPoint(0), frameLeftToRightDirection), splitProfileOffset));
                return parallelCurves.Any();
            }
            catch
            {

            }
            // Any exception in the test is reported as no match, so that end keeps ALL.
            return false;
        }
    }
}
