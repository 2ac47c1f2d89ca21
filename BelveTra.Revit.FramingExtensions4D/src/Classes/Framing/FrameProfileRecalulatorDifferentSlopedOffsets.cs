using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    /// <summary>
    /// A frame's top and bottom plates can have one offset on level parts of the profile and
    /// another on sloped parts. The frame profile is offset by the level value; this moves its
    /// sloped top or bottom curves by the difference and closes them again with their neighbours.
    /// </summary>
    public class FrameProfileRecalulatorDifferentSlopedOffsets
    {
        private readonly WallFramingManager _frameManager;

        public FrameProfileRecalulatorDifferentSlopedOffsets(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        /// <summary>
        /// Moves each sloped curve of the list (in place) by offsetDifference towards the inside of
        /// the frame (down for a positive value): vertically, or across the curve when the plates are
        /// rotated by the slope. Level and vertical curves stay. With closeWithNeighbours the moved
        /// curves are trimmed or extended to meet again.
        /// </summary>
        public void FixHackProfileCurveModelInner(TotalFrame frame, BelveTra.Geometry.DataClasses.ProfileCurveModel profileCurveModel, List<Curve> curves,
            double offsetDifference, bool isTop, bool isRotateBySlope, bool closeWithNeighbours)
        {
            if (curves == null || curves.Count == 0 || offsetDifference.IsZero())
                return;

            var fv = frame.CommonWallFrameInfo.FrameV;
            var joins = GetIsCurvesIsConnectedMatrix(curves, fv.LeftToRight);
            bool moved = false;
            for (int i = 0; i < curves.Count; i++)
            {
                var direction = VectorUtils.GetVectorOfCurve(curves[i]);
                if (direction.IsVectorsEqualAnySide(fv.LeftToRight) || direction.IsVectorsEqualAnySide(fv.BottomToTop))
                    continue;

                var down = fv.BottomToTop.Negate();
                var shiftDirection = isRotateBySlope ? (down - direction * down.DotProduct(direction)).Normalize() : down;
                curves[i] = curves[i].CreateTransformed(Transform.CreateTranslation(shiftDirection * offsetDifference));
                moved = true;
            }

            if (moved && closeWithNeighbours)
            {
                WallFramingManager.CloseLines(curves, joins);
            }
        }

        /// <summary>
        /// For each curve: whether its end meets the next curve and its start the previous one, and
        /// vertical planes (across the frame direction) through its original end points.
        /// </summary>
        public static List<ProfileCurvesJoins> GetIsCurvesIsConnectedMatrix(List<Curve> curves, XYZ leftToRight)
        {
            var result = new List<ProfileCurvesJoins>();
            for (int i = 0; i < curves.Count; i++)
            {
                var start = curves[i].GetEndPoint(0);
                var end = curves[i].GetEndPoint(1);
                result.Add(new ProfileCurvesJoins
                {
                    IsThisAndNextConnected = i + 1 < curves.Count && Touches(end, curves[i + 1]),
                    IsThisAndPreviousConnected = i > 0 && Touches(start, curves[i - 1]),
                    OriginalStartPointVerticalPlane = Plane.CreateByNormalAndOrigin(leftToRight, start),
                    OriginalEndPointVerticalPlane = Plane.CreateByNormalAndOrigin(leftToRight, end)
                });
            }
            return result;
        }

        private static bool Touches(XYZ point, Curve curve)
        {
            return point.IsAlmostEqualTo(curve.GetEndPoint(0)) || point.IsAlmostEqualTo(curve.GetEndPoint(1));
        }
    }
}
