/*
 * Builds a closed outline of a frame from its top and bottom offset lines, with no openings.
 * GetProfile looks up the frame's updater, asks it for the top and bottom curve chains, and finds
 * the frame's leftmost and rightmost origins. GetCurvesInContinuousLoop then moves the chain ends
 * onto planes through those origins, joins the ends with a left edge and a right edge, and puts
 * every curve into one loop. An empty list means that a chain was empty or that some step threw.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.AssemblyDimensions
{
    public class
        FrameOuterProfileWithoutOpenings
    {
        /// <summary>
        /// Both fields are used only to look up the updater when GetProfile is called.
        /// </summary>
        private readonly FramingHost _frameHost;
        private readonly TotalFrame _frame;

        public FrameOuterProfileWithoutOpenings(FramingHost frameHost, TotalFrame frame)
        {
            this._frameHost = frameHost;
            this._frame = frame;
        }


        /// <summary>
        /// Returns an empty list rather than throwing when no loop can be built, because the loop
        /// builder catches every exception.
        /// </summary>
        public List<Curve> GetProfile()
        {
            var updater = FramingUpdater.GetUpdaterForFrame(_frameHost, _frame);
            var profile = GetProfile(updater);

            return profile;
        }


        private List<Curve> GetProfile(FramingUpdater updater)
        {
            // The loop below is continuous only if each chain runs left to right and each curve
            // ends where the next one starts.
            updater.CalculateTopBottomLinesWithOffsetV2(out var topCurves, out var bottomCurves);
            
            // These two points set the left and right limits; the chain ends are cut or extended
            // to planes through them.
            var mostLeftPoint = TotalFrameUtils.GetLeftRightOrigin(updater._frameManager, FrameSide.Left);
            var mostRightPoint = TotalFrameUtils.GetLeftRightOrigin(updater._frameManager, FrameSide.Right);

            var profile = GetCurvesInContinuousLoop(topCurves, bottomCurves, updater._frameManager.DatumPlane,
                mostLeftPoint, mostRightPoint);

            return profile;
        }

        /// <summary>
        /// Both input lists are changed in place, so the caller's lists hold the trimmed curves
        /// afterwards.
        /// </summary>
        private List<Curve> GetCurvesInContinuousLoop(List<Curve> topCurves, List<Curve> bottomCurves,
            BelveTra.Revit.FramingExtensions4D.Classes.Profile.FrameVectors frameVectors, XYZ mostLeftPoint,
            XYZ mostRightPoint)
        {
            try
            {
                // If either chain is empty there is nothing to close, so control falls through to
                // the empty result.
                if (topCurves.Any() && bottomCurves.Any())
                {
                    // This is an alias, not a copy: every change below, including the in-place
                    // Reverse, also changes the caller's bottomCurves list.
                    var bottomCurves1 = bottomCurves;

                    // The left plane has normal LeftToRight and passes through the leftmost point.
                    // Each first curve is lengthened by 10 at both ends so that it can reach the
                    // plane. It is then rebuilt as a line from the plane intersection to its own
                    // end point.
                    var leftPlane = PlaneUtils.NewPlane(frameVectors.LeftToRight, mostLeftPoint);
                    topCurves[0] = LineUtils.NewLineBound(
                        IntersectionUtils.CurvePlaneIntersection(CurveUtils.LenthenCurve(topCurves[0], 10, 10), leftPlane),
                        topCurves[0].GetEndPoint(1));
                    bottomCurves1[0] =
                        LineUtils.NewLineBound(
                            IntersectionUtils.CurvePlaneIntersection(CurveUtils.LenthenCurve(bottomCurves1[0], 10, 10),
                                leftPlane), bottomCurves1[0].GetEndPoint(1));

                    // For the last curves the start point is kept, so NewLineBound gives a line
                    // from the plane back to the start. ReverseLine flips that line, so the chain
                    // still runs left to right and ends on the right plane.
                    var rightPlane = PlaneUtils.NewPlane(frameVectors.LeftToRight.Negate(), mostRightPoint);
                    topCurves[topCurves.Count - 1] =
                        LineUtils.NewLineBound(
                            IntersectionUtils.CurvePlaneIntersection(
                                CurveUtils.LenthenCurve(topCurves.Last(), 10, 10), rightPlane), topCurves.Last()
                                .GetEndPoint(0));
                    topCurves[topCurves.Count - 1] = LineUtils.ReverseLine(topCurves[topCurves.Count - 1] as Line);
                    bottomCurves1[bottomCurves1.Count - 1] =
                        LineUtils.NewLineBound(
                            IntersectionUtils.CurvePlaneIntersection(
                                CurveUtils.LenthenCurve(bottomCurves1.Last(), 10, 10), rightPlane),
                            bottomCurves1.Last().GetEndPoint(0));
                    bottomCurves1[bottomCurves1.Count - 1] =
                        LineUtils.ReverseLine(bottomCurves1[bottomCurves1.Count - 1] as Line);

                    // Both chains now start on the left plane and end on the right plane. Each of
                    // these two edges runs from the bottom chain to the top chain.
                    var curveAtLeft = LineUtils.NewLineBound(bottomCurves1[0].GetEndPoint(0),
                        topCurves[0].GetEndPoint(0));
                    var curveAtRight = LineUtils.NewLineBound(bottomCurves1.Last().GetEndPoint(1),
                        topCurves.Last().GetEndPoint(1));

                    // Loop order: left edge upward, top chain left to right, right edge downward,
                    // then the bottom chain right to left with each curve reversed. With one top
                    // and one bottom curve this gives bottom-left, top-left, top-right,
                    // bottom-right, back to bottom-left.
                    var curves = new List<Curve>() {curveAtLeft};
                    curves.AddRange(topCurves);
                    curves.Add(curveAtRight.CreateReversed());
                    bottomCurves1.Reverse();
                    bottomCurves1 = bottomCurves1.Select(x => x.CreateReversed()).ToList();
                    curves.AddRange(bottomCurves1);

                    return curves;
                }
            }
            catch
            {
                
            }

            // Any exception above is swallowed and ends here as an empty list.
            return new List<Curve>();
        }
    }
}
